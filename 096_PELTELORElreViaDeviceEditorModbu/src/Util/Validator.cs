/*
 * Static input checks return true or false and pass back a message, which is empty on success and
 * a text from Res on failure. CheckIp only checks for a non-null four-byte array. CheckASCII
 * compares the text with its ASCII round trip. The CheckNumber overloads accept null or empty text
 * and otherwise parse through ConvertIEC, and the second overload also enforces inclusive bounds.
 */
using System;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util
{
    internal class Validator
    {
        public static bool CheckIp(byte[] ipBytes, out string message)
        {
            bool result = ipBytes != null && ipBytes.Length == 4;
            message = result ? string.Empty : Res.ErrorInvalidIP;
            return result;
        }

        public static bool CheckASCII(string text, out string message)
        {
            Encoding asciiEncoding = System.Text.Encoding.ASCII;
            Encoding unicodeEncoding = System.Text.Encoding.Unicode;

            // Characters outside ASCII are substituted during the conversion, so the rebuilt
            // string differs from the input. "Mäx" comes back changed and fails, while plain "Max"
            // matches and passes.
            byte[] unicodeBytes = unicodeEncoding.GetBytes(text);
            byte[] asciiBytes = Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes);
            char[] asciiChars = new char[asciiEncoding.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
            asciiEncoding.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
            string asciiString = new string(asciiChars);

            if (asciiString != text)
            {
                message = Res.ErrorInvalidCharacter;
                return false;
            }
            else
            {
                message = string.Empty;
                return true;
            }
        }

        public static bool CheckNumber<T>(string text, out string message)
            where T : IConvertible
        {
            // Null or empty text passes with an empty message, and only non-empty text is parsed.
            if (text != null && text.Length > 0)
            {
                T value;
                bool isOutOfRange;
                if (!ConvertIEC.TryParseNumeric<T>(text, out value, out isOutOfRange))
                {
                    // isOutOfRange separates a number that type T cannot hold from text that is
                    // not a number at all, and each case gets its own message.
                    if (isOutOfRange)
                    {
                        message = Res.ErrorValueOutOfRange;
                        return false;
                    }
                    else
                    {
                        message = Res.ErrorInvalidValue;
                        return false;
                    }
                }
                else
                {
                    message = string.Empty;
                    return true;
                }
            }
            else
            {
                message = string.Empty;
                return true;
            }
        }

        public static bool CheckNumber<T>(string text, out string message, T min, T max)
            where T : IConvertible, IComparable<T>
        {
            if (text != null && text.Length > 0)
            {
                T value;
                bool isOutOfRange;
                if (ConvertIEC.TryParseNumeric<T>(text, out value, out isOutOfRange))
                {
                    // Both bounds are inclusive. With min 1 and max 10, "10" passes because
                    // CompareTo(max) is 0, while "11" fails with a message naming 1 and 10.
                    if (value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0)
                    {
                        message = string.Empty;
                        return true;
                    }
                    else
                    {
                        message = string.Format(Res.ErrorValueNotInRange, min, max);
                        return false;
                    }
                }
                else
                { 
                    // Parse failures are reported before any bound is compared, so a value beyond
                    // what T can hold gets the out-of-range text and not the min/max message.
                    if(isOutOfRange)
                    {
                        message = Res.ErrorValueOutOfRange;
                        return false;
                    }
                    else
                    {
                        message = Res.ErrorInvalidValue;
                        return false;
                    }
                }
            }
            else
            {
                message = string.Empty;
                return true;
            }
        }
    }
}
