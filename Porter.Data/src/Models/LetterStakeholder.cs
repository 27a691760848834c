/*
 * Links one person to one letter with a required role of up to 50 characters. The role is stored
 * as text, not as the numeric LetterStakeholderRole enum.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class LetterStakeholder : ModifiableEntity
{
    public int LetterId { get; set; }
    public int PersonId { get; set; }


    [Required, StringLength(50)]
    public string StakeholderRole { get; set; }

    [ForeignKey(nameof(LetterId))]
    [InverseProperty(nameof(Letter.LetterStakeholders))]
    public virtual Letter Letter { get; set; }

    [ForeignKey(nameof(PersonId))]
    [InverseProperty(nameof(Person.LetterStakeholders))]
    public virtual Person Person { get; set; }
}
