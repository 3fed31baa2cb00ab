/*
 * Holds the settings of one trace: its variable list, trigger settings (variable, edge, level,
 * position, flags), sampling task, buffer size, cycle divisor, condition and display appearance.
 * Each setting is a property whose attributes name the value it is stored under and say whether
 * duplication clones or shares it. The same fields also back the trace manager packet interfaces,
 * so packet name, handle, flags, status and the Variables array view all read and write shared
 * state. Two version markers drive AfterDeserialize: archives that lack them get post-trigger
 * samples recomputed and the trigger-condition flag derived from trigger variable and edge.
 * GetSerializableValue works the other way when writing for targets below 3.5.1.0.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using System.Collections;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
	[TypeGuid("{988743CB-81F4-49a7-8A04-2490E2AB1C5E}"), StorageVersion("3.3.0.0")]
	public class TraceRecord : GenericObject2, ITraceRecord5, ITraceRecord4, ITraceRecord3, ITraceRecord2, ITraceRecord, IGenericObject, IArchivable, ICloneable, IComparable, ITraceMgrPacket3, ITraceMgrPacket2, ITraceMgrPacket
	{
		private string _stRecordName = "Standard";
		private ITraceVariableList _tvlVariables = new TraceVariableList();
		private Hashtable _htPlotLib = new Hashtable();

		private string _stTriggerVariable = string.Empty;
		private ITraceMgrInfo _tmiTrigger;
		private TriggerEdge _teTriggerEdge;
		private string _stTriggerLevel = string.Empty;
		/// <summary>
		/// Read as a percentage of uiBufferEntries by UpdatePostTriggerSamples; the defaults of 51
		/// and 100 entries give the 51 post-trigger samples set below.
		/// </summary>
		private byte _byTriggerPosition = 51;
		private TriggerFlags _tfTriggerFlags;
		
		private string _stTaskName = string.Empty;
		private uint _uiBufferEntries = 100u;
		private uint _uiEveryNCycles = 1u;
		private Guid _guidPOU = Guid.Empty;
		private bool _bMicroSeconds;
		private bool _bAutostart;
		private string _stComment = string.Empty;
		private string _stCondition = string.Empty;
		private ITraceMgrInfo _tmiCondition;

		private bool _bGenerateVisuCode;
		private bool _bVisible = true;
		private bool _bSelected;
		private string _stApplicationName = string.Empty;
		private string _stPacketName = string.Empty;
		private int _nPacketHandle = -1;
		private TraceRecordStatus _trsStatus = new TraceRecordStatus();
		private PacketFlags _pfPacketFlags;
        private IAppearanceSettings _appearanceSettings;
        private uint _uiPostTriggerSamples = 51;
        #region WrittenWithVersionGE_V3420
        /// <summary>
        /// Stays false unless the named constructor, an archived value or AfterDeserialize sets it;
        /// while false, AfterDeserialize recomputes post-trigger samples once and then sets it.
        /// </summary>
        [DefaultSerialization("WrittenWithVersionGE_V3420"),
        StorageVersion("3.4.2.0"),
        DefaultDuplication(DuplicationMethod.Reference),
        StorageDefaultValue(false)]
        private bool _bWrittenWithVersionGE_V3420 = false;
        #endregion
        #region WrittenWithVersionGE_V3510
        /// <summary>
        /// While false, AfterDeserialize derives UseTriggerCondition from the trigger variable and
        /// edge and then sets it; marked ignorable like tfTriggerFlags, which was added at the same
        /// storage version.
        /// </summary>
        [DefaultSerialization("WrittenWithVersionGE_V3510"),
        StorageIgnorable,
        StorageVersion("3.5.1.0"),
        DefaultDuplication(DuplicationMethod.Reference),
        StorageDefaultValue(false)]
        private bool _bWrittenWithVersionGE_V3510 = false;
        #endregion

		/// <summary>
		/// Every record starts with a fresh POU guid and a copy of the current default appearance;
		/// both version markers stay false here.
		/// </summary>
		public TraceRecord()
		{
			_guidPOU = System.Guid.NewGuid();
            ResetAppearance();
		}

		/// <summary>
		/// Sets both version markers, so a record created this way and archived later is not put
		/// through the upgrade steps in AfterDeserialize.
		/// </summary>
		public TraceRecord(string stName)
			: this()
		{
			_stRecordName = stName;
            _bWrittenWithVersionGE_V3420 = true;
            _bWrittenWithVersionGE_V3510 = true;
		}

		/// <summary>
		/// Serialized and cloned, but GetLegacyPlotLibConfig builds its table from Appearance and
		/// VariableList instead of reading this field.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone),
		DefaultSerialization("PlotLib"),
		StorageVersion("3.3.0.0")]
		public Hashtable htPlotLib
		{
			get
			{
				return this._htPlotLib;
			}
			set
			{
				this._htPlotLib = value;
			}
		}


		[DefaultSerialization("VariableList"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public ITraceVariableList VariableList
		{
			get
			{
				return this._tvlVariables;
			}
			set
			{
				this._tvlVariables = value;
			}
		}

		#region ITraceMgrPacket Members

		/// <summary>
		/// The getter returns a new array copied from the list, so changing that array does not
		/// change the record; the setter clears the list and refills it in order, and the as-cast
		/// adds null for any entry that is not an ITraceVariable.
		/// </summary>
		public ITraceMgrVariable[] Variables
		{
			get
			{
				ITraceMgrVariable[] ret = new ITraceMgrVariable[_tvlVariables.Count];
				_tvlVariables.CopyTo(ret, 0);
				return ret;
			}
			set
			{
				_tvlVariables.Clear();
				foreach (ITraceMgrVariable tmv in value)
				{
					_tvlVariables.Add(tmv as ITraceVariable);
				}
			}
		}

		/// <summary>
		/// Has no serialization attribute, so only duplication carries it; the getter creates an
		/// empty TraceMgrInfo on first read and never returns null, even after null was assigned.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		public ITraceMgrInfo tmiTrigger
		{
			get
			{
                if (this._tmiTrigger == null) { this._tmiTrigger = new TraceMgrInfo(); }
				return this._tmiTrigger;
			}
			set
			{
				this._tmiTrigger = value;
			}
		}


		[DefaultDuplication(DuplicationMethod.Clone),
		DefaultSerialization("TriggerVariable"),
		StorageVersion("3.3.0.0")]
		public string stTriggerVariable
		{
			get
			{
				return this._stTriggerVariable;
			}
			set
			{
				this._stTriggerVariable = value;
			}
		}


		[DefaultSerialization("TriggerEdge"),
		StorageVersion("3.3.0.0"),
		DefaultDuplication(DuplicationMethod.Reference)]
		public TriggerEdge teTriggerEdge
		{
			get
			{
				return this._teTriggerEdge;
			}
			set
			{
				this._teTriggerEdge = value;
			}
		}


		[DefaultSerialization("TriggerLevel"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public string stTriggerLevel
		{
			get
			{
				return this._stTriggerLevel;
			}
			set
			{
				this._stTriggerLevel = value;
			}
		}


		public bool GetTriggerLevel(out ulong ulTriggerLevel)
		{
			ulTriggerLevel = 0;
			return false;
		}

		/// <summary>
		/// Stores the number as its decimal text, e.g. 1500 becomes "1500", so it is read back
		/// through stTriggerLevel and TriggerLevel.
		/// </summary>
		public void SetTriggerLevel(ulong ulTriggerLevel)
		{
			this._stTriggerLevel = ulTriggerLevel.ToString();
		}


		/// <summary>
		/// Goes through stTriggerLevel and carries no serialization attribute of its own, so both
		/// names share one stored value.
		/// </summary>
		public string TriggerLevel
		{
			get
			{
				return stTriggerLevel;
			}
			set
			{
				stTriggerLevel = value;
			}
		}


		[DefaultSerialization("TriggerPosition"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public byte byTriggerPosition
		{
			get
			{
				return this._byTriggerPosition;
			}
			set
			{
				this._byTriggerPosition = value;
			}
		}


		[DefaultSerialization("TriggerFlags"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.5.1.0"),
		StorageIgnorable]
		public TriggerFlags tfTriggerFlags
		{
			get
			{
				return this._tfTriggerFlags;
			}
			set
			{
				this._tfTriggerFlags = value;
			}
		}


		[DefaultSerialization("TaskName"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public string stTaskName
		{
			get
			{
				return this._stTaskName;
			}
			set
			{
				this._stTaskName = value;
			}
		}


		[DefaultSerialization("BufferEntries"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public uint uiBufferEntries
		{
			get
			{
				return this._uiBufferEntries;
			}
			set
			{
				this._uiBufferEntries = value;
			}
		}


		[DefaultSerialization("EveryNCycles"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public uint uiEveryNCycles
		{
			get
			{
				return this._uiEveryNCycles;
			}
			set
			{
				this._uiEveryNCycles = value;
			}
		}


		[DefaultSerialization("guidPOU"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public Guid guidPOU
		{
			get
			{
				return this._guidPOU;
			}
			set
			{
				// An empty guid is replaced by a new one; since the constructor also generates
				// one, this field is never Guid.Empty, whether the value comes from code or from
				// an archive.
				if (value == Guid.Empty) { _guidPOU = Guid.NewGuid(); }
				else { this._guidPOU = value; }
			}
		}

		[DefaultSerialization("Comment"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public string stComment
		{
			get
			{
				return this._stComment;
			}
			set
			{
				this._stComment = value;
			}
		}


		[DefaultSerialization("Condition"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public string stCondition
		{
			get
			{
				return this._stCondition;
			}
			set
			{
				this._stCondition = value;
			}
		}


		/// <summary>
		/// Like tmiTrigger: not serialized, and created on first read so the getter never returns
		/// null.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		public ITraceMgrInfo tmiCondition
		{
			get
			{
                if (this._tmiCondition == null) { this._tmiCondition = new TraceMgrInfo(); }
				return this._tmiCondition;
			}
			set
			{
				this._tmiCondition = value;
			}
		}


		[DefaultSerialization("MicroSeconds"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public bool bMicroSeconds
		{
			get
			{
				return this._bMicroSeconds;
			}
			set
			{
				this._bMicroSeconds = value;
			}
		}


		[DefaultSerialization("Autostart"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public bool bAutostart
		{
			get
			{
				return this._bAutostart;
			}
			set
			{
				this._bAutostart = value;
			}
		}


		[DefaultSerialization("GenerateVisuCode"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public bool bGenerateVisuCode
		{
			get
			{
				return this._bGenerateVisuCode;
			}
			set
			{
				this._bGenerateVisuCode = value;
			}
		}


        [DefaultSerialization("Visible"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public bool bVisible
		{
			get
			{
				return this._bVisible;
			}
			set
			{
				this._bVisible = value;
			}
		}

		[DefaultSerialization("Selected"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public bool bSelected
		{
			get
			{
				return this._bSelected;
			}
			set
			{
				this._bSelected = value;
			}
		}
		

		[DefaultDuplication(DuplicationMethod.Clone)]
		public string stApplicationName
		{
			get
			{
				return this._stApplicationName;
			}
			set
			{
				this._stApplicationName = value;
			}
		}


		[DefaultDuplication(DuplicationMethod.Clone)]
		public string stPacketName
		{
			get
			{
				return this._stPacketName;
			}
			set
			{
				this._stPacketName = value;
			}
		}


		[DefaultSerialization("RecordName"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		public string stRecordName
		{
			get
			{
				return this._stRecordName;
			}
			set
			{
				this._stRecordName = value;
			}
		}


		[DefaultSerialization("PostTriggerSamples"),
		DefaultDuplication(DuplicationMethod.Reference),
		StorageVersion("3.4.2.0")]
		public uint uiPostTriggerSamples
		{
			get
			{
                return this._uiPostTriggerSamples;
			}
			set
			{
                this._uiPostTriggerSamples = value;
			}
		}


		[DefaultDuplication(DuplicationMethod.Clone)]
		public PacketFlags pfPacketFlags
		{
			get
			{
				return this._pfPacketFlags;
			}
			set
			{
				this._pfPacketFlags = value;
			}
		}


		[DefaultDuplication(DuplicationMethod.Clone)]
		public int nPacketHandle
		{
			get
			{
				return this._nPacketHandle;
			}
			set
			{
				this._nPacketHandle = value;
			}
		}


		[DefaultDuplication(DuplicationMethod.Clone)]
		public ITraceMgrStatus tmsStatus
		{
			get
			{
				return this._trsStatus;
			}
            set
            {
                // Only a TraceRecordStatus is kept; any other ITraceMgrStatus implementation is
                // stored as null by the as-cast.
                this._trsStatus = value as TraceRecordStatus;
            }
		}
		#endregion
        #region ITraceRecord Members
        #region Appearance
        [DefaultSerialization("Appearance"),
        DefaultDuplication(DuplicationMethod.Clone),
        StorageVersion("3.4.3.0")]
        public IAppearanceSettings Appearance
        {
            get { return _appearanceSettings; }
            set { _appearanceSettings = value; }
        }

        /// <summary>
        /// Copies a clone of the user-wide default instead of sharing that instance, and falls back
        /// to AppearanceSettings.CreateDefault when no default is set.
        /// </summary>
        public void ResetAppearance()
        {
            IAppearanceSettings defaults = UserOptions.DefaultAppearance;
            if( null != defaults )
            {
                _appearanceSettings = (IAppearanceSettings)defaults.Clone();
            }
            else
            {
                _appearanceSettings = AppearanceSettings.CreateDefault();
            }
        }

        /// <summary>
        /// Stores a clone as the new user default, not this record's own instance; ResetAppearance
        /// on other records then copies from it.
        /// </summary>
        public void UseAsDefaultAppearance()
        {
            UserOptions.DefaultAppearance = (IAppearanceSettings)_appearanceSettings.Clone();
        }

        #endregion
        #region Converted Properties

        /// <summary>
        /// Converts the current appearance and variable list into the older table form; the stored
        /// htPlotLib field is not consulted.
        /// </summary>
        public Hashtable GetLegacyPlotLibConfig()
        {
            return Legacy.AppearanceSettings2htPlotLib(Appearance, VariableList);
        }

        #endregion
        #endregion


		/// <summary>
		/// Runs the base step first, then each upgrade at most once per record, because each one
		/// sets its marker; a later save then records the current format.
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
            if (!_bWrittenWithVersionGE_V3420)
			{
                UpdatePostTriggerSamples();
                this._bWrittenWithVersionGE_V3420 = true;
			}

            #region Compability for converted '.op3519'-files
            if (!_bWrittenWithVersionGE_V3510)
            {
                // A non-blank trigger variable with any edge other than None sets
                // UseTriggerCondition; a blank or whitespace-only name such as "  ", or edge None,
                // clears it.
                if (this._stTriggerVariable.Trim() != "" &&
                    this._teTriggerEdge != TriggerEdge.None)
                {
                    this._tfTriggerFlags |= TriggerFlags.UseTriggerCondition;
                }
                else
                {
                    this._tfTriggerFlags &= ~TriggerFlags.UseTriggerCondition;
                }
                this._bWrittenWithVersionGE_V3510 = true;
            }
            #endregion
		}

        public override object GetSerializableValue(string stValueName, 
                                                    IArchiveVersionInfo info, 
                                                    IArchiveReporter reporter)
        {
            if (stValueName == "TriggerEdge" && (tfTriggerFlags & TriggerFlags.UseTriggerCondition) == 0)
            {
                Version wv = TargetVersion(info, this);
                if (null != wv && wv < new Version(3, 5, 1, 0))
                {
                    // Compability for converted '.op3519'-files
                    return TriggerEdge.None;
                }
            }
            return base.GetSerializableValue(stValueName, info, reporter);
        }

        /// <summary>
        /// A null info yields a null version, which GetSerializableValue treats as no older target,
        /// so the value is written unchanged.
        /// </summary>
        private static Version TargetVersion(IArchiveVersionInfo info, Object obj)
        {
            return null == info ? null : info.GetTargetVersion(obj);
        }


        /// <summary>
        /// The result depends on the compiler version in use; with position 51, 130 entries give 51
        /// on the old path (130/100 = 1, times 51) and 66 on the new path (66.3 rounded).
        /// </summary>
        public void UpdatePostTriggerSamples()
        {
            uint uiPostTriggerSamples = 0;

            if (TOU.CompilerVersionToUse < new System.Version(3, 4, 1, 0))
            {
                // Integer division comes first, so any buffer below 100 entries gives 0
                // post-trigger samples; e.g. 99 entries gives 0 here but 50 on the new path.
                uiPostTriggerSamples = uiBufferEntries / 100u * byTriggerPosition;
            }
            else
            {
                uiPostTriggerSamples = (uint)(System.Math.Round(uiBufferEntries * (byTriggerPosition / 100.0)));
            }
            this._uiPostTriggerSamples = uiPostTriggerSamples;
        }

    }
}
