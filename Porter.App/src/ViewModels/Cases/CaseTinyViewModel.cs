/*
 * Carries the short case-creation form: a person picked from a list, that person's display name, a
 * case type and an optional search id.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Cases
{
    public class CaseTinyViewModel : CaseBaseViewModel
    {
        public TinyCase Form { get; set; }
        public CaseTinyViewModel()
        {
            Form = new TinyCase();
        }
        public class TinyCase
        {
            /// <summary>
            /// Nullable so a typed name that matches no listed person binds as null and fails with
            /// this message.
            /// </summary>
            [Required(ErrorMessage = "Please select a valid person from the options presented. If the person does not appear in the list, they must be added as a Candidate before the Case can be created.")]
            public int? PersonId { get; set; }
            [Required]
            public string PersonName { get; set; }
            [Required]
            public string CaseType { get; set; }
            public int? SearchId { get; set; }
        }

    }
}
