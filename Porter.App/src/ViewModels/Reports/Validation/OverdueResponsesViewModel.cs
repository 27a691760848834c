/*
 * Backs the overdue responses report: FasDivisionNames holds the chosen divisions,
 * FasDivisionNameSelects offers them, and ReportRows holds one row per result with its letter
 * dates.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class OverdueResponsesViewModel : ReportViewModel
    {
        // Filter Properties
        public List<string> FasDivisionNames { get; set; }


        // Select Items
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }


        // Report Rows
        public List<ReportRow> ReportRows { get; set; }

        /// <summary>
        /// Only ReportRows is created here; the division filter and its options stay null until
        /// assigned.
        /// </summary>
        public OverdueResponsesViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int Id { get; set; }
            public int MilestoneId { get; set; }
            public string Status { get; set; }
            public DateTime? LetterDate { get; set; }
            public DateTime? ResponseDeadline { get; set; }
            public string? Notes { get; set; }
        }
    }
}
