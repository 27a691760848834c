/*
 * Supplies a nullable date comparer that puts nulls after every real value and orders real values
 * by DateTime.CompareTo, earliest first.
 */
namespace Porter.Data.Comparers;

public class DateComparers
{
   public class LatestDateWithNulls : System.Collections.Generic.Comparer<DateTime?>
   {
      public override int Compare(DateTime? x, DateTime? y)
      {
         // Null values appear last in the list
         if (!x.HasValue && y.HasValue)
         {
            return 1;
         }
         if (x.HasValue && !y.HasValue)
         {
            return -1;
         }
         // Two nulls compare equal to each other.
         if (!x.HasValue && !y.HasValue)
         {
            return 0;
         }
         if (x == y)
         {
            return 0;
         }
         return (x.Value.CompareTo(y.Value));
      }
   }

}
