/*
 * Describes a search's approval history: the search id, the targeted appointment flag, and one row
 * per approval submission. Each row exposes SortOrder, which is computed from SubmissionType, so
 * the rows can be listed in a fixed stage order no matter how they were loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Searches
{
    public class SearchApprovalDetailViewModel
    {
        public int SearchId { get; set; }
        public bool IsTargetedAppt { get; set; }
        public IEnumerable<SearchApprovalDetailRow> ApprovalDetails { get; set; }

        public class SearchApprovalDetailRow
        {
            public int ApprovalId { get; set; }
            public string SubmissionType { get; set; }
            public DateTime? SubmissionDate { get; set; }
            public DateTime? ResponseDate { get; set; }
            public bool IsApproved { get; set; }
            public string Status { get; set; }

            public bool IsAdded { get; set; }

            public bool IsHardstop { get; set; }

            /// <summary>
            /// Maps each of the eight known submission types to a position from 1 to 8. Matching is
            /// exact and case-sensitive, so any other text, including null or a type spelled
            /// differently, gets 99 and sorts after every known type. For example, "Interview
            /// Approval Form" gives 4, which places it after "Initial Search Materials" at 3. The
            /// value is recomputed on each read and cannot be set.
            /// </summary>
            public int SortOrder { get
                {
                    switch (SubmissionType)
                    {
                        case "Search Request": return 1;
                        case "Inclusive Search Discussion": return 2;
                        case "Initial Search Materials": return 3;
                        case "Interview Approval Form": return 4;
                        case "Faculty Search Report": return 5;
                        case "Faculty Search Questionnaire - DO": return 6;
                        case "Faculty Search Questionnaire - OEIA": return 7;
                        case "Faculty Search Questionnaire - PO": return 8;
                        default: return 99;
                    }
                } 
            }
        }
    }
}
