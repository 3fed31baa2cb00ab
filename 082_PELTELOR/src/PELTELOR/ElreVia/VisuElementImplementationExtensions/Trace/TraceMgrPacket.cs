/*
 * Adapts a visual element's trace packet description to the online trace manager's packet
 * interface. Most properties read and write through to the wrapped packet. Application name,
 * trigger flags, trigger position, packet handle, status and the variable array are held here
 * instead. Trigger and condition expressions become TraceMgrInfo address data on demand. The
 * wrapped variables become TraceMgrVariable objects on first read, sharing the application,
 * initialization parameters, element and call object passed to the constructor.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Project;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisuInterfaceExtensions;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject.Trace;


namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
	/// <summary>
	/// Trace packet
	/// </summary>
	internal sealed class TraceMgrPacket : ITraceMgrPacket3
	{
		/// <summary>
		/// Pass-through properties read this packet live, so changes made to it after construction
		/// show up at once.
		/// </summary>
		private VisualElem.ITraceMgrPacket _traceMgrPacket;

		private Core.Online.ITraceMgrVariable[] _variables;

		private IMetaObjectStub _mosApplication;
		private IComplexElementCallInitializeParameters _initParams;
		private IVisualElem _visualElem;

		private int _nPacketHandle;

		/// <summary>
		/// Created empty in the constructor and exposed only through tmsStatus, so the packet has
		/// one status object for its lifetime.
		/// </summary>
		private TraceMgrStatus _traceMgrStatus;
		private string _stApplicationName;
		private TriggerFlags _triggerFlags;
		byte _byTriggerPosition;
		
		private TraceComplexElementCall2 _traceComplexElementCall2;

		internal TraceMgrPacket(VisualElem.ITraceMgrPacket traceMgrPacket, IMetaObjectStub mosApplication, IComplexElementCallInitializeParameters initParams, IVisualElem visualElem, TraceComplexElementCall2 traceComplexElementCall2)
		{
			_traceMgrPacket = traceMgrPacket;
			_mosApplication = mosApplication;
			_initParams = initParams;
			_visualElem = visualElem;
			_traceComplexElementCall2 = traceComplexElementCall2;
			_traceMgrStatus = new TraceMgrStatus();
		}
	
		#region ITraceMgrPacket Members

		public string stPacketName
		{
			get
			{
				return _traceMgrPacket.PacketName;
			}
			set
			{
				_traceMgrPacket.PacketName = value;
			}
		}

		public string stComment
		{
			get
			{
				return _traceMgrPacket.Comment;
			}
			set
			{
				_traceMgrPacket.Comment = value;
			}
		}

		public string stApplicationName
		{
			get
			{
				// Loaded lazily from the application stub and cached; assigning null makes the
				// next read load the stub name again.
				if (_stApplicationName == null)
				{
					_stApplicationName = _mosApplication.Name;
				}
				return _stApplicationName;
			}
			set
			{
				_stApplicationName = value;
			}
		}

		public string stTaskName
		{
			get
			{
				return _traceMgrPacket.TaskName;
			}
			set
			{
				_traceMgrPacket.TaskName = value;
			}
		}

		public uint uiEveryNCycles
		{
			get
			{
				return _traceMgrPacket.EveryNCycles;
			}
			set
			{
				_traceMgrPacket.EveryNCycles = value;
			}
		}

		public uint uiBufferEntries
		{
			get
			{
				return _traceMgrPacket.BufferEntries;
			}
			set
			{
				_traceMgrPacket.BufferEntries = value;
			}
		}

		public Core.Online.PacketFlags pfPacketFlags
		{
			get
			{
				return _traceMgrPacket.PacketFlags;
			}
			set
			{
				_traceMgrPacket.PacketFlags = value;
			}
		}

		public string stTriggerVariable
		{
			get
			{
				return _traceMgrPacket.TriggerVariable;
			}
			set
			{
				_traceMgrPacket.TriggerVariable = value;
			}
		}

		public ITraceMgrInfo tmiTrigger
		{
			get
			{
				// A new TraceMgrInfo is built on every read, so the expression is resolved again
				// each time, and a parameter error is added to the message manager once per read.
				return new TraceMgrInfo(_traceMgrPacket.TriggerVariable, _mosApplication.ObjectGuid, _initParams, _visualElem);
			}
		}
		/// <summary>
		/// Both numeric trigger-level methods throw NotSupportedException; the level is reachable
		/// only as a string through TriggerLevel.
		/// </summary>
		public bool GetTriggerLevel(out ulong ulTriggerLevel)
		{
			throw new NotSupportedException("GetTriggerLevel");
		}
		public void SetTriggerLevel(ulong ulTriggerLevel)
		{
			throw new NotSupportedException("SetTriggerLevel");
		}

		public TriggerFlags tfTriggerFlags
		{
			get
			{
				// While the flags are NONE and a trigger variable is set, a read stores
				// TRIGGER_VAR_ACTIVE; assigning NONE later lets it be derived again.
				if (_triggerFlags == TriggerFlags.NONE)
				{
					if (!string.IsNullOrEmpty(_traceMgrPacket.TriggerVariable))
					{
						_triggerFlags = TriggerFlags.TRIGGER_VAR_ACTIVE;
					}
				}

				return _triggerFlags;
			}
			set
			{
				_triggerFlags = value;
			}
		}

		public TriggerEdge teTriggerEdge
		{
			get
			{
				return _traceMgrPacket.TriggerEdge;
			}
			set
			{
				_traceMgrPacket.TriggerEdge = value;
			}
		}

		public byte byTriggerPosition
		{
			get
			{
				return _byTriggerPosition;
			}
			set
			{
				_byTriggerPosition = value;
			}
		}

		public string stCondition
		{
			get
			{
				return _traceMgrPacket.Condition;
			}
			set
			{
				_traceMgrPacket.Condition = value;
			}
		}

		public ITraceMgrInfo tmiCondition
		{
			get
			{
				// Like tmiTrigger, this is resolved anew on every read.
				return new TraceMgrInfo(_traceMgrPacket.Condition, _mosApplication.ObjectGuid, _initParams, _visualElem);
			}
		}

		public int nPacketHandle
		{
			get
			{
				return _nPacketHandle;
			}
			set
			{
				_nPacketHandle = value;
			}
		}

		public Core.Online.ITraceMgrVariable[] Variables
		{
			get
			{
				// The variables are wrapped once and cached, so later changes to the wrapped
				// packet's array are not seen. A null source array yields null until a value is
				// assigned, and assigning null causes rewrapping on the next read.
				if (null == _variables && null != _traceMgrPacket.Variables)
				{
					// The array's runtime type is TraceMgrVariable[], so storing a different
					// ITraceMgrVariable implementation into one of its elements throws
					// ArrayTypeMismatchException.
					_variables = new TraceMgrVariable[_traceMgrPacket.Variables.Length];
					for (int i = 0; i < _traceMgrPacket.Variables.Length; i++)
					{
						_variables[i] = new TraceMgrVariable(_traceMgrPacket.Variables[i], _mosApplication, _initParams, _visualElem, _traceComplexElementCall2);
					}
				}
				return _variables;
			}
			set
			{
				_variables = value;
			}
		}

		public ITraceMgrStatus tmsStatus
		{
			get
			{
				return _traceMgrStatus;
			}
		}

		#endregion

		#region ITraceMgrPacket2 Members

		public string TriggerLevel
		{
			get
			{
				return _traceMgrPacket.TriggerLevel;
			}

			set
			{
				_traceMgrPacket.TriggerLevel = value;
			}
		}
		#endregion		

		#region ITraceMgrPacket3 member
		public uint uiPostTriggerSamples
		{
			get
			{
                return _traceMgrPacket.PostTriggerSamples;
			}
			set
			{
				_traceMgrPacket.PostTriggerSamples = value;
			}
		}
		#endregion
	}
}
