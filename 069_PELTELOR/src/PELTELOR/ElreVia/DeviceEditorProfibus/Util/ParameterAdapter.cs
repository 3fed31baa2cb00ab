/*
 * Typed adapters over IDataElement parameters, all parsing once at assignment time.
 * StructParameter navigates a structured element by component name and hands each component to a
 * new adapter, whose Parameter setter triggers its Wrap; numeric, string, array, boolean, range
 * and enumeration adapters then convert the raw text through ConvertIEC or ParamUtil and cache the
 * result, and the implicit operators return that cached value. Writing goes back through
 * StructParameter, which stores text into the component element. An adapter doesn't re-read its
 * element later, so values written afterwards aren't seen by adapters created earlier.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util
{
    public class StructParameter : ParamAdapter
    {
        /// <summary>
        /// Nothing is cached here; components are looked up anew on each Read or Write call.
        /// </summary>
        protected override void Wrap(IDataElement param)
        {
            
        }

        /// <summary>
        /// If the indexer yields null, the returned adapter's Exists is false and its numeric value
        /// stays default(T).
        /// </summary>
        public NumberParameter<T> ReadNumber<T>(string component) where T : IConvertible
        {
            NumberParameter<T> param = new NumberParameter<T>();
            param.Parameter = this.Parameter[component];
            return param;
        }

        public BooleanParameter ReadBool(string component)
        {
            BooleanParameter param = new BooleanParameter();
            param.Parameter = this.Parameter[component];
            return param;
        }

        public StringParameter ReadString(string component)
        {
            StringParameter param = new StringParameter();
            param.Parameter = this.Parameter[component];
            return param;
        }

        public ArrayParameter<T> ReadArray<T>(string component) where T : IConvertible
        {
            ArrayParameter<T> param = new ArrayParameter<T>();
            param.Parameter = this.Parameter[component];
            return param;
        }

        public StructParameter ReadStruct(string component)
        {
            StructParameter param = new StructParameter();
            param.Parameter = this.Parameter[component];
            return param;
        }

        /// <summary>
        /// A missing component is ignored silently.
        /// </summary>
        public void Write(string component, string txt)
        {
            IDataElement element = this.Parameter[component];
            if (element != null)
            {
                if (ConvertIEC.GetTypeClass(element.BaseType) == TypeClass.String)
                {
                    // Produces an IEC string literal: $ is doubled before quotes become $', so the
                    // $ added for a quote isn't doubled again; e.g. it's becomes 'it$'s', and null
                    // becomes ''.
                    element.Value = "'" + (txt ?? string.Empty).Replace("$", "$$").Replace("'", "$'") + "'";
                }
                else
                {
                    element.Value = txt;
                }
            }
        }

        /// <summary>
        /// Uses Convert.ToString, i.e. the current culture, and applies no quoting or escaping even
        /// for string-typed elements.
        /// </summary>
        public void Write(string component, IConvertible conv)
        {
            IDataElement element = this.Parameter[component];
            if (element != null)
            {
                string txt = Convert.ToString(conv);
                element.Value = txt;
            }
        }
    }

    public class RangeParameter<T> : ParamAdapter where T : IConvertible
    {
        /// <summary>
        /// Stay default(T) unless the wrapped element exists and is a range type.
        /// </summary>
        private T min = default(T);
        private T max = default(T);

        public T Minimum
        {
            get
            {
                return this.min;
            }
        }

        public T Maximum
        {
            get
            {
                return this.max;
            }
        }

        protected override void Wrap(IDataElement param)
        {
            if (this.Exists && this.Parameter.IsRangeType)
            {
                ConvertIEC.TryParseNumeric<T>(this.Parameter.MinValue, out this.min);
                ConvertIEC.TryParseNumeric<T>(this.Parameter.MaxValue, out this.max);
            }
        }
    }

    public class NumberParameter<T> : ParamAdapter where T : IConvertible
    {
        private T _numericValue;
        private bool valid;

        public T NumericValue 
        { 
            get 
            { 
                return this._numericValue; 
            } 
        }

        protected override void Wrap(IDataElement param)
        {
            if (this.Exists)
            {
                // An empty value counts as valid but leaves NumericValue unchanged, which is
                // default(T) on a fresh adapter.
                if (!string.IsNullOrEmpty(param.Value))
                {
                    valid = ConvertIEC.TryParseNumeric<T>(param.Value, out this._numericValue);
                }
                else
                {
                    valid = true;
                }
            }
        }

        public static implicit operator T(NumberParameter<T> param)
        {
            return param.NumericValue;
        }
    }

    public class StringParameter : ParamAdapter
    {
        private bool _valid;
        private string _stStringValue;

        public string StringValue
        {
            get
            {
                return this._stStringValue;
            }
        }

        /// <summary>
        /// Caches the text as produced by ConvertIEC.TryParseString from the raw value; without an
        /// element StringValue stays null.
        /// </summary>
        protected override void Wrap(IDataElement param)
        {
            if (this.Exists)
            {
                _valid = ConvertIEC.TryParseString(this.Parameter.Value, out this._stStringValue);
            }
        }

        public static implicit operator string(StringParameter param)
        {
            return param.StringValue;
        }
    }

    public class ArrayParameter<T> : ParamAdapter where T : IConvertible
    {
        private bool _valid;
        private T[] _arrayElements;

        /// <summary>
        /// ArrayElements stays null when no element is wrapped; otherwise it holds whatever
        /// ParamUtil.CreateNumericArray returns for the raw text.
        /// </summary>
        protected override void Wrap(IDataElement param)
        {
            if (this.Exists)
            {
                _arrayElements = ParamUtil.CreateNumericArray<T>(this.Parameter.Value, out _valid);
            }
        }

        public T[] ArrayElements
        {
            get
            {
                return this._arrayElements;
            }
        }

        public static implicit operator T[](ArrayParameter<T> param)
        {
            return param.ArrayElements;
        }
    }

    public class BooleanParameter : ParamAdapter
    {
        private bool _booleanValue;
        private bool valid;

        public bool BooleanValue
        {
            get
            {
                return this._booleanValue;
            }
        }

        /// <summary>
        /// Without an element, BooleanValue stays false.
        /// </summary>
        protected override void Wrap(IDataElement param)
        {
            if (this.Exists)
            {
                valid = ConvertIEC.TryParseBool(this.Parameter.Value, out this._booleanValue);
            }
        }

        public static implicit operator bool(BooleanParameter param)
        {
            return param.BooleanValue;
        }
    }

    public class EnumerationParameter<T> : ParamAdapter where T : IConvertible
    {
        /// <summary>
        /// Starts as an empty array, so EnumValues is non-null even when nothing is wrapped.
        /// </summary>
        private ExtEnumerationValue<T>[] _enums = new ExtEnumerationValue<T>[0];

        public ExtEnumerationValue<T>[] EnumValues
        {
            get
            {
                return _enums;
            }
        }

        /// <summary>
        /// Only elements flagged as enumerations that also implement IEnumerationDataElement are
        /// read; anything else leaves EnumValues unchanged.
        /// </summary>
        protected override void Wrap(IDataElement param)
        {
            if (this.Exists && this.Parameter.IsEnumeration)
            {
                IEnumerationDataElement enumeration = this.Parameter as IEnumerationDataElement;
                if (enumeration != null)
                {
                    IEnumerationValue[] values = enumeration.EnumerationValues;
                    _enums = new ExtEnumerationValue<T>[values.Length];
                    // Each symbolic value is looked up for its text, which is then parsed as T.
                    for (int i = 0; i < values.Length; i++)
                    {
                        string data = enumeration.GetValueForEnumeration(values[i]);
                        T value;
                        bool result = ConvertIEC.TryParseNumeric<T>(data, out value);
                        // Values whose text fails to parse leave their slot at its default, so the
                        // array keeps its length but can have empty positions.
                        if (result)
                        {
                            _enums[i] = new ExtEnumerationValue<T>(values[i], value);
                        }
                    }
                }
            }
        }
    }
}
