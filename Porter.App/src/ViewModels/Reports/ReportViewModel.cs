/*
 * Base for report pages: when the report ran, its run time as text, and the number of rows it
 * returned.
 */
using System;

namespace Porter.App.ViewModels.Reports
{
    public class ReportViewModel : Messageable
    {
        public DateTime ReportRunAt { get; set; }
        public string? ReportRunTime { get; set; }
        public int ReportRowCount { get; set; }
    }
}
