/*
 * Base for the search create and detail pages, and it inherits from Referrable. It holds the
 * drop-down choices for departments, levels, statuses, years, west campus institutes and committee
 * roles. It also holds a template URL, the search id, the counts of accepted and declined offers,
 * and the SearchData form.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;
using Porter.Data.Services;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Searches
{
    public class SearchViewModel : Referrable
    {
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> Levels { get; set; }
        public IEnumerable<SelectListItem> SearchStatuses { get; set; }
        public IEnumerable<SelectListItem> AcademicYears { get; set; }
        public IEnumerable<SelectListItem> WestCampusInstitutes { get; set; }
        public IEnumerable<SelectListItem> SearchCommitteeRoles { get; set; }

        public string InterfolioTemplateUrl { get; set; }
        public int SearchId { get; set; }
        public int NumOffersAccepted { get; set; }
        public int NumOffersDeclined { get; set; }
        /// <summary>
        /// Form is not set here. SearchCreateViewModel assigns a new SearchData, while other
        /// subclasses and callers assign their own.
        /// </summary>
        public SearchData Form { get; set; }

    }

}
