/*
 * Holds one breakpoint's location, task list, condition and hit-count settings, which the storage
 * attributes persist, together with hit and enable state that is kept only at run time. When the
 * breakpoint is hit, unhit or enabled, the change is reported through the owning BPManager's
 * RaiseBreakpointChanged, and IsSet is answered by that manager too. An object made by the
 * parameterless storage constructor has no manager, so SetBPManager must be called before Hit,
 * Unhit, setting IsEnabled or reading IsSet.
 */
using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Default implementation of <see cref="IBP"/>.
	/// </summary>
	[TypeGuid("{56338C81-7ED3-47b7-BBF4-F6CCA2156B0A}"), StorageVersion("3.3.0.0")]
	class BP : GenericObject2, IBP3
	{


		#region fields and constructors
		/// <summary>
		/// Owner that receives change notifications; it has no storage attribute, so after loading
		/// it stays null until SetBPManager assigns it.
		/// </summary>
		BPManager _bpManager;

		
		[StorageVersion("3.3.0.0"), DefaultSerialization("ApplicationGuid"), DefaultDuplication(DuplicationMethod.Never)]
		private Guid _applicationGuid;
		/// <summary>
		/// Carries no storage attribute, so it is not persisted with the other fields and has to be
		/// assigned through the ProjectHandle setter after loading.
		/// </summary>
		int _nProjectHandle;

		[StorageVersion("3.3.0.0"), DefaultSerialization("ObjectGuid"), DefaultDuplication(DuplicationMethod.Never)]
		private Guid _objectGuid;

		[StorageVersion("3.3.0.0"), DefaultSerialization("Position"), DefaultDuplication(DuplicationMethod.Never)]
		private long _nPosition;

		[StorageVersion("3.3.0.0"), DefaultSerialization("Length"), DefaultDuplication(DuplicationMethod.Never)]
		private int _nLength;

		[StorageVersion("3.3.0.0"), DefaultSerialization("InstancePath"), DefaultDuplication(DuplicationMethod.Never)]
		private string _stInstancePath;

		/// <summary>
		/// The only persisted field whose duplication method is Shallow rather than Never.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("Tasks"), DefaultDuplication(DuplicationMethod.Shallow)]
		private string[] _tasks;

		/// <summary>
		/// Persisted indirectly through HitCountConditionString, not through an attribute on this
		/// field.
		/// </summary>
		HitCountCondition _hitCountCondition;

		/// <summary>
		/// Starts as an empty string, so a default breakpoint has no condition, and PaintBreakpoint
		/// and GetInformation test it with IsNullOrEmpty.
		/// </summary>
		[StorageVersion("3.5.4.0"), StorageDefaultValue(""), DefaultSerialization("condition"), DefaultDuplication(DuplicationMethod.Never)]
		string _stCondition = string.Empty;

		[StorageVersion("3.3.0.0"), DefaultSerialization("HitCount"), DefaultDuplication(DuplicationMethod.Never)]
		int _nHitCount;

        [StorageVersion("3.3.0.0"), DefaultSerialization("Watchpoint"), DefaultDuplication(DuplicationMethod.Never)]
		private bool _bWatchpoint;

		/// <summary>
		/// These three fields have no storage attributes, so a loaded breakpoint starts not hit,
		/// disabled and with a current hit count of 0.
		/// </summary>
		int _nCurrentHitCount;

		bool _bIsEnabled;

		bool _bIsHit;


		/// <summary>
		/// C'tor for storage.
		/// </summary>
		public BP() 
		{
		}


		
		/// <summary>
		/// Only bpManager is checked for null; the remaining arguments are stored as given, and
		/// Length and Condition keep their defaults until their setters are used.
		/// </summary>
		public BP(BPManager bpManager, Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint) 
		{
			if (bpManager == null)
			{
				throw new ArgumentNullException("bpManager");
			}

			_bpManager = bpManager;
			_applicationGuid = applicationGuid;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_nPosition = nPosition;
			_stInstancePath = stInstancePath;
			// Stores the caller's array reference, so later changes to that array show through
			// Tasks.
			_tasks = tasks;
			_hitCountCondition = hitCountCondition;
			_nHitCount = nHitCount;
			_bWatchpoint = bWatchpoint;
		}
		#endregion

		public bool Watchpoint
		{
			get
			{
				return _bWatchpoint;
			}
			set
			{
				_bWatchpoint = value;
			}
		}

		public string Condition
		{
			get
			{
				return _stCondition;
			}
			set
			{
				_stCondition = value;
			}
		}

		#region IBP Members

		public Guid ApplicationGuid
		{
			get
			{
				return _applicationGuid;
			}
		}

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
			set
			{
				_nProjectHandle = value;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public long Position
		{
			get
			{
				return _nPosition;
			}
			set
			{
				_nPosition = value;
			}
		}

		public int Length
		{
			get
			{
				return _nLength;
			}
			set
			{
				_nLength = value;
			}
		}

		public string InstancePath
		{
			get
			{
				return _stInstancePath;
			}
		}

		public string[] Tasks
		{
			get
			{
				return _tasks;
			}
		}

		public HitCountCondition HitCountCondition
		{
			get
			{
				return _hitCountCondition;
			}
		}

		#region storage
		// needed for storage: streaming HitCountCondition is not possible, because enum values cannot be assigned
		[StorageVersion("3.3.0.0"), DefaultSerialization("HitCountCondition"), DefaultDuplication(DuplicationMethod.Never)]
		string HitCountConditionString
		{
			// Stores the enum by its name, for example "EqualTo".
			get
			{
				return _hitCountCondition.ToString();
			}
			set
			{
				try
				{
					// The parse ignores case, so "equalto" also loads as EqualTo; a value that
					// does not parse is swallowed and leaves the previous condition in place.
					_hitCountCondition = (HitCountCondition)Enum.Parse(typeof(HitCountCondition), value, true);
				}
				catch
				{
				}
			}
		}
		#endregion


		public int HitCount
		{
			get
			{
				return _nHitCount;
			}
		}

		public int CurrentHitCount
		{
			get
			{
				return _nCurrentHitCount;
			}
		}

		public bool IsHit
		{
			get
			{
				return _bIsHit;
			}
		}

		/// <summary>
		/// Marks the breakpoint hit and records the count reported for this hit.
		/// </summary>
		public void Hit(int nCurrentHitCount)
		{
			// Raises an event only on a real change: Hit(3) twice in a row raises once, then
			// Hit(4) raises again because the count differs.
			if ((!_bIsHit) || (_nCurrentHitCount != nCurrentHitCount))
			{
				// change is hit and currenthit count
				_bIsHit = true;
				_nCurrentHitCount = nCurrentHitCount;
				_bpManager.RaiseBreakpointChanged(new BPEventArgs(this));
			}
		}

		/// <summary>
		/// Raises the change event only when the breakpoint was hit, so repeated calls are silent.
		/// </summary>
		public void Unhit()
		{
			if (_bIsHit)
			{
				_bIsHit = false;
				_bpManager.RaiseBreakpointChanged(new BPEventArgs(this));
			}
		}

		public bool IsEnabled
		{
			get
			{
				return _bIsEnabled;
			}
			set
			{
				// Setting the same value again does nothing, so listeners hear only real enable or
				// disable transitions.
				if (value != _bIsEnabled)
				{
					_bIsEnabled = value;
					_bpManager.RaiseBreakpointChanged(new BPEventArgs(this));
				}
			}
		}

		/// <summary>
		/// Answered entirely by the manager, so it throws if no manager has been set.
		/// </summary>
		public bool IsSet
		{
			get
			{
				return _bpManager.IsSet(this);
			}
		}

		public bool IsPending
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		
		#endregion

		/// <summary>
		/// Rebinds the breakpoint to a manager, which an object created by the storage constructor
		/// needs before any notifying member is used.
		/// </summary>
		public void SetBPManager(BPManager bpManager)
		{
			_bpManager = bpManager;
		}


		/// <summary>
		/// The image is worked out anew from the current state on every read rather than cached.
		/// </summary>
		public Image BPImage
		{
			get
			{
				return BPImages.GetImageForBreakpoint(this);
			}
		}
	}
}
