/*
 * Records one departure with its type, dates, an optional byte rating and notes, linked one-to-one
 * through Milestone.Departure. The date columns store no time of day, so a time part set here is
 * lost on save.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class Departure : ModifiableEntity
{
    [Column(TypeName = "date")]
    public DateTime InitiationDate { get; set; }

    [Required, StringLength(50)]
    public string Type { get; set; }

    [Column(TypeName = "date")]
    public DateTime DepartureDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? PhasedRetirementStartDate { get; set; }

    public byte? NextPlacementRating { get; set; }

    [Column(TypeName = "text")]
    public string Notes { get; set; }

    [InverseProperty(nameof(Milestone.Departure))]
    public virtual Milestone Milestone { get; set; }
}
