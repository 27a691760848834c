/*
 * Stores a committee with a required name and an optional appointing body, duration text and short
 * code. Its members are reached through CommitteeMembers, which the constructor starts as an empty
 * set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class Committee : Entity
{
    public Committee()
    {
        CommitteeMembers = new HashSet<CommitteeMember>();
    }

    [Required]
    [StringLength(100)]
    public string Name { get; set; }

    [StringLength(100)]
    public string AppointedBy { get; set; }

    [StringLength(100)]
    public string Duration { get; set; }

    [StringLength(30)]
    public string Code { get; set; }

    [InverseProperty("Committee")]
    public virtual ICollection<CommitteeMember> CommitteeMembers { get; set; }
}
