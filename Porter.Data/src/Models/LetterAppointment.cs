/*
 * Joins one letter to one academic unit, with an optional rank and appointment type, each a string
 * of up to 50 characters. Both foreign keys are non-nullable ints, so every row needs both.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class LetterAppointment : ModifiableEntity
{
    public int AcademicUnitId { get; set; }
    public int LetterId { get; set; }

    [StringLength(50)]
    public string Rank { get; set; }

    [StringLength(50)]
    public string ApptType { get; set; }

    [ForeignKey(nameof(AcademicUnitId))]
    [InverseProperty(nameof(AcademicUnit.LetterAppointments))]
    public virtual AcademicUnit AcademicUnit { get; set; }

    [ForeignKey(nameof(LetterId))]
    [InverseProperty(nameof(Letter.LetterAppointments))]
    public virtual Letter Letter { get; set; }
}
