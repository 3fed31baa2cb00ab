/*
 * Holds the settings of one trace packet (trigger variable, edge and level, post-trigger sample
 * count, task, buffer sizes, sampling interval, condition, flags and display appearance) together
 * with an ordered list of ITraceMgrVariable entries. Each setting lives in a private field marked
 * with storage, serialization and duplication attributes, and each is read and written through a
 * plain property with no range or null checks. The variable list is an untyped ArrayList. The
 * Variables property exposes it as a freshly built typed array, while AddVariable and
 * RemoveVariable change it in place. CreateInstance sets the packet name, a default appearance and
 * a runtime-buffer value, whereas a packet made directly with new keeps only the field
 * initializers.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
	/// <summary>
	/// Sealed packet object that implements ITraceMgrPacket2 on top of GenericObject2; its identity
	/// comes from the fixed TypeGuid attribute, so that string must stay unchanged for stored
	/// packets to map back to this class.
	/// </summary>
	[TypeGuidAttribute("{FEE3662D-4A4F-4476-A66F-BBAB4723D827}")]
    [StorageVersion("3.5.1.0")]
	public sealed class TraceMgrPacket : GenericObject2, ITraceMgrPacket2
	{
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("TriggerVariable")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private string _stTriggerVariable = string.Empty;

        /// <summary>
        /// TriggerEdge and PostTriggerSamples use DuplicationMethod.Original, while most other
        /// fields here use Copy.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("TriggerEdge")]
        [DefaultDuplication(DuplicationMethod.Original)]
        
        private TriggerEdge _teTriggerEdge;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("TriggerLevel")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        
        private string _stTriggerLevel = string.Empty;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("PacketName")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        
        private string _stPacketName = string.Empty;
        
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("TaskName")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private string _stTaskName = string.Empty;
        
        /// <summary>
        /// Default sizes for a new packet: 100 buffer entries, sampling every 1 cycle, 51
        /// post-trigger samples and 101 entries per variable; none of these values is checked when
        /// set.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("BufferEntries")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private uint _uiBufferEntries = 100;
        
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("EveryNCycles")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private uint _uiEveryNCycles = 1;
        
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("Comment")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private string _stComment = string.Empty;
        
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("Condition")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private string _stCondition = string.Empty;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("PostTriggerSamples")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private uint _uiPostTriggerSamples = 51;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("PacketFlags")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private PacketFlags _pfPacketFlags;
        
        /// <summary>
        /// Untyped list of variable objects; only ITraceMgrVariable instances are put in through
        /// the members shown, which is what lets the Variables getter cast each entry.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("TraceMgrVariables")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private ArrayList _traceMgrVariables = new ArrayList();

        /// <summary>
        /// Stays null for a packet built with new; only CreateInstance fills it with
        /// AppearanceSettings.CreateDefault().
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("Appearance")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private IAppearanceSettings _appearanceSettings = null;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("RefreshDuration")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private int _iRefreshDuration;
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("OverrideRTSBufferSize ")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private bool _bOverrideRTSBufferSize = true;
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("BufferPerVariable ")]
        [DefaultDuplication(DuplicationMethod.Copy)]

        private uint _uiBufferPerVariable = 101;
        /// <summary>
        /// Unlike the other fields it has its own StorageDefaultValue of 0, which is also its
        /// initial value after new; CreateInstance raises it to 1000.
        /// </summary>
        [StorageVersion("3.5.4.0")]
        [DefaultSerialization("AdditionalRuntimeBufferForNMilliseconds")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageDefaultValue(0)]
        private uint _uiAdditionalRuntimeBufferForNMilliseconds;
        #region ITraceMgrPacket Members

        public string TriggerVariable
		{
			get { return _stTriggerVariable; }
			set { _stTriggerVariable = value; }
		}

		public TriggerEdge TriggerEdge
		{
			get { return _teTriggerEdge; }
			set { _teTriggerEdge = value; }
		}

		public string TriggerLevel
		{
			get { return _stTriggerLevel; }
			set { _stTriggerLevel = value; }
		}

		public uint PostTriggerSamples
		{
			get { return _uiPostTriggerSamples; }
			set { _uiPostTriggerSamples = value; }
        }

		public PacketFlags PacketFlags
		{
			get	{ return _pfPacketFlags; }
			set	{ _pfPacketFlags = value; }
		}

		public string PacketName
		{
			get { return _stPacketName; }
			set { _stPacketName = value; }
		}

		public string Comment
		{
			get { return _stComment; }
			set { _stComment = value; }
		}

		public string Condition
		{
			get { return _stCondition; }
			set { _stCondition = value; }
		}

		public string TaskName
		{
			get	{ return _stTaskName; }
			set	{ _stTaskName = value; }
		}

		public uint BufferEntries
		{
			get { return _uiBufferEntries; }
			set { _uiBufferEntries = value; }
		}

		public uint EveryNCycles
		{
			get	{ return _uiEveryNCycles; }
			set	{ _uiEveryNCycles = value; }
		}

		public IAppearanceSettings Appearance
		{
			get	{ return _appearanceSettings; }
			set	{ _appearanceSettings = value; }
		}

		public ITraceMgrVariable[] Variables
		{
			get
			{
				// Builds a new array on every read, so callers can change the array without
				// touching the stored list, but the elements are the same object references; an
				// empty list gives a zero-length array.
				ITraceMgrVariable[] results = new ITraceMgrVariable[_traceMgrVariables.Count];

				for(int i=0; i<_traceMgrVariables.Count; ++i)
				{
					results[i] = (ITraceMgrVariable)_traceMgrVariables[i];
				}

				return results;
			}

			set
			{
				// Replacing the list always clears it first, so passing null leaves the packet
				// with no variables rather than keeping the old ones.
				_traceMgrVariables.Clear();
				
				if(value != null)
				{
					// AddRange copies the references out of the array, so later changes to the
					// caller's array do not reach this list.
					_traceMgrVariables.AddRange(value);
				}
			}
		}

		public void AddVariable(ITraceMgrVariable variable)
		{
			// No duplicate check: adding the same variable twice stores it twice, and Variables
			// will return it twice.
			_traceMgrVariables.Add(variable);
		}

		public void RemoveVariable(ITraceMgrVariable variable)
		{
			// ArrayList.Remove drops only the first matching entry and does nothing if the
			// variable is absent.
			_traceMgrVariables.Remove(variable);
		}
        /// <summary>
        /// Refresh Interval for Trace
        /// </summary>
        public int RefreshDuration
        {
            get { return _iRefreshDuration; }
            set { _iRefreshDuration = value; }
        }
        /// <summary>
        /// Indicates to override the default buffersize with that of RTS
        /// </summary>
        public bool OverrideRTSBufferSize
        {
            get { return _bOverrideRTSBufferSize; }
            set { _bOverrideRTSBufferSize = value; }
        }
        public uint BufferPerVariable
        {
            get { return _uiBufferPerVariable; }
            set { _uiBufferPerVariable = value; }
        }
        public uint AdditionalRuntimeBufferForNMilliseconds
        {
            get { return _uiAdditionalRuntimeBufferForNMilliseconds; }
            set { _uiAdditionalRuntimeBufferForNMilliseconds = value; }
        }
            
        #endregion

        /// <summary>
        /// Factory for a packet with usable defaults, as opposed to the bare field initializers;
        /// for example, the result has PacketName "Trace", a default appearance,
        /// AdditionalRuntimeBufferForNMilliseconds 1000 and an empty variable list.
        /// </summary>
        internal static TraceMgrPacket CreateInstance()
		{
			TraceMgrPacket packet = new TraceMgrPacket();
			
			packet.PacketName = "Trace";

            IAppearanceSettings appSettings = AppearanceSettings.CreateDefault();
            packet.Appearance = appSettings;
            packet.AdditionalRuntimeBufferForNMilliseconds = 1000;
            return packet;
		}
	}
}
