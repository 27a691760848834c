/*
 * Join entity linking one person to one vote under a Type label. VoteId and PersonId back the Vote
 * and Person navigations, and each of those pairs with the VoteParticipants collection on the
 * other side.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class VoteParticipant : Entity
    {
        public int VoteId { get; set; }
        public int PersonId { get; set; }

        [Required]
        [StringLength(50)]
        public string Type { get; set; }

        [ForeignKey("PersonId")]
        [InverseProperty("VoteParticipants")]
        public virtual Person Person { get; set; }

        [ForeignKey("VoteId")]
        [InverseProperty("VoteParticipants")]
        public virtual Vote Vote { get; set; }
    }
}
