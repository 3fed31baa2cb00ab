/*
 * Wraps device parameters in typed adapters and writes values back in the text form the parameters
 * store. ParameterSetAdapter looks up a parameter by ID in an IParameterSet2 and hands it to a new
 * adapter through the Parameter setter. The setter immediately calls the subclass's wrap, so the
 * parsed value, range or enumeration list is cached before the adapter is returned. The write
 * overloads go the other way, formatting bytes, text, booleans or objects into the parameter's
 * Value. ParamUtil converts between four IP bytes and bracketed array text, and the
 * IPropertyConverter classes reuse it.
 */
using System;
using System.Linq;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    /// <summary>
    /// Base for typed views of one parameter. Subclasses cache a parsed form in wrap, and a missing
    /// parameter is held as a null Parameter rather than raising an exception.
    /// </summary>
    public abstract class ParamAdapter
    {
        private IParameter _parameter;

        /// <summary>
        /// Called on every assignment to Parameter, including null, so implementations check Exists
        /// before reading the parameter.
        /// </summary>
        protected abstract void wrap(IParameter param);

        public IParameter Parameter
        {
            get { return _parameter;}
            // Assigning again re-runs wrap, so cached values follow the latest parameter. Fields
            // that a subclass's wrap skips keep their earlier values.
            set
            {
                _parameter = value;
                this.wrap(_parameter);
            }
        }

        public ParamAdapter() { } //macht den default constructor zugänglich

        /// <summary>
        /// Calls the virtual wrap from the base constructor. Subclass field initializers have
        /// already run at that point, but subclass constructor bodies have not.
        /// </summary>
        public ParamAdapter(IParameter param)
        {
            this.Parameter = param;
        }

        /// <summary>
        /// Raw stored text of the parameter, or null when no parameter is wrapped.
        /// </summary>
        public string Value
        {
            get
            {
                if (this.Exists)
                    return Parameter.Value;
                else
                    return null;
            }
        }

        public bool Exists
        {
            get
            {
                return !(this.Parameter == null);
            }
        }
    }

    public class RangeParameter<T> : ParamAdapter
        where T : IConvertible
    {
        /// <summary>
        /// Reads min and max only for range-typed parameters. Otherwise Minimum and Maximum stay as
        /// they were, which on a fresh adapter is default(T), for example 0 for int.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (Exists && this.Parameter.IsRangeType)
            {
                ConvertIEC.TryParseNumeric<T>(Parameter.MinValue, out this.min);
                ConvertIEC.TryParseNumeric<T>(Parameter.MaxValue, out this.max);
            }
        }

        private T min = default(T);
        private T max = default(T);

        public RangeParameter() { } //macht den default constructor zugänglich

        public T Minimum { get { return this.min; } }
        public T Maximum { get { return this.max; } }
    }

    public class NumberParameter<T> : ParamAdapter
        where T : IConvertible
    {
        /// <summary>
        /// Parses the stored text as T. What NumericValue holds when parsing fails is left to
        /// ConvertIEC.TryParseNumeric.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (Exists)
                valid = ConvertIEC.TryParseNumeric<T>(param.Value, out this._numericValue);
        }

        private T _numericValue;
        private bool valid = false;

        public NumberParameter() { } //macht den default constructor zugänglich

        public T NumericValue { get { return _numericValue; } }
    }

    public class StringParameter : ParamAdapter
    {
        /// <summary>
        /// Adds nothing beyond the base class; Value already returns the raw text.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (this.Exists)
                return; /* ...no extended behaviour until now... */
        }

        public StringParameter() { } //macht den default constructor zugänglich
    }

    public class IPAddressParameter : ParamAdapter
    {
        private byte[] _addressBytes;

        /// <summary>
        /// Parses the stored text into four bytes through ParamUtil. Text that does not split into
        /// exactly four parts yields four zero bytes.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (Exists)
                _addressBytes = ParamUtil.createIPfromArrayString(param.Value);
        }

        public byte[] AddressBytes { get { return _addressBytes; } }

        public IPAddressParameter() { } //macht den default constructor zugänglich
    }

    public class BooleanParameter : ParamAdapter
    {
        /// <summary>
        /// Parses the stored text with ConvertIEC.TryParseBool; on an adapter with no parameter,
        /// BooleanValue stays false.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (Exists)
                valid = ConvertIEC.TryParseBool(param.Value, out this._booleanValue);
        }

        private bool _booleanValue;
        private bool valid = false;

        public BooleanParameter() { } //macht den default constructor zugänglich

        public bool BooleanValue { get { return _booleanValue; } }
    }

    public class EnumerationParameter<T> : ParamAdapter
        where T : IConvertible
    {
        protected override void wrap(IParameter param)
        {
            // Builds one ExtEnumerationValue per enumeration value, in the same order. A value
            // whose text does not parse as T leaves a null slot, so code reading EnumValues has to
            // expect nulls. A parameter that is not an IEnumerationDataElement leaves the list
            // unchanged.
            if (Exists && Parameter.IsEnumeration)
            {
                IEnumerationDataElement _enum = param as IEnumerationDataElement;
                if (_enum != null)
                {
                    IEnumerationValue[] enumValues = _enum.EnumerationValues;
                    this._enums = new ExtEnumerationValue<T>[enumValues.Length];
                    for (int i = 0; i < enumValues.Length; i++)
                    {
                        string valueString = _enum.GetValueForEnumeration(enumValues[i]);
                        T value;
                        bool valid = ConvertIEC.TryParseNumeric<T>(valueString, out value);
                        if (valid)
                            this._enums[i] = new ExtEnumerationValue<T>(enumValues[i], value);
                    }
                }
            }
        }

        /// <summary>
        /// Starts as an empty array and is only ever replaced by another array, so EnumValues is
        /// never null.
        /// </summary>
        private ExtEnumerationValue<T>[] _enums = new ExtEnumerationValue<T>[0];

        public EnumerationParameter() { } //macht den default constructor zugänglich

        public ExtEnumerationValue<T>[] EnumValues { get { return this._enums; } }
    }

    /// <summary>
    /// Reads parameters of one parameter set by ID into typed adapters and writes values back by
    /// ID. When GetParameter returns null, the read methods give adapters with Exists false and the
    /// write methods do nothing.
    /// </summary>
    public class ParameterSetAdapter
    {
        private IParameterSet2 pset;

        public ParameterSetAdapter(IParameterSet2 pset)
        {
            this.pset = pset;
        }

        /* GET STANDARD PARAMETERS: */

        public IPAddressParameter readIP(long paramID)
        {
            // The object initializer sets Parameter after the constructor runs, which triggers
            // wrap with the looked-up parameter.
            return new IPAddressParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public NumberParameter<T> readNumber<T>(long paramID)
            where T : IConvertible
        {
            return new NumberParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        public RangeParameter<T> readRange<T>(long paramID)
            where T : IConvertible
        {
            return new RangeParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        public BooleanParameter readBool(long paramID)
        {
            return new BooleanParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public StringParameter readString(long paramID)
        {
            return new StringParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public EnumerationParameter<T> readEnumeration<T>(long paramID)
            where T : IConvertible
        {
            return new EnumerationParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        /* SET GENERAL PARAMETERS: */

        public void write(long paramID, byte[] ipBytes)
        {
            // Null bytes, or bytes not exactly four long, give null text. write(long, string) then
            // stores that as '' for string-typed parameters, or as null otherwise.
            string ipString = ParamUtil.createArrayStringFromIP(ipBytes);
            write(paramID, ipString);
        }

        public void write(long paramID, string txt)
        {
            IParameter p = pset.GetParameter(paramID);
            if (p != null)
            {
                if (ConvertIEC.getTypeClass(p.BaseType) == TypeClass.String)
                {   //string parameters must be put within quotation marks!
                    // $ is doubled first and each quote then becomes $', so the $ inserted for a
                    // quote is not doubled again. Example: it's $5 becomes 'it$'s $$5'. Null text
                    // becomes ''.
                    p.Value = "'" + (txt ?? string.Empty).Replace("$", "$$").Replace("'", "$'") + "'";
                    return;
                }
                // Other base types take the text unchanged, so the caller must already supply it
                // in the parameter's own format.
                p.Value = txt;
            }
        }

        public void write(long paramID, bool boolValue)
        {
            IParameter p = pset.GetParameter(paramID);
            if (p != null)
            {
                string txt = ConvertIEC.Format(boolValue, p);
                p.Value = txt;
            }
        }

        /// <summary>
        /// Overload resolution uses the static type. A bool or byte[] argument goes to its own
        /// overload, but a string passed as object comes here and goes through ConvertIEC.Format
        /// instead of the quoting path.
        /// </summary>
        public void write(long paramID, object value)
        {
            IParameter p = pset.GetParameter(paramID);
            if (p != null)
            {
                string txt = ConvertIEC.Format(value, p);
                p.Value = txt;
            }
        }
    }

    public class ParamUtil
    {
        /// <summary>
        /// Parses IEC array text such as [192, 168, 0, 1]. Whitespace runs collapse to one space,
        /// then the text is split on brackets and commas with empty pieces dropped, giving 192, '
        /// 168', ' 0' and ' 1'. Convert.ToByte accepts the surrounding spaces. A part count other
        /// than four returns four zero bytes. A part that is not a number, or is above 255, throws
        /// from Convert.ToByte.
        /// </summary>
        public static byte[] createIPfromArrayString(string stValue)
        {
            byte[] ipAddress = new byte[4];

            //simplify string:
            string stSimplified = System.Text.RegularExpressions.Regex.Replace(stValue, @"\s+", " ");

            //split string into parts (sort of workarounding the IEC-Array notation):
            string[] ipParts = stSimplified.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
            if (ipParts.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    ipAddress[i] = Convert.ToByte(ipParts[i]);
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Inverse of createIPfromArrayString: {192,168,0,1} becomes [192, 168, 0, 1]. Null, or any
        /// length other than four, gives null.
        /// </summary>
        public static string createArrayStringFromIP(byte[] ipBytes)
        {
            if (ipBytes != null && ipBytes.Length == 4)
            {
                return "[" + ipBytes[0] + ", " + ipBytes[1] + ", " + ipBytes[2] + ", " + ipBytes[3] + "]";
            }
            return null;
        }
    }

    //converter class for converting from and to type string and byte[]
    internal class IPConverter : IPropertyConverter
    {
        #region IPropertyConverter Members

        /// <summary>
        /// The target type picks the direction: string means bytes to text, and any other type
        /// means text to bytes. In the string direction, an input that is not a byte[] becomes null
        /// through the as cast, so the result is null.
        /// </summary>
        public object ConvertTo(object obj, Type type)
        {
            if (type == typeof(string))
            {
                return ParamUtil.createArrayStringFromIP(obj as byte[]);
            }
            else
            {
                return ParamUtil.createIPfromArrayString(obj as string);
            }
        }

        #endregion
    }

    public class ObjectArrayToByteArrayConverter : IPropertyConverter
    {
        #region IPropertyConverter Members
        /// <summary>
        /// Ignores the requested type and converts each element with Convert.ToByte, which throws
        /// for values above 255. Anything that is not an object[] at runtime, including a byte[],
        /// returns null, because arrays of value types are not object[].
        /// </summary>
        public object ConvertTo(object obj, Type type)
        {
            object[] list = obj as object[];
            if (list != null)
            {
                return Array.ConvertAll(list, o => Convert.ToByte(o));
            }
            else
                return null;
        }
        #endregion
    }

    /// <summary>
    /// Copies the identifier, visible name and description from the source enumeration value at
    /// construction and pairs them with the parsed typed value. Later reads never go back to the
    /// source.
    /// </summary>
    public class ExtEnumerationValue<T> : IEnumerationValue
    {
        private string _identifier;
        private string _visibleName;
        private string _description;

        private T _value;

        public ExtEnumerationValue(IEnumerationValue iEnum, T value)
        {
            this._identifier = iEnum.Identifier;
            this._visibleName = iEnum.VisibleName;
            this._description = iEnum.Description;

            this._value = value;
        }

        public T Value { get { return this._value; } }
    
        #region IEnumerationValue Members

        public string Identifier
        {
            get { return this._identifier; }
        }

        public string VisibleName
        {
            get { return this._visibleName; }
        }

        public string Description
        {
            get { return this._description; }
        }
        #endregion
    }
}
