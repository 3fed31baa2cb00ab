/*
 * Tracks the monitoring state of one watched expression: the raw bytes read from the target, the
 * value decoded from them, a prepared value for writing or forcing, and the forced and reached
 * flags. It passes each change on to the OnlineVarRef handles created from it. Clients get handles
 * through CreateOnlineVarRef. ResumeMonitoring and SuspendMonitoring keep a list of weak
 * references, and an empty list is what makes the variable count as suspended. ReleaseVarRef drops
 * a handle and removes the watch from Monitoring once no handles remain. The monitoring side
 * pushes bytes through RawValue or sets State, and reading Value throws NoMonitoringValueException
 * with a localized state message unless the state is Ok. OnlineParameter overrides the byte
 * conversions to decode parameters against a compiled type and an application it finds itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.OnlineManager
{
    // Represents a single Target VarRef (IMonitoringExpression) ---
    // of a (primary) project and its corresponding address information (IVariableAddressInfo).
    // VarRefs of different projects have their own OnlineVariable instances.
    internal class OnlineVariable : IMonitoringExpression3
	{
		// ------ constructors ------

		// facade (base constructor) called by derived classes
		internal OnlineVariable
		(
			IVarRef varRef,
			Monitoring monitoring,
			IAddressInfo addressInfo)
            : this(varRef, monitoring, addressInfo, false)
        {
        }

        // Usually, the monitoring task created a new VarRef.
        // But if the OnlineVariable is created by the client (bClientControlled == true), no corresponding;
        // VarRef task exists and consequently the monitoring task will not set the state, so the client has to set it.
        internal OnlineVariable
		(
			IVarRef varRef,
			Monitoring monitoring,
			IAddressInfo addressInfo, 
            bool bClientControlled
		)
		{
			_bClientControlled = bClientControlled;
			_varRef = varRef;
			_monitoring = monitoring;
			// Every new instance starts as NotMonitoredYet, so Value and RawValue throw until the
			// first raw bytes arrive or the state is set to Ok.
			_state = VarRefState.NotMonitoredYet;
			_timeStamp = DateTime.Now;
			_addressInfo = addressInfo;
		}

        // no longer valid OnlineVariable
        // these variables are just kept for displaying purposes
        internal void Invalidate() 
		{
			// The flag must be set before State is assigned: from then on the State getter always
			// reports BadVarRef, MonitoringSuspended is always true and ResumeMonitoring does
			// nothing.
			_bInvalidated = true;
			State = VarRefState.BadVarRef;
		}

		// ------ IMonitoringExpression3 Implementation ------

		// properties

		public DateTime Timestamp
		{
			get { return _timeStamp; }
		}

		public VarRefState State
		{
			get 
			{ 
				// Invalidation takes priority over everything else, then a constant value counts
				// as Ok whatever the stored state is; only otherwise is the stored state reported.
				if (_bInvalidated)
					return VarRefState.BadVarRef;

				if (_varRef.ConstantValue != null)
					return VarRefState.Ok;

				return _state;
			}
			set 
			{
				// The timestamp is refreshed on every assignment, even when the state does not
				// change and no notification is sent.
				_timeStamp = DateTime.Now;
				
                // While no monitoring reference is alive, the stored state is first overwritten
                // with MonitoringSuspended, so assigning any other value is seen as a change and
                // notifies the handles.
                if (MonitoringSuspended)
                    _state = VarRefState.MonitoringSuspended;

                if (_state != value)
				{
					_state = value;
					OnStateChanged();
				}
			}
		}

		public bool Forced
		{
			get { return _bForced; }
			set 
			{ 
				// Handles are notified only when the flag actually flips; assigning the same value
				// again is silent.
				if (_bForced != value)
				{
					_bForced = value;
					OnStateChanged();
				}
			}
		}

		public object PreparedValue
		{
			// getter not used, for internal use only
			get {return _preparedVal;}

			set
			{
				// Null clears both the prepared value and its raw bytes, so nothing stays
				// prepared.
				if (value == null)
				{
					_preparedVal = null;
					_byPreparedRaw = null;
				}
				else if (object.ReferenceEquals(value, PreparedValues.Unforce)
					|| object.ReferenceEquals(value, PreparedValues.UnforceAndRestore))
				{
					// The Unforce markers are kept by reference and have no raw form, because they
					// are commands rather than values to encode.
					_preparedVal = value;
					_byPreparedRaw = null;
				} 
				else
				{
					// Encoding runs first, so a value that cannot be encoded throws here, before
					// any field besides the old raw bytes is touched.
					_byPreparedRaw = ConvertToRaw(value);
					if (value is string
                        && _varRef != null
						&& _varRef.WatchExpression != null
						&& _varRef.WatchExpression.Type != null
						&& _varRef.WatchExpression.Type.IsInteger)
					{
						System.Exception ex;
						// For an integer-typed expression, a string such as "42" is stored as the
						// value decoded back from its encoded bytes rather than as the string
						// itself; if decoding fails, the prepared value becomes null.
						_preparedVal = ConvertFromRaw(_byPreparedRaw, out ex);
					}
                    else
                    {
                        _preparedVal = value;
                    }
				}
				OnStateChanged();
			}
		}

		public object Value
		{
			get 
			{
				// The constant check and the task-info check come before the state check, so these
				// two kinds of VarRef return a value even when nothing has been monitored.
				if (_varRef.ConstantValue != null)
					return _varRef.ConstantValue;

                // task info channel
                if (_varRef.GetFlag(VarRefFlag.TaskInfo))
                    return 0;

				// A conversion failure recorded by the RawValue setter is rethrown in preference
				// to the generic state message.
				if (_state != VarRefState.Ok)
				{
					if (_rawValueConversionException != null)
						throw _rawValueConversionException;
					throw new NoMonitoringValueException(GetStateMessage());
				}

				// The decoded value is normally cached by the RawValue setter; it is decoded
				// lazily here only when that cache is still empty, and any failure is thrown to
				// the caller.
				if (_val == null)
				{
					System.Exception ex;
					_val = ConvertFromRaw(_byRaw, out ex);
					if (ex != null)
						throw ex;
				}

				return _val;
			}
		}

        /// <summary>
        /// Weak references to the OnlineVarRefs that currently take part in monitoring; when none
        /// are alive, the variable counts as suspended.
        /// </summary>
        private LList<WeakReference> _monitoringRefs = new LList<WeakReference>(2);
        /// <summary>
        /// Weak references to every handle handed out by CreateOnlineVarRef; they receive change
        /// notifications and decide when the watch is removed.
        /// </summary>
        private LList<WeakReference> _onlineVarRefs = new LList<WeakReference>(2);

		// Add a weak reference to this OnlineVariable under the monitoring system
		// (from now on this variable will take part in monitoring)
		// Usually, this method is called internally only.
        public void ResumeMonitoring(OnlineVarRef varRef)
		{
			if (!_bInvalidated)
			{
                // The same handle can be added more than once; SuspendMonitoring removes only one
                // entry per call.
                _monitoringRefs.Add(new WeakReference(varRef));

				// Leaving the suspended state goes back to NotMonitoredYet rather than Ok, because
				// no fresh value has arrived yet.
				if (State == VarRefState.MonitoringSuspended)
					State = VarRefState.NotMonitoredYet;

                // Resume online flow outside of targetmonitoring.
                if (null != varRef.Variable && varRef.Variable.VarRef is IFlowVarRef)
                {
                    // Flow expressions are resumed through the online application that matches the
                    // VarRef's application guid; if no such application implements
                    // IOnlineApplication13, this step is skipped.
                    IOnlineApplication13 iOA = SystemInstances.OnlineMgr.GetApplication(varRef.Variable.VarRef.ApplicationGuid) as IOnlineApplication13;
                    if (iOA != null)
                        iOA.ResumeFlowExpression(this);
                }
            }
		}

		// Remove a weak reference to this OnlineVariable from the monitoring system.
        // Usually, this method is called internally only.
        public void SuspendMonitoring(OnlineVarRef varRef)
        {
            // remove weak reference
            for (int i = 0; i < this._monitoringRefs.Count; ++i)
            {
                WeakReference refr = (WeakReference)_monitoringRefs[i];
                // Only the first entry whose target is this handle is removed, so a handle
                // registered twice is still monitoring after a single suspend.
                if (object.ReferenceEquals(refr.Target, varRef))
                {
                    _monitoringRefs.RemoveAt(i);
                    break;
                }
            }

			// The variable is suspended, and flow monitoring is stopped, only when no live
			// monitoring reference remains after the removal.
			if (MonitoringSuspended)
			{
				State = VarRefState.MonitoringSuspended;
                // suspend flow monitoring
                if (null != varRef.Variable && varRef.Variable.VarRef is IFlowVarRef)
                {
                    IOnlineApplication13 iOA = SystemInstances.OnlineMgr.GetApplication(varRef.Variable.VarRef.ApplicationGuid) as IOnlineApplication13;
                    if (iOA != null)
                        iOA.SuspendFlowExpression(this);
                }
            }
        }

        public bool MonitoringSuspended
        {
            get
            {
                if (_bInvalidated)
                    return true;

                // Only dead entries at the front are pruned; the loop stops at the first live
                // reference, so dead entries further back still count until they reach the front.
                while (_monitoringRefs.Count > 0 && _monitoringRefs[0].Target == null) 
                    _monitoringRefs.RemoveAt(0);

                return _monitoringRefs.Count == 0;
            }
        }

        public OnlineVarRef CreateOnlineVarRef()
        {
            // Every handle is tracked weakly, so a handle the client drops without calling
            // ReleaseVarRef is simply pruned later.
            OnlineVarRef ovr = new OnlineVarRef(this);
            _onlineVarRefs.Add(new WeakReference(ovr));
            return ovr;
        }

        public void ReleaseVarRef(OnlineVarRef onlineVarRef)
        {
            // Releasing always suspends the handle first, so its monitoring reference goes away
            // even while other handles remain.
            SuspendMonitoring(onlineVarRef);

            // The list is walked backwards so that RemoveAt does not shift entries that have not
            // been visited yet; dead entries are pruned along the way.
            for (int i = _onlineVarRefs.Count - 1; i >= 0; --i)
            {
                object target;
                
                try
                {
                    target = _onlineVarRefs[i].Target;
                }
                catch (InvalidOperationException)
                {
                    target = null;
                }

                if (target == null)
                {
                    // not really necessary
                    _onlineVarRefs.RemoveAt(i);
                }
                else if (object.ReferenceEquals(target, onlineVarRef))
                {
                    _onlineVarRefs.RemoveAt(i);
                }
            }

            // Once the last handle is gone, the VarRef is removed from Monitoring's watch list; a
            // variable without a Monitoring or a VarRef skips this.
            if (_onlineVarRefs.Count == 0 && _monitoring != null && _varRef != null)
            {
                _monitoring.RemoveWatch(_varRef);
            }
        }

        public OnlineVarRef[] GetOnlineVarRefs()
        {
            // Dead references are pruned first, so the array is sized to the handles still alive
            // at that moment.
            CleanWeakReferenceList(_onlineVarRefs);

            OnlineVarRef[] vars = new OnlineVarRef[_onlineVarRefs.Count];

            for (int i = 0; i < _onlineVarRefs.Count; ++i)
                vars[i] = (OnlineVarRef)_onlineVarRefs[i].Target;

            return vars;
        }

        // ------ other public properties and methods ------

        public bool Reached
		{
			get 
			{
				return _bReached;
			}
			set
			{
                // Reached updates are ignored entirely while suspended, including the timestamp.
                if (!MonitoringSuspended)
                {
                    _timeStamp = DateTime.Now;

                    if (_bReached != value)
                    {
                        _bReached = value;
                        OnStateChanged();
                    }
                }
			}
		}

		public byte[] RawValue
		{
			get 
			{
				// Unlike Value, this getter does not rethrow a stored conversion exception; every
				// non-Ok state produces the state message.
				if (_state != VarRefState.Ok)
					throw new NoMonitoringValueException(GetStateMessage());

				return _byRaw;
			}
			set
			{
                    // Bytes arriving while no monitoring reference is alive are dropped, so a
                    // suspended variable keeps its last value.
                    if (MonitoringSuspended)
                        return;

					_timeStamp = DateTime.Now;
					// Example: the state is Ok and the same bytes arrive again, so only the
					// timestamp changes. If the state is NotMonitoredYet, the same bytes are still
					// decoded and the state becomes Ok.
					bool bValueChanged = !ArraysEqual(value,_byRaw);
									
					if ((_state != VarRefState.Ok) || bValueChanged)
					{
						_byRaw = value;
						// The conversion exception is stored in a field so that the Value getter
						// can rethrow it later; a successful decode clears it.
						_val = ConvertFromRaw(_byRaw, out _rawValueConversionException);
						VarRefState state = this._state;
						_state = (_rawValueConversionException == null) ? VarRefState.Ok : VarRefState.BadVarRef;

						// Handles are notified when the state moves, for example from
						// NotMonitoredYet to Ok, or when the bytes differ, even if the state stays
						// the same.
						if ((state != this._state) || bValueChanged)
						{
							OnStateChanged();
						}
					}
			}
		}

		public bool ArraysEqual(byte[] a, byte[] b)
		{
			// Two null arrays, or the same array, compare equal; exactly one null compares
			// unequal; otherwise the lengths and then each byte must match.
			if(a==b) return true;
			if(a==null || b==null) return false;
			if (a.Length != b.Length) return false;
			for(int i=0; i<a.Length; i++)
			{
				if(a[i]!=b[i]) return false;
			}
			return true;
		}
		
		public byte[] PreparedRawValue
		{
			get {return _byPreparedRaw;}

			set
			{
				if (value == null)
				{
					_preparedVal = null;
					_byPreparedRaw = null; 
				}
				else
				{
					_byPreparedRaw = value;
					System.Exception ex;
					// A decoding failure is discarded here and only leaves the prepared value
					// null, while the raw bytes are kept as given.
					_preparedVal = ConvertFromRaw(value, out ex);
				}
				OnStateChanged();
			}
		}
        
        // OnlineVariable instances represent VarRefs, therefore they have a VarRef on their own
		public IExpression Expression
		{
			get { return _varRef.WatchExpression; }
		}

		public IVarRef VarRef
		{
			get { return _varRef; }
			set
			{ 
				_varRef = value;
				// The address info always follows the new VarRef, replacing whatever was passed to
				// the constructor.
				_addressInfo = _varRef.AddressInfo;
                // Mark all kinds of VarRef as "NotMonitoredYet", also those for which running monitorings already exist
                State = VarRefState.NotMonitoredYet;
			}
		}

		internal string GetStateMessage()
		{
			string ret;

            if (_bInvalidated)
            {
                // message can be invoked extremely often
                ret = Strings.ErrInvalidVarRef;
                // The expression text is added only to the debug trace; if building it throws, the
                // message and the exception are written separately and the same text is still
                // returned.
                try { Debug.WriteLine(ret + "\"" + _varRef.WatchExpression.ToString() + "\""); }
                catch (Exception ex2)
                {
                    Debug.WriteLine(ret);
                    Debug.WriteLine(ex2);
                }
                return ret;
            }
            
            // Each state maps to localized text, some looked up by resource key and others read
            // from Strings properties; Ok yields an empty string.
            switch (_state)
			{
				case VarRefState.BadVarRef:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateBad");
					break;
				case VarRefState.NotMonitoredYet:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateNotMonitoredYet");
					break;
				case VarRefState.Void:
					Debug.Fail("Void is an unitilized VarRefState");
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateVoid");
					break;
				case VarRefState.NotLoggedIn:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateNotLoggedIn");
					break;
				case VarRefState.Ok:
					ret = "";
					break;
				case VarRefState.MonitoringSuspended:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateMonitoringSuspended");
					break;
				case VarRefState.DevNoBP:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateNoBP");
					break;
				case VarRefState.DevPointerWithoutValue:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateInvalidPointer");
					break;
				case VarRefState.DevTooComplex:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateTooComplex");
					break;
                case VarRefState.BadInstancePath:
                    ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_InvalidVarRef");
                    break;
                case VarRefState.TaskInfoConsistenceError:
                    ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_ConsistencyError");
                    break;
				case VarRefState.DevBufferSizeExceeded:
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_BufferSizeExceeded");
					break;
                case VarRefState.DevIndexInvalid:
                    ret = Strings.OnlineVarRef_StateInvalidIndex;
                    break;
                case VarRefState.DevUnsupportedOperator:
                    ret = Strings.OnlineVarRef_StateUnsupportedOperator;
                    break;
                case VarRefState.DevUnsupportedType:
                    ret = Strings.OnlineVarRef_StateUnsupportedType;
                    break;
                case VarRefState.DevInvalidArea:
                    ret = Strings.OnlineVarRef_StateInvalidArea;
                    break;
                case VarRefState.DevOperationDenied:
                    ret = Strings.OnlineVarRef_StateOperationDenied;
                    break;
                case VarRefState.DevException:
                    ret = Strings.OnlineVarRef_StateException;
                    break;
                case VarRefState.DevStackOverflow:
                    ret = Strings.OnlineVarRef_StackOverflow;
                    break;
                case VarRefState.DevStackUnderflow:
                    ret = Strings.OnlineVarRef_StackUnderflow;
                    break;
                case VarRefState.DevInvalidInOutParameter:
                    ret = Strings.OnlineVarRef_IoParam;
                    break;
                case VarRefState.DevDivididionByZero:
                    ret = Strings.OnlineVarRef_DivisionByZero;
                    break;
                case VarRefState.DevInvalidBranchOffset:
                    ret = Strings.OnlineVarRef_InvalidBranchOffset;
                    break;
                case VarRefState.DevNoApplication:
                    ret = Strings.OnlineVarRef_NoApp;
                    break;
                case VarRefState.FunctionMonitorWrongFuncNr:
                    ret = Strings.OnlineVarRef_WrongFunction;
                    break;
                // An unlisted state fails an assertion in debug builds and falls back to the
                // generic unknown-state text.
                default:
					Debug.Fail("Unhandled VarRefState");
					ret = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OnlineVarRef_StateUnknown");
					break;
			}
			return ret;
		}

		internal IAddressInfo AddressInfo { get { return _addressInfo; } }

		// ------ protected ------

		protected virtual byte[] ConvertToRaw(object value)
		{
			ByteOrder bo;
			// The byte order comes from the code generator of the application's reference compile
			// context: Motorola byte order means big-endian, otherwise little-endian. Without a
			// context, encoding throws.
			ICompileContext cct = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(_varRef.ApplicationGuid);
			if (cct != null && cct.Codegenerator != null)
				bo = (cct.Codegenerator.MotorolaByteOrder) ? ByteOrder.BigEndian : ByteOrder.LittleEndian;
			else
				throw new NoMonitoringValueException(Strings.UnknownByteOrder);
			return SystemInstances.LanguageModelMgr.ConvertToRaw(value, _varRef.WatchExpression.Type, _varRef.ApplicationGuid, bo);
		}


		// Converts the given raw value to a native representation of its ElreVia type
		// Works with IEC61131-Types and COM-Object-Types
		// Returns null on failure --
		// ex also contains information about the cause
		protected virtual object ConvertFromRaw (byte[] raw, out System.Exception ex)
		{
			// Every failure below returns null and reports its cause through ex instead of
			// throwing, so callers must check ex or accept a null value.
			ex = null;
			ByteOrder bo;
			ICompileContext cct = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(_varRef.ApplicationGuid);
			if (cct != null && cct.Codegenerator != null)
				bo = (cct.Codegenerator.MotorolaByteOrder) ? ByteOrder.BigEndian : ByteOrder.LittleEndian;
			else
			{
				ex = new NoMonitoringValueException(Strings.UnknownByteOrder);
				return null;
			}
			
			// Null or empty bytes never reach the language model and are reported as a failed
			// conversion.
			if (raw == null || raw.Length == 0)
			{
				ex = new NoMonitoringValueException(Strings.ConvertingRawValueFailed);
				return null;
			}

			IType type = _varRef.WatchExpression.Type;
			// For function address info, the bytes are decoded as the function's result type
			// rather than as the watch expression's type.
			if (_varRef.AddressInfo is IFunctionAddressInfo)
				type = ((IFunctionAddressInfo)_varRef.AddressInfo).ResultCompiledType;
			if (!SystemInstances.LanguageModelMgr.CanConvertRaw(raw, type, _varRef.ApplicationGuid, bo))
			{
				ex = new NoMonitoringValueException(Strings.ConvertingRawValueFailed);
				return null;
			}

			try
			{
				object retVal = SystemInstances.LanguageModelMgr.ConvertRaw(raw, type, _varRef.ApplicationGuid, bo);
				if (AddressInfo is IAbsoluteAddressInfo)
				{
					byte bitOffset = ((IAbsoluteAddressInfo) AddressInfo).BitOffset;
					// Example: with bit offset 3 and decoded byte 0x2C (binary 00101100), shifting
					// gives 00000101, masking gives 1, so the result is true.
					if (bitOffset != 0xFF) //0xFF means undefined
						try
						{
							// A value that already decodes as bool is returned unchanged, and the
							// bit offset is not applied to it.
							if (retVal is bool)
								return (bool) retVal;

							// Unboxing to byte throws for any other decoded type, and the catch
							// below reports that as a failed conversion.
							byte shiftedByte = (byte)retVal;
							shiftedByte >>= bitOffset;
							shiftedByte &= 0x01;
							bool bBit = (shiftedByte != 0);
							return bBit;
						}
						catch
						{
							ex = new NoMonitoringValueException(Strings.ConvertingRawValueFailed);
							return null;
						} 
				}
				return retVal;
			}
			catch
			{
				ex = new NoMonitoringValueException(Strings.ConvertingRawValueFailed);
				return null;
			}
		}
		
		protected void CleanWeakReferenceList(IList list)
		{
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (((WeakReference)list[i]).Target == null)
					list.RemoveAt(i);
			}
		}

		protected void OnStateChanged()
		{
			// The walk runs backwards so that dead handles can be removed during the loop; each
			// live handle gets RaiseChanged.
			for (int i = _onlineVarRefs.Count - 1; i >= 0; --i)
			{
				OnlineVarRef onlineVarRef = (OnlineVarRef)_onlineVarRefs[i].Target;
				if (onlineVarRef == null)
				{
					_onlineVarRefs.RemoveAt(i);
				}
				else
				{
					onlineVarRef.RaiseChanged();
				}
			}
		}

		protected void RaiseNoMoreOnlineVarRefs()
		{
			// Raised only through this method, with empty event arguments.
			if (NoMoreOnlineVarRefs != null)
				NoMoreOnlineVarRefs(this, new EventArgs());
		}


		// ------ events ------
		
		// Event that fires when the last OnlineVariable reference has been released
		// (usually, this event is needed by the monitoring system to release the OnlineVariable)
		internal event EventHandler NoMoreOnlineVarRefs;

		#region "new IMonitoringExpression3 funcs"
		/// <summary>
		/// Created lazily on the first SetMonitoringExpressionTag, so variables without tags never
		/// allocate it.
		/// </summary>
		private LDictionary<object, object> _dicSomething;
        private bool _bInvalidated; // means that the variable was invalidated by the monitoring system

        private void TestCreateDictionary()
		{
			if (_dicSomething == null)
			{
				_dicSomething = new LDictionary<object, object>();
			}
		}

		public bool HasMonitoringExpressionTag(object key)
		{
			if (_dicSomething == null)
				return false;

			return _dicSomething.ContainsKey(key);
		}

		public object GetMonitoringExpressionTag(object key)
		{
			// A missing dictionary, a missing key and a key stored with null all return null; use
			// HasMonitoringExpressionTag to tell them apart.
			if (_dicSomething == null || !_dicSomething.ContainsKey(key))
				return null;

			return _dicSomething[key];
		}

		public void SetMonitoringExpressionTag(object key, object value)
		{
			TestCreateDictionary();

			// The indexer overwrites an existing entry, so setting the same key twice keeps only
			// the last value.
			_dicSomething[key] = value;
		}
		#endregion

		// ------ private members ------

		private IVarRef _varRef;
		private VarRefState _state;
		private bool _bForced;
		private bool _bReached;
		private IAddressInfo _addressInfo;
		private byte[] _byRaw;
		private byte[] _byPreparedRaw;
		private object _val;
		private object _preparedVal;
		private Monitoring _monitoring;
		private bool _bClientControlled;
		private System.Exception _rawValueConversionException;
		private DateTime _timeStamp;
	}


	// Represents a single Target VarRef (IMonitoringExpression)
	// of a project and its corresponding parameter address information (IParameterAddressInfo)
	// VarRefs of different projects have their own OnlineVariable instances.
	internal class OnlineParameter : OnlineVariable
    {

		internal OnlineParameter(ParameterVarRef varRef, Monitoring monitoring, IParameterAddressInfo addressInfo, bool bClientControlled)
            : base(varRef, monitoring, addressInfo, bClientControlled)
		{
			// Parameters are decoded against the compiled type from the address info rather than
			// against a parsed expression, and the watch expression is replaced to carry that
			// type.
			_compiledType = addressInfo.CompiledType;
			
            varRef.WatchExpression = new ParameterExpression(_compiledType);

            // An application guid already on the VarRef is used as is; otherwise one is looked up
            // from the device in the primary project.
            if (varRef.ApplicationGuid == System.Guid.Empty)
            {
                // determine the application even if no virtual application is attached
                IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
                if (proj != null)
                {
                    IMetaObject devMo = SystemInstances.ObjectMgr.GetObjectToRead(proj.Handle, varRef.DeviceGuid);
                    if (devMo != null && devMo.Object is IDeviceObject2)
                    {
                        IDeviceObject2 iDevice = (IDeviceObject2)devMo.Object;
                        IDriverInfo4 driverInfo = (IDriverInfo4)iDevice.DriverInfo;
                        // A device that names an IO application uses it directly, and the search
                        // of sub-objects is skipped.
                        if (((IDriverInfo2)driverInfo).IoApplication != Guid.Empty)
                        {
                            _applicationguid = ((IDriverInfo2)driverInfo).IoApplication;
                            return;
                        }
                        Guid[] gdPlcLogics = devMo.SubObjectGuids;
                        IMetaObjectStub[] plcLogics = new IMetaObjectStub[gdPlcLogics.Length];
                        // Each PLC logic child is searched for its first application child; the
                        // break leaves only the inner loop, so a later PLC logic with an
                        // application replaces an earlier find.
                        for (int i = 0; i < gdPlcLogics.Length; i++)
                        {
                            plcLogics[i] = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, gdPlcLogics[i]);
                            if (typeof(IPlcLogicObject).IsAssignableFrom(plcLogics[i].ObjectType))
                            {
                                Guid[] gA = plcLogics[i].SubObjectGuids;
                                IMetaObjectStub[] apps = new IMetaObjectStub[gA.Length];
                                for (int n = 0; n < gA.Length; n++)
                                {
                                    apps[n] = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, gA[n]);
                                    if (typeof(IApplicationObject).IsAssignableFrom(apps[n].ObjectType))
                                    {
                                        _applicationguid = gA[n];
                                        break;
                                    }
                                }
                            }
                        }
                        // If no project, device or application is found, the guid stays empty, and
                        // the conversions then use little-endian with that empty guid.
                        return;
                    }
                }
            }
            else
            {
                _applicationguid = varRef.ApplicationGuid;
            }
        }

        private IParameterAddressInfo ParameterAddressInfo
		{
			get { return (IParameterAddressInfo) AddressInfo; }
		}
		
		// ------ protected ------

		protected override object ConvertFromRaw(byte[] raw, out System.Exception ex)
		{
			Debug.Assert(raw != null);
			ex = null;
			try
			{
				// Little-endian is the default that applies when no application guid could be
				// found; with a guid but no compile context, the conversion fails instead.
				ByteOrder bo = ByteOrder.LittleEndian;
                if (_applicationguid != Guid.Empty)
                {
                    ICompileContext cct = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(_applicationguid);
				    if (cct != null && cct.Codegenerator != null)
					    bo = (cct.Codegenerator.MotorolaByteOrder) ? ByteOrder.BigEndian : ByteOrder.LittleEndian;
				    else
				    {
				        ex = new NoMonitoringValueException("Unknown byteorder");
				        return null;
				    }
                }
				// bit parameter
				if (ParameterAddressInfo.BitSize == 1)
				{
					int bitOffset = ParameterAddressInfo.BitOffset%8;
					if (bitOffset != 0xFF) //0xFF means undefined
						try
						{
							// A one-bit parameter is read as true when its first byte is nonzero;
							// an empty array throws and is reported as a failed conversion.
							return (raw[0] > 0);
						}
						catch
						{
							ex = new NoMonitoringValueException(Strings.ConvertingRawValueFailed);
							return null;
						}					
				}
				return SystemInstances.LanguageModelMgr.ConvertRaw(raw, _compiledType, _applicationguid, bo);
			}
			catch (Exception exc)
			{
				// Unlike the base class, any other exception is passed back unchanged through ex
				// rather than wrapped in NoMonitoringValueException.
				ex = exc;
				return null;
			}
		}
		
		protected override byte[] ConvertToRaw(object value)
		{
			Debug.Assert(value != null);
			// Uses the same byte-order rule as the decoder, except that a missing compile context
			// throws here instead of being reported through an out parameter.
			ByteOrder bo = ByteOrder.LittleEndian;
            if (_applicationguid != Guid.Empty)
            {
                ICompileContext cct = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(_applicationguid);
			    if (cct != null && cct.Codegenerator != null)
				    bo = (cct.Codegenerator.MotorolaByteOrder) ? ByteOrder.BigEndian : ByteOrder.LittleEndian;
			    else 
					throw new NoMonitoringValueException("Unknown byteorder");
            }
			return SystemInstances.LanguageModelMgr.ConvertToRaw(value, _compiledType, _applicationguid, bo);
		}

		#region "nur member"

        private Guid _applicationguid;
        private ICompiledType _compiledType;
		
		#endregion
    }
}
