using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Util
{
   /// <summary>
   /// Helper Class to convert IEC-constants 
   /// </summary>
   internal class ConvertIEC
   {
      /// <summary>
      /// Both converters are created during type initialization. If the language model manager
      /// fails at that point, every later use of ConvertIEC throws TypeInitializationException.
      /// </summary>
      private static IConverterFromIEC
         fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

      private static IConverterToIEC
         toIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.DecValue);

      /// <summary>
      /// Converts from a string of iec-constant to a numeric value
      /// </summary>
      /// <typeparam name="T">the target type</typeparam>
      /// <param name="stIEC">a string in IEC-constant representation, e.g. "1", "12#101101"</param>
      /// <param name="numericValue">the conversion result (defaultvalue of T if not successfully)</param>
      /// <returns>a bool that indicates if the conversion was successful</returns>
      public static bool TryParseNumeric<T>(string stIEC, out T numericValue) where T : IConvertible
      {
         try
         {
            object oValue = null;
            TypeClass typeClass = default(TypeClass);

            // GetInteger fills oValue and typeClass. typeClass is not read afterwards, and any
            // exception lands in the catch below.
            fromIEC.GetInteger(stIEC, ref oValue, ref typeClass);

            if (oValue is IConvertible)
            {
               IConvertible iValue = oValue as IConvertible;
               // A value outside T's range throws OverflowException, which this overload reports
               // only as false. For example, "300" cannot become a byte.
               numericValue = (T)iValue.ToType(typeof(T), null);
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
      /// Converts from a string of iec-constant to a numeric value; overflows are explicitly treated
      /// </summary>
      /// <typeparam name="T">the target type</typeparam>
      /// <param name="stIEC">a string in IEC-constant representation, e.g. "1", "12#101101"</param>
      /// <param name="numericValue">the conversion result (defaultvalue of T if not successfully)</param>
      /// <param name="overflow">if conversion failed, this value indicates if it's an overflow or something else</param>
      /// <returns>a bool that indicates if the conversion was successful</returns>
      public static bool TryParseNumeric<T>(string stIEC, out T numericValue, out bool overflow) where T : IConvertible
      {
         try
         {
            object oValue = null;
            TypeClass typeClass = default(TypeClass);

            fromIEC.GetInteger(stIEC, ref oValue, ref typeClass);

            if (oValue is IConvertible)
            {
               IConvertible iValue = oValue as IConvertible;
               try
               {
                  // Only OverflowException sets overflow. "300" into byte gives false with
                  // overflow true, while an unreadable string gives false with overflow false.
                  numericValue = (T)iValue.ToType(typeof(T), null);
                  overflow = false;
                  return true;
               }
               catch(OverflowException)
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
      /// Converts from a string of iec-constant to a numeric value of the given type
      /// </summary>
      /// <param name="stIEC">a string in IEC-constant representation, e.g. "1", "12#101101"</param>
      /// <param name="type">the target type</param>
      /// <param name="numericValue">the conversion result (null if not successfully)</param>
      /// <returns>a bool that indicates if the conversion was successful</returns>
      public static bool TryParseNumeric(string stIEC, Type type, out object numericValue)
      {
         try
         {
            object oValue = null;
            TypeClass typeClass = default(TypeClass);

            fromIEC.GetInteger(stIEC, ref oValue, ref typeClass);

            if (oValue is IConvertible)
            {
               IConvertible iValue = oValue as IConvertible;
               numericValue = iValue.ToType(type, null);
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
      }

      public static bool TryParseArray<T>(string stIEC, out T[] numericArray, out bool overflow) where T : IConvertible
      {
         // Whitespace is collapsed, and brackets and commas act as separators, so "[1, 2,3]" gives
         // three tokens. An empty string or "[]" gives an empty array and true.
         string[] stValues = Regex.Replace(stIEC, @"\s+", " ").Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
         numericArray = new T[stValues.Length];
         int i=0;
         foreach (string stValue in stValues)
         {
            // Stops at the first bad element. numericArray keeps the length of the token list with
            // default values past that point, and overflow describes that element.
            if (!TryParseNumeric<T>(stValue, out numericArray[i++], out overflow))
               return false;
         }
         overflow = false;
         return true;
      }

      public static bool TryConvert(object obj, Type targetType, out object objectValue)
      {
         try
         {
            if (obj is IConvertible)
            {
               IConvertible objI = obj as IConvertible;
               objectValue = objI.ToType(targetType, null);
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
      /// Returns TYPECLASS_ANY when the declaration cannot be parsed or the parser does not
      /// implement IParser2.
      /// </summary>
      public static TypeClass GetTypeClass(string typeString)
      {
         IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(typeString, false, false, false, false);
         IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
         try
         {
            if (parser != null)
            {
               ICompiledType type = parser.ParseTypeDeclaration();
               bool tmp1 = type.IsInteger;
               if (type != null)
               {
                  return type.Class;
               }
            }
         }
         catch
         {
         }
         return TypeClass.TYPECLASS_ANY;
      }

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
      public static bool TryParseString(string stIEC, out string stValue)
      {
         if (stIEC != null && stIEC.Length >= 2 && stIEC.StartsWith("'") && stIEC.EndsWith("'"))
         {
            // Strips only the outer quotes; nothing inside is unescaped. "'ab'" gives "ab".
            stValue = stIEC.Substring(1, stIEC.Length - 2);
            return true;
         }
         stValue = null;
         return false;
      }

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
      public static bool TryParseBool(string stIEC, out bool bValue)
      {
         try
         {
            // A parse failure also yields bValue false, so only the return value distinguishes
            // "FALSE" from an unreadable string.
            bValue = ConvertIEC.fromIEC.GetBoolean(stIEC);
            return true;
         }
         catch
         {
            bValue = false;
            return false;
         }
      }

      internal static string Format(object propertyValue, IParameter param)
      {
         // Strings are quoted by GetSingleByteString and bools by GetBoolean. Every other type
         // uses ToString, so numbers come out in their default text form.
         TypeClass tc = ConvertIEC.GetTypeClass(((IDataElement)param).BaseType);
         if (tc == TypeClass.TYPECLASS_STRING)
            return ConvertIEC.toIEC.GetSingleByteString(propertyValue.ToString());
         else if (tc == TypeClass.TYPECLASS_BOOL)
            return ConvertIEC.toIEC.GetBoolean((bool)propertyValue);
         return propertyValue.ToString();
      }
   }
}
