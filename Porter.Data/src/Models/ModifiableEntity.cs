/*
 * Adds a modification time, stored as a datetime column, and a modifier name of up to 50
 * characters to entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class ModifiableEntity : Entity
    {
        [Column(TypeName = "datetime")]
        public DateTime? ModifiedOn { get; set; }

        [StringLength(50)]
        public string ModifiedBy { get; set; }
    }
}
