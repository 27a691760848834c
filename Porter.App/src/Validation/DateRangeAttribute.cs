/*
 * Validates a string property as a date range: blank input passes, and a lone dash is rejected
 * before the shared pattern check.
 */
using System.ComponentModel.DataAnnotations;

using Porter.Data.Models;

namespace Porter.App.Validation;

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class DateRangeAttribute : ValidationAttribute
{
    public DateRangeAttribute() : base("Enter a valid date range") { }

    public override bool IsValid(object? value)
    {
        // Non-string values also pass here, because the cast gives null.
        if (value == null || string.IsNullOrWhiteSpace(value as string))
        {
            return true;
        }

        if (value as string == "-") return false;

        return Constants.DateRangeRx.IsMatch(value as string);
    }
}
