/*
 * Orders nullable dates ascending with null last: null against a date returns 1, a date against
 * null returns -1, and two nulls or equal dates return 0.
 */
namespace Porter.App.Data;



public class Comparers
{

    public class LatestDateWithNulls : Comparer<DateTime?>
    {
        public override int Compare(DateTime? x, DateTime? y)
        {
            if (!x.HasValue && y.HasValue)
                return 1;
            if (x.HasValue && !y.HasValue)
                return -1;
            if (!x.HasValue && !y.HasValue || x.Value == y.Value)
                return 0;

            return x.Value.CompareTo(y.Value);
        }
    }

}
