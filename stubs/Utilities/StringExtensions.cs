// Part of the stand-in for the platform: string helpers of PELTELOR.ElreVia.Utilities (a format with the
// invariant culture, as generated IEC code needs it).
using System.Globalization;

namespace PELTELOR.ElreVia.Utilities
{
    public static class StringExtensions
    {
        public static string InvariantFormat(this string stFormat, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, stFormat, args);
        }
    }
}
