/*
 * Carries a validation report that puts each milestone's departure type beside its leaving reason,
 * per person. It holds the filter divisions, their drop-down items, and the rows. ReportRows
 * starts as an empty list. DepartureId is nullable, so a row may have no departure record.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class DepartureComparisonReasonViewModel : ReportViewModel
    {
        public List<string> FasDivisionNames { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }

        public List<ReportRow> ReportRows { get; set; }

        public DepartureComparisonReasonViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int MilestoneId { get; set; }
            public int? DepartureId { get; set; }
            public string DepartureType { get; set; }
            public string LeavingReason { get; set; }
            public string PersonUpi { get; set; }
        }


    }
}
