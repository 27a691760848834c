/*
 * Backs the search flow report: one division filter drives six result lists of the same row shape.
 * The constructor creates each list empty so a view can loop over all six. The division filter and
 * its options stay null until assigned.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class SearchFlowViewModel : ReportViewModel
    {
        // Filter Properties
        public List<string> FasDivisionNames { get; set; }


        // Select Items
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }


        // Report Rows
        public List<ReportRow> ReportRows1 { get; set; }
        public List<ReportRow> ReportRows2 { get; set; }
        public List<ReportRow> ReportRows3 { get; set; }
        public List<ReportRow> ReportRows4 { get; set; }
        public List<ReportRow> ReportRows5 { get; set; }
        public List<ReportRow> ReportRows6 { get; set; }

        public SearchFlowViewModel()
        {
            ReportRows1 = new List<ReportRow>();
            ReportRows2 = new List<ReportRow>();
            ReportRows3 = new List<ReportRow>();
            ReportRows4 = new List<ReportRow>();
            ReportRows5 = new List<ReportRow>();
            ReportRows6 = new List<ReportRow>();
        }

        public class ReportRow
        {
            public int Id { get; set; }
            public int? FASSearchId { get; set; }
            public int? IFPositionId { get; set; }
            public DateTime? IFOpenDate { get; set; }
            public string Department { get; set; }
            public string Level { get; set; }
            public string FieldOfSpecialization { get; set; }
            public string Status { get; set; }
            /// <summary>
            /// DivRepId may be null, so a row can carry no id alongside its DivRepName.
            /// </summary>
            public int? DivRepId { get; set; }
            public string DivRepName { get; set; }
            public string ActionSuffix { get; set; }
            /// <summary>
            /// HasIFOpenDate is its own field and is not derived from IFOpenDate, so whoever fills
            /// a row must keep the two consistent.
            /// </summary>
            public bool HasIFOpenDate { get; set; }
        }
    }
}
