/*
 * Converts between IEC literal text and .NET values using the language model's converters, which
 * are created once in static fields when the class is first used. The numeric parsers let fromIEC
 * parse an integer and then convert it with IConvertible.ToType. Any exception becomes a false
 * result with a default value. GetTypeClass parses a type declaration, and TryParseString and
 * TryParseBool handle quoted strings and booleans. Format picks string, boolean or plain ToString
 * output according to the parameter's base type.
 */
using System;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util
{
	internal class ConvertIEC
    {
        #region fields
        private static IConverterFromIEC fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        private static IConverterToIEC toIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);
        #endregion fields

        #region public methods
        public static bool TryParseNumeric<T>(string stIEC, out T numericValue) where T : IConvertible
        {
            try
            {
                Object obj = null;
                TypeClass tc = TypeClass.None;
                // GetInteger fills obj by reference. If it leaves a value that is not
                // IConvertible, the method falls through to false.
                fromIEC.GetInteger(stIEC, ref obj, ref tc);

                if (obj is IConvertible)
                {
                    IConvertible icon = obj as IConvertible;
                    // A value that does not fit T makes ToType throw. For example, 300 converted
                    // to byte raises OverflowException, which the outer catch turns into false
                    // with default(T).
                    numericValue = (T)icon.ToType(typeof(T), null);
                    return true;
                }
            }
            catch { }
            numericValue = default(T);
            return false;
        }

        public static bool TryParseNumeric<T>(string stIEC, out T numericValue, out bool overflow) where T : IConvertible
        {
            try
            {
                Object obj = null;
                TypeClass tc = TypeClass.None;
                fromIEC.GetInteger(stIEC, ref obj, ref tc);

                if (obj is IConvertible)
                {
                    IConvertible icon = obj as IConvertible;
                    // The inner catch sets overflow only for an OverflowException from the
                    // conversion. A parse failure or any other exception ends with overflow false.
                    try
                    {
                        numericValue = (T)icon.ToType(typeof(T), null);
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
            }
            catch { }
            numericValue = default(T);
            overflow = false;
            return false;
        }

        public static bool TryParseNumeric(string stIEC, Type type, out object numericValue)
        {
            try
            {
                Object obj = null;
                TypeClass tc = TypeClass.None;
                fromIEC.GetInteger(stIEC, ref obj, ref tc);

                if (obj is IConvertible)
                {
                    IConvertible icon = obj as IConvertible;
                    // Works like the generic form, but the target type is given at run time;
                    // numericValue is null on failure.
                    numericValue = icon.ToType(type, null);
                    return true;
                }
            }
            catch { }
            numericValue = null;
            return false;
        }

        /// <summary>
        /// Wraps IConvertible.ToType()
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="targetType"></param>
        /// <param name="objectValue"></param>
        /// <returns></returns>
        public static bool TryConvert(Object obj, Type targetType, out object objectValue)
        {
            try
            {
                // Values that are not IConvertible and conversions that throw both give false and
                // null.
                if (obj is IConvertible)
                {
                    IConvertible icon = obj as IConvertible;
                    objectValue = icon.ToType(targetType, null);
                    return true;
                }
            }
            catch { }
            objectValue = null;
            return false;
        }
        public static TypeClass GetTypeClass(string typeString)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(typeString, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            try
            {
                if (parser != null)
                {
                    ICompiledType ct = parser.ParseTypeDeclaration();
                    if (ct != null)
                    {
                        return ct.Class;
                    }
                }
            }
            catch { }
            // Reserved_30 is the result when the parser cannot be created, yields no type or
            // throws.
            return TypeClass.Reserved_30;
        }

        public static bool TryParseString(string stIEC, out string stValue)
        {
            if (stIEC != null && stIEC.Length >= 2 && stIEC.StartsWith("'") && stIEC.EndsWith("'"))
            {
                // Strips only the outer quotes, with no unescaping: 'abc' gives abc and '' gives
                // an empty string. A lone quote fails the length check.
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
                // Any exception from GetBoolean makes the result false, with bValue false.
                bValue = fromIEC.GetBoolean(stIEC);
                return true;
            }
            catch { }
            bValue = false;
            return false;
        }

        internal static string Format(object propertyValue, IParameter param)
        {
            TypeClass tc = GetTypeClass(param.BaseType);
            // The base type's class picks the output. Strings go through the single-byte string
            // writer, booleans go through the boolean writer after a cast, and everything else
            // goes through ToString.
            if (tc == TypeClass.String)
			{
                return toIEC.GetSingleByteString(propertyValue.ToString());
			}
            else if (tc == TypeClass.Bool)
            {
                return toIEC.GetBoolean((bool)propertyValue);
            }
            else
            {
                return propertyValue.ToString();
            }
        }
        #endregion public methods
    }
}
