/*
 * Carries a case and letter status validation report: the division names that filter it, their
 * drop-down items, and the rows it returned. The constructor starts ReportRows as an empty list,
 * so a view can loop over it even when no query filled it. Each row puts a case milestone's next
 * step and rank change beside its letter's status, date and type and its offer's date and status.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class CaseAndLetterStatusViewModel : ReportViewModel
    {
        public List<string> FasDivisionNames { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }
        public List<ReportRow> ReportRows { get; set; }

        public CaseAndLetterStatusViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int Id { get; set; }
            public int CaseId { get; set; }
            public int MilestoneId { get; set; }
            public string CaseNextStep { get; set; }
            public string FromRank { get; set; }
            public string ToRank { get; set; }
            public string LetterStatus { get; set; }
            public DateTime? LetterDate { get; set; }
            public string LetterType { get; set; }
            public DateTime? OfferDate { get; set; }
            public string OfferStatus { get; set; }
            public DateTime? ModifiedOn { get; set; }
        }
    }
}
