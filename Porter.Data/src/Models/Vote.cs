/*
 * Entity for one vote held on a case by a voting body, with an optional academic unit, date,
 * verdict and tallies, plus the people taking part. Case, AcademicUnit and VoteParticipants are
 * navigation properties tied through CaseId, AcademicUnitId and VoteParticipant.Vote.
 * VotingBodyTypeSortOrder gives a fixed ranking of body types that is computed and not stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class Vote : ModifiableEntity
    {
        public Vote()
        {
            // Starts with an empty set, so participants can be added to a new vote without a null
            // check.
            VoteParticipants = new HashSet<VoteParticipant>();
        }

        public int CaseId { get; set; }
        public int? AcademicUnitId { get; set; }

        public bool IsTentativeDate { get; set; }
        public bool IsVerdictOnly { get; set; }
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Stored as a SQL date column, so any time part is not kept.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime? VoteDate { get; set; }

        [Required]
        [StringLength(50)]
        public string VotingBodyType { get; set; }

        [Required]
        [StringLength(50)]
        public string VotingBody { get; set; }

        /// <summary>
        /// Nullable, so a vote can be saved before or without a verdict.
        /// </summary>
        public bool? Verdict { get; set; }

        public int? NumYes { get; set; }
        public int? NumNo { get; set; }
        public int? NumAbstain { get; set; }
        public int? NumBlank { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// NotMapped keeps this out of the database; the length limit applies only to validation.
        /// </summary>
        [NotMapped]
        [StringLength(250)]
        public string WorkdayReferenceId { get; set; }

        [ForeignKey("CaseId")]
        [InverseProperty("Votes")]
        public virtual Case Case { get; set; }

        [ForeignKey("AcademicUnitId")]
        [InverseProperty("Votes")]
        public virtual AcademicUnit AcademicUnit { get; set; }

        [InverseProperty("Vote")]
        public virtual ICollection<VoteParticipant> VoteParticipants { get; set; }


        [NotMapped]
        public int VotingBodyTypeSortOrder
        {
            get
            {
                // Matching is exact and case-sensitive. Any other value, including null, ranks
                // last as 7.
                switch (this.VotingBodyType)
                {
                    case "Department":
                        return 1;
                    case "TAC":
                        return 2;
                    case "JBPO":
                        return 3;
                    case "Corporation":
                        return 4;
                    case "ACE":
                        return 5;
                    case "TRAC":
                        return 6;
                    default:
                        return 7;
                }
            }
        }
    }
}
