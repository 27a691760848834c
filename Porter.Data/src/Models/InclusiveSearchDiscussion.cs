/*
 * Ties one date-only record to a person, paired with Person through PersonId by naming convention.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class InclusiveSearchDiscussion : Entity
{
    public int PersonId { get; set; }

    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public Person Person { get; set; }
}
