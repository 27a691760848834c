/*
 * Backs the retention and departure check report: each row pairs a person's milestone with an
 * optional departure and retention, plus that retention's status and dates.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class RetentionDepartureCheckViewModel : ReportViewModel
    {

        // Filter Properties
        public List<string> FasDivisionNames { get; set; }


        // Select Items
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }


        // Report Rows
        public List<ReportRow> ReportRows { get; set; }

        public RetentionDepartureCheckViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int Id { get; set; }
            public int MilestoneId { get; set; }
            public int? DepartureId { get; set; }
            public int? RetentionId { get; set; }
            public string RetentionStatus { get; set; }
            /// <summary>
            /// These dates are non-nullable, so a row built without them holds DateTime.MinValue
            /// rather than null.
            /// </summary>
            public DateTime RetentionInitiationDate { get; set; }
            public DateTime RetentionStatusDate { get; set; }
        }
    }
}
