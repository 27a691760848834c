/*
 * Links one person to a letter in a required stakeholder role of at most 50 characters.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Letters
{
    public class LetterStakeholder : ActionableViewModel
    {

        public int Id { get; set; }

        public int LetterId { get; set; }

        public int PersonId { get; set; }

        public string PersonName { get; set; }

        [Required, StringLength(50)]
        public string StakeholderRole { get; set; }

        /// <summary>
        /// Data-layer person entity; nothing here keeps it in step with PersonId or PersonName.
        /// </summary>
        public virtual Person Person { get; set; }
    }
}
