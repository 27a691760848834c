/*
 * Turns booleans into display text, either plain "Yes"/"No" or HTML icon markup using Font Awesome
 * check and times classes. Each nullable overload returns an empty string for null and otherwise
 * hands the value to its non-nullable twin, so the formatting rules live only in the bool
 * versions.
 */
using System;

namespace Porter.Data.Extensions
{
    public static class BooleanExtensions
    {
        public static string GetBooleanYesNoDisplay(this bool? value)
        {
            if (value.HasValue == false) { return String.Empty; }
            return value.Value.GetBooleanYesNoDisplay();
        }
        public static string GetBooleanYesNoDisplay(this bool value)
        {
            if (value == false) { return "No"; }
            return "Yes";
        }

        public static string GetBooleanCheckmarkDisplay(this bool? value, bool includeX = false)
        {
            if (value.HasValue == false) { return String.Empty; }
            return value.Value.GetBooleanCheckmarkDisplay(includeX);
        }
        public static string GetBooleanCheckmarkDisplay(this bool value, bool includeX = false)
        {
            if (value == false) {
                // When false, includeX picks between a non-breaking space (no visible mark, but
                // the cell is not left empty) and a red times icon.
                if(includeX == false)
                {
                    return "&nbsp;";
                } else
                {
                    return "<i class=\"fa fa-times text-danger\"></i>";
                }
            }
            return "<i class=\"fa fa-check text-success\"></i>";
        }
    }
}
