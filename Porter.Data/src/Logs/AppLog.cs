/*
 * Application log record with exactly the columns of LogEntry and nothing added.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Logs
{
    public class AppLog : LogEntry
    {
    }
}
