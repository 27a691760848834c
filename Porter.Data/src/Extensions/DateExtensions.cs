/*
 * Works with academic years that begin on 1 July: a date's fall of year is its calendar year from
 * July on and the previous year from January to June. The other helpers build on that number,
 * formatting it as a label such as "2023-24", comparing dates by it, or reading it back out of
 * such a label. Nullable overloads turn null into null, an empty string or false, and otherwise
 * delegate to the non-nullable versions. The remaining methods format dates with fixed month-first
 * patterns or drop the time part.
 */
using System;
using System.Text.RegularExpressions;

namespace Porter.Data.Extensions
{
    public static class DateExtensions
    {
        public static readonly RegexOptions rxOpts = RegexOptions.IgnoreCase | RegexOptions.Compiled;
        /// <summary>
        /// Not anchored, so IsMatch succeeds if four digits, a hyphen and two digits appear
        /// anywhere in the text.
        /// </summary>
        public static readonly Regex rxAcademicYear = new Regex(@"\d{4}\-\d{2}", rxOpts);

        private static readonly string _dateFormat = "MM/dd/yyyy";
        private static readonly string _dateTimeFormat = "MM/dd/yyyy hh:mm:ss";


        /// <summary>
        /// Example: 2023-07-01 gives 2023, and 2024-06-30 also gives 2023, because June falls
        /// before the July cutoff.
        /// </summary>
        public static int GetFallOfYear(this DateTime date)
        {
            if (date.Month >= 7) return date.Year;
            return date.Year - 1;
        }

        public static int? GetFallOfYear(this DateTime? date)
        {
            if (!date.HasValue) return null;
            return date.Value.GetFallOfYear();
        }

        public static int GetFallOfYear(this DateOnly date)
        {
            // Converts at midnight; only the year and month matter for the result.
            return date.ToDateTime(new TimeOnly(0, 0, 0)).GetFallOfYear();
        }

        public static int? GetFallOfYear(this DateOnly? date)
        {
            if (!date.HasValue) return null;
            return date.Value.GetFallOfYear();
        }

        public static int? GetFallOfYear(this string academicYear)
        {
            // Regex.IsMatch throws ArgumentNullException on a null string. On a match the first
            // four characters are parsed, so "2023-24" gives 2023.
            if (!rxAcademicYear.IsMatch(academicYear)) return null;
            return int.Parse(academicYear.Substring(0, 4));
        }

        public static string GetInitiationYear(this DateTime date)
        {
            int year = date.GetFallOfYear();
            // Example: 2024-03-15 has fall year 2023, and Substring(2) drops the century from
            // 2024, giving "2023-24".
            return String.Format("{0}-{1}", year, (year + 1).ToString().Substring(2));
        }

        public static string GetAcademicYear(this int fallOfYear)
        {
            // Years at or below 1900 are treated as unset and give an empty string. This also
            // keeps Substring(2, 2) from running on a short string such as "1" (for year 0), where
            // it would throw.
            if (fallOfYear <= 1900) return string.Empty;
            return fallOfYear.ToString() + "-" + (fallOfYear + 1).ToString().Substring(2, 2);
        }

        public static string GetAcademicYear(this int? fallOfYear)
        {
            // Null gives null here, unlike the non-nullable overload, which gives an empty string
            // for an out-of-range year.
            if (fallOfYear.HasValue == false) return null;
            return fallOfYear.Value.GetAcademicYear();
        }

        public static string GetAcademicYear(this DateTime? date)
        {
            if (!date.HasValue) return null;
            return date.Value.GetFallOfYear().GetAcademicYear();
        }

        public static DateTime? GetDateOnly(this DateTime? date)
        {
            return date.HasValue ? date.Value.GetDateOnly() : null;
        }

        public static DateTime GetDateOnly(this DateTime date)
        {
            // The result is at midnight, and its Kind is Unspecified whatever the input's Kind
            // was.
            return new DateTime(date.Year, date.Month, date.Day);
        }

        public static string GetDateDisplay(this DateOnly? date, string formatString = null)
        {
            if (!date.HasValue) return String.Empty;
            return date.Value.ToString(formatString ?? _dateFormat);
        }

        public static string GetDateDisplay(this DateOnly date, string formatString = null)
        {
            return date.ToString(formatString ?? _dateFormat);
        }

        public static string GetDateDisplay(this DateTime? date, string formatString = null)
        {
            if (!date.HasValue) return "";
            return date.Value.ToString(formatString ?? _dateFormat);
        }

        public static string GetDateDisplay(this DateTime date, string formatString = null)
        {
            return date.ToString(formatString ?? _dateFormat);
        }

        public static string GetDateAndTimeDisplay(this DateTime date)
        {
            return date.ToString(_dateTimeFormat);
        }

        public static bool IsWithinXYearsOf(this DateTime firstDate, int numOfYears, DateTime secondDate)
        {
            // Both bounds are strict. Example: a firstDate of 2020-05-01 with 2 years is true only
            // for secondDate after 2018-05-01 and before 2022-05-01, so the end dates themselves
            // give false.
            return (firstDate.AddYears(numOfYears * -1) < secondDate && firstDate.AddYears(numOfYears) > secondDate);
        }

        public static string GetTimelineValue(this DateTime? date)
        {
            if(!date.HasValue)
            {
                return "";
            }

            return GetTimelineValue(date.Value);
        }

        public static string GetTimelineValue(this DateTime date)
        {
            // A January to June date gives the full label of the year that began the previous
            // fall, e.g. 2024-03-01 gives "2023-24". A date from July on gives only its calendar
            // year, e.g. "2024".
            if (date.Month < 7)
            {
                return DateExtensions.GetAcademicYear(date.AddYears(-1).Year);
            }
            return date.Year.ToString();
        }

        public static bool IsInSameAcademicYear(this DateTime date, DateTime otherDate)
        {
            // Example: 2023-09-01 and 2024-06-30 both have fall year 2023, so they match, while
            // 2024-07-01 does not.
            return (date.GetFallOfYear() == otherDate.GetFallOfYear());
        }

        public static bool IsInSameAcademicYear(this DateTime date, DateTime? otherDate)
        {
            // A missing date never counts as the same year.
            if (otherDate.HasValue == false)
            {
                return false;
            }

            return IsInSameAcademicYear(date, otherDate.Value);
        }

        public static bool IsInSameAcademicYear(this DateTime? date, DateTime otherDate)
        {
            if (date.HasValue == false)
            {
                return false;
            }

            return IsInSameAcademicYear(date.Value, otherDate);
        }

        public static bool IsInFallOfYear(this DateTime date, int fallOfYear)
        {
            // Compares the date's fall year, so 2024-02-10 is in fall of year 2023.
            return (date.GetFallOfYear() == fallOfYear);
        }

        public static bool IsInFallOfYear(this DateTime? date, int fallOfYear)
        {
            if (!date.HasValue)
            {
                return false;
            }

            return IsInFallOfYear(date.Value, fallOfYear);
        }
    }
}
