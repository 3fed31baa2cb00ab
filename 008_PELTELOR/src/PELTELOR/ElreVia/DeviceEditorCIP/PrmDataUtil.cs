/*
 * Describes how a parameter value sits in a byte buffer and reads or writes it there. A DataType
 * is either a whole value with a byte count and a sign flag, or a bit range inside one byte; a
 * null IEC name tells them apart. PrmDataUtil.GetValue and SetValue use that choice to pick
 * little-endian byte access or masked bit access. CreateBitMask builds the mask for both.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public class DataType
    {
        /// <summary>
        /// Null marks a bitfield; the other constructor stores the name as given, so an empty name
        /// still means a whole-value type.
        /// </summary>
        private string _stIecDataType;
        private int _nSize;
        private bool _bSigned;

        /// <summary>
        /// These stay -1 for whole-value types.
        /// </summary>
        private int _nFirstBit = -1;
        private int _nLastBit = -1;

        // type is not a bitfield
        public DataType(string stIecDataType, int nSize, bool bSigned)
        {
            _stIecDataType = stIecDataType;
            _nSize = nSize;
            _bSigned = bSigned;
        }
        // type is a bitfield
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
                if (_stIecDataType != null)
                    return _stIecDataType;
                else
                    return "";
            }
        }

        /// <summary>
        /// Byte count used by GetValue and SetValue; it is 0 for bitfields.
        /// </summary>
        public int Size
        {
            get
            {
                return _nSize;
            }
        }
        public bool IsSigned
        {
            get
            {
                return _bSigned;
            }
        }

        public int FirstBit
        {
            get
            {
                return _nFirstBit;
            }
        }
        public int LastBit
        {
            get
            {
                return _nLastBit;
            }
        }
        public bool IsBitfield
        {
            get
            {
                return (_stIecDataType == null);
            }
        }
        public DataType Duplicate()
        {
            DataType data = new DataType(_stIecDataType, _nSize, _bSigned);
            data._nFirstBit = _nFirstBit;
            data._nLastBit = _nLastBit;
            return data;
        }
    }

    internal abstract class PrmDataUtil
    {
        /// <summary>
        ///  should return a even padded length for the datatype
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lOffset"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static long GetValue(byte[] data, long lOffset, DataType type)
        {
            // A bitfield read looks only at the byte at lOffset, and an offset at or past the end
            // returns 0. Example: byte 0xB4 with bits 2 to 4 gives mask 0x1C; 0xB4 & 0x1C = 0x14,
            // and shifting right by 2 gives 5.
            if (type.IsBitfield)
            {
                int value = 0;
                int mask = 0;

                if (lOffset >= data.Length)
                {
                    return 0;
                }

                value = data[lOffset];
                mask = CreateBitMask(type.FirstBit, type.LastBit);
                value = value & mask;

                return (byte)(value >> type.FirstBit);
            }
            else
            {
                long value = 0;

                // Whole values are read little-endian with no sign extension, so the bytes 0x34
                // 0x12 give 0x1234 and a 2-byte -1 reads as 65535; the exception for bytes past
                // the end is caught, so they read as 0.
                for (int i = 0; i < type.Size; i++)
                {
                    long v = 0;
                    try
                    {
                        v = (long)((long)data[lOffset + i] << (((int)i) * 8));
                    }
                    catch
                    {
                    }
                    value |= v;
                }
                return value;
            }
        }
        /// <summary>
        /// Writes into the given array and returns that same array. A bitfield write uses only the
        /// low byte of nValue and keeps the other bits of the target byte.
        /// </summary>
        public static byte[] SetValue(byte[] data, long lOffset, DataType type, long nValue)
        {
            if (type.IsBitfield)
            {
                int value = 0;
                int mask = 0;
                int nDataValue = (byte)(nValue);

                if (lOffset >= data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", lOffset, "Offset has to be smaller than size of data");
                }

                value = data[lOffset];
                mask = CreateBitMask(type.FirstBit, type.LastBit);

                // Clears the field, then inserts the shifted value masked to the field width.
                // Example: writing 9 into bits 2 to 4 keeps only its low 3 bits, 1, and stores
                // them as 0x04.
                value &= ~mask;
                value |= ((nDataValue << type.FirstBit) & mask);

                data[lOffset] = (byte)value;

            }
            else
            {
                // Bounds are checked before any byte is written, so a failing call leaves data
                // unchanged; bytes of nValue beyond type.Size are dropped.
                if (lOffset + type.Size > data.Length)
                {
                    throw new ArgumentOutOfRangeException("lOffset", lOffset, "Offset + size has to be smaller than size of data");
                }
                long value = nValue;
                for (int i = 0; i < type.Size; i++)
                {
                    data[lOffset + i] = (byte)(value & 0xff);
                    value = value >> 8;
                }
            }
            return data;
        }

        /// <summary>
        /// Builds a run of ones from nFirstBit to nLastBit inclusive. Example: 2 and 4 give ((1
        /// &lt;&lt; 3) - 1) &lt;&lt; 2 = 0x1C. A width of 32 wraps to mask 0, because C# uses only
        /// the low five bits of an int shift count.
        /// </summary>
        public static int CreateBitMask(int nFirstBit, int nLastBit)
        {
            int nMask = (1 << (nLastBit - nFirstBit + 1));
            nMask--;
            nMask <<= nFirstBit;
               return nMask;
        }
    }
}
