/*
 * Pairs a person, through PersonId, with a Type string that has no Required or length attribute.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class LetterStakeholderLookup : Entity
{
    public int PersonId { get; set; }
    public string Type { get; set; }

    [ForeignKey(nameof(PersonId))]
    [InverseProperty(nameof(Person.LetterStakeholderLookups))]
    public virtual Person Person { get; set; }
}
