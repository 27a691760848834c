/*
 * One funding line on a letter, with a required type and an optional amount, duration, frequency
 * and unit.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Letters
{
    public class LetterFunding : ActionableViewModel
    {
        public int Id { get; set; }
        public int LetterId { get; set; }
        [StringLength(50), Required]
        public string Type { get; set; }
        /// <summary>
        /// Amount and Duration are nullable, so a blank field binds to null and no value is
        /// demanded.
        /// </summary>
        public decimal? Amount { get; set; }
        public string? Description { get; set; }
        public decimal? Duration { get; set; }
        [StringLength(200)]
        public string Frequency { get; set; }
        [StringLength(50)]
        public string Unit { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
