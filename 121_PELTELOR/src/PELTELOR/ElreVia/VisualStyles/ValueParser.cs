using System;
using System.Globalization;

namespace PELTELOR.ElreVia.VisualStyles
{
    /// <summary>
    /// Accepts decimal text or hex with a "0x" prefix (any case) or a "16#" prefix.
    /// </summary>
    internal static class ValueParser
    {
        private const string CHexPrefix = "0x";
        private const string IECHexPrefix = "16#";

        /// <summary>
        /// Parses a string that contains a value that fits in a DINT. The notation supports IEC style hex values (16# prefix) and C style hex values (0x prefix).
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <param name="iValue">The parsed value.</param>
        /// <returns>Success indicator.</returns>
        internal static bool ParseDInt(string value, out int iValue)
        {
            NumberStyles numberStyles;
            value = ExtractNumber(value, out numberStyles);
            // With HexNumber, the bit pattern is taken as is, so "16#FFFFFFFF" gives -1. Hex text
            // allows no sign, so "0x-1" fails.
            return int.TryParse(value, numberStyles, null, out iValue);
        }

        /// <summary>
        /// Parses a string that contains a value that fits in a UDINT. The notation supports IEC style hex values (16# prefix) and C style hex values (0x prefix).
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <param name="uiValue">The parsed value.</param>
        /// <returns>Success indicator.</returns>
        internal static bool ParseUDint(string value, out uint uiValue)
        {
            NumberStyles numberStyles;
            value = ExtractNumber(value, out numberStyles);
            // Decimal "-1" fails here because uint has no negative range.
            return uint.TryParse(value, numberStyles, null, out uiValue);
        }

        /// <summary>
        /// Parses a string to find out whether it is a number, and if so, extracts the number and tells the parses how is it notated.
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <param name="numberFormat"><see cref="NumberStyles.Integer"/>, if the value denotes a decimal value. <see cref="NumberStyles.HexNumber"/>, if it denotes a hex value.</param>
        /// <returns>The valid number part of the string. May be empty string.</returns>
        private static string ExtractNumber(string value, out NumberStyles numberFormat)
        {
            // A null value throws here. A bare prefix such as "0x" leaves an empty string, which
            // fails to parse.
            if (value.StartsWith(CHexPrefix, StringComparison.OrdinalIgnoreCase))
            {
                numberFormat = NumberStyles.HexNumber;
                return value.Substring(2);
            }
            else if (value.StartsWith(IECHexPrefix))
            {
                numberFormat = NumberStyles.HexNumber;
                // Substring minus "16#" prefix
                return value.Substring(3);
            }
            else
            {
                numberFormat = NumberStyles.Integer;
                return value;
            }
        }
    }
}
