/*
 * A property attribute that accepts a date only when it falls inside an inclusive range, which
 * defaults to 1900-01-01 through 2199-12-31.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.App.Validation
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RealDateAttribute : ValidationAttribute
    {
        /// <summary>
        /// These defaults apply to the parameterless and message-only constructors; only the
        /// two-date constructor replaces them.
        /// </summary>
        private readonly DateTime _minDate = new DateTime(1900, 1, 1);
        private readonly DateTime _maxDate = new DateTime(2199, 12, 31);

        public RealDateAttribute() : base("Date value must be between 01/01/1900 and 12/31/2199.")
        {
        }

        public RealDateAttribute(string errorMessage) : base(errorMessage)
        {
        }

        public RealDateAttribute(DateTime minDate, DateTime maxDate)
        {
            this._minDate = minDate;
            this._maxDate = maxDate;

            // The message is built from the given bounds, so it shows them as dates such as
            // 01/01/2000.
            this.ErrorMessage = string.Format("Date value must be between {0} and {1}",
                                              minDate.ToString("MM/dd/yyyy"),
                                              maxDate.ToString("MM/dd/yyyy"));
        }

        /// <summary>
        /// Null passes, and so does any value that is not a DateTime, because the as cast turns it
        /// into null. Whole DateTime values are compared, so 2199-12-31 at 10:00 is above the
        /// midnight bound and fails.
        /// </summary>
        public override bool IsValid(object? value)
        {
            if (value == null) return true;
            var val = value as DateTime?;

            return val == null || (val.Value >= _minDate && val.Value <= _maxDate);
        }

    }
}
