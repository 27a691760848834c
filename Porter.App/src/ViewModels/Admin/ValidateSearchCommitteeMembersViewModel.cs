/*
 * Lists imported searches, each extended with per-check validity flags and notes, together with a
 * latest date.
 */
using Porter.Data.Import;

namespace Porter.App.ViewModels.Admin
{
    public class ValidateSearchCommitteeMembersViewModel
    {
        public DateTime LatestDate { get; set; }
        public IEnumerable<SearchRow> Searches{ get; set; }

        public class SearchRow : ImportSearch
        {
            public bool IsChairValid { get; set; }
            public bool IsDivRepValid { get; set; }
            public bool IsOtherValid { get; set; }
            public string? Notes { get; set; }

            /// <summary>
            /// A row is valid only when all three checks pass. Any false flag, including an unset
            /// default, makes it invalid.
            /// </summary>
            public bool IsRowValid
            {
                get { return IsChairValid && IsDivRepValid && IsOtherValid; }
            }
        }
    }
}
