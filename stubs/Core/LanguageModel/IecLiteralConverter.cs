// Part of the stand-in for the platform: the language model's converters between values and IEC
// 61131-3 literals (ILanguageModelManager.GetConverterFromIEC/GetConverterToIEC).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class IecLiteralConverter : IConverterFromIEC, IConverterToIEC, IConverterToIEC3, IConverterToIEC2
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const decimal NS_PER_MS = 1000000m;

        /// <summary>The type classes of the literal prefixes (TYPE#value).</summary>
        private static readonly Dictionary<string, TypeClass> PREFIX_CLASSES = new Dictionary<string, TypeClass>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", TypeClass.Bool }, { "SINT", TypeClass.SInt }, { "INT", TypeClass.Int }, { "DINT", TypeClass.DInt },
            { "LINT", TypeClass.LInt }, { "USINT", TypeClass.USInt }, { "UINT", TypeClass.UInt }, { "UDINT", TypeClass.UDInt },
            { "ULINT", TypeClass.ULInt }, { "BYTE", TypeClass.Byte }, { "WORD", TypeClass.Word }, { "DWORD", TypeClass.DWord },
            { "LWORD", TypeClass.LWord }, { "REAL", TypeClass.Real }, { "LREAL", TypeClass.LReal },
            { "STRING", TypeClass.String }, { "WSTRING", TypeClass.WString },
            { "T", TypeClass.Time }, { "TIME", TypeClass.Time }, { "LT", TypeClass.LTime }, { "LTIME", TypeClass.LTime },
            { "D", TypeClass.Date }, { "DATE", TypeClass.Date }, { "DT", TypeClass.DateAndTime }, { "DATE_AND_TIME", TypeClass.DateAndTime },
            { "TOD", TypeClass.TimeOfDay }, { "TIME_OF_DAY", TypeClass.TimeOfDay }
        };

        /// <summary>The duration units and their nanoseconds; us and ns only for LTIME.</summary>
        private static readonly KeyValuePair<string, decimal>[] UNITS =
        {
            new KeyValuePair<string, decimal>("d", 86400000000000m), new KeyValuePair<string, decimal>("h", 3600000000000m),
            new KeyValuePair<string, decimal>("m", 60000000000m), new KeyValuePair<string, decimal>("s", 1000000000m),
            new KeyValuePair<string, decimal>("ms", 1000000m), new KeyValuePair<string, decimal>("us", 1000m),
            new KeyValuePair<string, decimal>("ns", 1m)
        };

        private readonly DisplayMode _displayMode;

        internal IecLiteralConverter(DisplayMode displayMode)
        {
            _displayMode = displayMode;
        }

        #region IConverterFromIEC

        public void GetLiteralValue(string stLiteral, ref object value, ref TypeClass typeClass)
        {
            IScanner scanner = new IecScanner(stLiteral, false, false, false);
            IToken token = null;
            TokenType type = scanner.GetNext(ref token);
            string stText = ((Token)token).Text;
            bool bNegative = false;
            if (type == TokenType.Operator && (stText == "-" || stText == "+"))
            {
                bNegative = stText == "-";
                type = scanner.GetNext(ref token);
                stText = ((Token)token).Text;
                if (type != TokenType.Integer && type != TokenType.Real && type != TokenType.Duration)
                    throw NoLiteral(stLiteral);
            }

            string stPrefix = null;
            string stBody = stText;
            int nHash = stText.IndexOf('#');
            if (nHash > 0 && char.IsLetter(stText[0]))
            {
                stPrefix = stText.Substring(0, nHash);
                stBody = stText.Substring(nHash + 1);
            }
            TypeClass prefixClass = stPrefix != null ? PREFIX_CLASSES[stPrefix] : TypeClass.None;

            object result;
            TypeClass resultClass;
            switch (type)
            {
                case TokenType.BOOLEAN:
                    result = stText.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                    resultClass = TypeClass.Bool;
                    break;
                case TokenType.Integer:
                    result = GetInteger(stLiteral, stBody, bNegative, prefixClass, out resultClass);
                    break;
                case TokenType.Real:
                    result = GetReal(stLiteral, stBody, bNegative, prefixClass, out resultClass);
                    break;
                case TokenType.Char:
                case TokenType.WChar:
                    resultClass = type == TokenType.Char ? TypeClass.String : TypeClass.WString;
                    result = GetString(stLiteral, stBody, type == TokenType.Char ? '\'' : '"');
                    break;
                case TokenType.Duration:
                    resultClass = prefixClass;
                    result = GetDuration(stLiteral, stBody, bNegative, prefixClass == TypeClass.LTime);
                    break;
                case TokenType.Date:
                case TokenType.DateAndTime:
                case TokenType.TimeOfDay:
                    resultClass = prefixClass;
                    result = GetDate(stLiteral, stBody, prefixClass);
                    break;
                default:
                    throw NoLiteral(stLiteral);
            }
            if (scanner.GetNext(ref token) != TokenType.EndOfText)
                throw NoLiteral(stLiteral);
            value = result;
            typeClass = resultClass;
        }

        private static FormatException NoLiteral(string stLiteral)
        {
            return new FormatException(string.Format("'{0}' is no IEC literal.", stLiteral));
        }

        private static FormatException OutOfRange(string stLiteral, TypeClass typeClass)
        {
            return new FormatException(string.Format("The literal '{0}' is out of the range of {1}.", stLiteral, typeClass.ToString().ToUpperInvariant()));
        }

        /// <summary>Decimal or based (2#, 8#, 16#) integers, with underscores; BOOL# also TRUE/FALSE.</summary>
        private static object GetInteger(string stLiteral, string stBody, bool bNegative, TypeClass typeClass, out TypeClass resultClass)
        {
            if (stBody.StartsWith("-") || stBody.StartsWith("+"))
            {
                bNegative ^= stBody[0] == '-';
                stBody = stBody.Substring(1);
            }
            if (typeClass == TypeClass.Bool && (stBody.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || stBody.Equals("FALSE", StringComparison.OrdinalIgnoreCase)))
            {
                resultClass = TypeClass.Bool;
                return stBody.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            }
            int nBase = 10;
            int nHash = stBody.IndexOf('#');
            if (nHash >= 0)
            {
                if (!int.TryParse(stBody.Substring(0, nHash), NumberStyles.None, CultureInfo.InvariantCulture, out nBase) || (nBase != 2 && nBase != 8 && nBase != 16))
                    throw NoLiteral(stLiteral);
                stBody = stBody.Substring(nHash + 1);
            }
            string stDigits = stBody.Replace("_", "");
            if (stDigits.Length == 0 || stBody.StartsWith("_"))
                throw NoLiteral(stLiteral);
            ulong ulMagnitude = 0;
            foreach (char c in stDigits)
            {
                int nDigit = Uri.IsHexDigit(c) ? Uri.FromHex(c) : 99;
                if (nDigit >= nBase)
                    throw NoLiteral(stLiteral);
                try
                {
                    ulMagnitude = checked(ulMagnitude * (ulong)nBase + (ulong)nDigit);
                }
                catch (OverflowException)
                {
                    throw OutOfRange(stLiteral, typeClass == TypeClass.None ? TypeClass.ULInt : typeClass);
                }
            }
            if (typeClass == TypeClass.None)
            {
                if (bNegative)
                    typeClass = ulMagnitude <= 2147483648UL ? TypeClass.DInt : TypeClass.LInt;
                else
                    typeClass = ulMagnitude <= int.MaxValue ? TypeClass.DInt : ulMagnitude <= long.MaxValue ? TypeClass.LInt : TypeClass.ULInt;
            }
            resultClass = typeClass;
            decimal dValue = bNegative ? -(decimal)ulMagnitude : ulMagnitude;
            try
            {
                switch (typeClass)
                {
                    case TypeClass.Bool:
                        if (dValue != 0 && dValue != 1)
                            throw OutOfRange(stLiteral, typeClass);
                        return dValue == 1;
                    case TypeClass.SInt: return (sbyte)dValue;
                    case TypeClass.Int: return (short)dValue;
                    case TypeClass.DInt: return (int)dValue;
                    case TypeClass.LInt: return (long)dValue;
                    case TypeClass.USInt:
                    case TypeClass.Byte: return (byte)dValue;
                    case TypeClass.UInt:
                    case TypeClass.Word: return (ushort)dValue;
                    case TypeClass.UDInt:
                    case TypeClass.DWord: return (uint)dValue;
                    case TypeClass.ULInt:
                    case TypeClass.LWord: return (ulong)dValue;
                    default: throw NoLiteral(stLiteral);
                }
            }
            catch (OverflowException)
            {
                throw OutOfRange(stLiteral, typeClass);
            }
        }

        /// <summary>1.5, 1.0E-3, REAL#2; untyped ones are LREAL.</summary>
        private static object GetReal(string stLiteral, string stBody, bool bNegative, TypeClass typeClass, out TypeClass resultClass)
        {
            double dValue;
            if (!double.TryParse(stBody.Replace("_", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                throw NoLiteral(stLiteral);
            if (bNegative)
                dValue = -dValue;
            resultClass = typeClass == TypeClass.Real ? TypeClass.Real : TypeClass.LReal;
            if (resultClass == TypeClass.LReal)
                return dValue;
            float fValue = (float)dValue;
            if (float.IsInfinity(fValue))
                throw OutOfRange(stLiteral, TypeClass.Real);
            return fValue;
        }

        /// <summary>The text between the quotes with its $ escapes resolved ($$, $', $", $L, $N, $P, $R, $T, $hh, in WSTRING $hhhh).</summary>
        private static string GetString(string stLiteral, string stBody, char cQuote)
        {
            if (stBody.Length < 2 || stBody[0] != cQuote || stBody[stBody.Length - 1] != cQuote)
                throw NoLiteral(stLiteral);
            int nHexDigits = cQuote == '\'' ? 2 : 4;
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < stBody.Length - 1; i++)
            {
                char c = stBody[i];
                if (c != '$')
                {
                    sb.Append(c);
                    continue;
                }
                if (++i >= stBody.Length - 1)
                    throw NoLiteral(stLiteral);
                char e = stBody[i];
                switch (char.ToUpperInvariant(e))
                {
                    case '$': sb.Append('$'); break;
                    case '\'': sb.Append('\''); break;
                    case '"': sb.Append('"'); break;
                    case 'L':
                    case 'N': sb.Append('\n'); break;
                    case 'P': sb.Append('\f'); break;
                    case 'R': sb.Append('\r'); break;
                    case 'T': sb.Append('\t'); break;
                    default:
                        int nCode;
                        if (i + nHexDigits > stBody.Length - 1
                            || !int.TryParse(stBody.Substring(i, nHexDigits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out nCode))
                            throw NoLiteral(stLiteral);
                        sb.Append((char)nCode);
                        i += nHexDigits - 1;
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>1d2h3m4s5ms (LTIME also us, ns); the last number may have a fraction. TIME in ms (uint), LTIME in ns (ulong).</summary>
        private static object GetDuration(string stLiteral, string stBody, bool bNegative, bool bLong)
        {
            if (stBody.StartsWith("-") || stBody.StartsWith("+"))
            {
                bNegative ^= stBody[0] == '-';
                stBody = stBody.Substring(1);
            }
            decimal dTotal = 0;
            int nPos = 0;
            string stBodyClean = stBody.Replace("_", "");
            if (stBodyClean.Length == 0)
                throw NoLiteral(stLiteral);
            while (nPos < stBodyClean.Length)
            {
                int nStart = nPos;
                while (nPos < stBodyClean.Length && (char.IsDigit(stBodyClean[nPos]) || stBodyClean[nPos] == '.'))
                    nPos++;
                int nUnit = nPos;
                while (nPos < stBodyClean.Length && char.IsLetter(stBodyClean[nPos]))
                    nPos++;
                decimal dNumber;
                string stUnit = stBodyClean.Substring(nUnit, nPos - nUnit).ToLowerInvariant();
                int nUnitIndex = Array.FindIndex(UNITS, u => u.Key == stUnit);
                if (nUnit == nStart || nUnitIndex < 0 || (!bLong && nUnitIndex > 4)
                    || !decimal.TryParse(stBodyClean.Substring(nStart, nUnit - nStart), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dNumber))
                    throw NoLiteral(stLiteral);
                dTotal += dNumber * UNITS[nUnitIndex].Value;
            }
            TypeClass typeClass = bLong ? TypeClass.LTime : TypeClass.Time;
            if (bNegative && dTotal != 0)
                throw OutOfRange(stLiteral, typeClass);
            try
            {
                if (bLong)
                    return (ulong)decimal.Truncate(dTotal);
                return (uint)decimal.Truncate(dTotal / NS_PER_MS);
            }
            catch (OverflowException)
            {
                throw OutOfRange(stLiteral, typeClass);
            }
        }

        /// <summary>D#2024-01-31 and DT#2024-01-31-12:30:00 as uint seconds since 1970; TOD#12:30:00.5 as uint ms since midnight.</summary>
        private static object GetDate(string stLiteral, string stBody, TypeClass typeClass)
        {
            string[] formats;
            if (typeClass == TypeClass.Date)
                formats = new[] { "yyyy-M-d" };
            else if (typeClass == TypeClass.DateAndTime)
                formats = new[] { "yyyy-M-d-H:m:s", "yyyy-M-d-H:m:s.FFFFFFF", "yyyy-M-d-H:m" };
            else
                formats = new[] { "H:m:s", "H:m:s.FFFFFFF", "H:m" };
            DateTime dt;
            string stDate = typeClass == TypeClass.TimeOfDay ? "1970-1-1-" + stBody : stBody;
            string[] parseFormats = typeClass == TypeClass.TimeOfDay ? Array.ConvertAll(formats, f => "yyyy-M-d-" + f) : formats;
            if (!DateTime.TryParseExact(stDate, parseFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
                throw NoLiteral(stLiteral);
            TimeSpan since = dt - EPOCH;
            if (typeClass == TypeClass.TimeOfDay)
                return (uint)since.TotalMilliseconds;
            if (since.Ticks < 0 || since.TotalSeconds > uint.MaxValue)
                throw OutOfRange(stLiteral, typeClass);
            return (uint)since.TotalSeconds;
        }

        /// <summary>A literal read from a fixed-size text field ends at its first zero character.</summary>
        private static string UpToZero(string stLiteral)
        {
            int i = stLiteral.IndexOf('\0');
            return i < 0 ? stLiteral : stLiteral.Substring(0, i);
        }

        public void GetReal(string stLiteral, ref object value, ref TypeClass typeClass)
        {
            GetLiteralValue(UpToZero(stLiteral), ref value, ref typeClass);
            value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public void GetInteger(string stLiteral, ref object value, ref TypeClass typeClass)
        {
            GetLiteralValue(UpToZero(stLiteral), ref value, ref typeClass);
            if (!(value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong))
                throw NoLiteral(stLiteral);
        }

        #endregion

        #region IConverterToIEC

        public string GetInteger(object value, TypeClass typeClass)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (typeClass)
            {
                case TypeClass.USInt:
                case TypeClass.Byte:
                case TypeClass.UInt:
                case TypeClass.Word:
                case TypeClass.UDInt:
                case TypeClass.DWord:
                case TypeClass.ULInt:
                case TypeClass.LWord:
                case TypeClass.Time:
                case TypeClass.LTime:
                    return Convert.ToUInt64(value, inv).ToString(inv);
                case TypeClass.Real:
                case TypeClass.LReal:
                    return Math.Truncate(Convert.ToDouble(value, inv)).ToString(inv);
                default:
                    return Convert.ToInt64(value, inv).ToString(inv);
            }
        }

        public long GetDuration(string stLiteral)
        {
            string st = stLiteral.Trim();
            if (st.IndexOf('#') < 0)
                st = "T#" + st;
            object value = null;
            TypeClass typeClass = TypeClass.None;
            GetLiteralValue(st, ref value, ref typeClass);
            if (typeClass == TypeClass.Time)
                return Convert.ToInt64(value);
            if (typeClass == TypeClass.LTime)
                return (long)(Convert.ToUInt64(value) / (ulong)NS_PER_MS);
            throw new FormatException("'" + stLiteral + "' is no duration.");
        }

        public bool GetBoolean(string stLiteral)
        {
            object value = null;
            TypeClass typeClass = default(TypeClass);
            GetLiteralValue(stLiteral, ref value, ref typeClass);
            if (!(value is bool))
                throw new FormatException("'" + stLiteral + "' is no BOOL literal.");
            return (bool)value;
        }

        public string GetSingleByteString(string stText)
        {
            return Quote(stText, '\'', 2);
        }

        public string GetSingleByteString(string stText, bool bWithQuotes)
        {
            string stQuoted = GetSingleByteString(stText);
            return bWithQuotes ? stQuoted : stQuoted.Substring(1, stQuoted.Length - 2);
        }

        public string GetDoubleByteString(string stText, bool bWithQuotes)
        {
            string stQuoted = Quote(stText ?? string.Empty, '"', 4);
            return bWithQuotes ? stQuoted : stQuoted.Substring(1, stQuoted.Length - 2);
        }

        public string GetDoubleByteString(string stLiteral)
        {
            object value = null;
            TypeClass typeClass = TypeClass.None;
            GetLiteralValue(stLiteral, ref value, ref typeClass);
            if (!(value is string))
                throw new FormatException("'" + stLiteral + "' is no WSTRING literal.");
            return (string)value;
        }

        string IConverterFromIEC.GetSingleByteString(string stLiteral)
        {
            object value = null;
            TypeClass typeClass = TypeClass.None;
            GetLiteralValue(stLiteral, ref value, ref typeClass);
            if (!(value is string))
                throw new FormatException("'" + stLiteral + "' is no STRING literal.");
            return (string)value;
        }

        public string GetBoolean(bool bValue)
        {
            return GetLiteralText(bValue, TypeClass.Bool);
        }

        public string GetReal(double dValue, TypeClass typeClass)
        {
            return GetLiteralText(dValue, typeClass);
        }

        /// <summary>T#... of the milliseconds (a negative duration is written with a minus sign).</summary>
        public string GetDuration(long lMilliseconds)
        {
            return (lMilliseconds < 0 ? "-" : "") + "T#" + Duration(System.Math.Abs((decimal)lMilliseconds) * NS_PER_MS, 4);
        }

        /// <summary>LTIME#... of the nanoseconds (a negative duration is written with a minus sign).</summary>
        public string GetLDuration(long lNanoseconds)
        {
            return (lNanoseconds < 0 ? "-" : "") + "LTIME#" + Duration(System.Math.Abs((decimal)lNanoseconds), 6);
        }

        public string GetLiteralText(object value, TypeClass typeClass)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (typeClass)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                    return Convert.ToBoolean(value, inv) ? "TRUE" : "FALSE";
                case TypeClass.SInt: return Integer(Convert.ToInt64(value, inv), 8);
                case TypeClass.Int: return Integer(Convert.ToInt64(value, inv), 16);
                case TypeClass.DInt:
                case TypeClass.Enum: return Integer(Convert.ToInt64(value, inv), 32);
                case TypeClass.LInt: return Integer(Convert.ToInt64(value, inv), 64);
                case TypeClass.USInt:
                case TypeClass.Byte:
                case TypeClass.UInt:
                case TypeClass.Word:
                case TypeClass.UDInt:
                case TypeClass.DWord:
                case TypeClass.ULInt:
                case TypeClass.LWord:
                    ulong ulValue = Convert.ToUInt64(value, inv);
                    return _displayMode == DisplayMode.Hexadecimal ? "16#" + ulValue.ToString("X", inv) : ulValue.ToString(inv);
                case TypeClass.Real:
                    return Real(Convert.ToSingle(value, inv).ToString("R", inv));
                case TypeClass.LReal:
                    return Real(Convert.ToDouble(value, inv).ToString("R", inv));
                case TypeClass.String:
                    return Quote(Convert.ToString(value, inv), '\'', 2);
                case TypeClass.WString:
                    return Quote(Convert.ToString(value, inv), '"', 4);
                case TypeClass.Time:
                    return "T#" + Duration(Convert.ToUInt64(value, inv) * NS_PER_MS, 4);
                case TypeClass.LTime:
                    return "LTIME#" + Duration(Convert.ToUInt64(value, inv), 6);
                case TypeClass.Date:
                    return "D#" + EPOCH.AddSeconds(Convert.ToUInt32(value, inv)).ToString("yyyy-MM-dd", inv);
                case TypeClass.DateAndTime:
                    return "DT#" + EPOCH.AddSeconds(Convert.ToUInt32(value, inv)).ToString("yyyy-MM-dd-HH:mm:ss", inv);
                case TypeClass.TimeOfDay:
                    DateTime tod = EPOCH.AddMilliseconds(Convert.ToUInt32(value, inv));
                    return "TOD#" + tod.ToString("HH:mm:ss", inv) + (tod.Millisecond != 0 ? tod.ToString(".FFF", inv) : "");
                default:
                    throw new ArgumentException(string.Format("No IEC literal is known for the type class {0}.", typeClass));
            }
        }

        /// <summary>Decimal, or in hexadecimal the two's complement of the type's width.</summary>
        private string Integer(long lValue, int nBits)
        {
            if (_displayMode != DisplayMode.Hexadecimal)
                return lValue.ToString(CultureInfo.InvariantCulture);
            ulong ulMask = nBits == 64 ? ulong.MaxValue : (1UL << nBits) - 1;
            return "16#" + ((ulong)lValue & ulMask).ToString("X", CultureInfo.InvariantCulture);
        }

        /// <summary>A real literal has a decimal point: 2 is written 2.0, 1E+15 is written 1.0E+15.</summary>
        private static string Real(string stNumber)
        {
            if (stNumber.IndexOf('.') >= 0 || !char.IsDigit(stNumber[stNumber.Length - 1]))
                return stNumber;
            int nExponent = stNumber.IndexOf('E');
            return nExponent < 0 ? stNumber + ".0" : stNumber.Insert(nExponent, ".0");
        }

        private static string Quote(string stText, char cQuote, int nHexDigits)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(cQuote);
            foreach (char c in stText)
            {
                switch (c)
                {
                    case '$': sb.Append("$$"); break;
                    case '\n': sb.Append("$N"); break;
                    case '\r': sb.Append("$R"); break;
                    case '\t': sb.Append("$T"); break;
                    case '\f': sb.Append("$P"); break;
                    default:
                        if (c == cQuote)
                            sb.Append('$').Append(c);
                        else if (c < ' ')
                            sb.Append('$').Append(((int)c).ToString(nHexDigits == 2 ? "X2" : "X4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append(cQuote);
            return sb.ToString();
        }

        /// <summary>The nanoseconds as 1d2h3m4s5ms with the first nUnits units (TIME to ms, LTIME to ns); zero is 0 of the last.</summary>
        private static string Duration(decimal dNanoseconds, int nUnits)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= nUnits; i++)
            {
                decimal dCount = decimal.Truncate(dNanoseconds / UNITS[i].Value);
                if (dCount == 0)
                    continue;
                sb.Append(dCount.ToString(CultureInfo.InvariantCulture)).Append(UNITS[i].Key);
                dNanoseconds -= dCount * UNITS[i].Value;
            }
            return sb.Length > 0 ? sb.ToString() : "0" + UNITS[nUnits].Key;
        }

        #endregion
    }
}
