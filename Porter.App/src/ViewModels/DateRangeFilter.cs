using Microsoft.AspNetCore.Http;
using Porter.App.Validation;
using Porter.Data.Extensions;
using Porter.Data.Models;
using System;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

namespace Porter.App.ViewModels
{
    public class DateRangeFilter
    {
        /// <summary>
        /// When IsSingleDate is set to true, because a single date was provided,
        /// that single date is held in this property.
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// This property holds the value provided in the user's DateRange string,
        /// in the case of range values like "snd=2012-12-31&ead=2021-10-20" or "snd=04/02/2014"
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// When this property has been set to true via a constructor, 
        /// the EndDate property will have a null value, as will 
        /// the user's provided DateRange string do not specific an end date/time.
        /// </summary>
        public bool IsSingleDate { get; set; }

        /// <summary>
        /// This property should be used where the filter is going to indicate
        /// that the user has provided a date filter in their query
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !(StartDate is null && EndDate is null);
            }
        }

        public DateRangeFilter() { }
        /// <summary>
        /// This constructor accepts either a formatted DateRange string ("snd=2012-12-31&ead=2021-10-20" or
        /// "snd=10/24/2017&ead=2021-10-20"), or a user-provided formatted single date ("snd=2012-12-31" or 
        /// "snd=09/15/2024") for validation against rx DateRangeAttribute.DateRangeRx
        /// </summary>
        /// <param name="dateRangeString">formatted user-provided single- or double-date range filter</param>
        public DateRangeFilter(string dateRangeString)
        {
            var dateRangeAttr = new DateRangeAttribute();

            // Blank or invalid input leaves both dates null, so the filter stays inactive and
            // Matches accepts every non-null date.
            if (string.IsNullOrWhiteSpace(dateRangeString) || !dateRangeAttr.IsValid(dateRangeString))
            {
                return;
            }

            var match = Constants.DateRangeRx.Match(dateRangeString.Trim());

            // Single-Date view

            if (match.Groups["SingleDate"].Success)
            {
                // DateTime.Parse follows the current culture, so a slash date such as "04/02/2014"
                // is read in that culture's day and month order.
                StartDate = DateTime.Parse(match.Groups["SingleDate"].Value);
                IsSingleDate = true;

                return;
            }

            // Date-Range view

            IsSingleDate = false;

            // Either bound may be absent; a missing bound stays null and leaves that side of the
            // range open.
            if (match.Groups["StartDate"].Success)
            {
                StartDate = DateTime.Parse(match.Groups["StartDate"].Value);
            }

            if (match.Groups["EndDate"].Success)
            {
                EndDate = DateTime.Parse(match.Groups["EndDate"].Value);
            }
        }

        /// <summary>
        /// This method should match a record's generic as-is date-time value against 
        /// StartDate and/or EndDate filter properties to ensure the record falls within
        /// the provided date filter. This method if using overload Matches(DateTime?) will 
        /// strip off any time values associated with the passed in date parameter, and 
        /// and performs all data filtering comparisons with dates only.
        /// </summary>
        /// <param name="date">If null, will return false for matched</param>
        /// <returns>True, if record passes one or more DateRange filter property values. Else, false.</returns>
        public bool Matches(DateTime? date)
        {
            // This check comes before IsActive, so a record with no date never matches, even when
            // no filter is set.
            if (date is null) { return false; }

            if (!IsActive) return true;

            date = date.GetDateOnly();

            if (IsSingleDate)
            {
                // Nullable equality needs the exact same value, so a parsed date at midnight only
                // equals a record date also at midnight.
                return StartDate.Equals(date);
            }

            // EndDate is inclusive: with "ead=2021-10-20", a record dated 2021-10-20 passes and
            // 2021-10-21 fails.
            if (EndDate is not null && !(date <= EndDate))
            {
                return false;
            }

            return StartDate is null || date >= StartDate;
        }

        /// <summary>
        /// This method should match a record's date-only value against 
        /// StartDate and/or EndDate filter properties to ensure the record falls within
        /// the provided date filter.
        /// </summary>
        /// <param name="date">If null, will returned false for matched</param>
        /// <returns>True, if record passes one or more DateRange filter property values. Else, false.</returns>
        public bool Matches(DateOnly? date)
        {
            if (date is null) { return false; }

            if (!IsActive) return true;

            // Midnight lines the record up with the bounds, which are parsed from date-only text.
            var dateSansTime = date.Value.ToDateTime(new TimeOnly(0, 0, 0));

            if (IsSingleDate)
            {
                return StartDate.Equals(dateSansTime);
            }

            if (EndDate is not null && !(dateSansTime <= EndDate))
            {
                return false;
            }

            return StartDate is null || dateSansTime >= StartDate;
        }
    }
}
