/*
 * Converts IO-Link variable values between decoded objects and the strings the editor shows and
 * accepts. getStringFromObject chooses by the value's runtime type and applies the reference's
 * Gradient, Offset and display format. getObjectFromString chooses by the variable's declared
 * datatype and reverses this: it strips the b and h suffixes and divides out the scaling. The
 * binary helpers turn bit strings into hex one nibble at a time, so the standard hex parser does
 * the final conversion. An unsupported type throws a plain Exception in either direction.
 */
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    static class ValueConverter
    {
        /// <summary>
        /// Bin and Hex show the raw value with a b or h suffix and ignore scaling. DecX and Dec
        /// show value * Gradient + Offset; for example, value 123 with Gradient 0.1 and Offset 0
        /// shows "12.3".
        /// </summary>
        private static string getStringFromLong(long value, UIVariableRefT variableRef)
        {
            string result = "";
            decimal scaledVal = (decimal)value * variableRef.Gradient + variableRef.Offset;
            switch (variableRef.DisplayFormat)
            {
                case TDisplayFormat.Bin:
                    // For a negative value, Convert.ToString returns the full 64-bit
                    // two's-complement pattern, in both base 2 and base 16.
                    result += Convert.ToString(value, 2) + "b";
                    break;
                case TDisplayFormat.Hex:
                    result += Convert.ToString(value, 16).ToUpper() + "h";
                    break;
                case TDisplayFormat.DecX:
                    // The format gets one zero per digit after the comma: with 2 digits it is
                    // "#.00", which turns 0.5 into ".50". With 0 digits the format is "#.", which
                    // turns 0 into an empty string, hence the fallback to "0".
                    string format = "#.".PadRight(2 + variableRef.DigitsAfterComma, '0');
                    result = scaledVal.ToString(format);
                    if (result == "") result = "0";
                    break;
                case TDisplayFormat.Default:
                case TDisplayFormat.Dec:
                    // G8 keeps at most eight significant digits and switches to exponent notation
                    // for larger magnitudes, so 123456789 shows as 1.2345679E+08.
                    result = scaledVal.ToString("G8");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Works like getStringFromLong for unsigned values, except that Bin uses
        /// ulongToBinaryString and Hex uses the X format, which is already uppercase.
        /// </summary>
        private static string getStringFromULong(ulong value, UIVariableRefT variableRef)
        {
            string result = "";
            decimal scaledVal = (decimal)value * variableRef.Gradient + variableRef.Offset;
            switch (variableRef.DisplayFormat)
            {
                case TDisplayFormat.Bin:
                    result = ulongToBinaryString(value) + "b";
                    break;
                case TDisplayFormat.Hex:
                    result = value.ToString("X") + "h";
                    break;
                case TDisplayFormat.DecX:
                    string format = "#.".PadRight(2 + variableRef.DigitsAfterComma, '0');
                    result = scaledVal.ToString(format);
                    if (result == "") result = "0";
                    break;
                case TDisplayFormat.Default:
                case TDisplayFormat.Dec:
                    result = scaledVal.ToString("G8");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Scaling is done in double arithmetic. There are no Bin or Hex cases here, so those
        /// formats produce an empty string for floats.
        /// </summary>
        private static string getStringFromFloat(float value, UIVariableRefT variableRef)
        {
            string result = "";
            double scaledVal = (double)value * (double)variableRef.Gradient + (double)variableRef.Offset;
            switch (variableRef.DisplayFormat)
            {
                case TDisplayFormat.DecX:
                    string format = "#.".PadRight(2 + variableRef.DigitsAfterComma, '0');
                    result = scaledVal.ToString(format);
                    if (result == "") result = "0";
                    break;
                case TDisplayFormat.Default:
                case TDisplayFormat.Dec:
                    result = scaledVal.ToString("G8");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Produces comma-separated, 0x-prefixed, two-digit uppercase hex: {10, 255} becomes
        /// "0x0A,0xFF", and an empty array gives an empty string. getByteArrayFromString reads this
        /// form back.
        /// </summary>
        private static string getStringFromByteArray(byte[] value, UIVariableRefT variableRef, IODDTools ioddTools)
        {
            string result = "";
            foreach (byte b in value)
            {
                if (result != "") result += ",";
                result += "0x";
                result += String.Format("{0:X2}", b);
            }
            return result;
        }

        private static string getStringFromDateTime(DateTime value, UIVariableRefT variableRef)
        {
            return value.ToString();
        }

        /// <summary>
        /// TimeSpan.ToString uses the invariant constant format, such as 01:30:00, which
        /// getTimeSpanFromString accepts back through its colon branch.
        /// </summary>
        private static string getStringFromTimeSpan(TimeSpan value, UIVariableRefT variableRef)
        {
            return value.ToString();
        }

        public static string getStringFromObject(object value, UIVariableRefT variableRef, IODDTools ioddTools)
        {
            // A null value yields an empty string, and a string passes through unchanged; any
            // other type not listed throws.
            if (value == null)
                return "";
            if (value is long)
                return getStringFromLong((long)value, variableRef);
            if (value is UInt64)
                return getStringFromULong((ulong)value, variableRef);
            if (value is float)
                return getStringFromFloat((float)value, variableRef);
            if (value is string)
                return (string)value;
            if (value is byte[])
                return getStringFromByteArray((byte[])value, variableRef, ioddTools);
            if (value is DateTime)
                return getStringFromDateTime((DateTime)value, variableRef);
            if (value is TimeSpan)
                return getStringFromTimeSpan((TimeSpan)value, variableRef);

            throw new Exception("ValueConverter: Unexpected datatype" + value.GetType().ToString());
        }

        /// <summary>
        /// Every lowercase h, and outside Hex display every lowercase b, is removed, which strips the suffixes added on output; "true"
        /// and "false" become 1 and 0 for BooleanT.
        /// </summary>
        private static ulong getULongFromString(string value, UIVariableRefT variableRef)
        {
            if (variableRef.DisplayFormat != TDisplayFormat.Hex)
                value = value.Replace("b", "");
            value = value.Replace("h", "");
            value = value.Replace("true", "1");
            value = value.Replace("false", "0");
            ulong result;
            // In a decimal format, a scaled value is parsed, unscaled and rounded: Gradient 0.1,
            // Offset 0 and input 12.3 give 123. Math.Round rounds half to even, so an unscaled 2.5
            // becomes 2.
            if (variableRef.IsScaled && variableRef.DisplayFormat != TDisplayFormat.Bin && variableRef.DisplayFormat != TDisplayFormat.Hex)
            {
                decimal dVal = decimal.Parse(value);
                decimal unscaledVal = (dVal - variableRef.Offset) / variableRef.Gradient;
                if (unscaledVal < 0) throw new OverflowException();
                if (unscaledVal > UInt64.MaxValue) throw new OverflowException();
                result = (UInt64)Math.Round(unscaledVal);
                
            }
            else
            {
                switch (variableRef.DisplayFormat)
                {
                    case TDisplayFormat.Hex:
                        result = UInt64.Parse(value, System.Globalization.NumberStyles.HexNumber);
                        break;
                    case TDisplayFormat.Bin:
                        result = binaryStringToUlong(value);
                        break;
                    default:
                        // Unscaled input accepts any number style. The decimal-to-ulong cast drops
                        // a fractional part and throws OverflowException when the result is out of
                        // range, for example for -1.
                        result = (UInt64)decimal.Parse(value, System.Globalization.NumberStyles.Any);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors getULongFromString for signed values, but without the true/false mapping. In the
        /// scaled path, values at or beyond either Int64 limit throw OverflowException.
        /// </summary>
        private static long getLongFromString(string value, UIVariableRefT variableRef)
        {
            if (variableRef.DisplayFormat != TDisplayFormat.Hex)
                value = value.Replace("b", "");
            value = value.Replace("h", "");
            long result;
            if (variableRef.IsScaled && variableRef.DisplayFormat != TDisplayFormat.Bin && variableRef.DisplayFormat != TDisplayFormat.Hex)
            {
                decimal dVal = decimal.Parse(value);
                decimal unscaledVal = (dVal - variableRef.Offset) / variableRef.Gradient;
                if (unscaledVal <= Int64.MinValue) throw new OverflowException();
                if (unscaledVal >= Int64.MaxValue) throw new OverflowException();
                result = (Int64)Math.Round(unscaledVal);
            }
            else
            {
                switch (variableRef.DisplayFormat)
                {
                    case TDisplayFormat.Hex:
                        // Sixteen hex digits with the top bit set, such as FFFFFFFFFFFFFFFF, parse
                        // as the negative two's-complement value (here -1). This matches what
                        // getStringFromLong outputs for negative numbers.
                        result = Int64.Parse(value, System.Globalization.NumberStyles.HexNumber);
                        break;
                    case TDisplayFormat.Bin:
                        result = binaryStringToLong(value);
                        break;
                    default:
                        result = (Int64)decimal.Parse(value, System.Globalization.NumberStyles.Any);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Always divides out Gradient and Offset, whatever IsScaled and the display format are.
        /// The result is checked against the float range before the narrowing cast.
        /// </summary>
        private static float getFloatFromString(string value, UIVariableRefT variableRef)
        {
            double dVal = double.Parse(value);
            double unscaledVal = (dVal - (double)variableRef.Offset) / (double)variableRef.Gradient;
            if (unscaledVal > Single.MaxValue)
                throw new OverflowException();
            if (unscaledVal < Single.MinValue)
                throw new OverflowException();
            return (float)unscaledVal;
        }

        private static byte[] getByteArrayFromString(string value, UIVariableRefT variableRef)
        {
            // Splitting on both "0x" and "," and dropping empty pieces makes "0x0A,0xFF" give {10,
            // 255}. "0A,FF" without prefixes reads the same way.
            string[] items = value.Split(new string[] { "0x", "," }, StringSplitOptions.RemoveEmptyEntries);
            byte[] result = new byte[items.Length];
            int index = 0;
            foreach (string item in items)
            {
                result[index] = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                index++;
            }
            return result;
        }

        private static DateTime getDateTimeFromString(string value, UIVariableRefT variableRef)
        {
            DateTime result = DateTime.Parse(value);
            return result;
        }

        private static TimeSpan getTimeSpanFromString(string value, UIVariableRefT variableRef)
        {
            // Text containing a colon is parsed as a time span in the invariant culture. Otherwise
            // the sign, PT and S markers are removed and the rest is read as seconds with a dot
            // separator, so "-PT2.5S" becomes minus 2.5 seconds.
            if (value.Contains(":"))
                return TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            string[] items = value.Split(new string[] { "+", "-", "PT", "S" }, StringSplitOptions.RemoveEmptyEntries);
            System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
            format.NumberDecimalSeparator = ".";
            double seconds = double.Parse(items[0], format);
            TimeSpan result = TimeSpan.FromSeconds(seconds);
            if (value.StartsWith("-"))
                result = result.Negate();
            return result;
        }

        /// <summary>
        /// Chooses by the variable's declared datatype, not by what the string looks like. BooleanT
        /// shares the unsigned path, so "true" and "false" come back as ulong 1 and 0.
        /// </summary>
        public static object getObjectFromString(string value, UIVariableRefT variableRef, VariableInstance variableInst)
        {
            if (variableInst.Datatype is IntegerT)
                return getLongFromString(value, variableRef);
            if (variableInst.Datatype is UIntegerT)
                return getULongFromString(value, variableRef);
            if (variableInst.Datatype is Float32T)
                return getFloatFromString(value, variableRef);
            if (variableInst.Datatype is BooleanT)
                return getULongFromString(value, variableRef);
            if (variableInst.Datatype is OctetStringT)
                return getByteArrayFromString(value, variableRef);
            if (variableInst.Datatype is StringT)
                return value;
            if (variableInst.Datatype is TimeT)
                return getDateTimeFromString(value, variableRef);
            if (variableInst.Datatype is TimeSpanT)
                return getTimeSpanFromString(value, variableRef);
            throw new Exception("ValueConverter: Unexpected datatype: " + variableInst.Datatype.GetType().ToString());
        }

        /// <summary>
        /// Inserts bits at the front, starting from the least significant end, so 5 becomes "101"
        /// with no leading zeros. The do-while makes 0 give "0" rather than an empty string, and
        /// minLength only sets the builder's capacity.
        /// </summary>
        private static string ulongToBinaryString(ulong value)
        {
            int minLength = 64;
            StringBuilder result=new StringBuilder(minLength);
            do
            {
                result.Insert(0, value & 1);
                value >>= 1;
            } while (value != 0);
            return result.ToString();
        }

        /// <summary>
        /// Pads to 64 digits and converts each group of four into one hex digit, so "101" becomes
        /// 0000000000000005, which is 5. Input longer than 64 digits, or containing any character
        /// other than 0 and 1, throws FormatException.
        /// </summary>
        private static ulong binaryStringToUlong(string binary)
        {
            if (binary.Length > 64) throw new FormatException();
            binary = binary.PadLeft(64, '0');
            string hexString = "";
            for (int n = 0; n < 64; n += 4)
            {
                string binaryNibble = binary.Substring(n, 4);
                hexString += binaryToHex(binaryNibble);
            }

            return UInt64.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Same as binaryStringToUlong, except that a 64-digit string starting with 1 comes out
        /// negative through the signed hex parse.
        /// </summary>
        private static long binaryStringToLong(string binary)
        {
            if (binary.Length > 64) throw new FormatException();
            binary = binary.PadLeft(64, '0');
            string hexString = "";
            for (int n = 0; n < 64; n += 4)
            {
                string binaryNibble = binary.Substring(n, 4);
                hexString += binaryToHex(binaryNibble);
            }

            return Int64.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Accepts exactly four characters, each 0 or 1; any other input throws FormatException.
        /// </summary>
        private static string binaryToHex(string binary)
        {
            switch (binary)
            {
                case "0000": return "0";
                case "0001": return "1";
                case "0010": return "2";
                case "0011": return "3";
                case "0100": return "4";
                case "0101": return "5";
                case "0110": return "6";
                case "0111": return "7";
                case "1000": return "8";
                case "1001": return "9";
                case "1010": return "A";
                case "1011": return "B";
                case "1100": return "C";
                case "1101": return "D";
                case "1110": return "E";
                case "1111": return "F";
                default: throw new FormatException();
            }
        }

    }
}
