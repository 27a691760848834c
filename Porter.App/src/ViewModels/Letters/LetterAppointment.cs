/*
 * One appointment on a letter: its academic unit, rank and type, and who last changed it and when.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Letters
{
    public class LetterAppointment : ActionableViewModel
    {
        public int Id { get; set; }
        public int AcademicUnitId { get; set; }
        [StringLength(50)]
        public string Rank { get; set; }
        /// <summary>
        /// Unlike Rank, the type is Required, so a null or whitespace value fails; both are capped
        /// at 50 characters.
        /// </summary>
        [Required, StringLength(50)]
        public string ApptType { get; set; }
        public string AcademicUnitName { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
