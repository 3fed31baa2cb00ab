/*
 * Wraps one online value used by a visualisation element and resolves it lazily on the first
 * GetState, Resume or GetChecksum call. Initialize rewrites the instance path by resolving
 * parameters and the current client ID. It then backs the object either with one variable
 * reference (a constant for literals, a created variable, or one supplied by the visualisation) or
 * with a parsed online expression. Reads, suspend and resume are forwarded to whichever backing
 * object is set, while writes go only to a variable reference and are queued on the OnlineManager.
 * Release drops the backing object and clears the initialized flag, so the next lazy call resolves
 * the path again.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
	#region Internal classes

	internal sealed class OnlineVariable : IVisuOnlineVariable, IVisuOnlineVariableVarRef2, IVisuOnlineVariableVarRef, IDisposable
	{
		Guid _gdOnlineApplication = Guid.Empty;
		OnlineManager _onlineManager;
		VisualizationData _visualizationData;

		IVisuMessageManager _messageManager;

		IOnlineVarRefCreateArguments _instancePath;

		IVisualElementIEC _owningElement;
		IVisualisationIECParameterAccess3 _visualisationIEC;
		long _lSourcePosition;

		IOnlineVarRef _onlineVar;
		IOnlineExpression _onlineExpression;
		bool _bInitialized;
		bool _bReadonly;
		Exception _creationException;

		internal OnlineVariable(Guid gdOnlineApplication, IOnlineVarRefCreateArguments instancePath,
			IVisualElementIEC owningElement, IVisualisationIEC visualisationIEC, long lSourcePosition,
			VisualizationData visualizationData, OnlineManager onlineManager, IVisuMessageManager messageManager, bool bReadonly)
		{
			_gdOnlineApplication = gdOnlineApplication;
			_instancePath = instancePath;
			_lSourcePosition = lSourcePosition;
			_owningElement = owningElement;
			_messageManager = messageManager;
			_visualizationData = visualizationData;
			// The message manager must already be assigned, because a visualisation lacking the
			// parameter-access interface is reported here; the field then stays null and
			// Initialize skips parameter resolution.
			_visualisationIEC = visualisationIEC as IVisualisationIECParameterAccess3;
			
			if (visualisationIEC != null && _visualisationIEC == null)
			{
				_messageManager.AddError(StringsVisuGenerated.NoIVisualisationIECParameterAccess_Error, 0);
			}

			_onlineManager = onlineManager;
			_bReadonly = bReadonly;
		}

		internal IVisualisationIECParameterAccess Visualization
		{
			get { return _visualisationIEC; }
		}


		#region IOnlineVariable Members

		public bool IsGood(IGlobalContext globalContext)
		{
			return GetState(globalContext) == VarRefState.Good;
		}

		public VarRefState GetState(IGlobalContext globalContext)
		{
			// The first state query triggers resolution of the instance path.
			if (!_bInitialized)
				Initialize();

			// A stored parse failure always reports TooComplex, even after other state changes.
			if (_creationException != null) return VarRefState.TooComplex;
			
			if (_onlineVar != null)
				return _onlineVar.State;

			if (_onlineExpression != null)
				return _onlineExpression.State;

			return VarRefState.Unknown;
		}

		public object GetValue(IGlobalContext globalContext)
		{
			// Does not initialize, so it returns null before the first lazy call and after
			// Release.
			object val = null;

			if (_onlineVar != null)
			{
				val = _onlineVar.Value;
			}
			else if (_onlineExpression != null)
			{
				val = _onlineExpression.Value;
			}
			return val;
		}
		
		public double GetValueAsDouble(IGlobalContext globalContext)
		{
			double retVal = 0.0;
			Object val = GetValue(globalContext);
			if (val != null)
			{
				ICompiledType type = Type;
				// Enum values that arrive as symbol text are looked up as constants so that their
				// numeric value is converted; if the lookup has no constant value, the string
				// itself is converted.
				if (val is string && type != null && type.Class == TypeClass.Enum)
				{ 
					// => Enum string => Try to get value for symbol, because we need the value
					IVarRef enumVarRef = Core.SystemInstances.LanguageModelMgr.GetVarReference(_gdOnlineApplication, val as string);
					if (enumVarRef.ConstantValue != null)
					{ 
						// => Resolved value
						val = enumVarRef.ConstantValue;
					}
				}
				// A null value yields 0.0.
				retVal = Utilities.ConvertToDouble(val);
			}
			return retVal;
		}

		public string GetValueAsString(IGlobalContext globalContext)
		{
			// A null value yields an empty string.
			string strVal = String.Empty;
			Object val = GetValue(globalContext);
			if (val != null)
			{
				strVal = Convert.ToString(val);
			}
			return strVal;
		}

        /// <summary>
        /// Resume monitoring
        /// </summary>
        /// <param name="globalContext">IGlobalContext</param>
        public bool Resume(IGlobalContext globalContext)
        {
			// The result reflects only initialization; when already initialized it stays true.
			bool returnVal = true;
			if (!_bInitialized)
				returnVal = Initialize();

			if (_onlineVar != null)
			{
				_onlineVar.ResumeMonitoring();
			}
			else if (_onlineExpression != null)
			{
				_onlineExpression.ResumeMonitoring();
			}
			return returnVal;
        }
        
        /// <summary>
        /// Release the IOnlineVariable.
        /// </summary>
        /// <param name="globalContext">IGlobalContext </param>
        public void Release(IGlobalContext globalContext)
        {
			// A variable reference is also unregistered from the OnlineManager, while an
			// expression is only released.
			if (_onlineVar != null)
			{
				_onlineVar.Release();
				_onlineVar = null;
				// Clearing the flag makes the next lazy call rebuild the backing object from the
				// stored path.
				_bInitialized = false;
				_onlineManager.RemoveVariable(this); // Remove the IOnlineVariable from the list of managed IOnlineVariables
			}
			else if (_onlineExpression != null)
			{
				_onlineExpression.Release();
				_onlineExpression = null;
				_bInitialized = false;
			}
        }
        
        /// <summary>
        /// Suspend monitoring of the IOnlineVariable.
        /// </summary>
        /// <param name="globalContext">IGlobalContext</param>
        public void Suspend(IGlobalContext globalContext)
        {
			// Before initialization there is nothing to suspend, so the call does nothing.
			if (_bInitialized)
			{
				if (_onlineVar != null)
				{
					_onlineVar.SuspendMonitoring();
				}
				else if (_onlineExpression != null)
				{
					_onlineExpression.SuspendMonitoring();
				}
			}
        }

		public void WriteValue(object obj, IGlobalContext globalContext)
		{
			// Writes are dropped unless the object is initialized, backed by a variable reference
			// (expressions are never written) and not read-only; literals become read-only in
			// Initialize.
			if (_bInitialized && _onlineVar != null && !_bReadonly)
			{
				// Each short is narrowed to a byte, keeping its low 8 bits (e.g. 0x0141 becomes
				// 0x41), and the whole array is passed as raw data in one call.
				if (obj is short[] && _onlineVar is IOnlineVarRef5) // Setting for whole array not supported in IDataElement
				{
					short[] iwdata = (short[])obj;
					byte[] ibdata = new byte[iwdata.Length];
					for (int i = 0; i < iwdata.Length; ++i)
						ibdata[i] = (byte)iwdata[i];
					((IOnlineVarRef5)_onlineVar).SetPreparedRawValue(ibdata);
				}
				else
				{
					object currentValue = _onlineVar.Value;
					// The target type comes from the current value, so while that value is null
					// nothing is prepared and nothing is queued.
					if (currentValue == null)
						return;
					// The new value is converted to the runtime type of the current value before
					// it is prepared.
					_onlineVar.PreparedValue = Utilities.ChangeType(obj, currentValue.GetType());
				}
				// Add the IOnlineVariable to the list of IOnlineVariables which should be written
				if (_onlineManager != null)
				{
					_onlineManager.AddVariableToWrite(_onlineVar);
				}
			}
		}
		
		public void WriteValueAsDouble(double obj, IGlobalContext globalContext)
		{
			// Doubles and strings take the same conversion path as any object.
			WriteValue(obj, globalContext);
		}
		
		public void WriteValueAsString(string obj, IGlobalContext globalContext)
		{
			WriteValue(obj, globalContext);
		}
		
		public long GetChecksum(IGlobalContext globalContext)
		{
			// Stays 0 when there is no backing object or a Good state has a null value; otherwise
			// the result is derived from the value when Good and from the state when not, so
			// either kind of change alters it.
			long l = 0;
			if (!_bInitialized)
				Initialize();

			if (_onlineVar != null)
			{
				if (_onlineVar.State == VarRefState.Good)
				{
					if (_onlineVar.Value != null)
						l = GetValueChecksum(_onlineVar.Value);
				}
				else
					l = (uint)_onlineVar.State.GetHashCode();
			}
			else if (_onlineExpression != null)
			{
				if (_onlineExpression.State == VarRefState.Good)
				{
					if (_onlineExpression.Value != null)
						l = GetValueChecksum(_onlineExpression.Value);
				}
				else
					l = (uint)_onlineExpression.State.GetHashCode();
			}
			return l;
		}

		private long GetValueChecksum(object value)
		{
			Debug.Assert(value != null, "value != null");
			// A long is returned unchanged, and a ulong is reinterpreted bit for bit
			// (ulong.MaxValue gives -1 in an unchecked context); any other value uses its hash
			// code as an unsigned 32-bit number.
			if (value is long)
				return (long)value;
			if (value is ulong)
				return (long)(ulong)value;
			return (uint)value.GetHashCode();
		}
		#endregion

		#region IVisuOnlineVariableVarRef Members
		/// <summary>
		/// Returns the <see cref="Exception"/> that occured while creation of the online expression. <see langword="null"/> if no exception occured.
		/// </summary>
		public Exception CreationException
		{
			get { return _creationException; }
		}
		#endregion

		bool Initialize() 
		{
			bool bRetVal = true;
			if (_visualisationIEC != null)
			{
				// Parameters are resolved first and the client ID is substituted afterwards; each
				// result overwrites the stored path, which InstancePath then reports.
				_instancePath = _visualisationIEC.ResolveParameters(_instancePath);
			}

			_instancePath = _visualizationData.ReplaceCurrentClientIDInOnlineVarRefCreateArguments(_instancePath, _gdOnlineApplication);

			// Try to create IOnlineExpression and check if it is a simple expression; if so create IOnlineVariable
			IExpression expression = null;
			// Besides the complexity flag, this also yields the parsed expression used below.
			bool bComplexExpression = Utilities.IsComplexExpression(_instancePath, out expression);
			if (!bComplexExpression)
			{
				if (expression is ILiteralExpression)
				{ 
					// => Litteral always have constant value 
					ILiteralExpression lExpression = (ILiteralExpression)expression;
					// A literal is wrapped as a constant reference and made read-only, so writes
					// to it are ignored.
					this._onlineVar = new ConstantOnlineVarRef(GetLiteralValue(lExpression.LiteralValue), lExpression.ConstantType);
					_bReadonly = true;
				}
				else
				{ 
					try
					{
						this._onlineVar = OnlineUtilities.CreateOnlineVariable(_instancePath, _visualizationData);
					}
					catch
					{
						// A failed variable creation falls through to the provider and expression
						// path below.
						bComplexExpression = true;
					}
				}
			}

			if (bComplexExpression)
			{
				IOnlineVarRefProvider2 provider = null;
				// The visualisation first gets a chance to supply a reference; it is also passed
				// to the parser as provider, which may be null.
				if (_visualisationIEC != null && _visualisationIEC is IOnlineVarRefProvider2)
				{
					provider = (IOnlineVarRefProvider2)_visualisationIEC;
					_onlineVar = provider.GetVarRef(_instancePath);
				}
				if (_onlineVar == null)
				{
					// => It was no simple expression or resolving it to a variable was not possible. 
					// Create the IOnlineExpression

					OnlineExpressionException exception;
					// Get the type of the IOnlineExpression with OnlineExpressionInterpreterAccess.Parse()
					_onlineExpression = PluginAccess.OnlineExpressionInterpreterAccess.Parse(_instancePath, TypeClass.Type_All, provider, out exception);
					
					// On a parse failure the method returns false and stores the exception, so
					// GetState reports TooComplex. It also reports the variable name and message
					// at the source position.
					if (exception != null)
					{ 
						// => Exception occurred
						bRetVal = false;
						_creationException = exception;

						// Generate error message including the variable name and send it to Messanger
						String error = String.Format(StringsVisuGenerated.InvalidExpression_Error1, _instancePath.GetVariableName(), exception.Message);
						Utilities.AddOnlineExpressionExceptionError(exception, _messageManager, error, _lSourcePosition);
					}
					else
					{
						PrereleaseChecks.Assert(this._onlineExpression != null, "No online expression returned");
						OnlineUtilities.OnlineExpressionCreated(_onlineExpression, _visualizationData);
					}
				}
				else
					_visualizationData.AddOnlineVarRef(_onlineVar);
			}
			// The flag is set even after a failure, so Initialize is not repeated until Release
			// clears it.
			_bInitialized = true;

			return bRetVal;
		}

		private object GetLiteralValue(ILiteralValue literalVal)
		{
			object retVal = null;
			KindOfLiteral literalKind = literalVal.KindOf;
			// Literal kinds not listed here yield null, so the constant reference holds a null
			// value.
			switch (literalKind)
			{
				case KindOfLiteral.Long:
					retVal = literalVal.SignedLong;
					break;
				case KindOfLiteral.Unsigned:
					retVal = literalVal.UnsignedLong;
					break;
				case KindOfLiteral.Real:
					retVal = literalVal.Float;
					break;
				case KindOfLiteral.String:
					retVal = literalVal.String;
					break;
				case KindOfLiteral.Bool:
					retVal = literalVal.Bool;
					break;
			}
			return retVal;
		}
		#region IDisposable Members
    
		/// <summary>
		/// Releases the complete IOnlineVariable object. It has to be initialized once again with init().
		/// </summary>
		public void Dispose()
		{
			// Passes a null context, which Release does not use.
			Release(null);
		}

		#endregion

		public ICompiledType Type
		{
			get
			{
				// Returns the variable reference's expression type first, then the expression's
				// result type; it is null before initialization, which makes GetValueAsDouble skip
				// the enum lookup.
				if(_onlineVar != null && _onlineVar.Expression != null)
					return _onlineVar.Expression.Type;

				if (_onlineExpression != null)
					return _onlineExpression.ResultingCompiledType;

				return null;
			}
		}
            
		public IVisualElementIEC OwningElement
		{
			get { return _owningElement; }
		}
            
		public string InstancePath
		{
			// Once Initialize has run, this reports the rewritten path.
			get { return _instancePath.GetVariableName(); }
		}

		public IOnlineVarRef GetOnlineVarRef()
		{
			return _onlineVar;
		}
	}
	#endregion
}
