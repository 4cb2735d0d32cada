using System;
using System.Globalization;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// A range of days, both ends included.
    /// </summary>
    public class DateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        /// <summary>
        /// The two dates, for example "2026-01-01 - 2026-01-31".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd} - {1:yyyy-MM-dd}", Start, End);
        }
    }
}
