/*
 * Holds a contact export request: a required as-of date and school, plus the school choices for a
 * drop-down list. The date is nullable, so an empty field stays null and fails Required.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Reports
{
    public class AURolesContactExportViewModel
    {
        [Required]
        public DateTime? AsOfDate { get; set; }
        [Required]
        public string School { get; set; }
        public IEnumerable<SelectListItem> Schools { get; set; }
    }
}
