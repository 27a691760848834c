/*
 * Binds the search create and edit form. The annotated fields are validated during model binding.
 * The IF-prefixed and SDF fields, the offer counts and the remaining openings are plain fields
 * with no validation. Departments starts as an empty list and holds each academic unit in the
 * search, with IsPrimary marking one of them.
 */
using Porter.Data.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Porter.App.Validation;

namespace Porter.App.ViewModels.Searches
{
    public class SearchData
    {
        public int Id { get; set; }

        /// <summary>
        /// FASSearchId and FallOfYear are nullable, so an empty input stays null and fails Required
        /// instead of binding as 0.
        /// </summary>
        [Required]
        [Display(Name = "Fensania Search ID")]
        public int? FASSearchId { get; set; }


        [Required]
        [Display(Name = "Year")]
        public int? FallOfYear { get; set; }
        public DateTime? DateAdvertised { get; set; }

        /// <summary>
        /// A required text field of at most 250 characters. An empty or whitespace-only value fails
        /// Required.
        /// </summary>
        [Required]
        [StringLength(250)]
        [Display(Name = "Field of Specialization")]
        public string FieldOfSpecialization { get; set; }

        [Required]
        [Display(Name = "Search Status")]
        public string SearchStatus { get; set; }

        /// <summary>
        /// Level and SearchStatus are required strings, so an empty or missing value fails
        /// validation.
        /// </summary>
        [Required]
        public string Level { get; set; }

        public bool IsJointSearch { get; set; }
        public bool IsTargetedAppt { get; set; }
        public bool IsOverofferingAllowed { get; set; }
        public bool IsWestCampus { get; set; }
        public int? NumOpenings { get; set; }

        /// <summary>
        /// Holds at most 250 characters and is optional. No attribute here ties it to IsWestCampus.
        /// </summary>
        [StringLength(250)]
        public string WestCampusInstitute { get; set; }

        public bool IsSDFNeeded { get; set; }
        public int? IFPositionId { get; set; }
        public string IFPositionName { get; set; }
        public string IFPositionUrl { get; set; }
        public string IFAcademicUnit { get; set; }
        public DateTime? IFOpenDate { get; set; }
        public DateTime? IFCloseDate { get; set; }
        public string IFCurrentStatus { get; set; }
        public string IFSelectedApplicant { get; set; }
        public string IFOpenStatus { get; set; }
        public int? IFNumApplicants { get; set; }
        public string SDFID { get; set; }
        public string ResourceBase { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumOffersOut { get; set; }
        public int? NumOpeningsRemain { get; set; }

        /// <summary>
        /// When given, Project must be between 0 and 999999 inclusive. Null passes, since Range
        /// does not check null values.
        /// </summary>
        [Range(0, 999999)]
        public int? Project { get; set; }
        public string Notes { get; set; }

        public List<SearchDepartment> Departments { get; set; }

        /// <summary>
        /// Starts Departments empty, so a new form can add units and a view can loop over it
        /// without null checks.
        /// </summary>
        public SearchData()
        {
            Departments = new List<SearchDepartment>();
        }

        public class SearchDepartment
        {
            public int AcademicUnitId { get; set; }
            public string DepartmentName { get; set; }
            public bool IsPrimary { get; set; }
        }
    }


}
