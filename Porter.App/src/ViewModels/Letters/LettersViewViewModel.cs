/*
 * Carries the letter data for the letter view page, without any dropdown options.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Letters
{
    public class LettersViewViewModel : Referrable
    {
        public LetterData Form { get; set; }
    }
}
