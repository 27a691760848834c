/*
 * One row of a shared lookup list, where Type groups the values and Name is the text. The sort
 * position, code and flag are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Lookups
{
    public class LookupValue
    {
        public int Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Type { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        public int? SortOrder { get; set; }

        [StringLength(50)]
        public string Code { get; set; }

        public bool? BitFlag { get; set; }
    }
}
