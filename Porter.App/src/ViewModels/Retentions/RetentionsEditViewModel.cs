/*
 * Bundles the retention form with the drop-down choices for its status, confidence degree and
 * priority fields. It also carries the choices for the letter status, funding type and stakeholder
 * role fields that are shown with it.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Retentions
{
    public class RetentionsEditViewModel
    {
        public IEnumerable<SelectListItem> RetentionStatuses { get; set; }
        public IEnumerable<SelectListItem> ConfidenceDegrees { get; set; }
        public IEnumerable<SelectListItem> Priorities { get; set; }
        public IEnumerable<SelectListItem> LetterStatuses { get; set; }
        public IEnumerable<SelectListItem> LetterFundingTypes { get; set; }
        public IEnumerable<SelectListItem> LetterStakeholderRoles { get; set; }
        public RetentionData Form { get; set; }
    }
}
