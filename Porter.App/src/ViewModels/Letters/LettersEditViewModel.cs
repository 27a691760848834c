/*
 * Backs the letter edit page: the option lists for its dropdowns sit beside Form, which carries
 * the letter data being edited.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Letters
{
    public class LettersEditViewModel : Messageable
    {

        /// <summary>
        /// No constructor fills these lists, so each stays null until the caller assigns it.
        /// </summary>
        public IEnumerable<SelectListItem> LetterStatuses { get; set; }
        public IEnumerable<SelectListItem> CoursesPerYearOptions { get; set; }
        public IEnumerable<SelectListItem> LetterFundingTypes { get; set; }
        public IEnumerable<SelectListItem> LetterFundingFrequencies { get; set; }
        public IEnumerable<SelectListItem> LetterApptRanks { get; set; }
        public IEnumerable<SelectListItem> LetterApptTypes { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> Signatories { get; set; }

        public LetterData Form { get; set; }
    }
}
