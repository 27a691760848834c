/*
 * Answers a check for people already on file by first and last name. Each ExistingPerson found
 * lists its identifiers and the candidate records tied to it, with their search, offer and status
 * values. IsFound comes from the shared base. Both collections start empty, so a result with no
 * matches can be returned as empty lists.
 */
namespace Porter.App.ViewModels.Json
{
    public class ExistingCandidateViewModel : ExistingCheckViewModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public IEnumerable<ExistingPerson> ExistingPersons { get; set; }

        public ExistingCandidateViewModel()
        {
            ExistingPersons = [];
        }

        public class ExistingPerson
        {
            public int PersonId { get; set; }
            public string? PersonName { get; set; }
            public string? NetID { get; set; }
            public string? BusinessTitle { get; set; }

            public IEnumerable<ExistingCandidate> ExistingCandidates { get; set; }

            public ExistingPerson()
            {
                ExistingCandidates = [];
            }
        }
        public class ExistingCandidate
        {
            /// <summary>
            /// Every id here is nullable, so a candidate may lack a search, a FasSearchId or an
            /// offer.
            /// </summary>
            public int? CandidateId { get; set; }
            public string? CandidateName { get; set; }
            public int? SearchId { get; set; }
            public int? FasSearchId { get; set; }
            public int? OfferId { get; set; }
            public string? OfferStatus { get; set; }
        }
    }
}
