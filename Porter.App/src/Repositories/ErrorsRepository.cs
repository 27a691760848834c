/*
 * Writes unhandled exceptions to the class's NLog logger, at warning or error level, with the
 * status code and route in the message; the database context passed to the constructor is only
 * handed to the base class.
 */
using System;
using NLog;
using ILogger = NLog.ILogger;
using Porter.Data;

namespace Porter.App.Repositories
{
    public class ErrorsRepository : Repository
    {
        private static ILogger _log = LogManager.GetCurrentClassLogger();

        public ErrorsRepository(PorterDbContext db) : base(db) {}

        /// <summary>
        /// A null statusCode prints as empty text after "Code:".
        /// </summary>
        public void LogUnhandledWarning(int? statusCode, string route, Exception ex)
        {
            _log.Warn(ex, $"Unhandled exception occurred: Code: {statusCode} Route: {route}");
        }

        public void LogUnhandledError(int? statusCode, string route, Exception ex)
        {
            _log.Error(ex, $"Unhandled exception occurred: Code: {statusCode} Route: {route}");
        }
    }
}
