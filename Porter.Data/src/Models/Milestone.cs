/*
 * Stores one milestone for a person and ties it, through nullable foreign keys, to at most one
 * case, search, leave, retention and departure, and to a before and an after school. Each key
 * property is paired with a navigation by ForeignKey. InverseProperty names the matching property
 * on the other class, so each pair maps to exactly one relationship.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class Milestone : ModifiableEntity
    {
        /// <summary>
        /// Starts Letters as an empty set so letters can be added to a new milestone before it is
        /// saved.
        /// </summary>
        public Milestone()
        {
            Letters = new HashSet<Letter>();
        }

        /// <summary>
        /// Non-nullable, so every milestone must belong to a person; all the other links are
        /// optional.
        /// </summary>
        public int PersonId { get; set; }

        public int? CaseId { get; set; }

        public int? SearchId { get; set; }

        public int? LeaveId { get; set; }

        public int? RetentionId { get; set; }

        public int? DepartureId { get; set; }

        [StringLength(10)]
        public string InitiationYear { get; set; }

        /// <summary>
        /// Each school key has a free-text Other field of up to 250 characters beside it, stored
        /// independently of the key.
        /// </summary>
        public int? BeforeInstitutionId { get; set; }

        [StringLength(250)]
        public string BeforeInstitutionOther { get; set; }

        public int? AfterInstitutionId { get; set; }

        [StringLength(250)]
        public string AfterInstitutionOther { get; set; }

        [Column("UOI")]
        public int? Uoi { get; set; }

        [StringLength(50)]
        public string OfferStatus { get; set; }

        [ForeignKey("CaseId")]
        [InverseProperty("Milestone")]
        public virtual Case Case { get; set; }

        [ForeignKey("DepartureId")]
        [InverseProperty("Milestone")]
        public virtual Departure Departure { get; set; }

        [ForeignKey("LeaveId")]
        [InverseProperty("Milestone")]
        public virtual Leave Leave { get; set; }

        [ForeignKey("PersonId")]
        [InverseProperty("Milestones")]
        public virtual Person Person { get; set; }

        [ForeignKey("RetentionId")]
        [InverseProperty("Milestone")]
        public virtual Retention Retention { get; set; }

        [ForeignKey("SearchId")]
        [InverseProperty("Milestones")]
        public virtual Search Search { get; set; }

        /// <summary>
        /// Two relations point at School, so the distinct InverseProperty names keep the before and
        /// after keys from being merged into one relationship.
        /// </summary>
        [ForeignKey("BeforeInstitutionId")]
        [InverseProperty("BeforeMilestones")]
        public virtual School BeforeInstitution { get; set; }

        [ForeignKey("AfterInstitutionId")]
        [InverseProperty("AfterMilestones")]
        public virtual School AfterInstitution { get; set; }

        [InverseProperty("Milestone")]
        public virtual ICollection<Letter> Letters { get; set; }
    }
}
