/*
 * Carries a letter date validation report: the filter divisions, their drop-down items, and one
 * row per letter with its milestone, status, date, type and last modification time. ReportRows
 * starts as an empty list. The dates are nullable, so a row can show a letter that lacks a date.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class LetterDateViewModel : ReportViewModel
    {
        public List<string> FasDivisionNames { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }
        public List<ReportRow> ReportRows { get; set; }

        public LetterDateViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int Id { get; set; }
            public int MilestoneId { get; set; }
            public string Status { get; set; }
            public DateTime? LetterDate { get; set; }
            public string LetterType { get; set; }
            public DateTime? ModifiedOn { get; set; }
        }
    }
}
