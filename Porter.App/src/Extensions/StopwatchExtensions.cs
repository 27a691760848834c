/*
 * Formats Stopwatch time for display; a null watch reads as 0 seconds, as "0.000", or as an empty
 * string.
 */
using System.Diagnostics;

namespace Porter.App.Extensions;

public static class StopwatchExtensions
{
    public static double GetSeconds(this Stopwatch? watch)
    {
        return watch == null ? 0 : watch.Elapsed.TotalMilliseconds / 1000.0;
    }

    public static string GetSecondsDisplay(this Stopwatch? watch)
    {
        return $"{watch.GetSeconds():0.000}";
    }

    public static string GetFullElapsedDisplay(this Stopwatch? watch)
    {
        if (watch == null) return string.Empty;
        var ts = watch.Elapsed;
        // The last field is hundredths of a second: 1,234 ms elapsed shows 00:00:01.23.
        return $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}.{ts.Milliseconds / 10:00}";
    }
}
