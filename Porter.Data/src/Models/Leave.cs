/*
 * Describes one leave, with first, last and estimated last days and an optional last work day, all
 * date-only columns. Type and Category are required strings of up to 50 characters. LeaveRequestId
 * may be null, and the one-to-one link runs through Milestone.Leave.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class Leave : ModifiableEntity
{
    public int? LeaveRequestId { get; set; }

    [Column(TypeName = "date")]
    public DateTime FirstDayOfLeave { get; set; }

    [Column(TypeName = "date")]
    public DateTime LastDayOfLeave { get; set; }

    [Column(TypeName = "date")]
    public DateTime EstimatedLastDayOfLeave { get; set; }

    [Column(TypeName = "date")]
    public DateTime? LastDayOfWork { get; set; }

    [Required, StringLength(50)]
    public string Type { get; set; }

    [Required, StringLength(50)]
    public string Category { get; set; }

    [StringLength(50)]
    public string RequestStatus { get; set; }

    [InverseProperty(nameof(Milestone.Leave))]
    public virtual Milestone Milestone { get; set; }
}
