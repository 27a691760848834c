/*
 * Backs the candidate edit page: eight option lists feed the form's dropdowns, and Form carries
 * the candidate's fields. The outer constructor sets every option list to an empty list but leaves
 * Form null. Candidate's own constructor creates its Milestone with offer status Shortlisted.
 * Validation on Form runs through the data annotation attributes on each field.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Porter.App.ViewModels.Milestones;

namespace Porter.App.ViewModels.Persons
{
    public class CandidateViewModel : Referrable
    {
        public CandidateViewModel() 
        {
            OfferStatuses = new List<SelectListItem>();
            Departments = new List<SelectListItem>();
            DataSources = new List<SelectListItem>();
            States = new List<SelectListItem>();
            Degrees = new List<SelectListItem>();
            Disabilities = new List<SelectListItem>();
            VeteranStatuses = new List<SelectListItem>();
            Genders = new List<SelectListItem>();
        }

        public IEnumerable<SelectListItem> OfferStatuses { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> DataSources { get; set; }
        public IEnumerable<SelectListItem> States { get; set; }
        public IEnumerable<SelectListItem> Degrees { get; set; }
        public IEnumerable<SelectListItem> Disabilities { get; set; }
        public IEnumerable<SelectListItem> VeteranStatuses { get; set; }
        public IEnumerable<SelectListItem> Genders { get; set; }

        public Candidate Form { get; set; }

        public class Candidate
        {
            public Candidate()
            {
                // A new candidate starts with a milestone whose offer status is Shortlisted. This
                // is separate from the Required OfferStatus on Candidate itself, and nothing here
                // copies one to the other.
                Milestone = new MilestoneViewModel()
                {
                    OfferStatus = "Shortlisted"
                };
            }
            /// <summary>
            /// PersonId is nullable while ApplicantId and SearchId are plain ints, so a candidate
            /// can be bound without a linked person.
            /// </summary>
            public int? PersonId { get; set; }
            public int ApplicantId { get; set; }
            public int SearchId { get; set; }
            [Required, MaxLength(100)]
            public string FirstName { get; set; }
            [MaxLength(100)]
            public string MiddleName { get; set; }
            [Required, MaxLength(100)]
            public string LastName { get; set; }
            /// <summary>
            /// The pattern must match the whole value: some text, a comma, one whitespace
            /// character, then more text. 'Doe, Jane' passes, while 'Doe,Jane' and 'Jane Doe' fail.
            /// Empty input is left to Required.
            /// </summary>
            [Required, RegularExpression(@".+,\s.+", ErrorMessage = "Full Legal Name must be in the format: Last Name, First Name [Middle Name]"), MaxLength(200)]
            public string FullLegalName { get; set; }
            [Required]
            public string Source { get; set; }
            /// <summary>
            /// Email and Phone check format only; since neither is Required, a null value passes.
            /// </summary>
            [EmailAddress, MaxLength(100)]
            public string Email { get; set; }
            [MaxLength(250)]
            public string Address { get; set; }
            [MaxLength(250)]
            public string Address2 { get; set; }
            [MaxLength(50)]
            public string City { get; set; }
            public string State { get; set; }
            [MaxLength(10)]
            public string Zip { get; set; }
            [MaxLength(50)]
            public string Country { get; set; }
            [Phone, MaxLength(50)]
            public string Phone { get; set; }
            public string HighestDegree { get; set; }
            [MaxLength(100)]
            public string HighestDegreeSchool { get; set; }
            /// <summary>
            /// Range is inclusive, so 1900 and 2100 pass and 1899 fails. A null year skips the
            /// check because the field is optional.
            /// </summary>
            [Range(1900, 2100, ErrorMessage = "Highest Degree Year must be between 1900 and 2100.")]
            public int? HighestDegreeYear { get; set; }
            [MaxLength(50)]
            public string? Gender { get; set; }
            [MaxLength(100)]
            public string? Ethnicity { get; set; }
            [MaxLength(100)]
            public string? Race { get; set; }
            public string? Disability { get; set; }
            public string? VeteranStatus { get; set; }
            public bool IsTenuredAtBeforeInst { get; set; }
            [MaxLength(250)]
            public string? RankAtBeforeInst { get; set; }
            public int? AfterInstitutionId { get; set; }
            public string AfterInstitutionOther { get; set; }
            public string AfterInstitutionName { get; set; }

            public MilestoneViewModel Milestone { get; set; }

            /// <summary>
            /// Required, so a submitted form without an offer status fails even though Milestone
            /// already carries one.
            /// </summary>
            [Required]
            public string OfferStatus { get; set; }
            public string SearchDisplay { get; set; }
            public int? IFApplicantId { get; set; }
            public int? IFPositionId { get; set; }
            public string ApplicationStatus { get; set; }
            public string CompletenessLevel { get; set; }
            public decimal? AverageRating { get; set; }
        }

    }
}
