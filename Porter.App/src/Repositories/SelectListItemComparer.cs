using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Porter.App.Repositories
{
    /// <summary>
    /// Equality and hashing use only Value, so items with the same value but different Text count
    /// as duplicates, and a Distinct call keeps the first one seen. Two items with null Value are
    /// equal and both hash to zero, as does a null item.
    /// </summary>
    public class SelectListItemComparer : IEqualityComparer<SelectListItem>
    {
        // Items are equal if their values are equal.
        public bool Equals(SelectListItem a, SelectListItem b)
        {
            // Check whether the compared objects reference the same data.
            if (ReferenceEquals(a, b)) { return true; }

            // Check whether any of the compared objects is null.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;

            // Check whether the items' values are equal.
            return a.Value == b.Value;
        }

        // If Equals() returns true for a pair of objects, GetHashCode must return the same value for these objects.
        public int GetHashCode(SelectListItem item)
        {
            // Check whether the object is null
            if (ReferenceEquals(item, null)) return 0;

            // Get hash code for the Value field
            return item.Value == null ? 0 : item.Value.GetHashCode();
        }
    }
}
