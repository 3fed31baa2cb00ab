/*
 * Describes either a sized, possibly signed IEC data type or a bitfield given by its first and
 * last bit. A null type name marks the bitfield, and the properties switch on that.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class DataType
    {
        public DataType(string stIecDataType, int nSize, bool bSigned)
        {
            _stIecDataType = stIecDataType;
            _nSize = nSize;
            _bSigned = bSigned;
        }

        public DataType(int nFirstBit, int nLastBit)
        {
            _stIecDataType = null;
            _nFirstBit = nFirstBit;
            _nLastBit = nLastBit;
        }

        #region Properties
        public string IecDataType
        {
            // A bitfield reports an empty string here rather than null.
            get { return _stIecDataType == null ? "" : _stIecDataType; }
        }
        public int Size
        {
            get 
            {
                // This is checked only in debug builds; in other builds a bitfield asked for its
                // size gets 0.
                System.Diagnostics.Debug.Assert(!IsBitfield);
                return _nSize; 
            }
        }
        public bool IsSigned
        {
            get 
            {
                if (IsBitfield) return false;
                return _bSigned; 
            }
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
        #endregion

        public DataType Duplicate()
        {
            // The type name goes through the three-argument constructor unchanged, so a null name
            // stays null and a duplicated bitfield stays a bitfield.
            return new DataType(_stIecDataType, _nSize, _bSigned) { _nFirstBit = _nFirstBit, _nLastBit = _nLastBit };
        }

        string _stIecDataType;
        int _nSize;
        bool _bSigned;
        /// <summary>
        /// Both bit fields stay -1 for a non-bitfield type.
        /// </summary>
        int _nFirstBit = -1;
        int _nLastBit = -1;
    }
}
