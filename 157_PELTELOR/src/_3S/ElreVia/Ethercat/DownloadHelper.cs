/*
 * Reads and writes typed values inside a byte buffer, and converts byte arrays to and from
 * bracketed text. DataType describes a field either as an IEC type with a byte size or as a bit
 * range inside one byte, and each PrmDataUtil accessor branches on IsBitfield. Whole-byte values
 * are stored little-endian, lowest byte at the offset, and bit ranges are isolated with
 * CreateBitMask. The read methods accept offsets past the buffer end, while the write methods
 * check bounds and throw ArgumentOutOfRangeException; writers change the passed array in place and
 * return it.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
    abstract class PrmDataUtil
    {
        /// <summary>
        /// Gets the PRM data value specified by the offset and data type.
        /// </summary>
        /// <param name="data">The PRM data array</param>
        /// <param name="lOffset">The byte offset</param>
        /// <param name="bits">Informationen about the data type</param>
        /// <returns></returns>
        public static long GetValue(byte[] data, long lOffset, DataType type)
        {
            // bitfieldvalue variable 
            int nBitfieldValue = 0;
            int nBitmask = 0;

            // A bit field always lives in the single byte at lOffset; an offset past the buffer
            // yields 0.
            if (type.IsBitfield)
            {
                nBitfieldValue = 0;
                nBitmask = 0;

                if (lOffset >= data.Length)
                {
                    return 0;
                }

                nBitfieldValue = data[lOffset];
                nBitmask = CreateBitMask(type.FirstBit, type.LastBit);
                nBitfieldValue = nBitfieldValue & nBitmask;

                // Example: FirstBit 2 and LastBit 4 give mask 0x1C; byte 0xB4 masked is 0x14, and
                // shifting down by 2 gives 5.
                return (byte)(nBitfieldValue >> type.FirstBit);
            }
            else
            {
                long lResult = 0;

                // Bytes are combined little-endian, byte i shifted left by 8*i; reads past the
                // buffer end are caught and count as 0, so a field cut off by the end reads as
                // partial data.
                for (int i = 0; i < type.Size; i++)
                {
                    long lIndexResult = 0;
                    try
                    {
                        lIndexResult = ((long)data[lOffset + i]) << (i * 8);
                    }
                    catch
                    {
                    }
                    lResult |= lIndexResult;
                }

                // Sign extension for signed types shorter than 8 bytes: if the top bit of the
                // field is set, all higher bits of the long are filled with ones. Example: Size 2
                // with bytes FE FF gives 0xFFFE, bit 15 is set, so the result becomes -2.
                if (type.IsSigned && type.Size < 8 && ((lResult & (1L << ((type.Size * 8) - 1))) != 0))
                {
                    lResult |= (((long)-1) << (type.Size * 8));
                }
                return lResult;
            }
        }

        /// <summary>
        /// Sets the PRM data value specified by the offset and data type.
        /// </summary>
        /// <param name="data">The PRM data array</param>
        /// <param name="lOffset">The byte offset</param>
        /// <param name="bits">Informationen about the data type</param>
        /// <param name="Value">new value</param>
        /// <returns></returns>
        public static byte[] SetValue(byte[] data, long lOffset, DataType type, long nValue)
        {
            if (type.IsBitfield)
            {
                int nBitfieldValueMask = 0;
                int nBitfieldValuenew = 0;
                // The value is cut to its low byte before shifting, and the mask then drops any
                // bits wider than the field.
                int nValueAsByte = (byte)nValue;

                if (lOffset >= data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset has to be smaller than size of data");
                }

                nBitfieldValueMask = data[lOffset];
                nBitfieldValuenew = CreateBitMask(type.FirstBit, type.LastBit);
                nBitfieldValueMask &= (~nBitfieldValuenew);
                nBitfieldValueMask |= (nValueAsByte << type.FirstBit) & nBitfieldValuenew;
                // Example: byte 0xFF, bits 2 to 4, value 1: clearing the field gives 0xE3, and
                // OR-ing in 1 shifted by 2 gives 0xE7.
                data[lOffset] = (byte)nBitfieldValueMask;
            }
            else
            {
                // Unlike GetValue, the whole field has to fit in the buffer before anything is
                // written.
                if (lOffset + type.Size > data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset + size has to be smaller than size of data");
                }

                long lNextValueToSet = nValue;
                // Writes the low Size bytes of the value, lowest first, and drops the higher
                // bytes. Example: 0x1234 with Size 2 writes 34 then 12.
                for (int i = 0; i < type.Size; i++)
                {
                    data[lOffset + i] = (byte)(lNextValueToSet & 0xff);
                    lNextValueToSet >>= 8;
                }
            }
            return data;
        }

        /// <summary>
        /// Sets the PRM data value specified by the offset and data type.
        /// </summary>
        /// <param name="data">The PRM data array</param>
        /// <param name="lOffset">The byte offset</param>
        /// <param name="bits">Informationen about the data type</param>
        /// <param name="Value">new value</param>
        /// <returns></returns>
        public static byte[] SetValueAsArray(byte[] data, long lOffset, DataType type, byte[] abyArray)
        {
            if (type.IsBitfield)
            {
                int nBitfieldValueMask = 0;
                int nBitfieldValuenew = 0;

                if (lOffset >= data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset has to be smaller than size of data");
                }

                nBitfieldValueMask = data[lOffset];
                nBitfieldValuenew = CreateBitMask(type.FirstBit, type.LastBit);
                nBitfieldValueMask &= (~nBitfieldValuenew);
                // The source byte is chosen by FirstBit / 8 and shifted by FirstBit % 8; for bits
                // within the first byte this is abyArray[0] shifted by FirstBit. If that index
                // lies outside the array, the target byte is left unchanged.
                int nArrayIndex = type.FirstBit / 8;
                if (nArrayIndex >= 0 && nArrayIndex < abyArray.Length)
                {
                    byte byFromArray = abyArray[nArrayIndex];
                    nBitfieldValueMask |= (byFromArray << (type.FirstBit % 8)) & nBitfieldValuenew;
                    data[lOffset] = (byte)nBitfieldValueMask;
                }
            }
            else
            {
                if (lOffset + type.Size > data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset + size has to be smaller than size of data");
                }
                // Copies at most Size bytes; if the array is shorter, the remaining target bytes
                // keep their old contents.
                for (int i = 0; i < type.Size; i++)
                {
                    if (i < abyArray.Length)
                    {
                        data[lOffset + i] = abyArray[i];
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Creates a bit mask covering the bits from the first to the last bit.
        /// </summary>
        /// <param name="nFirstBit">The first bit of the mask</param>
        /// <param name="nLastBit">The last bit of the mask</param>
        /// <returns></returns>
        public static int CreateBitMask(int nFirstBit, int nLastBit)
        {
            // The width is LastBit - FirstBit + 1, and that many one bits are shifted up to
            // FirstBit. Example: bits 3 to 5 give 7 << 3 = 0x38.
            int nBitmask = 1 << (nLastBit - nFirstBit + 1);
            nBitmask--;

            return nBitmask << nFirstBit;
        }

        /// <summary>
        /// Gets the PRM data value specified by the offset and data type as string.
        /// </summary>
        /// <param name="data">The PRM data array</param>
        /// <param name="lOffset">The byte offset</param>
        /// <param name="bits">Informationen about the data type</param>
        /// <returns>string</returns>
        public static string GetValueAsString(byte[] data, long lOffset, DataType type)
        {
            string result = string.Empty;

            // The bit field value becomes one character whose code is the field value; an offset
            // past the buffer gives an empty string.
            if (type.IsBitfield)
            {
                int nBitfieldValue = 0; // bitfieldvalue variable 
                int nBitmask = 0;

                if (lOffset >= data.Length)
                {
                    return string.Empty;
                }

                nBitfieldValue = data[lOffset];
                nBitmask = CreateBitMask(type.FirstBit, type.LastBit);
                nBitfieldValue = nBitfieldValue & nBitmask;
                char ch = (char)(nBitfieldValue >> type.FirstBit);
                result += ch;
            }
            else // AsString only works for one byte.
            {
                // Each byte maps to the character with the same code, and bytes past the buffer
                // end become spaces, so the result has Size characters.
                for (int i = 0; i < type.Size; i++)
                {
                    char ch = ' ';
                    try
                    {
                        ch = (char)data[lOffset + i];
                    }
                    catch
                    {
                    }
                    result += ch;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the PRM data value specified by the offset and data type as string.
        /// </summary>
        /// <param name="data">The PRM data array</param>
        /// <param name="lOffset">The byte offset</param>
        /// <param name="bits">Informationen about the data type</param>
        /// <param name="Value">new value</param>
        /// <returns></returns>
        public static byte[] SetValueAsString(byte[] data, long lOffset, DataType type, string stValue)
        {
            if (type.IsBitfield)
            {
                int nBitfieldValueMask = 0;
                int nBitfieldValuenew = 0;
                // Uses the low byte of the first character; an empty string throws
                // IndexOutOfRangeException here, before the bounds check runs.
                int nValueAsByte = (byte)stValue.ToCharArray()[0];

                if (lOffset >= data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset has to be smaller than size of data");
                }

                nBitfieldValueMask = data[lOffset];
                nBitfieldValuenew = CreateBitMask(type.FirstBit, type.LastBit);
                nBitfieldValueMask &= (~nBitfieldValuenew);
                nBitfieldValueMask |= (nValueAsByte << type.FirstBit) & nBitfieldValuenew;
                data[lOffset] = (byte)nBitfieldValueMask;
            }
            else // AsString only works for one byte.
            {
                if (lOffset + type.Size > data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", (object)lOffset, "Offset + size has to be smaller than size of data");
                }
                char[] abyField = stValue.ToCharArray();
                // The string needs at least Size characters; extra characters are ignored, and
                // each character keeps only its low byte.
                if (abyField.Length < type.Size)
                {
                    throw new ArgumentException("Value has to hold at least size characters", "stValue");
                }
                for (int i = 0; i < type.Size; i++)
                {

                    data[lOffset + i] = (byte)abyField[i];
                }
            }
            return data;
        }

        internal static byte[] ConvertStringToArray(string stValue, uint uiNumber)
        {
            byte[] byValue = null;

            IConverterFromIEC fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            stValue = stValue.Replace("[", "");
            stValue = stValue.Replace("]", "");
            // Brackets are removed wherever they appear, then the rest is split at commas; an
            // empty string gives no elements instead of one empty element.
            string[] stSubValues = stValue.Length == 0 ? new string[0] : stValue.Split(',');

            // if uiNumber = 0: There is no fix length of array
            if (uiNumber == 0)
            {
                // Zero means no fixed length, so the array size follows the element count.
                uiNumber = (uint)stSubValues.Length;
            }
           
            object fromValue;
            TypeClass fromClass;
            // More elements than uiNumber returns null; fewer leaves the trailing bytes at 0.
            // Example: "[1,2,3]" with uiNumber 4 gives 1,2,3,0.
            if (stSubValues.Length <= uiNumber)
            {
                byValue = new byte[uiNumber];

                int i = 0;
                // Each element is parsed as an IEC integer and converted to a byte; the first
                // element that throws, for instance a value above 255 in Convert.ToByte, ends the
                // loop, keeping earlier bytes and leaving the rest at 0.
                try
                {
                    foreach (string stSubValue in stSubValues)
                    {

                        fromIEC.GetInteger(stSubValue, out fromValue, out fromClass);
                        byValue[i] = Convert.ToByte(fromValue);
                        i++;
                    }
                }
                catch
                {
                }
            }

            return byValue;
        }

        internal static string ConvertArrayToString(byte[] byAddress)
        {
            // Keyword display mode is the default format.
            return ConvertArrayToString(byAddress, DisplayMode.Keyword);
        }

        internal static string ConvertArrayToString(byte[] byAddress, DisplayMode displaymode)
        {
            if (byAddress != null)
            {
                // Builds the bracketed, comma-separated form that ConvertStringToArray reads, with
                // each byte formatted by the IEC converter; a null array gives an empty string and
                // an empty array gives "[]".
                string result = "[";
                IConverterToIEC toIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, displaymode);
                for (int i = 0; i < byAddress.Length; i++)
                {
                    result += toIEC.GetInteger(byAddress[i], TypeClass.Byte);
                    if (i < byAddress.Length - 1)
                    {
                        result += ",";
                    }
                }
                result += "]";
                return result;
            }
            else
            {
                return string.Empty;
            }
        }
    }


    /// <summary>
    /// Class for the datatypes (like PDO, SDO) for all devices 
    /// </summary>
    public class DataType
    {
        private string _stIecDataType;
        private int _nSize;
        private bool _bSigned = false;
        private int _nFirstBit = -1;
        private int _nLastBit = -1;

        /// <summary>
        /// Parses the IEC type text to decide signedness: only SInt, Int, DInt and LInt count as
        /// signed. The bit range stays at -1 to -1.
        /// </summary>
        public DataType(string stIecDataType, int nSize)
        {
            _stIecDataType = stIecDataType;
            _nSize = nSize;
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stIecDataType, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            ICompiledType type = parser.ParseTypeDeclaration();

            _bSigned = false;
            switch (type.Class)
            {
                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                    _bSigned = true;
                    break;
                default:
                    _bSigned = false;
                    break;
            }
        }

        /// <summary>
        /// A bit field has no IEC type name, and IsBitfield tests exactly that; its Size stays 0
        /// and it is never signed.
        /// </summary>
        public DataType(int nFirstBit, int nLastBit)
        {
            _stIecDataType = null;
            _nFirstBit = nFirstBit;
            _nLastBit = nLastBit;
        }

        public string IecDataType
        {
            get
            {
                // Bit fields report an empty string instead of null.
                if (_stIecDataType != null)
                    return _stIecDataType;
                else return "";
            }
        }

        public int Size
        {
            get { return _nSize; }
        }

        public bool IsSigned
        {
            get { return _bSigned; }
        }

        public int FirstBit
        {
            get { return _nFirstBit; }
        }

        public int LastBit
        {
            get { return _nLastBit; }
        }

        public bool IsBitfield
        {
            get { return _stIecDataType == null; }
        }

        public DataType Duplicate()
        {
            // The string constructor leaves the bit range at -1, so the initializer copies
            // FirstBit and LastBit in after it runs.
            return new DataType(_stIecDataType, _nSize) { _nFirstBit = _nFirstBit, _nLastBit = _nLastBit };
        }
    }
}
