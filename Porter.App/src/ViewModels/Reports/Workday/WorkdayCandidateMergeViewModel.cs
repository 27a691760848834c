/*
 * Carries a candidate merge page: the required CandidatesToMerge text from the form, and the
 * proposed matches. Each match pairs a candidate's id, name, flag and search and position ids with
 * a second record's id, name, flag and position id.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Reports.Workday
{
    public class WorkdayCandidateMergeViewModel : ReportViewModel
    {
        [Required]
        public string CandidatesToMerge { get; set; }
        /// <summary>
        /// Matches is nullable and has no initializer, so it stays null until it is assigned. Code
        /// that reads it has to check for null.
        /// </summary>
        public List<WorkdayCandidateMatch>? Matches { get; set; }

        public class WorkdayCandidateMatch
        {
            public int CanId { get; set; }
            public string CanName { get; set; }
            public bool CanIsInWorkday { get; set; }
            public int? CanSearchId { get; set; }
            public int? CanFASSearchId { get; set; }
            public int? CanIFPositionId { get; set; }
            public int WdId { get; set; }
            public string WdName { get; set; }
            public bool WdIsInWorkday { get; set; }
            public int? WdIFPositionId { get; set; }

            /// <summary>
            /// A settable per-match flag that travels with each pair.
            /// </summary>
            public bool IsIgnored { get; set; }
        }
    }
}
