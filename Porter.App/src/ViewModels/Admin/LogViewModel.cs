/*
 * Holds log-viewer filters, the matching log entries and drop-down choices for log types and
 * levels. The filters pick one LogType, any number of level names and an optional start and end
 * date.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Services;
using static Porter.Data.Models.Constants;

namespace Porter.App.ViewModels.Admin
{
    public class LogViewModel
    {
        public LogViewModel.LogFilters Filters { get; set; }
        public List<LogEntry> LogEntries { get; set; }
        public IEnumerable<SelectListItem> LogTypes { get; set; }
        public IEnumerable<SelectListItem> Levels{ get; set; }

        /// <summary>
        /// Only LogEntries is created here. Filters, LogTypes and Levels stay null until they are
        /// assigned.
        /// </summary>
        public LogViewModel()
        {
            LogEntries = new List<LogEntry>();
        }

        public class LogFilters : Filters
        {
            /// <summary>
            /// LogType is a nested type of Porter.Data.Models.Constants, reached through the static
            /// using.
            /// </summary>
            public LogType LogType { get; set; }
            public List<string> Levels { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }

            public LogFilters()
            {
                Levels = new List<string>();
            }
        }

        public class LogEntry
        {
            public Int64 Id { get; set; }
            /// <summary>
            /// Timestamp is non-nullable, while every text column of an entry may be null.
            /// </summary>
            public DateTime Timestamp { get; set; }
            public string? Level { get; set; }
            public string? Callsite { get; set; }
            public string? Message { get; set; }
            public string? Exception { get; set; }
            public string? Stacktrace { get; set; }
        }
    }
}
