/*
 * Carries one vote form plus drop-down choices for voting body types, voting bodies and
 * participant roles. The form records the vote date, the body, the verdict and the tallies, and it
 * nests a list of participants. Both the outer model and the form derive from Referrable.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Validation;
using Porter.Data.Models;

namespace Porter.App.ViewModels.Cases
{
    public class VoteViewModel : Referrable
    {
        public VoteViewModel.Vote Form { get; set; }

        public IEnumerable<SelectListItem> VotingBodyTypes { get; set; }
        public IEnumerable<SelectListItem> VotingBodies { get; set; }
        public IEnumerable<SelectListItem> VoteParticipantRoles { get; set; }

        public class Vote : Referrable
        {
            /// <summary>
            /// Participants start as an empty list, so a new vote has none until they are added.
            /// </summary>
            public Vote()
            {
                VoteParticipants = new List<VoteViewModel.VoteParticipant>();
            }

            public int Id { get; set; }
            public int CaseId { get; set; }
            public int? AcademicUnitId { get; set; }
            public bool IsTentativeDate { get; set; }
            public bool IsVerdictOnly { get; set; }
            public bool IsCanceled { get; set; }

            /// <summary>
            /// A set date must fall within the [RealDate] range, and null is allowed.
            /// </summary>
            [RealDate]
            public DateTime? VoteDate { get; set; }
    
            /// <summary>
            /// [Required] rejects both null and empty strings here, and the length is capped at 50.
            /// </summary>
            [Required, StringLength(50)]
            public string VotingBodyType { get; set; }

            [Required, StringLength(50)]
            public string VotingBody { get; set; }

            /// <summary>
            /// A nullable verdict keeps "not decided" distinct from false, and the counts are
            /// likewise optional.
            /// </summary>
            public bool? Verdict { get; set; }
            public int? NumYes { get; set; }
            public int? NumNo { get; set; }
            public int? NumAbstain { get; set; }
            public string Notes { get; set; }

            public virtual AcademicUnit? AcademicUnit { get; set; }
            public virtual List<VoteViewModel.VoteParticipant>? VoteParticipants { get; set; }

            public string? PersonName { get; set; }
            public string? FromRank { get; set; }
            public string? ToRank { get; set; }
            public string? NextStep { get; set; }
        }

        public class VoteParticipant
        {
            public int Id { get; set; }

            public string? Action { get; set; }
            public int VoteId { get; set; }
            public int PersonId { get; set; }

            /// <summary>
            /// Type is declared nullable, but [Required] still rejects null or empty.
            /// </summary>
            [Required, StringLength(50)]
            public string? Type { get; set; }

            public string? PersonName { get; set; }
        }
    }
}
