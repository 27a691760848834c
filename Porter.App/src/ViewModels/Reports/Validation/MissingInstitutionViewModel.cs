/*
 * Carries a missing institution validation report: the filter divisions, their drop-down items,
 * and the rows. ReportRows starts as an empty list. Each row holds a milestone with nullable
 * candidate, retention and departure ids. The same row shape can therefore carry any mix of those
 * records, along with their offer, retention and letter statuses, termination and track end dates,
 * and the person's identifier.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class MissingInstitutionViewModel : ReportViewModel
    {
        public List<string> FasDivisionNames { get; set; }
        public IEnumerable<SelectListItem> FasDivisionNameSelects { get; set; }
        public List<ReportRow> ReportRows { get; set; }

        public MissingInstitutionViewModel()
        {
            ReportRows = new List<ReportRow>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public int MilestoneId { get; set; } 
            public int? CandidateId { get; set; }
            public int? RetentionId { get; set; }
            public int? DepartureId { get; set; }
            public string OfferStatus { get; set; }
            public string RetentionStatus { get; set; }
            public string LetterStatus { get; set; }
            public DateTime? TerminationDate { get; set; }
            public DateTime? TrackEndDate { get; set; }
            public string PersonUpi { get; set; }
        }
    }
}
