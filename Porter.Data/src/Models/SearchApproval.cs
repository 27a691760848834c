/*
 * Records one approval submission for a search, with its type, its submission and response dates,
 * and flags. SearchId is required, so each row belongs to one search.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class SearchApproval : ModifiableEntity
    {
        public int SearchId { get; set; }

        [StringLength(50)]
        public string SubmissionType { get; set; }

        [Column(TypeName = "date")]
        public DateTime? SubmissionDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ResponseDate { get; set; }

        /// <summary>
        /// Get-only, so code cannot assign IsApproved after the object is created.
        /// </summary>
        public bool IsApproved { get; }

        public bool IsAdded { get; set; }

        public bool IsHardstop { get; set; }

        [ForeignKey("SearchId")]
        [InverseProperty("SearchApprovals")]
        public virtual Search Search { get; set; }
    }
}
