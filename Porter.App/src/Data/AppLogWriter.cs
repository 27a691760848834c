using Porter.Data;
using Porter.Data.Logs;

namespace Porter.App.Data;

/// <summary>
/// Writes the app's own log events to the log.AppLog table that the Admin Logs page lists; NLog
/// calls it through the "appLog" MethodCall target in nlog.config.
/// </summary>
public static class AppLogWriter
{
    public static IServiceProvider? Services { get; set; }

    public static void Write(string level, string message, string callsite, string exception, string stacktrace)
    {
        if (Services == null)
            return;
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        db.AppLogs.Add(new AppLog
        {
            Timestamp = DateTime.Now,
            Level = level,
            Message = message,
            Callsite = callsite.Length > 500 ? callsite[..500] : callsite,
            Exception = exception,
            Stacktrace = stacktrace
        });
        db.SaveChanges();
    }
}
