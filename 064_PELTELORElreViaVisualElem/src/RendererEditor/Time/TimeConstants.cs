/*
 * Holds the conversion factors and unit suffixes shared by the time formatter, the parsed time
 * parts and the editor. Month and year are fixed at 30 and 365 days, so a month or a year here is
 * a plain multiple of days rather than a calendar span.
 */
namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
    internal sealed class TimeConstants
    {
        #region Constants
        /// <summary>
        /// This factor is used only to move between millisecond and microsecond resolution; every
        /// MILLISECONDS_PER_* value below is in milliseconds.
        /// </summary>
        internal const long MICROSECONDS_PER_MILLISECOND    = 1000;
        internal const long MILLISECONDS_PER_SECOND         = 1000;
        internal const long SECONDS_PER_MINUTE              = 60;
        internal const long MINUTES_PER_HOUR                = 60;
        internal const long HOURS_PER_DAY                   = 24;
        internal const long DAYS_PER_WEEK                   = 7;
        /// <summary>
        /// With a fixed 30-day month, MILLISECONDS_PER_MONTH is 86,400,000 × 30 = 2,592,000,000,
        /// which already exceeds the Int32 range, so long is required.
        /// </summary>
        internal const long DAYS_PER_MONTH                  = 30;
        internal const long DAYS_PER_YEAR                   = 365;

        internal const long MILLISECONDS_PER_MINUTE         = MILLISECONDS_PER_SECOND * SECONDS_PER_MINUTE;
        internal const long MILLISECONDS_PER_HOUR           = MILLISECONDS_PER_MINUTE * MINUTES_PER_HOUR;
        internal const long MILLISECONDS_PER_DAY            = MILLISECONDS_PER_HOUR * HOURS_PER_DAY;
        internal const long MILLISECONDS_PER_WEEK           = MILLISECONDS_PER_DAY * DAYS_PER_WEEK;
        internal const long MILLISECONDS_PER_MONTH          = MILLISECONDS_PER_DAY * DAYS_PER_MONTH;
        /// <summary>
        /// 365 × 86,400,000 gives 31,536,000,000 ms per year.
        /// </summary>
        internal const long MILLISECONDS_PER_YEAR           = MILLISECONDS_PER_DAY * DAYS_PER_YEAR;

        /// <summary>
        /// Accepted when parsing as an alternative spelling of the microsecond unit; the formatter
        /// only ever writes UNIT_MICROSECOND.
        /// </summary>
        internal const string UNIT_US                       = "us";      // microsecond (old notation)
        internal const string UNIT_MICROSECOND              = "µs";      // microsecond
        internal const string UNIT_MILLISECOND              = "ms";      // millisecond
        internal const string UNIT_SECOND                   = "s";       // second
        /// <summary>
        /// Minute "m" and month "M" differ only by case, and the lookups on these strings are
        /// case-sensitive.
        /// </summary>
        internal const string UNIT_MINUTE                   = "m";       // minute
        internal const string UNIT_HOUR                     = "h";       // hour
        internal const string UNIT_DAY                      = "d";       // day
        internal const string UNIT_WEEK                     = "w";       // week
        internal const string UNIT_MONTH                    = "M";       // month
        internal const string UNIT_YEAR                     = "y";       // year
        #endregion
    }
}
