/*
 * Carries a validation report that puts each milestone's Porter departure date beside a
 * termination date, per person. It holds the filter divisions, their drop-down items, and the
 * rows. ReportRows starts empty. DepartureId and both dates are nullable, so a row can stand for a
 * milestone that lacks a departure record or either date.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class DepartureComparisonDateViewModel : ReportViewModel
    {
        public List<string> FasDivisionNames { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }
        public List<ReportRow> ReportRows { get; set; }

        public DepartureComparisonDateViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int MilestoneId { get; set; }
            public int? DepartureId { get; set; }
            public DateTime? PorterDepartureDate { get; set; }
            public DateTime? TerminationDate { get; set; }
            public string PersonUpi { get; set; }
        }
    }
}
