/*
 * Lists a search's committee members. Each row holds the member's person id and name, their role,
 * the inclusive search discussion date already formatted as text, and who last modified the entry
 * and when.
 */
using System;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Searches
{
    public class SearchCommitteeMembersDetailViewModel
    {
        public int SearchId { get; set; }
        public IEnumerable<SearchCommitteeMemberDetailRow> SearchCommitteeMemberDetails { get; set; }

        public class SearchCommitteeMemberDetailRow
        {
            public int Id { get; set; }
            public int PersonId { get; set; }
            public string PersonName { get; set; }
            public string Role { get; set; }
            public string InclusiveSearchDiscussionDateString { get; set; }
            public string ModifiedBy { get; set; }
            public DateTime? ModifiedOn { get; set; }
        }
    }
}
