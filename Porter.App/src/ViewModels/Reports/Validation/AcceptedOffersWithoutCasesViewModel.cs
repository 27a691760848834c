/*
 * Carries one validation report between controller and view: the filters a user submits, the
 * option lists behind the division, track and rank pickers, and the rows found. The nested filter
 * and row types extend shared base classes, and the constructor seeds a default response-date
 * range.
 */
using Porter.App.Validation;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class AcceptedOffersWithoutCasesViewModel : ReportViewModel
    {
        public AcceptedOffersWithoutCasesFilters Filters { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Tracks { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Ranks { get; set; } = new List<SelectListItem>();
        public List<ReportRow> ReportRows { get; set; }

        public AcceptedOffersWithoutCasesViewModel()
        {
            // A new model starts with a response-date range string that has a start but nothing
            // after its dash, rather than a null filter.
            this.Filters = new AcceptedOffersWithoutCasesFilters()
            {
                LetterResponseDate = "7/1/2019-"
            };
            ReportRows = new List<ReportRow>();
        }

        public class AcceptedOffersWithoutCasesFilters : Filters
        {
            [DateRange]
            public string? LetterResponseDate { get; set; }

            public List<string> FasDivisionNames { get; set; } = new List<string>();
            public List<string> Tracks { get; set; } = new List<string>();
            public List<string> Ranks { get; set; } = new List<string>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            /// <summary>
            /// MilestoneId is the only non-nullable field declared on a row; every other field here
            /// may be null.
            /// </summary>
            public int MilestoneId { get; set; }
            public int? SearchId { get; set; }
            public string? OfferStatus { get; set; }
            public string? Rank { get; set; }
            public string? AcademicYear { get; set; }
            public DateTime? LetterResponseDate { get; set; }
        }
    }
}
