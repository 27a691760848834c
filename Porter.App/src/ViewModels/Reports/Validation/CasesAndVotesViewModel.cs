/*
 * Carries a cases and votes validation report that is filtered by academic year. ActiveFallOfYear
 * holds the chosen year, AcademicYears holds the choices, and ReportRows holds one entry per case
 * milestone, each with its own votes. Both constructors start their collections empty, so a view
 * can loop over rows and votes without null checks.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Reports.Validation
{
    public class CasesAndVotesViewModel : ReportViewModel
    {
        public int ActiveFallOfYear { get; set; }

        public List<ReportRow> ReportRows { get; set; }

        public List<SelectListItem> AcademicYears { get; set; }

        public CasesAndVotesViewModel()
        {
            ReportRows = new List<ReportRow>();
            AcademicYears = new List<SelectListItem>();
        }

        public class ReportRow : ValidationReportRowBase
        {
            public ReportRow()
            {
                Votes = new List<Vote>();
            }
            

            public int CaseId { get; set; }
            public int MilestoneId { get; set; }
            public string InitiationYear { get; set; }
            public string FirstDivision { get; set; }
            public string DivisionCodeDisplay { get; set; }
            public string CaseType { get; set; }
            public string NextStep { get; set; }
            public string FromRank { get; set; }
            public string ToRank { get; set; }
            public string FromRankTenure { get; set; }
            public string ToRankTenure { get; set; }
            public DateTime? TacDate { get; set; }
            public string FinalStatus { get; set; }
            /// <summary>
            /// True only when NextStep is exactly "Finished". The comparison is ordinal and
            /// case-sensitive, so "finished", a value with a trailing space, or null all yield
            /// false.
            /// </summary>
            public bool IsFinished { get => NextStep == "Finished"; }

            public IEnumerable<Vote> Votes { get; set; }
        }

        public class Vote
        {
            public int Id { get; set; }
            public int? AcademicUnitId { get; set; }
            public string AcademicUnitName { get; set; }
            public bool IsVerdictOnly { get; set; }
            public DateTime? VoteDate { get; set; }
            public string VotingBodyType { get; set; }
            public string VotingBody { get; set; }
            public string Code { get; set; }
            /// <summary>
            /// Verdict and the three counts are nullable, so a vote can be stored with no outcome
            /// and no tallies.
            /// </summary>
            public bool? Verdict { get; set; }
            public int? NumYes { get; set; }
            public int? NumNo { get; set; }
            public int? NumAbstain { get; set; }

            /// <summary>
            /// The display text and the sort key are plain settable values: whoever builds the vote
            /// fills them, and nothing here computes them from the fields above.
            /// </summary>
            public string VoteTalliesDisplay { get; set; }
            public int VotingBodyTypeSortOrder { get; set; }
        }
    }
}
