/*
 * Backs the pending search approvals report: the division filter and IncludeEndedSearches narrow
 * it, and each row pairs a search with one approval, its type and its submission date.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class PendingSearchApprovalsViewModel : ReportViewModel
    {

        // Filter Properties
        public List<string> FasDivisionNames { get; set; }
        /// <summary>
        /// A plain bool, so it is false unless the request sets it.
        /// </summary>
        public bool IncludeEndedSearches { get; set; }


        // Select Items
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }


        // Report Rows
        public List<ReportRow> ReportRows { get; set; }


        public PendingSearchApprovalsViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        /// <summary>
        /// Unlike the other validation rows, this one does not derive from ValidationReportRowBase,
        /// so it carries no person fields.
        /// </summary>
        public class ReportRow
        {
            public int Id { get; set; }
            public int? FASSearchId { get; set; }
            public int? IFPositionId { get; set; }
            public string Department { get; set; }
            public string Level { get; set; }
            public string FieldOfSpecialization { get; set; }
            public string Status { get; set; }
            public int SearchApprovalId { get; set; }
            public string SearchApprovalType { get; set; }
            public DateTime? SubmissionDate { get; set; }
        }
    }
}
