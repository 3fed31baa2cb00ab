/*
 * Converts between IEC literal text and .NET values for device parameter editing. Numeric text
 * goes through the shared from-IEC converter's integer parser and then IConvertible.ToType into
 * the requested type. Booleans use the same converter, and strings are taken from single-quoted
 * literals. Format goes the other way, choosing a to-IEC conversion by the type class that
 * getTypeClass parses from a parameter's base type string. The Try methods report failure through
 * their return value and a default or null output instead of throwing.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    class ConvertIEC
    {
        /// <summary>
        /// Parses the text with the shared converter, then converts the parsed object to T. A parse
        /// or conversion exception, or a parsed value that isn't IConvertible, gives false and
        /// default(T).
        /// </summary>
        public static bool TryParseNumeric<T>(string stIEC, out T numericValue)
            where T : IConvertible
        {
            try
            {
                object objV = null;
                TypeClass typeClass;
                fromIEC.GetInteger(stIEC, ref objV, out typeClass);
                if (objV is IConvertible)
                {
                    IConvertible conv = objV as IConvertible;
                    numericValue = (T)conv.ToType(typeof(T), null);
                    return true;
                }
                numericValue = default(T);
                return false;
            }
            catch
            {
                numericValue = default(T);
                return false;
            }
        }

        /// <summary>
        /// Parses the same way as the two-argument overload, but reports an OverflowException from
        /// the conversion separately. If the text parses to 300 and T is byte, ToType throws, so
        /// the result is false with overflow set. Text that fails to parse gives false with
        /// overflow cleared.
        /// </summary>
        public static bool TryParseNumeric<T>(string stIEC, out T numericValue, out bool overflow)
            where T : IConvertible
        {
            try
            {
                Object objV = null;
                TypeClass typeClass;
                fromIEC.GetInteger(stIEC, ref objV, out typeClass);
                if (objV is IConvertible)
                {
                    var conv = objV as IConvertible;
                    try
                    {
                        numericValue = (T)conv.ToType(typeof(T), null);
                        overflow = false;
                        return true;
                    }
                    catch (System.OverflowException)
                    {
                        numericValue = default(T);
                        overflow = true;
                        return false;                        
                    }
                }
                numericValue = default(T);
                overflow = false;
                return false;
            }
            catch
            {
                numericValue = default(T);
                overflow = false;
                return false;
            }
        }

        /// <summary>
        /// Non-generic form for a target type that is known only at run time. The result is boxed,
        /// and it is null on failure.
        /// </summary>
        public static bool TryParseNumeric(string stIEC, Type type, out Object numericValue)
        {
            try
            {
                Object objV = null;
                TypeClass typeClass;
                fromIEC.GetInteger(stIEC, ref objV, out typeClass);
                if (objV is IConvertible)
                {
                    var conv = objV as IConvertible;
                    numericValue = conv.ToType(type, null);
                    return true;
                }
                numericValue = null;
                return false;
            }
            catch
            {
                numericValue = null;
                return false;
            }
            ;
        }

        /// <summary>
        /// Converts an existing object rather than text. An object that isn't IConvertible, or a
        /// conversion that throws, gives false and null.
        /// </summary>
        public static bool TryConvert(Object obj, Type targetType, out Object objectValue)
        {
            try
            {
                if (obj is IConvertible)
                {
                    IConvertible conv = obj as IConvertible;
                    objectValue = conv.ToType(targetType, null);
                    return true;
                }
                objectValue = null;
                return false;
            }
            catch
            {
                objectValue = null;
                return false;
            }
        }

        /// <summary>
        /// Parses the string as a type declaration and returns its type class. TypeClass.None comes
        /// back when the created parser doesn't implement IParser2, when the parse returns nothing,
        /// or when any step throws.
        /// </summary>
        public static TypeClass getTypeClass(String typeString)
        {
            IScanner scan = SystemInstances.LanguageModelMgr.CreateScanner(typeString, false, false, false, false);
            IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scan) as IParser2;
            try
            {
                if (parser != null)
                {
                    ICompiledType tpDecl = ((IParser2)parser).ParseTypeDeclaration();
                    bool bInt = tpDecl.IsInteger;
                    if (tpDecl != null)
                    {
                        return tpDecl.Class;
                    }
                }
            }
            catch
            {
            }
            return TypeClass.None;
        }

        /// <summary>
        /// Chooses the parse by target type, not by the parameter's type class. String expects a
        /// quoted literal, Boolean uses the boolean converter, and every other type takes the
        /// numeric path.
        /// </summary>
        internal static bool TryConvert(IParameter param, Type targetType, out object objectValue)
        {
            TypeClass tc = getTypeClass(param.BaseType);
            if (targetType == typeof(String))
            {
                return TryParseString(param.Value, out objectValue);
            }
            if (targetType == typeof(Boolean))
            {
                Boolean bVal;
                Boolean ret = TryParseBool(param.Value, out bVal);
                // bVal is false when parsing fails, so the output is then a boxed false alongside
                // the false return.
                objectValue = bVal;
                return ret;
            }

            return TryParseNumeric(param.Value, targetType, out objectValue);
        }

        private static bool TryParseString(string stIEC, out object stValue)
        {
            // The two-character minimum stops a lone quote from passing, since it both starts and
            // ends with a quote. "'abc'" yields "abc", and "''" yields an empty string.
            if (stIEC != null && stIEC.Length >= 2 && stIEC.StartsWith("'") && stIEC.EndsWith("'"))
            {
                stValue = stIEC.Substring(1, stIEC.Length - 2);
                return true;
            }
            stValue = null;
            return false;
        }

        public static bool TryParseBool(string stIEC, out bool bValue)
        {
            try
            {
                bValue = fromIEC.GetBoolean(stIEC);
                return true;
            }
            catch
            {
                bValue = false;
                return false;
            }
        }

        /// <summary>
        /// Builds the parameter's IEC text from the type class of its base type. Strings become
        /// single-byte string literals, booleans go through the boolean converter, and anything
        /// else uses ToString.
        /// </summary>
        internal static String Format(Object propertyValue, IParameter param)
        {
            TypeClass tc = getTypeClass(param.BaseType);
            if (tc == TypeClass.String)
            {
                return toIEC.GetSingleByteString(propertyValue.ToString());
            }
            else if (tc == TypeClass.Bool)
            {
                // The value must be a boxed Boolean here, because the cast throws for any other
                // type.
                return toIEC.GetBoolean((Boolean)propertyValue);
            }
            return propertyValue.ToString();
        }

        /// <summary>
        /// Both converters are created once during type initialization, before any method above
        /// runs.
        /// </summary>
        private static IConverterFromIEC fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        private static IConverterToIEC toIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);
    }
}
