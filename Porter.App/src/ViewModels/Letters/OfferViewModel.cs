/*
 * Backs the page for one offer: Form holds the offer milestone with its letters, OfferStatuses
 * feeds the status dropdown, and Candidate can carry the linked candidate. The constructor fills
 * OfferStatuses and Form, and Milestone's constructor fills Letters, so a view can enumerate them
 * at once. Candidate stays null until it is assigned.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Validation;
using Porter.App.ViewModels.Persons;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Letters
{
    public class OfferViewModel : Referrable
    {
        public IEnumerable<SelectListItem> OfferStatuses { get; set; }

        public Milestone Form { get; set; }

        public CandidateViewModel Candidate { get; set; }


        public OfferViewModel()
        {
            OfferStatuses = new List<SelectListItem>();
            Form = new Milestone();
        }

        public class Milestone
        {
            public Milestone()
            {
                Letters = new List<Letter>();
            }

            public int Id { get; set; }
            /// <summary>
            /// PersonId is nullable so that Required fails with this message when no person is
            /// chosen; a non-nullable 0 would pass. SearchId below works the same way.
            /// </summary>
            [Required(ErrorMessage = "A valid Person is required")]
            public int? PersonId { get; set; }
            public int? CandidateId { get; set; }
            [Display(Name = "Person Name")]
            public string? PersonName { get; set; }
            [Required(ErrorMessage = "Please select a search")]
            public int? SearchId { get; set; }
            public string? SearchStatus { get; set; }
            public string SearchDisplay { get; set; }
            [Required, Display(Name = "Offer Status")]
            public string OfferStatus { get; set; }
            public string? InitiationYear { get; set; }
            public int? BeforeInstitutionId { get; set; }
            public string? BeforeInstitutionOther { get; set; }
            public string? BeforeInstitutionName { get; set; }
            public int? AfterInstitutionId { get; set; }
            public string? AfterInstitutionOther { get; set; }
            public string? AfterInstitutionName { get; set; }
            /// <summary>
            /// LetterCount is set on its own and is not computed from Letters, so the two can
            /// differ.
            /// </summary>
            public int LetterCount { get; set; }
            public string DepartmentDisplay { get; set; }
            public List<Letter> Letters { get; set; }
        }

        public class Letter
        {
            public int Id { get; set; }
            public string LetterType { get; set; }
            [RealDate]
            public DateTime? LetterDate { get; set; }
            public string LetterStatus { get; set; }
            [RealDate]
            public DateTime? ResponseDate { get; set; }
            /// <summary>
            /// Salary and ResearchFunds are nullable decimals, so a blank amount binds as null.
            /// </summary>
            public decimal? Salary { get; set; }
            public decimal? ResearchFunds { get; set; }
        }
    }
}
