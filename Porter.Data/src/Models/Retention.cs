/*
 * Records one retention case with a required status and dates, optional rating fields, and long
 * text for terms and notes. It is linked one-to-one from its milestone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class Retention : ModifiableEntity
    {
        [Column(TypeName = "date")]
        public DateTime InitiationDate { get; set; }

        [Required]
        [StringLength(50)]
        public string Status { get; set; }

        [Column(TypeName = "date")]
        public DateTime StatusDate { get; set; }

        [StringLength(50)]
        public string ConfidenceDegree { get; set; }

        [StringLength(50)]
        public string Priority { get; set; }

        /// <summary>
        /// Mapped to the text column type, which has no length cap, unlike the StringLength fields.
        /// </summary>
        [Column(TypeName = "text")]
        public string TermsOffered { get; set; }

        [Column(TypeName = "text")]
        public string Notes { get; set; }

        [InverseProperty("Retention")]
        public virtual Milestone Milestone { get; set; }
    }
}
