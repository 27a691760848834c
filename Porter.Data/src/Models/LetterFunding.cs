/*
 * One funding line of a letter: a required type, plus an optional amount and duration stored as
 * decimal(18, 2), which keeps two digits after the point. Description, frequency and unit are free
 * text, and Description has no length limit.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class LetterFunding : ModifiableEntity
{
    public int LetterId { get; set; }

    [Required, StringLength(50)]
    public string Type { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? Amount { get; set; }

    public string Description { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? Duration { get; set; }

    [StringLength(200)]
    public string Frequency { get; set; }

    [StringLength(50)]
    public string Unit { get; set; }

    [ForeignKey(nameof(LetterId))]
    [InverseProperty(nameof(Letter.LetterFunding))]
    public virtual Letter Letter { get; set; }
}
