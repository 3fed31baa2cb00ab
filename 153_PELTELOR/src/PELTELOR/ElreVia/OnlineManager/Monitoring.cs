/*
 * Caches OnlineVariable objects keyed by watched variable references, so repeated watches of an
 * equal expression or device parameter share one monitored variable. CreateWatch and
 * CreateParameterWatch validate or build the reference and look it up. On a miss they create the
 * variable and register it with the application or device found through the OnlineManager.
 * RemoveWatch and ClearWatches undo that registration and drop entries. Callers get handles from
 * the variable, and GetMonitoringExpressions maps such handles back to expressions.
 * ParameterAddressInfo and ParameterVarRef equality decides when parameter watches share an entry.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Utilities;
	
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	internal class Monitoring
	{
		public Monitoring(OnlineManager om)
		{
			_onlineManager	= om;
		}

		public IOnlineVarRef CreateWatch(IVarRef varRef)
		{
			// Complex address infos skip validation and the cache: each call returns a new
			// ComplexOnlineVarRef built from the address info's proxy.
			if (varRef.AddressInfo is IComplexAddressInfo)
			{
				return new ComplexOnlineVarRef((varRef.AddressInfo as IComplexAddressInfo).VarRefProxy, varRef);
			}


			OnlineVariable				ov = null;

			if (!_bInitialized)
				Initialize();

			// Check if expression is valid for watch...
			if (varRef.AddressInfo == null || varRef.GetFlag(VarRefFlag.NotMonitorable))
				throw new InvalidVarRefException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Monitoring_InvalidExpression"));

			else if (varRef.AddressInfo.Size > 32767)
				throw new InvalidVarRefException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Monitoring_ExpressionTooLarge"));
			else if (varRef.GetFlag(VarRefFlag.PropertyCall))
			{
				// When a property call can be activated, a struct-typed result is refused unless
				// the address info is IPropertyAddressInfoExtended; otherwise the property get
				// must already be activated.
				if (varRef.GetFlag(VarRefFlag.CallCanBeActivated))
				{
					if (!(varRef.AddressInfo is IPropertyAddressInfoExtended) &&
						(varRef.WatchExpression.Type != null && varRef.WatchExpression.Type.Class == TypeClass.Struct))
					{
						throw new InvalidVarRefException(Strings.Monitoring_PropertyByCallNotForUserdef);
					}
				}
				else if (!varRef.GetFlag(VarRefFlag.PropertyGetActivated))
				{
					throw new InvalidVarRefException(Strings.Monitoring_PropertyMonitoringNotActivated);
				}
			}

			_ldictVarRefToOnlineVariable.TryGetValue(varRef, out ov);

			// On a miss the new variable is registered with the reference's application. If no
			// application is found it is still cached but not registered, and flow references
			// register only with an IOnlineApplication13.
			if( ov == null )
			{
				ov	= new OnlineVariable( varRef, this, varRef.AddressInfo );

				IOnlineApplication oa = _onlineManager.GetApplication(varRef.ApplicationGuid);

				if (oa != null)
				{
					if (varRef is IFlowVarRef)
					{
						if (oa is IOnlineApplication13)
							(oa as IOnlineApplication13).AddFlowExpression(ov);
					}
					else
						oa.AddMonitoringExpression(ov);
				}
			}
			else
			{
				// On a hit the entry is removed and re-added below, so the same OnlineVariable
				// stays cached with the caller's varRef instance as key.
				_ldictVarRefToOnlineVariable.Remove(varRef);
			}

			_ldictVarRefToOnlineVariable.Add(varRef, ov);

			// The handle comes from the cached variable, so equal references share its monitored
			// value.
			return ov.CreateOnlineVarRef();
		}

		public IOnlineVarRef CreateParameterWatch(Guid guidDevice, int nModuleId, long lParameterId, int nBitOffset, string stType)
		{
			// Always throws; callers must use the overload that takes module type and instance.
			throw new NotSupportedException("This method is not supported any more. Please use CreateParameterWatch defined in IOnlineManager3 instead");
		}

		public IOnlineVarRef2 CreateParameterWatch(Guid guidDevice, int nModuleType, int nInstance, long lParameterId, int nBitOffset, string stType, bool bClientControlled)
		{
			OnlineVariable				ov = null;

			if (!_bInitialized)
				Initialize();

			// The device GUID and parameter address form a ParameterVarRef whose equality decides
			// cache sharing.
			IParameterAddressInfo	pai	= new ParameterAddressInfo(nModuleType, nInstance, lParameterId, nBitOffset, stType);
			ParameterVarRef			pvr	= new ParameterVarRef(guidDevice, pai);

			// A client-controlled watch gets its own OnlineParameter, which is neither cached nor
			// registered with the device.
			if (bClientControlled)
				ov = new OnlineParameter(pvr, this, pai, true);
			else
			{
				_ldictVarRefToOnlineVariable.TryGetValue(pvr, out ov);

				if (ov == null)
				{
					ov = new OnlineParameter(pvr, this, pai, false);

					IOnlineDevice5 od = _onlineManager.GetOnlineDevice(guidDevice) as IOnlineDevice5;

					// Registration happens only if the device implements IOnlineDevice5, but the
					// parameter is cached either way.
					if (od != null)
						od.AddMonitoringExpression(ov);

					_ldictVarRefToOnlineVariable.Add(pvr, ov);
				}
			}

			return ov.CreateOnlineVarRef();
		}

		public IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] variables)
		{
			if (variables == null) throw new ArgumentNullException("variables");

			// Collapses the handles to one expression per distinct VarRef. For a complex handle
			// the expression is the handle itself; for an OnlineVarRef it is its Variable. A
			// repeated VarRef keeps its first occurrence, and any other handle type throws.
			LDictionary<IVarRef, object> variablesToSubscribe = new LDictionary<IVarRef, object>();

			for (int i = 0; i < variables.Length; i++)
			{
				if (variables[i] is ComplexOnlineVarRef)
				{
					ComplexOnlineVarRef onlineVarRef = variables[i] as ComplexOnlineVarRef;
					if (!variablesToSubscribe.ContainsKey(onlineVarRef.VarRef))
					{
						variablesToSubscribe.Add(onlineVarRef.VarRef, onlineVarRef);
					}
				}
				else if (variables[i] is OnlineVarRef)
				{
					OnlineVarRef onlineVarRef = variables[i] as OnlineVarRef;
					if (!variablesToSubscribe.ContainsKey(onlineVarRef.Variable.VarRef))
					{
						variablesToSubscribe.Add(onlineVarRef.Variable.VarRef, onlineVarRef.Variable);
					}
				}
				else
					throw new ArgumentException(string.Format("The OnlineVarRef at position {0} was not created by the OnlineManager.", i),
						"variables");
			}

			IMonitoringExpression[] moitoringExpressions = new IMonitoringExpression[variablesToSubscribe.Count];
			variablesToSubscribe.Values.CopyTo(moitoringExpressions, 0);
			return moitoringExpressions;
		}

		public void RemoveWatch( IVarRef varRef ) 
		{
			// Null or uncached references are ignored. Otherwise the variable is unregistered from
			// its application the same way CreateWatch registered it, and the entry is dropped.
			if( varRef != null && _ldictVarRefToOnlineVariable.ContainsKey( varRef ) )
			{
				OnlineVariable	variable	= _ldictVarRefToOnlineVariable[ varRef ];

				IOnlineApplication oa = _onlineManager.GetApplication(varRef.ApplicationGuid);

				if (oa != null && variable != null)
				{
					if (varRef is IFlowVarRef)
					{
						if (oa is IOnlineApplication13)
							(oa as IOnlineApplication13).RemoveFlowExpression( variable );
					}
					else
						oa.RemoveMonitoringExpression( variable );
				}

				_ldictVarRefToOnlineVariable.Remove( varRef );
			}
		}

		public void RemoveVarRef(IVarRef varref)
		{
			// Drops only the cache entry, without contacting any application, unlike RemoveWatch.
			_ldictVarRefToOnlineVariable.Remove( varref );
		}

		internal void ClearWatches(Guid guidApplication)
		{
			// Keys are collected and removed after the loop so the dictionary is not changed while
			// it is being enumerated.
			LList<object> lVarRefsToDelete = new LList<object>();

			IOnlineApplication oa = _onlineManager.GetApplication(guidApplication);

			foreach (KeyValuePair<object, OnlineVariable> kv in _ldictVarRefToOnlineVariable)
			{
				// A failure on one entry goes to debug output and the loop continues. If the key
				// was listed before the failure, it is still removed.
				try
				{
					OnlineVariable variable = kv.Value;

					if (variable.VarRef.ApplicationGuid == guidApplication)
					{
						variable.Invalidate();
						lVarRefsToDelete.Add(kv.Key);

						if (oa != null)
						{
							if (kv.Key is IFlowVarRef)
							{
								if (oa is IOnlineApplication13)
									(oa as IOnlineApplication13).RemoveFlowExpression(kv.Value);
							}
							else
								oa.RemoveMonitoringExpression(kv.Value);
						}
					}
				}
				catch (Exception e)
				{
					Debug.WriteLine(e);
				}
			}

			foreach (object vr in lVarRefsToDelete)
			{
				_ldictVarRefToOnlineVariable.Remove(vr);
			}
		}

		internal void ClearWatches()
		{
			// Empties the cache without invalidating variables or unregistering them from
			// applications.
			_ldictVarRefToOnlineVariable.Clear();
		}

		internal OnlineVarRef[] GetPreparedOnlineVarRefs(Guid guidApplication)
		{
			LList<OnlineVarRef>	lOnlineVarRefs = new LList<OnlineVarRef>();

			// Collects handles of cached variables of this application that have a prepared value.
			// Parameter watches report Guid.Empty as their application, so only a Guid.Empty
			// argument matches them.
			foreach (OnlineVariable variable in _ldictVarRefToOnlineVariable.Values)
				if (variable.VarRef.ApplicationGuid == guidApplication && variable.PreparedValue != null)
					lOnlineVarRefs.AddRange(variable.GetOnlineVarRefs());

			OnlineVarRef[] larrResults = new OnlineVarRef[lOnlineVarRefs.Count];
			lOnlineVarRefs.CopyTo(larrResults);
			return larrResults;
		}

		internal OnlineVarRef[] GetPreparedOnlineVarRefsForDevice(Guid guidDevice)
		{
			LList<OnlineVarRef>	lOnlineVarRefs = new LList<OnlineVarRef>();

			foreach (OnlineVariable variable in _ldictVarRefToOnlineVariable.Values)
				if (variable is OnlineParameter && ((ParameterVarRef)variable.VarRef).DeviceGuid == guidDevice && variable.PreparedValue != null)
					lOnlineVarRefs.AddRange(variable.GetOnlineVarRefs());

			OnlineVarRef[] larrResults = new OnlineVarRef[lOnlineVarRefs.Count];
			lOnlineVarRefs.CopyTo(larrResults);
			return larrResults;
		}

		private void Initialize()
		{
			// Only sets the flag; both watch-creating methods call this on first use.
			if (_bInitialized)
				return;

			_bInitialized = true;
		}

		private OnlineManager						_onlineManager;
		private bool								_bInitialized;
		private LDictionary<object, OnlineVariable>	_ldictVarRefToOnlineVariable	= new LDictionary<object, OnlineVariable>();
		private LList<OnlineVariable>				_lOnlineVariablesForFlow = new LList<OnlineVariable>();
	}

	internal class ParameterAddressInfo : IParameterAddressInfo
	{
		public ParameterAddressInfo(int nModuleType, int nInstance, long lParameterId, int nBitOffset, string stType)
		{
			_nModuleType	= nModuleType;
			_nInstance		= nInstance;
			_lParameterId		= lParameterId;
			_nBitOffset		= nBitOffset;
			_stType			= stType;

			// The type string must be parsed before GetSize runs, because GetSize reads the
			// compiled type's size.
			IScanner	scanner	= SystemInstances.LanguageModelMgr.CreateScanner( _stType, false, false, false, false );
			IParser		parser	= SystemInstances.LanguageModelMgr.CreateParser( scanner );
			_compiledType		= parser.ParseTypeDeclaration();
			_nBitSize			= GetSize( stType );
		}

		public override int GetHashCode()
		{
			// Combines the fields Equals compares, except the type string, so equal instances hash
			// equally.
			return _lParameterId.GetHashCode() ^ _nBitOffset.GetHashCode() ^ _nModuleType ^ _nInstance;
		}

		public override bool Equals(object obj)
		{
			IParameterAddressInfo	o	= obj as IParameterAddressInfo;

			if (o == null)
				return false;

			// Any IParameterAddressInfo with the same fields is equal; the type string comparison
			// is case-sensitive.
			return	o.ParameterId	== _lParameterId	&&
					o.BitOffset		== _nBitOffset		&&
					o.ModuleType	== _nModuleType		&&
					o.ModuleInstance== _nInstance		&&
					o.Type			== _stType			;
		}

		public int Size 
		{
			// Rounds bits up to whole bytes: 1 bit gives 1, 9 bits give 2, 16 bits give 2.
			get { return (_nBitSize + 7)/8; }
		}

		public int ModuleType
		{
			get { return _nModuleType; }
		}

		public int ModuleInstance
		{
			get { return _nInstance; }
		}

		public long ParameterId 
		{
			get { return _lParameterId; }
		}

		public int BitOffset 
		{
			get { return _nBitOffset; }
		}

		public int BitSize
		{
			get { return _nBitSize; }
		}

		public string Type
		{
			get { return _stType; }
		}

		public ICompiledType CompiledType 
		{
			get { return _compiledType; }
		}

		protected int GetSize( string stType )
		{
			// BIT, in any letter case, is one bit. Otherwise the compiled size is multiplied by 8
			// (4 gives 32), and a size of 0 counts as one bit.
			if( stType.Equals("BIT", StringComparison.OrdinalIgnoreCase ) )
				return 1;

			int nSize = _compiledType.Size( null );

			if (nSize == 0)
				return 1;

			return nSize * 8;
		}

		private int						_nModuleType;
		private int						_nInstance;
		private long					_lParameterId;
		private int						_nBitOffset;
		private int						_nBitSize;
		private string					_stType;
		private ICompiledType			_compiledType;
	}

	internal class ParameterVarRef : IVarRef
	{
		internal ParameterVarRef( Guid guidDevice, IParameterAddressInfo addrInfo )
		{
			_guidDevice = guidDevice;
			_addrInfo	= addrInfo;
		}

		public override int GetHashCode()
		{
			return _guidDevice.GetHashCode() ^ _addrInfo.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ParameterVarRef		o	= obj as ParameterVarRef;	

			if (o == null)
				return false;

			// Equal when device GUIDs match and the address infos are equal; Monitoring's cache
			// relies on this to share parameter watches.
			return	o._guidDevice == _guidDevice &&
					o._addrInfo.Equals( _addrInfo );
		}

		public IExpression WatchExpression 
		{
			get { return _expression; }
			set { _expression = value; }
		}

		public Guid ApplicationGuid 
		{
			// Parameters belong to no application, so this is always Guid.Empty.
			get { return Guid.Empty; }
		}

		public bool GetFlag(VarRefFlag vrflag)
		{
			// No flags are set: only VarRefFlag.None reports true.
			return vrflag == VarRefFlag.None;
		}

		public object ConstantValue
		{
			get { return null; }
		}

		public ISourcePosition Position 
		{
			get { return null; }
		}

		public IAddressInfo AddressInfo 
		{
			get { return _addrInfo; }
		}

		public Guid DeviceGuid 
		{
			get { return _guidDevice; }
		}

		private Guid					_guidDevice;
		private IParameterAddressInfo	_addrInfo;
		private IExpression				_expression;
	}

	/// <summary>
	/// A minimal expression that carries only a compiled type. The other members return null, zero,
	/// false or nothing, and setting a breakpoint throws.
	/// </summary>
	internal class ParameterExpression : IExpression
	{
		public ParameterExpression( ICompiledType type )
		{
			_type = type;
		}

		public IDataLocation DataLocation(IScope scope)
		{
			return null;
		}

		public int ScratchOffset
		{
			get { return 0; }
		}

		public bool IsLiteral
		{
			get { return false; }
		}

		public bool IsStatement
		{
			get { return false; }
		}

		public ILiteralValue Literal(IScope scope)
		{
			return null;
		}

		public ICompiledType Type
		{
			get { return _type; }
		}

		public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
		{
			throw new InvalidOperationException("A breakpoint cannot be set on a parameter");
		} 

		public ISourcePosition Position
		{
			get { return null; }
		}

		public ICodeGeneratorAttributes CGAttributes
		{
			get { return null; }
			set	{ /* Ignore */	}
		}

		public override string ToString()
		{
			return "";
		}

		public void AddError(string stError)
		{
		}

		public void AddWarning(string stWarning)
		{
		}

		public void AcceptVisitor(IExprVisitor visitor)
		{
		}

		public IBreakpoint Breakpoint 
		{
			get { return null; }
		}

		public IExpression Condition
		{
			get { return null; }
		}

		private ICompiledType _type;
	}
}
