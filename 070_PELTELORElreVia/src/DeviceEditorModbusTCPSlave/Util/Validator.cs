/*
 * Validates editor input and supplies the localized error texts. Res is a strongly typed resource
 * accessor that creates its ResourceManager on first use and reads each message with the Culture
 * override. Each Validator check returns true or false and sets message to an empty string on
 * success, or to a localized text on failure. Both CheckNumber overloads treat null or empty text
 * as valid and parse through TryParseNumeric, which separates values too large for T from text
 * that is not an integer.
 */
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.Util
{
    #region Localization

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    class Res
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Res()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created on first access from the embedded resource named after this class, then
                // reused for every lookup.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.Util.Res", typeof(Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null by default, in which case ResourceManager.GetString uses the current UI culture.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each message property does a fresh lookup by key, using the Culture override.
        /// </summary>
        internal static string ExceptionUnexpected
        {
            get
            {
                return ResourceManager.GetString("ExceptionUnexpected", resourceCulture);
            }
        }
        internal static string ErrorInvalidValue
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidValue", resourceCulture);
            }
        }
        internal static string ErrorValueOutOfRange
        {
            get
            {
                return ResourceManager.GetString("ErrorValueOutOfRange", resourceCulture);
            }
        }
        internal static string ErrorReservedName
        {
            get
            {
                return ResourceManager.GetString("ErrorReservedName", resourceCulture);
            }
        }
        internal static string ErrorUnresolvedDriverRef
        {
            get
            {
                return ResourceManager.GetString("ErrorUnresolvedDriverRef", resourceCulture);
            }
        }
        internal static string ErrorInvalidConfigData
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidConfigData", resourceCulture);
            }
        }
        internal static string ErrorInvalidCharacter
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidCharacter", resourceCulture);
            }
        }
        internal static string ErrorInvalidIP
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidIP", resourceCulture);
            }
        }
        internal static string ErrorValueNotInRange
        {
            get
            {
                return ResourceManager.GetString("ErrorValueNotInRange", resourceCulture);
            }
        }
    }

    #endregion

    class Validator
    {
        public static bool CheckIp(byte[] ipBytes, out string message)
        {

            // Checks only that there are exactly four bytes; any byte values are accepted.
            bool validator = (ipBytes != null && ipBytes.Length == 4);
            message = validator ? string.Empty: Res.ErrorInvalidIP;
            return validator;
        }

        /// <summary>
        /// Round-trips the text through ASCII. Encoding.ASCII replaces each character outside ASCII
        /// with '?', so the decoded string differs from the input whenever such a character is
        /// present. Example: Grüße comes back as Gr??e and fails, while a literal question mark
        /// passes.
        /// </summary>
        public static bool CheckASCII(string text, out string message)
        {
            Encoding enc = Encoding.ASCII;
            Encoding uni = Encoding.Unicode;

            byte[] uniBytes = uni.GetBytes(text);
            byte[] ascBytes = Encoding.Convert(uni, enc, uniBytes);

            char[] chars = new char[enc.GetCharCount(ascBytes, 0, ascBytes.Length)];
            enc.GetChars(ascBytes, 0, ascBytes.Length, chars, 0);
            string result = new string(chars);
            if (result != text)
            {
                message = Res.ErrorInvalidCharacter;
                return false;
            }

            message = string.Empty;
            return true;
        }


        public static bool CheckNumber<T>(string txt, out string message) where T : IConvertible
        {
            // Null or empty text skips parsing and counts as valid.
            if (txt != null && txt.Length > 0)
            {
                T myNumber;
                bool overflow;
                bool valid = TryParseNumeric<T>(txt, out myNumber, out overflow);
                if (valid == true)
                {
                    message = string.Empty;
                    return true;
                }
                else if (overflow == true)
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
            else //no string
            {
                message = string.Empty;
                return true;
            }
        }

        public static bool CheckNumber<T>(string txt, out string message, T min, T max) where T : IConvertible, IComparable<T>
        {
            if (txt != null && txt.Length > 0)
            {
                T myNumber;
                bool overflow;
                // Example for T = byte, min 1, max 10: 5 passes. 20 parses but fails the inclusive
                // range check, giving ErrorValueNotInRange formatted with 1 and 10. 300 overflows
                // byte and gives ErrorValueOutOfRange. abc gives ErrorInvalidValue.
                bool valid = TryParseNumeric<T>(txt, out myNumber, out overflow);
                if (valid == true)
                {
                    if ((myNumber.CompareTo(min) >= 0) && (myNumber.CompareTo(max) <= 0))
                    {
                        message = string.Empty;
                        return true;
                    }
                    else
                    {
                        message = String.Format(Res.ErrorValueNotInRange, min, max);
                        return false;
                    }
                }
                else if (overflow == true)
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
            else //no string
            {
                message = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Accepts only whole numbers readable as Int64, then narrows them to T. Text such as 1.5
        /// fails with overflow false.
        /// </summary>
        public static bool TryParseNumeric<T>(string txt, out T numericValue, out bool overflow) where T : IConvertible
        {
            /* try to parse from integer: */
            try
            {
                // Text beyond the Int64 range throws OverflowException inside the outer try and
                // reaches the general catch, so it is reported as invalid rather than as overflow.
                Int64 number = Convert.ToInt64(txt);
                IConvertible i = (IConvertible)number;
                try
                {
                    // Narrowing through IConvertible.ToType throws OverflowException when the
                    // number does not fit T, for example -1 for uint. That is the only path that
                    // reports overflow true.
                    numericValue = (T)i.ToType(typeof(T), null);
                    overflow = false;
                    return true;
                }
                catch (OverflowException)
                {
                    numericValue = default(T);
                    overflow = true;
                    return false;
                }
            }
            catch
            {
                numericValue = default(T);
                overflow = false;
                return false;
            }
        }
    }
}
