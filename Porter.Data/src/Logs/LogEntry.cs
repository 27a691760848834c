/*
 * Shape of one log record. Id, timestamp, level and message are required, Level holds at most 20
 * characters and Callsite at most 500, and the exception and stack trace texts are optional and
 * unbounded.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Logs
{
    public class LogEntry
    {
        [Required]
        public long Id { get; set; }

        [Required]
        public DateTime Timestamp { get; set; }
        
        [Required]
        [StringLength(20)]
        public string Level { get; set; }
        
        [Required]
        public string Message { get; set; }

        [StringLength(500)]
        public string Callsite { get; set; }
        public string Exception { get; set; }
        public string Stacktrace { get; set; }
    }
}
