/*
 * Provides two lookups keyed by an elementary type class. One gives the type name as spelled in
 * conversion function names. The other converts a value to the CLR type used for values of that
 * class. OnlineExpression and ExpressionTreeAnalyzer use the second to give computed and literal
 * values their CLR type.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    internal static class Utilities
    {
        /// <summary>The IEC name of an elementary type as conversion functions spell it (INT in INT_TO_REAL).</summary>
        internal static string GetTypeNameForConversionFunction(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Bool: return "BOOL";
                case TypeClass.Byte: return "BYTE";
                case TypeClass.Word: return "WORD";
                case TypeClass.DWord: return "DWORD";
                case TypeClass.LWord: return "LWORD";
                case TypeClass.SInt: return "SINT";
                case TypeClass.Int: return "INT";
                case TypeClass.DInt: return "DINT";
                case TypeClass.LInt: return "LINT";
                case TypeClass.USInt: return "USINT";
                case TypeClass.UInt: return "UINT";
                case TypeClass.UDInt: return "UDINT";
                case TypeClass.ULInt: return "ULINT";
                case TypeClass.Real: return "REAL";
                case TypeClass.LReal: return "LREAL";
                case TypeClass.String: return "STRING";
                case TypeClass.WString: return "WSTRING";
                case TypeClass.Time: return "TIME";
                case TypeClass.LTime: return "LTIME";
                case TypeClass.Date: return "DATE";
                // Date and time classes use their short names in conversion functions, e.g. DT as
                // in DT_TO_DATE.
                case TypeClass.DateAndTime: return "DT";
                case TypeClass.TimeOfDay: return "TOD";
                // Any other class, such as a structure or a pointer, throws, with the class's
                // numeric value in the message.
                default: throw new ArgumentException("No conversion function converts " + (int)tc, "tc");
            }
        }

        /// <summary>The value as the CLR type that values of the class have online (a DINT an Int32, ...); other
        /// values as they are.</summary>
        internal static object ValueOfClass(object value, TypeClass tc)
        {
            switch (tc)
            {
                // Convert rounds a fractional double to the nearest integer with ties to even, so
                // 2.5 becomes 2 and 3.5 becomes 4. A value out of range throws OverflowException,
                // e.g. 200.0 as SINT.
                case TypeClass.SInt: return Convert.ToSByte(value);
                case TypeClass.Int: return Convert.ToInt16(value);
                case TypeClass.DInt: return Convert.ToInt32(value);
                case TypeClass.LInt: return Convert.ToInt64(value);
                case TypeClass.USInt: case TypeClass.Byte: return Convert.ToByte(value);
                case TypeClass.UInt: case TypeClass.Word: return Convert.ToUInt16(value);
                case TypeClass.UDInt: case TypeClass.DWord: return Convert.ToUInt32(value);
                case TypeClass.ULInt: case TypeClass.LWord: return Convert.ToUInt64(value);
                case TypeClass.Real: return Convert.ToSingle(value);
                case TypeClass.LReal: return Convert.ToDouble(value);
                // BOOL, strings, times and all other classes return the value unchanged.
                default: return value;
            }
        }
    }
}
