/*
 * Maps one degree held by a person. PersonId is the foreign key behind Person, and Person.Degrees
 * is the other end. YearReceived is nullable, while SortOrder is a plain int that defaults to 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class Degree : ModifiableEntity
{
    public int PersonId { get; set; }

    [StringLength(250)]
    public string Name { get; set; }

    [StringLength(50)]
    public string DegreeCode { get; set; }

    [StringLength(500)]
    public string FieldOfStudy { get; set; }

    public int? YearReceived { get; set; }

    [StringLength(500)]
    public string SchoolName { get; set; }

    [StringLength(500)]
    public string SchoolLocation { get; set; }

    public int SortOrder { get; set; }

    [ForeignKey(nameof(PersonId))]
    [InverseProperty(nameof(Person.Degrees))]
    public virtual Person Person { get; set; }
}
