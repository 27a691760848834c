/*
 * Binds the retention add and edit form. The editable fields carry validation attributes that are
 * checked during model binding. The person, department, letters and competing institution fields
 * sit beside them with no attributes. MilestoneId, PersonId and IsSecondCheck render as hidden
 * inputs, so they post back with the form.
 */
using Microsoft.AspNetCore.Mvc;
using Porter.Data.Models;
using System;
using System.ComponentModel.DataAnnotations;
using Porter.App.Validation;

namespace Porter.App.ViewModels.Retentions
{
    public class RetentionData
    {
        [HiddenInput]
        public int? MilestoneId { get; set; }
        [HiddenInput]
        public int? PersonId { get; set; }
        public string PersonName { get; set; }
        public string DepartmentDisplay { get; set; }
        public bool HasLetters { get; set; }
        public int? CompetingInstitutionId { get; set; }
        public string CompetingInstitutionName { get; set; }
        public string CompetingInstitutionOther { get; set; }
        [HiddenInput]
        public bool IsSecondCheck { get; set; }

        [Required]
        public int Id { get; set; }
        /// <summary>
        /// Both dates are nullable, so an empty input stays null and fails Required. A date that is
        /// given must also pass the RealDate check from Porter.App.Validation.
        /// </summary>
        [Required]
        [RealDate]
        public Nullable<DateTime> InitiationDate { get; set; }
        /// <summary>
        /// Status is required and holds at most 50 characters. ConfidenceDegree and Priority share
        /// the 50-character limit but may be left empty.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Status { get; set; }

        [Required]
        [RealDate]
        public Nullable<DateTime> StatusDate { get; set; }
        [StringLength(50)]
        public string ConfidenceDegree { get; set; }

        [StringLength(50)]
        public string Priority { get; set; }
        public string TermsOffered { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// The Milestone entity from Porter.Data.Models, carried alongside the flat fields above.
        /// </summary>
        public Milestone Milestone { get; set; }
    }
}
