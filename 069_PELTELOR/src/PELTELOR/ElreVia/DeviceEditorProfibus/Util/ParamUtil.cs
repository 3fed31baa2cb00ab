/*
 * Converts between bracketed IEC-style array text and arrays, and wraps an enumeration value
 * together with a typed value.
 */
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.DeviceObject;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util {
    public class ParamUtil {

        /// <summary>
        /// Collapses runs of whitespace to one space, then splits on brackets and commas and drops
        /// empty pieces. "[1, 2,3]" gives "1", " 2" and "3", each passed unchanged to
        /// ConvertIEC.TryParseNumeric. A piece that fails throws with the whole input in the
        /// message, so error is false whenever a value is returned. "[]" gives an empty array.
        /// </summary>
        public static T [] CreateNumericArray<T>(string stValue, out bool error)where T:IConvertible {
            string ss = Regex.Replace(stValue, @"\s+", " ");
            string [] parts= ss.Split(new char[] {'[',',',']'}, StringSplitOptions.RemoveEmptyEntries );
            T[] ints = Array.ConvertAll(parts, (part) => {
                T parsedResult;
                bool digitLimitCut;
                if (ConvertIEC.TryParseNumeric<T>(part, out parsedResult, out digitLimitCut)) {
                    return parsedResult;
                }
                else throw new Exception("Error converting array: " +stValue);
                
            });
            error = false;
            return ints;
        }

        /// <summary>
        /// Writes the bytes in decimal with commas and no spaces. {1, 2} gives "[1,2]" and an empty
        /// array gives "[]".
        /// </summary>
        internal static string CreateIECArray(byte[] data) {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < data.Length; i++) {
                sb.Append(data[i]);
                if (i < data.Length - 1) sb.Append(",");
            }

            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Uses comma-space separators, so {1, 2, 3, 4} gives "[1, 2, 3, 4]". Returns null unless
        /// exactly four bytes are given.
        /// </summary>
        public static string CreateArrayStringFromIP(byte[] ipBytes) {
            if (ipBytes != null && ipBytes.Length == 4) {
                string ipString = "[" + ipBytes[0] + ", " + ipBytes[1] + ", " + ipBytes[2] + ", " + ipBytes[3] + "]";
                return ipString;
            }
            return null;
        }
    }

    public class ExtEnumerationValue<T>:IEnumerationValue {
        private string _identifier;
        private string _visibleName;
        private string _description;
        private T _value;

        /// <summary>
        /// Reads the three texts once here, so the wrapper keeps them as they were at construction.
        /// </summary>
        public ExtEnumerationValue(IEnumerationValue iEnum, T value) {
            _identifier = iEnum.Identifier;
            _visibleName = iEnum.VisibleName;
            _description = iEnum.Description;
            _value = value;
        }

        public T Value {
            get { return _value; }
        }

        public string Identifier {
            get { return _identifier; }
        }

        public string VisibleName {
            get { return _visibleName; }
        }

        public string Description {
            get { return _description; }
        }
    }
}
