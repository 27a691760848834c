/*
 * Holds lookup-type choices, an area and type filter, the lookup values to list, and a flag that
 * marks the list as read-only.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Admin
{
    public class LookupValueIndexViewModel
    {
        /// <summary>
        /// There is no constructor, so Filters, LookupTypes and LookupValues are null until a
        /// caller assigns them.
        /// </summary>
        public LookupValueIndexViewModel.LookupFilters Filters { get; set; }
        public IEnumerable<SelectListItem> LookupTypes { get; set; }

        public IEnumerable<LookupValueIndexViewModel.LookupValue> LookupValues { get; set; }
        public bool IsReadOnly { get; set; }

        public class LookupFilters : Filters
        {
            public string? Area { get; set; }
            public string? Type { get; set; }
        }

        public class LookupValue
        {
            public int Id { get; set; }
            public string? Type { get; set; }
            public string? Name{ get; set; }
            /// <summary>
            /// SortOrder, BitFlag and Code are all optional and may be null.
            /// </summary>
            public int? SortOrder { get; set; }
            public bool? BitFlag{ get; set; }
            public string? Code { get; set; }
        }
    }
}
