/*
 * Maps parameter IDs from a device parameter set to typed wrappers for reading and to formatted
 * value strings for writing. Each Read method creates a new wrapper and assigns it the parameter
 * looked up by ID, with no null check, while each Write overload looks the parameter up and does
 * nothing when it is null. ParamUtil converts between four-byte IP arrays and bracketed text such
 * as "[192, 168, 0, 1]", and the byte-array Write overload goes through that text and then the
 * string overload.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util
{
    public class ParameterSetAdapter
    {
        IParameterSet2 pset;

        public ParameterSetAdapter(IParameterSet2 pset)
        {
            this.pset = pset;
        }

        public IPAddressParameter ReadIP(long paramID)
        {
            IPAddressParameter result = new IPAddressParameter();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        public NumberParameter<T> ReadNumber<T>(long paramID) where T : IConvertible
        {
            NumberParameter<T> result = new NumberParameter<T>();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        public RangeParameter<T> ReadRange<T>(long paramID) where T : IConvertible
        {
            RangeParameter<T> result = new RangeParameter<T>();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        public BooleanParameter ReadBool(long paramID)
        {
            BooleanParameter result = new BooleanParameter();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        public StringParameter ReadString(long paramID)
        {
            StringParameter result = new StringParameter();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        public EnumerationParameter<T> ReadEnumeration<T>(long paramID) where T : IConvertible
        {
            EnumerationParameter<T> result = new EnumerationParameter<T>();
            result.Parameter = pset.GetParameter(paramID);
            return result;
        }

        /// <summary>
        /// If ipBytes is null or not four bytes long, txt is null, so a string-typed parameter
        /// receives '' and any other parameter receives null.
        /// </summary>
        public void Write(long paramID, byte[] ipBytes)
        {
            string txt = ParamUtil.CreateArrayStringFromIP(ipBytes);
            this.Write(paramID, txt);
        }

        public void Write(long paramID, string txt)
        {
            IParameter param = pset.GetParameter(paramID);

            if (param != null)
            {
                // String-typed parameters get an IEC string literal. Doubling '$' first keeps the
                // '$' added before each quote from being doubled again, so a'b$ becomes 'a$'b$$'.
                // Null text becomes ''.
                if (ConvertIEC.GetTypeClass(param.BaseType) == TypeClass.STRING)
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
                string value = ConvertIEC.Format(boolValue, param);
                param.Value = value;
            }
        }

        public void Write(long paramID, object value)
        {
            IParameter param = pset.GetParameter(paramID);

            if (param != null)
            {
                string txt = ConvertIEC.Format(value, param);
                param.Value = txt;
            }
        }
    }

    public class ParamUtil
    {
        public static byte[] CreateIPfromArrayString(string stValue)
        {
            byte[] result;

            result = new byte[4];

            // Whitespace runs are collapsed before splitting on brackets and commas, and
            // Convert.ToByte tolerates the leftover spaces, so "[10, 0, 0, 1]" gives 10, 0, 0, 1.
            // Any other part count leaves four zero bytes, and a part above 255 or a non-numeric
            // part throws.
            string formValue = System.Text.RegularExpressions.Regex.Replace(stValue, @"\s+", " ");

            string[] arData = formValue.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
            if (arData.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    result[i] = System.Convert.ToByte(arData[i]);
                }
            }

            return result;
        }

        public static string CreateArrayStringFromIP(byte[] ipBytes)
        {
            if (ipBytes != null && ipBytes.Length == 4)
            {
                string result = "[" + ipBytes[0] + ", " + ipBytes[1] + ", " + ipBytes[2] + ", " + ipBytes[3] + "]";
                return result;
            }
            else
                return null;
        }
    }
}
