/*
 * Wraps device parameters in typed views and writes typed values back as IEC text. Each
 * ParamAdapter subclass parses the parameter's value when its Parameter property is assigned.
 * ParameterSetAdapter's Read methods therefore return typed values that are a snapshot taken at
 * read time, while Value still reads the live text. The Write overloads turn IP byte arrays,
 * strings, booleans and other objects into IEC text through ParamUtil and ConvertIEC before
 * assigning the parameter's Value. ExtEnumerationValue pairs an enumeration entry with its parsed
 * number.
 */
using System;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Util
{
   /// <summary>
   /// Base class for the comparing the value of a parameter to its min and max value
   /// </summary>
   public abstract class ParamAdapter
   {
      private IParameter
         _parameter = null;

      public IParameter Parameter
      {
         get
         {
            return _parameter;
         }
         // Assigning triggers Wrap, so the subclass refreshes its cached typed fields. A later
         // change to the parameter's value is not picked up until Parameter is assigned again.
         set
         {
            _parameter = value;
            Wrap(_parameter);
         }
      }

      public ParamAdapter()
      {
      }

      public ParamAdapter(IParameter param)
      {
         Parameter = param;
      }

      /// <summary>
      /// Receives the newly assigned parameter, which may be null, so subclasses check Exists
      /// before reading it.
      /// </summary>
      protected abstract void Wrap(IParameter param);

      /// <summary>
      /// Raw IEC text read live from the parameter, or null when no parameter is wrapped.
      /// </summary>
      public string Value
      {
         get
         {
            if (Exists)
               return Parameter.Value;
            return null;
         }
      }

      public bool Exists
      {
         get
         {
            return Parameter != null;
         }
      }
   }

   public class NumberParameter<T> : ParamAdapter
      where T : IConvertible
   {
      private T
         _numericValue;

      private bool
         valid;

      public T NumericValue
      {
         get
         {
            return _numericValue;
         }
      }

      /// <summary>
      /// When the text does not parse, or its value does not fit T, TryParseNumeric leaves
      /// NumericValue at default(T).
      /// </summary>
      protected override void Wrap(IParameter param)
      {
         if (Exists)
         {
            valid = ConvertIEC.TryParseNumeric<T>(param.Value, out _numericValue);
         }
      }

      public static implicit operator T(NumberParameter<T> param)
      {
         return param.NumericValue;
      }
   }

   public class RangeParameter<T> : NumberParameter<T>
      where T : IConvertible
   {
      private T min = default(T);
      private T max = default(T);

      public T Minimum { get { return min; } }
      public T Maximum { get { return max; } }

      /// <summary>
      /// Minimum and Maximum are filled only for range-type parameters, and their parse results are
      /// ignored, so an unparsable limit stays default(T). For example, a byte range "0".."255"
      /// yields 0 and 255.
      /// </summary>
      protected override void Wrap(IParameter param)
      {
         base.Wrap(param);
         if (Exists)
         {
            if (Parameter.IsRangeType)
            {
               ConvertIEC.TryParseNumeric<T>(Parameter.MinValue, out min);
               ConvertIEC.TryParseNumeric<T>(Parameter.MaxValue, out max);
            }
         }
      }
   }

   public class StringParameter : ParamAdapter
   {
      private bool
         _valid = false;
      private string
         _stStringValue = null;

      public string StringValue
      {
         get
         {
            return _stStringValue;
         }
      }

      /// <summary>
      /// Accepts only a value enclosed in single quotes and removes just those outer quotes, so
      /// "'ab$'c'" gives "ab$'c" with its escape sequences left as they are. Unquoted text leaves
      /// StringValue null.
      /// </summary>
      protected override void Wrap(IParameter param)
      {
         if (Exists)
         {
            _valid = ConvertIEC.TryParseString(param.Value, out _stStringValue);
         }
      }

      public static implicit operator string (StringParameter param)
      {
         return param.StringValue;
      }
   }

   public class IPAddressParameter : ParamAdapter
   {
      private byte[]
         _addressBytes = null;

      /// <summary>
      /// Text that does not split into four tokens gives four zero bytes. A token that is not a
      /// number from 0 to 255 makes the conversion throw out of the Parameter setter.
      /// </summary>
      protected override void Wrap(IParameter param)
      {
         if (Exists)
         {
            _addressBytes = ParamUtil.CreateIPfromArrayString(param.Value);
         }
      }

      public byte[] AddressBytes
      {
         get
         {
            return _addressBytes;
         }
      }

      public static implicit operator byte[](IPAddressParameter param)
      {
         return param.AddressBytes;
      }
   }

   public class BooleanParameter : ParamAdapter
   {
      private bool
         _booleanValue;

      private bool
         valid;

      public bool BooleanValue
      {
         get
         {
            return _booleanValue;
         }
      }

      protected override void Wrap(IParameter param)
      {
         if (Exists)
         {
            valid = ConvertIEC.TryParseBool(param.Value, out _booleanValue);
         }
      }

      public static implicit operator bool(BooleanParameter param)
      {
         return param.BooleanValue;
      }
   }

   public class EnumerationParameter<T> : ParamAdapter
      where T : IConvertible
   {
      private ExtEnumerationValue<T>[]
         _enums = new ExtEnumerationValue<T>[0];

      public ExtEnumerationValue<T>[] EnumValues
      {
         get
         {
            return _enums;
         }
      }

      /// <summary>
      /// The array keeps one slot per enumeration entry, and entries whose value does not parse as
      /// T stay null. A parameter that is not an enumeration, or not an IEnumerationDataElement,
      /// leaves the empty array.
      /// </summary>
      protected override void Wrap(IParameter param)
      {
         if (Exists)
         {
            if (param.IsEnumeration)
            {
               IEnumerationDataElement enumParam = param as IEnumerationDataElement;
               if (enumParam != null)
               {
                  IEnumerationValue[] iEnums = enumParam.EnumerationValues;
                  _enums = new ExtEnumerationValue<T>[iEnums.Length];
                  for (int i = 0; i < iEnums.Length; i++)
                  {
                     string stEnumValue = enumParam.GetValueForEnumeration(iEnums[i]);
                     T numValue;
                     bool valid = ConvertIEC.TryParseNumeric<T>(stEnumValue, out numValue);
                     if (valid)
                     {
                        _enums[i] = new ExtEnumerationValue<T>(iEnums[i], numValue);
                     }
                  }
               }
            }
         }
      }
   }

   public class ParameterSetAdapter
   {
      private IParameterSet2 pset;

      public ParameterSetAdapter(IParameterSet2 pset)
      {
         this.pset = pset;
      }

      /// <summary>
      /// Reads a parameter of type "IP" from the given parameter set provider
      /// </summary>
      /// <param name="paramID">The ID of the parameter</param>
      /// <returns></returns>
      public IPAddressParameter ReadIP(long paramID)
      {
         // The object initializer makes the Parameter setter run Wrap. If GetParameter returns
         // null, the adapter reports Exists false and default values.
         IPAddressParameter param = new IPAddressParameter()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public NumberParameter<T> ReadNumber<T>(long paramID)
         where T : IConvertible
      {
         NumberParameter<T> param = new NumberParameter<T>()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public RangeParameter<T> ReadRange<T>(long paramID)
         where T : IConvertible
      {
         RangeParameter<T> param = new RangeParameter<T>()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public BooleanParameter ReadBool(long paramID)
      {
         BooleanParameter param = new BooleanParameter()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public StringParameter ReadString(long paramID)
      {
         StringParameter param = new StringParameter()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public EnumerationParameter<T> ReadEnumeration<T>(long paramID)
         where T : IConvertible
      {
         EnumerationParameter<T> param = new EnumerationParameter<T>()
         {
            Parameter = pset.GetParameter(paramID)
         };

         return param;
      }

      public void Write(long paramID, byte[] ipBytes)
      {
         // {192, 168, 0, 1} becomes "[192, 168, 0, 1]". A null or non-four-byte array becomes
         // null, which Write(long, string) stores as '' for a string-typed parameter and as null
         // otherwise.
         string stArray = ParamUtil.CreateArrayStringFromIP(ipBytes);
         Write(paramID, stArray);
      }

      /// <summary>
      /// Writes a parameter value to the data model without typeconversion, if the target type is string it will be a quoted
      /// </summary>
      /// <param name="paramID">The ID of the parameter</param>
      /// <param name="txt">An arbitrary value in IEC</param>
      public void Write(long paramID, string txt)
      {
         IParameter param = pset.GetParameter(paramID);
         if (param != null)
         {
            // Dollar signs are doubled before quotes are escaped, so the $ inserted for each quote
            // is not doubled again; "it's $5" is stored as 'it$'s $$5'.
            TypeClass tc = ConvertIEC.GetTypeClass(param.BaseType);
            // $ and quotes inside txt are escaped as $$ and $'.
            if (tc == TypeClass.TYPECLASS_STRING)
               param.Value = "'" + (txt ?? string.Empty).Replace("$", "$$").Replace("'", "$'") + "'";
            else
               param.Value = txt;
         }
      }

      public void Write(long paramID, bool boolValue)
      {
         IParameter param = pset.GetParameter(paramID);
         if (param != null)
         {
            // Through ConvertIEC.Format, a string-typed parameter gets the single-byte string form
            // of "True" or "False", a BOOL one gets its IEC boolean, and any other type gets plain
            // ToString text.
            string stValue = ConvertIEC.Format(boolValue, param);
            param.Value = stValue;
         }
      }

      public void Write(long paramID, object value)
      {
         IParameter param = pset.GetParameter(paramID);
         if (param != null)
         {
            // Format casts the value to bool for a BOOL parameter, so a non-bool value there
            // throws InvalidCastException. Other values go out as their ToString text.
            string stValue = ConvertIEC.Format(value, param);
            param.Value = stValue;
         }
      }
   }

   public class ParamUtil
   {
      /// <summary>
      /// Runs of whitespace collapse and brackets and commas act as separators, so "[192, 168,
      /// 0,1]" yields four tokens. Convert.ToByte accepts the leading space left in each token.
      /// </summary>
      public static byte[] CreateIPfromArrayString(string stValue)
      {
         byte[] buffer = new byte[4];

         string stNormalized = Regex.Replace(stValue, @"\s+", " ");
         string[] tokens = stNormalized.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
         if (tokens.Length == 4)
         {
            for (int i = 0; i < 4; i++)
            {
               buffer[i] = System.Convert.ToByte(tokens[i]);
            }
         }
         return buffer;
      }

      public static string CreateArrayStringFromIP(byte[] ipBytes)
      {
         if(ipBytes != null && ipBytes.Length == 4)
         {
            return "[" + ipBytes[0] + ", " + ipBytes[1] + ", " + ipBytes[2] + ", " + ipBytes[3] + "]";
         }
         return null;
      }
   }

   /// <summary>
   /// Copies identifier, visible name and description at construction, so later changes to the
   /// source entry are not reflected. It adds the entry's value parsed as T.
   /// </summary>
   public class ExtEnumerationValue<T> : IEnumerationValue
   {
      private string _identifier;
      private string _visibleName;
      private string _description;
      private T _value;

      public ExtEnumerationValue(IEnumerationValue iEnum, T value)
      {
         _identifier = iEnum.Identifier;
         _visibleName = iEnum.VisibleName;
         _description = iEnum.Description;
         _value = value;
      }

      public T Value
      {
         get
         {
            return _value;
         }
      }

      public string Identifier
      {
         get
         {
            return _identifier;
         }
      }

      public string VisibleName
      {
         get
         {
            return _visibleName;
         }
      }

      public string Description
      {
         get
         {
            return _description;
         }
      }
   }
}
