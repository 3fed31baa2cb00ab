/*
 * Describes one extended user parameter. The reference number and name are fixed at construction.
 * The type, default, value array, range, text reference, value-range string and the changeable and
 * visible flags are set afterwards. Every member is a plain stored value with no checks, so
 * nothing here ties Default to Values or Range.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class ExtUserPrmData
    {
        public ExtUserPrmData(ushort usRefNr, string stName)
        {
            _usReferenceNumber = usRefNr;
            _stDataName = stName;
        }

        #region Properties

        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        public ushort ReferenceNumber
        {
            get
            {
                return _usReferenceNumber;
            }
        }

        public string Name
        {
            get 
            {
                return _stDataName;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public DataType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }

        public long Default
        {
            get
            {
                return _lDefault;
            }
            set
            {
                _lDefault = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so changes made through it show
        /// up here.
        /// </summary>
        public long[] Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        /// <summary>
        /// Null until assigned, like Values.
        /// </summary>
        public Range Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
            }
        }

        public long TextRef
        {
            get
            {
                return _lTextRef;
            }
            set
            {
                _lTextRef = value;
            }
        }

        public bool Changeable
        {
            get
            {
                return _bChangeable;
            }
            set
            {
                _bChangeable = value;
            }
        }

        public bool Visible
        {
            get
            {
                return _bVisible;
            }
            set
            {
                _bVisible = value;
            }
        }
        
        public string ValueRange
        {
            get
            {
                return _stValueRange;
            }
            set
            {
                _stValueRange = value;
            }
        }

        #endregion

        ushort _usReferenceNumber;
        string _stDataName;
        string _stValueRange;
        DataType _dataType;
        long _lDefault;
        long[] _values;
        Range _range;
        /// <summary>
        /// Starts at -1 until a text reference is set.
        /// </summary>
        long _lTextRef = -1;
        /// <summary>
        /// A new parameter starts out changeable and visible.
        /// </summary>
        bool _bChangeable = true;
        bool _bVisible = true;

    }
}
