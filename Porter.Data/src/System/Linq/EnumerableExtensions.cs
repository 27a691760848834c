/*
 * Adds one extension that treats null and empty sequences alike.
 */
using System.Collections.Generic;

namespace System.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A null source skips Any() and yields null, and null != true gives true.
        /// </summary>
        public static bool IsNullOrEmpty<TSource>(this IEnumerable<TSource>? source) => source?.Any() != true;
    }
}
