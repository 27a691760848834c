/*
 * Backs the person search page: Filters carries the search terms and Rows holds the matching
 * people. Neither is set by a constructor.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;

namespace Porter.App.ViewModels.Persons
{
    public class PersonsViewModel
    {
        public PersonsFilters Filters { get; set; }
        public IEnumerable<PersonRow> Rows { get; set; }

        public class PersonsFilters : Filters
        {
            public string? PersonName { get; set; }
            public int? UPI { get; set; }
            public string? NetId { get; set; }

            /// <summary>
            /// True only when no search term is set. Whitespace counts as set because IsNullOrEmpty
            /// is used, and a UPI of 0 counts because only HasValue is tested. Members inherited
            /// from Filters are not consulted.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (!string.IsNullOrEmpty(PersonName)) return false;
                    if (!string.IsNullOrEmpty(NetId)) return false;
                    if (UPI.HasValue) return false;
                    return true;
                }
            }
        }

        public class PersonRow
        {
            public int Id { get; set; }
            public int? UPI { get; set; }
            public string NetId { get; set; }
            public string PersonName { get; set; }
            public string PrimaryWorkEmail { get; set; }
            public bool IsInWorkday { get; set; }
            public bool IsCurrent { get; set; }
            public int WDIFPositionId { get; set; }
            public Dictionary<int, string> Applicants { get; set; }
        }
    }
}
