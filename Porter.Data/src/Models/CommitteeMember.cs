using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

/// <summary>
/// Represents a member of a committee in the system.
/// </summary>
public class CommitteeMember : ModifiableEntity
{
    /// <summary>
    /// Gets or sets the ID of the committee associated with this member.
    /// </summary>
    public int CommitteeId { get; set; }

    /// <summary>
    /// Gets or sets the ID of the person associated with this member.
    /// </summary>
    public int PersonId { get; set; }

    /// <summary>
    /// Gets or sets the role of the person in the committee.
    /// </summary>
    [Required]
    [StringLength(50)]
    public string Role { get; set; }

    /// <summary>
    /// Gets or sets the start date of the person's committee appointment.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Gets or sets the end date of the person's committee appointment.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Gets or sets the committee associated with this member.
    /// </summary>
    [ForeignKey("CommitteeId")]
    [InverseProperty("CommitteeMembers")]
    public virtual Committee Committee { get; set; }

    /// <summary>
    /// Gets or sets the person associated with this member.
    /// </summary>
    [ForeignKey("PersonId")]
    [InverseProperty("CommitteeMembers")]
    public virtual Person Person { get; set; }
}
