using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Wraps another online reference for read-only display. It is never writeable or forced, and
	/// its raw and prepared values are always null. Value, State, Expression, suspend, resume and
	/// release are passed on to the wrapped reference.
	/// </summary>
	internal class ComplexOnlineVarRef : IOnlineVarRef5, IMonitoringExpression
	{
		
		#region private members
		private IOnlineVarRef _varref;
		object _tag;
		IVarRef _vvarref;
		#endregion
		
		#region constructor
		internal ComplexOnlineVarRef(IOnlineVarRef varref, IVarRef varref2)
		{
			_varref = varref;
			// Changed of the wrapped reference is raised again with this wrapper as sender, so
			// subscribers only ever see the wrapper.
			_varref.Changed += new OnlineVarRefEventHandler(_varref_Changed);
			_vvarref = varref2;
		}
		#endregion
		

		DateTime _timeStamp = DateTime.MinValue;
		String _stWatchExpression = String.Empty;
		
		private void _varref_Changed(IOnlineVarRef varRef)
		{
            if(Changed!=null)
                Changed(this);
        }
		/// <summary>
		/// The bytes are ignored. Only OnChangingPreparedValues is raised, with a null VarRef
		/// argument.
		/// </summary>
		public void SetPreparedRawValue(Byte[] byRaw)
		{
            if (OnChangingPreparedValues != null)
                OnChangingPreparedValues(this, null);
		}
		public bool Writeable
		{
			get
			{
				return false;
			}
		}
		public event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;
				
		public Object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
		public IExpression Expression
		{
			get { return _varref.Expression; }
		}
		public System.DateTime Timestamp
        {
            get {return _timeStamp;}
        }// Time stamp of current state

        /// <summary>
        /// The setter discards its value. The getter reports the wrapped state, which includes
        /// Suspended.
        /// </summary>
        public VarRefState State
        {
			set
			{
			}
			get
			{
				return _varref.State;
			}
        }// State of last value. Same as states returned by Read but includes Suspended which overrides the regular states.
	
		protected void OnStateChanged()
        {
			RaiseChanged();
        }

		internal  void RaiseChanged()
		{
            if(Changed!=null)
            {
                Changed(this);
            }
        }

        public bool Forced
        {
            get { return false; }
        } // true, if this variable is forced

    
        /// <summary>
        /// Value of the variable
        /// </summary>
        public Object Value
        {
			get { return _varref.Value; }
        } 

        /// <summary>
        /// Raw value of the variable
        /// </summary>
        public Byte[] RawValue
        {
            get { return null; }
        } 

	    /// <summary>
        /// Overwrite directly
        /// </summary>
        public Object PreparedValue
        {
            get { return null; }       // when the variable is writeable: Current prepared value for writing. Null if nothing is prepared.
            set { }
        } 
        
        /// <summary>
        /// Overwrite directly
        /// </summary>
        public Byte[] PreparedRawValue
        {
			get
			{
				return null;
			}
        }
		public void SuspendMonitoring()
        {
			_varref.SuspendMonitoring();
		}
		
		public void ResumeMonitoring()
        {
			_varref.ResumeMonitoring();
        }
		
		public String GetStateMessage()
		{
			return "";
		}
		
        public void Release()
        {
			_varref.Release();
        }
		
		public event OnlineVarRefEventHandler Changed;

		bool IMonitoringExpression.Forced
		{
			get{return false;}
			set {}
		}
		
		/// <summary>
		/// Returns true when monitoring of this variable has been suspended
		/// </summary>
		public bool MonitoringSuspended
		{
			// Derived from the wrapped state, so suspending through either reference is reflected
			// here.
			get { return (_varref.State == VarRefState.Suspended); }
		}


		/// <summary>
		/// Returns the raw value of the variable or null if not valid.
		/// </summary>
		byte[] IMonitoringExpression.RawValue
		{
			get { return null; }
		
            set{}
        }

        public IVarRef VarRef
        {
            get { return _vvarref; }
        }

        public bool FlowControl
        {
            get { return (_vvarref is IFlowVarRef); }
        }

        public bool Reached
        {
            // False unless the second reference is a flow reference.
            get { return (_vvarref is IFlowVarRef) && (_vvarref as IFlowVarRef).Reached; }
        }

		public string WatchListExpression
		{
            get { return _stWatchExpression; }
            set { _stWatchExpression = value; }
		}
    }
    /// <summary>
    /// Reference handed out for one shared OnlineVariable. It keeps its own suspend flag and tag,
    /// and forwards values and states to the variable.
    /// </summary>
    internal class OnlineVarRef : IOnlineVarRef6
	{
        #region private members
		OnlineVariable _var;
		object _tag;
		bool _bSuspended;
		#endregion
		
		#region events
		public event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;
		#endregion
		
		#region public properties
		/// <summary>
        /// Time stamp of current state
        /// </summary>
        public DateTime Timestamp
		{
            get {return _var.Timestamp;}
        }// Time stamp of current state
		/// <summary>
		/// State of last value. Same as states returned by Read but includes Suspended which overrides
		/// the regular states.
		/// </summary>
		public VarRefState State
        {
			get
			{
				// A suspended reference always reports Suspended, whatever state the shared
				// variable holds.
				if(_bSuspended)
					return VarRefState.Suspended;
				return _var.State;
			}
			set
			{
				// Writes the shared variable's state. While this reference is suspended, the
				// getter still returns Suspended.
				_var.State = value;
			}
        }// State of last value. Same as states returned by Read but includes Suspended which overrides the regular states.
		
		public bool Forced
        {
			get 
			{ 
				return _var.Forced; 
			}

            set
            {
                _var.Forced = value;
            }
        } // true, if this variable is forced

		/// <summary>
        /// Converts the parameter (a UTF8 String) into a NetFormat string by
        /// replacing control chars by the corresponding escape sequences ($N, $R, etc.) which can be understood by the IEC-Recognizer
        /// </summary>
        /// <param name="stRealWorldString">Input String</param>
        /// <param name="bIsWString">TRUE means: The string data type is WSTRING instead of STRING; controls the HEX-Code style (2- or 4digit)</param>
        private string ConvertEscapeSequenceToIecString(string stRealWorldString, bool bIsWString)
        {
            if (stRealWorldString == null) return null;

            LStringBuilder sbDebugString = new LStringBuilder();
            
            char cChar;
            // Example: "A\tB\r\n" becomes "A$TB$R$N". All other characters are copied unchanged.
            for (int i = 0; i < stRealWorldString.Length; i++)
            {
                cChar = stRealWorldString[i];
                switch (cChar)
                {
                    case '\0':
                        sbDebugString.Append("$00");
                        break;
                    case '\t':
                        sbDebugString.Append("$T");
                        break;
                    case '\f':
                        sbDebugString.Append("$P");
                        break;
                    case '\n':
                        sbDebugString.Append("$N");
                        break;
                    case '\r':
                        sbDebugString.Append("$R");
                        break;
                    case '\v':
                        sbDebugString.Append(cChar);
                        break;
                    default:
                        sbDebugString.Append(cChar);
                        break;
                }
            }
            return sbDebugString.ToString();
        }

        /// <summary>
        /// Converts to escape-sequence
        /// </summary>
        /// <param name="stIecString">Iec string</param>
        /// <param name="bIsWString">True means: The string data type is WSTRING instead of STRING; controls the HEX-Code style (2- or 4digit)</param>
        private string ConvertEscapeSequenceFromIecString(string stIecString, bool bIsWString)
        {
            if (stIecString == null) return null;

            // Reverses the mapping above: "A$TB$R$N" becomes "A\tB\r\n". Each Replace runs over
            // the whole string in turn.
            stIecString = stIecString.Replace("$R", "\r");
            stIecString = stIecString.Replace("$N", "\n");
            stIecString = stIecString.Replace("$P", "\f");
            stIecString = stIecString.Replace("$T", "\t");
            stIecString = stIecString.Replace("$00", "\0");

            return stIecString;
        }

        /// <summary>
        /// Overwrite directly
        /// </summary>
        public Object PreparedValue
        {
			get
			{
                // STRING and WSTRING values are returned as held: their callers show them as IEC
                // literals, which escape control characters and dollars themselves.
                if (_var.PreparedValue is string)
                {
                    if (_var.VarRef != null && _var.VarRef.WatchExpression != null && _var.VarRef.WatchExpression.Type != null)
                    {
                        if (_var.VarRef.WatchExpression.Type.Class == TypeClass.cWString || _var.VarRef.WatchExpression.Type.Class == TypeClass.cString)
                        {
                            return _var.PreparedValue;
                        }
                    }
                }

                return _var.PreparedValue;
			}
            
			set
			{
                // Every value is stored unchanged: a string for a STRING or WSTRING expression comes
                // from a literal already unescaped (or from another value) and is not unescaped again.
                if (value is string)
                {
                    if (_var.VarRef != null && _var.VarRef.WatchExpression != null && _var.VarRef.WatchExpression.Type != null)
                    {
                        if (_var.VarRef.WatchExpression.Type.Class == TypeClass.cWString || _var.VarRef.WatchExpression.Type.Class == TypeClass.cString)
                        {
                            _var.PreparedValue = value;
                        }
                        else
                        {
                            _var.PreparedValue = value;
                        }
                    }
                    else
                    {
                        _var.PreparedValue = value;
                    }
                }
                else
                {
                    _var.PreparedValue = value;
                }
				// The value is already stored at this point. A hidden ancestor only suppresses the
				// notification, not the write.
				if(OnChangingPreparedValues != null)
				{
					// check if VarRef should be handled
					Int32 handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					// Any exception from the object lookup or from the handlers is swallowed, so
					// the prepared value stays set.
					try
					{
						Guid guidAppp = _var.VarRef.ApplicationGuid;
						// Walks up the parents from the application until Guid.Empty. If any
						// object on that path is an IHiddenObject, no event is raised.
						while(guidAppp != Guid.Empty)
						{
							IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guidAppp);
							if(typeof(IHiddenObject).IsAssignableFrom(stub.ObjectType))
								return;
							guidAppp = stub.ParentObjectGuid;
						}
						OnChangingPreparedValues(this, _var.VarRef);
					}
					catch
					{
					}
				}
			}
		}
        
		/// <summary>
		/// Returns the value of the variable or null if not valid or suspended
		/// </summary>
		public Object Value
		{
			get { return _var.Value; }
		}
		#endregion
		#region public methods

		/// <summary>
		/// Suspends monitoring for this variable, i.e. no updates will be occur anymore, but the current
		/// available variable contents can still be read.
		/// </summary>
		public void SuspendMonitoring()
        {
            // The flag keeps calls to the shared variable balanced, so repeated suspends or
            // resumes have no further effect.
            if (!_bSuspended)
            {
                _bSuspended = true;
                _var.SuspendMonitoring(this);
            }
		}
		
		/// <summary>
		/// Resumes monitoring for this variable.
		/// </summary>
		public void ResumeMonitoring()
        {
            if (_bSuspended)
            {
                _bSuspended = false;
                _var.ResumeMonitoring(this);
                // Listeners are told on resume so they can refresh. Suspending raises no Changed.
                RaiseChanged();
            }
        }
		
		/// <summary>
		/// Returns a detailed state message.
		/// </summary>
		public String GetStateMessage()
		{
			return _var.GetStateMessage();
		}
		
		/// <summary>
		/// Releases all resources
		/// </summary>
        public void Release()
        {
			// A reference may be released only once. After that, _var is null and a second call
			// throws.
			if(_var==null)
				throw new ObjectDisposedException("Attempt to release an OnlineVarRef more than once.");
			_var.ReleaseVarRef(this);
            _var=null;
        }
		
		public bool Reached
		{
			get
			{
				// Reached, FlowControl and Writeable return false after Release.
				if(_var == null)
					return false;
				return (_var.VarRef is IFlowVarRef && _var.Reached);
			}
		}
        
        public bool FlowControl
        {
            get
            {
                if (_var == null)
					return false;
                return (_var.VarRef is IFlowVarRef);
            }
        }
		
		/// <summary>
		/// Returns the raw value of the variable or null if not valid.
		/// </summary>
		public Byte[] RawValue
		{
			get { return _var.RawValue; }
		
            set{_var.RawValue = value;}
        }
		
		/// <summary>
		/// Returns the prepared raw value of the variable or null if not valid.
		/// </summary>
		public Byte[] PreparedRawValue
		{
			get { return _var.PreparedRawValue; }
        }
		#endregion
		
		public IExpression Expression
		{
			get { return _var.Expression; }
		}
		
		public object Tag
		{
			get { return _tag;  }
			set { _tag = value; }
		}
		
		public event OnlineVarRefEventHandler Changed;
		String _stWatchExpression = String.Empty;

        internal OnlineVarRef(OnlineVariable ov)
        {
	        _var = ov;				// Reference to managing OnlineVariable
	        // The reference starts as suspended so that ResumeMonitoring passes its guard and
	        // registers with the shared variable.
	        _bSuspended = true;
	        ResumeMonitoring();				// mark as monitoring
        }
        /// <summary>
        /// OnlineVariable referred by this reference.
        /// It is the reference itself which can be monitored and shared by different
        /// application threads. An approch like C++´s managed pointers. 
        /// </summary>
        internal OnlineVariable Variable
        {
            get
            {
                return _var;
            }
        }
        internal void RaiseChanged()
		{
            if(Changed!=null)
                Changed(this);
        }

        public bool Writeable
        {
			get
			{
				if(_var == null)
					return false;
				IVarRef v = _var.VarRef;
				if (null == v || null == v.AddressInfo)
					return false;
				// A forced variable is never writeable, whatever its address kind.
				if(v.GetFlag(VarRefFlag.Forced))
					return false;
				if(v is IComplexAddressInfo)
					return false;
				IAddressInfo ai = v.AddressInfo;
				if(ai is IPropertyAddressInfo)
				{
					IPropertyAddressInfo pai = v.AddressInfo as IPropertyAddressInfo;
					// Both the getter offset and the setter offset must be non-negative.
					return pai.OffsetGet >= 0 && pai.OffsetSet >= 0;
				}
				else if(ai is IPropertyAddressInfoExtended)
				{
					IPropertyAddressInfoExtended pai = v.AddressInfo as IPropertyAddressInfoExtended;
					return pai.VFTableOffsetGet >= 0 && pai.VFTableOffsetSet >= 0;
				}
				else
				{
					// Any other address kind is writeable only if it is one of these types.
					return
						(ai is IAbsoluteAddressInfo) ||
						(ai is IStackRelativeAddressInfo) ||
						(ai is IPropertyAddressInfo) ||
						(ai is IArrayAccessAddressInfo) ||
						(ai is IDeRefAccessInfo) ||
						(ai is IBitAddressInfo) ||
						(ai is ICompoAddressInfo);
				}
            }
        }
		
		/// <summary>
	    /// Overwrite directly
	    /// </summary>
		public void SetPreparedRawValue(Byte[] byRaw)
		{
			// Unlike the PreparedValue setter, this does no escape conversion and raises no event.
			_var.PreparedRawValue = byRaw;
		}

		public string WatchListExpression
		{
			get { return _stWatchExpression; }
			set { _stWatchExpression = value; }
		}

        public IMonitoringExpression3 GetMonitoringExpression()
        {
            // Returns the shared variable itself, not a copy.
            return _var;
        }
    }
}
