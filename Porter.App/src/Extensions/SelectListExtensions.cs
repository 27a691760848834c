/*
 * Builds and merges option lists for Razor select inputs, and adds a current value to a list that
 * lacks it.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.Extensions
{
    public static class SelectListExtensions
    {

        /// <summary>
        /// Value and Text are both the item's ToString result, so the item type's ToString decides
        /// what is shown and posted.
        /// </summary>
        public static IEnumerable<SelectListItem> ToSelectListItems<TEntity>(this IEnumerable<TEntity> list)
        {
            var items = new List<SelectListItem>();
            foreach (var item in list)
            {
                items.Add(new SelectListItem()
                {
                    Value = item.ToString(),
                    Text = item.ToString()
                });
            }
            return items;
        }

        /// <summary>
        /// An empty currentValue returns items unchanged, and null items give a one-item list. An
        /// absent value is put first, shown as altText if given. Example: values A and B with
        /// current C gives C, A, B.
        /// </summary>
        public static IEnumerable<SelectListItem> UnionCurrentValue(this IEnumerable<SelectListItem> items, string currentValue, string? altText = null)
        {
            if (string.IsNullOrEmpty(currentValue))
            {
                return items;
            }

            var currentItem = new SelectListItem(altText ?? currentValue, currentValue);

            if (items == null)
            {
                return new List<SelectListItem> { currentItem };
            }

            if (!items.Any(i => i.Value == currentValue))
            {
                return items.Prepend(currentItem);
            }

            return items;
        }

        /// <summary>
        /// Items from otherItems whose Value already appears in items are dropped. Only the merged
        /// case is sorted by Text; the early returns keep their input order.
        /// </summary>
        public static IEnumerable<SelectListItem>? UnionSelectLists(this IEnumerable<SelectListItem> items, IEnumerable<SelectListItem> otherItems)
        {
            if (otherItems == null || !otherItems.Any())
            {
                return items;
            }
            if (items == null || !items.Any())
            {
                return otherItems;
            }

            var result = items.ToList();
            result.AddRange(otherItems.Where(i => !items.Any(n => i.Value == n.Value)));
            return result.OrderBy(x => x.Text);
        }

    }
}
