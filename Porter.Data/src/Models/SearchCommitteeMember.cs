/*
 * Links a person to a search committee with a required role of up to 50 characters. Both keys are
 * non-nullable, so each row needs a search and a person.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class SearchCommitteeMember : ModifiableEntity
    {
        public int SearchId { get; set; }

        public int PersonId { get; set; }

        [Required]
        [StringLength(50)]
        public string Role { get; set; }

        [ForeignKey("PersonId")]
        [InverseProperty("SearchCommitteeMembers")]
        public virtual Person Person { get; set; }

        [ForeignKey("SearchId")]
        [InverseProperty("SearchCommitteeMembers")]
        public virtual Search Search { get; set; }
    }
}
