/*
 * Typed wrappers around a device parameter. ParamAdapter holds the IParameter and its raw Value
 * text, and each derived class parses that text into its own form (number, range limits, boolean,
 * IP address bytes, enumeration values) through ConvertIEC or ParamUtil. Parsing happens in wrap,
 * which runs each time Parameter is assigned, so a derived wrapper is made with its parameterless
 * constructor and filled by setting Parameter. A null parameter leaves the parsed fields
 * untouched.
 */
using System;
using System.Linq;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util
{
    public abstract class ParamAdapter
    {
        private IParameter _parameter;

        /// <summary>
        /// Called by the Parameter setter with the new parameter, also when it is null, so
        /// implementations check Exists before reading it.
        /// </summary>
        protected abstract void wrap(IParameter param);

        public IParameter Parameter
        {
            get { return _parameter;}
            set
            {
                _parameter = value;
                this.wrap(_parameter);
            }
        }

        public ParamAdapter() { } //macht den default constructor zugänglich

        /// <summary>
        /// Assigning through the property runs the derived class's wrap. The derived field
        /// initializers have already run by then, since C# runs them before the base constructor
        /// body.
        /// </summary>
        public ParamAdapter(IParameter param)
        {
            this.Parameter = param;
        }

        /// <summary>
        /// Null, not an empty string, when no parameter is set.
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
        /// The limits stay default(T) unless the parameter is a range type whose MinValue and
        /// MaxValue parse as integers that fit T.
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
        /// With no parameter, NumericValue keeps its last value, which is default(T) on a new
        /// wrapper. A value that does not parse or does not fit T sets it to default(T).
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
        /// ParamUtil turns the value text into address bytes. With no parameter the bytes stay as
        /// they were, null on a new wrapper.
        /// </summary>
        protected override void wrap(IParameter param)
        {
            if (Exists)
                _addressBytes = ParamUtil.CreateIPfromArrayString(param.Value);
        }

        public byte[] AddressBytes { get { return _addressBytes; } }

        public IPAddressParameter() { } //macht den default constructor zugänglich
    }

    public class BooleanParameter : ParamAdapter
    {
        /// <summary>
        /// Text that the IEC converter rejects gives BooleanValue false.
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
        /// <summary>
        /// Only parameters that are enumerations and also IEnumerationDataElement are read. The
        /// array then has one slot per enumeration value, in the same order, and a slot whose value
        /// text does not parse as T stays null. Otherwise EnumValues keeps its previous array,
        /// which is empty on a new wrapper.
        /// </summary>
        protected override void wrap(IParameter param)
        {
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

        private ExtEnumerationValue<T>[] _enums = new ExtEnumerationValue<T>[0];

        public EnumerationParameter() { } //macht den default constructor zugänglich

        public ExtEnumerationValue<T>[] EnumValues { get { return this._enums; } }
    }
}
