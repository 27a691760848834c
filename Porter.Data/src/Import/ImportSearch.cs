/*
 * Entity data for one imported search: the ids it links to, whether it passed validation along
 * with the resulting messages, the search committee names as text, and its creation time.
 */
using System;
using Porter.Data.Models;

namespace Porter.Data.Import
{
    public class ImportSearch : Entity
    {

        public int? SearchId { get; set; }
        public int? FASSearchId { get; set; }
        public bool IsValid { get; set; }
        public string ValidationResults { get; set; }
        public string SearchCommitteeChair { get; set; }
        public string SearchCommitteeDivRep { get; set; }
        public string SearchCommitteeOthers { get; set; }

        public DateTime CreatedOn { get; set; }
    }
}
