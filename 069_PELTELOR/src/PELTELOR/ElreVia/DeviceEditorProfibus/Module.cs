/*
 * Collects what is known about one module. The name and configuration bytes come from the
 * constructor; a string-keyed property bag, alarm flags, data areas, subsystem directory indexes
 * and several families of extended parameter entries are added later. The list and AlarmStatus
 * getters hand out the instances the module owns, so callers fill them in place rather than
 * replacing them. Reference starts at -1, and Index cannot be read until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class Module
    {
        public Module(string stName, byte[] config)
        {
            _stName = stName;
            _config = config;
        }

        #region Properties
        public ChannelDiag ChannelDiag
        {
            get { return _channelDiag; }
        }

        public string Name
        {
            get { return _stName; }
        }

        /// <summary>
        /// Returns the array passed to the constructor, not a copy.
        /// </summary>
        public byte[] Config
        {
            get { return _config; }
        }

        public long Reference
        {
            get { return _lReference; }
            set { _lReference = value; }
        }

        /// <summary>
        /// Overwrites any earlier value under the same name and keeps whatever object type is
        /// stored.
        /// </summary>
        public void SetProperty(string stName, object value)
        {
            _htProperties[stName] = value;
        }

        /// <summary>
        /// The three AlarmStatus instances are created with the module and never replaced, since
        /// none of them has a setter.
        /// </summary>
        public AlarmStatus AlarmSupport
        {
            get { return _alarmSupport; }
        }

        public AlarmStatus AlarmSupportDefined
        {
            get { return _alarmSupportDefined; }
        }

        public AlarmStatus AlarmRequired
        {
            get { return _alarmRequired; }
        }

        public void AddSubsysDirIndex(SubsysDirIndex idx)
        {
            _alSubsysDirIndex.Add(idx);
        }

        public void AddDataArea(DataArea area)
        {
            _alDataAreas.Add(area);
        }

        /// <summary>
        /// The plain, X_ and F_ variants are separate lists of the same element type.
        /// </summary>
        public List<ExtUserPrmDataConst> ExtUserPrmDataConst
        {
            get { return _alExtUserPrmDataConst; }
        }
        public List<ExtUserPrmDataConst> X_ExtUserPrmDataConst
        {
            get { return _alX_ExtUserPrmDataConst; }
        }
        public List<ExtUserPrmDataConst> F_ExtUserPrmDataConst
        {
            get { return _alF_ExtUserPrmDataConst; }
        }

        public List<ExtUserPrmDataRef> ExtUserPrmDataRef
        {
            get { return _alExtUserPrmDataRef; }
        }
        public List<ExtUserPrmDataRef> X_ExtUserPrmDataRef
        {
            get { return _alX_ExtUserPrmDataRef; }
        }
        public List<ExtUserPrmDataRef> F_ExtUserPrmDataRef
        {
            get { return _alF_ExtUserPrmDataRef; }
        }

        public long F_ParamDataLen
        {
            get { return _lF_ParamDataLen; }
            set { _lF_ParamDataLen = value; }
        }

        public long F_ParamDescCrc
        {
            get { return _lF_ParamDescCrc; }
            set { _lF_ParamDescCrc = value; }
        }

        public UInt32 F_IO_StructureDescCRC
        {
            get { return _F_IO_StructureDescCRC; }
            set { _F_IO_StructureDescCRC = value; }
        }

		public UInt32 F_IO_StructureDescVersion
		{
			get { return _F_IO_StructureDescVersion; }
			set { _F_IO_StructureDescVersion = value; }
		}

        public int Index
        {
            get
            {
                // Index stays -1 until set, and reading it before then throws
                // InvalidOperationException. Writing any negative value makes reads throw again.
                if (_iIndex < 0)
                {
                    throw new InvalidOperationException("Module is not assigned to a slave");
                }
                return _iIndex;
            }
            set
            {
                _iIndex = value;
            }
        }

        public bool HasExtUserPrmData
        {
            get
            {
                // True when any plain or F_ list is non-empty. The X_ lists are not consulted, so
                // entries only in them leave this false.
                return (ExtUserPrmDataConst.Count != 0 || ExtUserPrmDataRef.Count != 0)
                    || ((F_ExtUserPrmDataConst.Count != 0 || (F_ExtUserPrmDataRef.Count != 0)));
            }
        }
        #endregion

        /// <summary>
        /// Length of ext_module_prm_data
        /// </summary>
        internal long MaxExtPrmDataLen
        {
            get
            {
                // Read from the property bag under ext_module_prm_data_len, or 0 when absent.
                return GetLongProperty("ext_module_prm_data_len", 0);
            }
        }

        private long GetLongProperty(string stName, long lDefault)
        {
            // Unboxes to long, so the stored object must be a boxed long; an int stored through
            // SetProperty would throw InvalidCastException here.
            return (long)GetProperty(stName, lDefault);
        }

        internal object GetProperty(string stName, object oDefault)
        {
            object oValue = null;
            // Returns oDefault only when the name was never set. A stored null comes back as null.
            if (_htProperties.TryGetValue(stName, out oValue))
            {
                return oValue;
            }
            return oDefault;
        }

        long _lReference = -1;
        string _stName;
        byte[] _config;
        int _iIndex = -1;
        /// <summary>
        /// Keys are compared with the default, case-sensitive string comparer.
        /// </summary>
        Dictionary<string, object> _htProperties = new Dictionary<string, object>();
        ChannelDiag _channelDiag = new ChannelDiag();

        List<ExtUserPrmDataConst> _alExtUserPrmDataConst = new List<ExtUserPrmDataConst>();
        List<ExtUserPrmDataRef> _alExtUserPrmDataRef = new List<ExtUserPrmDataRef>();
        List<ExtUserPrmDataConst> _alX_ExtUserPrmDataConst = new List<ExtUserPrmDataConst>();
        List<ExtUserPrmDataRef> _alX_ExtUserPrmDataRef = new List<ExtUserPrmDataRef>();
        List<ExtUserPrmDataConst> _alF_ExtUserPrmDataConst = new List<ExtUserPrmDataConst>();
        List<ExtUserPrmDataRef> _alF_ExtUserPrmDataRef = new List<ExtUserPrmDataRef>();
        List<SubsysDirIndex> _alSubsysDirIndex = new List<SubsysDirIndex>();
        List<DataArea> _alDataAreas = new List<DataArea>();
        AlarmStatus _alarmSupport = new AlarmStatus();
        AlarmStatus _alarmSupportDefined = new AlarmStatus();
        AlarmStatus _alarmRequired = new AlarmStatus();
        long _lF_ParamDataLen;
        long _lF_ParamDescCrc;
        UInt32 _F_IO_StructureDescCRC;
		/// <summary>
		/// Starts at 1, while the CRC and the other F_ values start at 0.
		/// </summary>
		UInt32 _F_IO_StructureDescVersion = 1;
	}
}
