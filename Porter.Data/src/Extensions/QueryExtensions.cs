/*
 * Adds query helpers: a Where that is applied only when a flag is set, and a person name search
 * that strips accents from the term and from several name fields before matching.
 */
using Porter.Data.Models;
using System.Linq.Expressions;

namespace Porter.Data.Extensions;

public static class QueryExtensions
{
   public static IQueryable<TSource> WhereIf<TSource>(
    this IQueryable<TSource> source,
    bool condition,
    Expression<Func<TSource, bool>> predicate)
   {
      // When condition is false the source is returned untouched, so callers can chain optional
      // filters.
      return (condition) ? source.Where(predicate) : source;
   }

   public static IQueryable<Person> MatchPersonName(this IQueryable<Person> source, string nameMatch)
   {
      // A null or empty term comes back unchanged from normalization, and the query is then
      // returned unfiltered.
      nameMatch = nameMatch.NormalizeUnicodeString();
      // A row matches when the term appears, ignoring case, in the legal name, the preferred first
      // or last name, or in "Last First Middle" with commas dropped from the term, so "Smith, Jo"
      // matches Smith Joan.
      return (string.IsNullOrEmpty(nameMatch)) ?
                  source :
                  source.Where(x => x.FullLegalName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase) ||
                                    x.PrefFirstName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase) ||
                                    x.PrefLastName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase) ||
                                    (x.PrefLastName.NormalizeUnicodeString() + " " + x.PrefFirstName.NormalizeUnicodeString() + " " + x.PrefMiddleName.NormalizeUnicodeString()).Contains(nameMatch.Replace(",", ""), StringComparison.OrdinalIgnoreCase));
   }
}
