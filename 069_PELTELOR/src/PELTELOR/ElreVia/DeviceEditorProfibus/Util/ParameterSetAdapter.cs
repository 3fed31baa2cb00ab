/*
 * Reads and writes entries of an IParameterSet2 by id. The Read methods wrap the looked-up
 * parameter in a typed accessor. The Write overloads turn a value into parameter text and store it
 * in Value.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util {
    public class ParameterSetAdapter {
        private IParameterSet2 pset;

        public ParameterSetAdapter(IParameterSet2 pset) {
            this.pset = pset;
        }

        /// <summary>
        /// No Read method checks the lookup, so an unknown id gives a wrapper around whatever
        /// GetParameter returns.
        /// </summary>
        public ArrayParameter<T> ReadArray<T>(long paramID) where T : IConvertible {
            return new ArrayParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        public StructParameter ReadStruct(long paramID) {
            return new StructParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public NumberParameter<T> ReadNumber<T>(long paramID) where T : IConvertible {
            return new NumberParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        public RangeParameter<T> ReadRange<T>(long paramID) where T : IConvertible {
            return new RangeParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        public BooleanParameter ReadBool(long paramID) {
            return new BooleanParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public StringParameter ReadString(long paramID) {
            return new StringParameter() { Parameter = pset.GetParameter(paramID) };
        }

        public EnumerationParameter<T> ReadEnumeration<T>(long paramID) where T : IConvertible {
            return new EnumerationParameter<T>() { Parameter = pset.GetParameter(paramID) };
        }

        /// <summary>
        /// An ipBytes that is null or not four bytes long becomes a null string. Write(string) then
        /// stores '' for a string-typed parameter and null for any other.
        /// </summary>
        public void Write(long paramID, byte[] ipBytes) {
            string stTmp = ParamUtil.CreateArrayStringFromIP(ipBytes);
            Write(paramID, stTmp);
        }

        public void Write(long paramID, string txt) {
            IParameter data = pset.GetParameter(paramID);
            // When GetParameter gives null for an unknown id, nothing is written; the bool and
            // object overloads behave the same way.
            if (data != null) {
                // String-typed parameters take a quoted IEC literal, so abc is stored as 'abc'.
                // txt goes between the quotes with $ and ' written as $$ and $'.
                if (ConvertIEC.GetTypeClass(data.BaseType) == TypeClass.String) {
                    data.Value = "'" + (txt ?? string.Empty).Replace("$", "$$").Replace("'", "$'") + "'";
                }
                else {
                    data.Value = txt;
                }
            }
        }

        public void Write(long paramID, bool boolValue) {
            IParameter data = pset.GetParameter(paramID);
            if (data != null) {
                // Formatting is left to ConvertIEC.Format, which is given the parameter as well as
                // the value.
                string txt = ConvertIEC.Format(boolValue, data);
                data.Value = txt;
            }
        }

        /// <summary>
        /// Chosen for any argument other than a string, byte array or bool, since those bind to the
        /// more specific overloads.
        /// </summary>
        public void Write(long paramID, object value) {
            IParameter data = pset.GetParameter(paramID);
            if (data != null) {
                string txt = ConvertIEC.Format(value, data);
                data.Value = txt;
            }
        }
    }

}
