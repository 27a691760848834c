/*
 * Backs the candidate list page: Filters holds the criteria, three option lists feed its
 * dropdowns, and Candidates holds one row per result. Only Candidates is filled by the
 * constructor, so Filters and the option lists stay null until they are assigned.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;

namespace Porter.App.ViewModels.Persons
{
    public class CandidatesViewModel : Messageable
    {
        public CandidatesViewModel() 
        {
            Candidates = new List<Candidate>();
        }

        public CandidateFilters Filters { get; set; }
        public IEnumerable<SelectListItem> OfferStatuses { get; set; }
        public IEnumerable<SelectListItem> Divisions { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<Candidate> Candidates { get; set; }

        public class CandidateFilters : Filters
        {
            public string Name { get; set; }
            public List<string>? Divisions { get; set; }
            public List<int>? DepartmentIds { get; set; }
            public List<string>? OfferStatuses { get; set; }
            /// <summary>
            /// Nullable, so a blank search id binds as null.
            /// </summary>
            [Display(Name = "Fensania Search ID")]
            public int? FASSearchId { get; set; }
        }

        public class Candidate
        {
            /// <summary>
            /// PersonId is nullable while ApplicantId is not, so a row can stand for an applicant
            /// with no linked person; DepartmentIds may likewise be null.
            /// </summary>
            public int? PersonId { get; set; }
            public int ApplicantId { get; set; }
            public string PersonName { get; set; }
            public int? SearchId { get; set; }
            public int? FASSearchId { get; set; }
            public string SearchDepartment { get; set; }
            public List<int>? DepartmentIds { get; set; }
            public string FieldOfSpecialization { get; set; }
            public int? IFPositionId { get; set; }
            public string ApplicationStatus { get; set; }
            public string OfferStatus { get; set; }

        }
    }
}
