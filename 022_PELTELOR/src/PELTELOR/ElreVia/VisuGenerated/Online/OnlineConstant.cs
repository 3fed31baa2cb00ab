using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Online {
	
	/// <summary>
	/// Representation of a IOnlineVariable as a constant.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("OnlineConstant: {_constantValue}")]
	internal sealed class OnlineConstant : IVisuOnlineVariable, IVisuOnlineVariableVarRef {
		
		#region  Member

		/// <summary>
		/// constant value of object
		/// </summary>
		private Object _constantValue;
		
		/// <summary>
		/// type of object
		/// </summary>
		private ICompiledType _type;
		
		#endregion

		#region  Construction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="constantValue">the constant value</param>
		internal OnlineConstant(Object constantValue) : this(constantValue, false) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="constantValue">the constant value</param>
        /// <param name="bUseSmallestIntType">flag determining whether to derive type of integer constants as smallest integer type</param>
        internal OnlineConstant(Object constantValue, bool bUseSmallestIntType) {
			// The value never changes, so the type derived once here stays valid for the object's
			// lifetime.
			_constantValue = constantValue;
			DeriveType(bUseSmallestIntType);
		}
		
		/// <summary>
		/// Derives the type of <see cref="_constantValue"/>
		///
		/// For signed/unsigned integers the smallest possible integer type is used.
		/// </summary>
        /// <param name="bUseSmallestIntType">flag determining whether to derive type of integer constants as smallest integer type</param>
		private void DeriveType(bool bUseSmallestIntType) {
			// Only boxed Int64, UInt64, Double, String and Boolean are recognised. Any other
			// runtime type, such as Int32 or Single, leaves _type null.
			if (_constantValue is Int64) {
				if (bUseSmallestIntType) {
                    // Picks the narrowest signed type that holds the value. For example, 100 gives
                    // SINT, -129 gives INT, 40000 gives DINT and 3000000000 gives LINT.
                    Int64 value = (Int64)_constantValue;
					//determine smallest signed integer type
					if ((value <= 127) && (value >= -128)) {
						_type = TypeUtilities.SintType;
					} else if ((value <= 32767) && (value >= -32768)) {
						_type = TypeUtilities.IntType;
					} else if ((value <= 2147483647) && (value >= -2147483648)) {
						_type = TypeUtilities.DIntType;
					} else {
						_type = TypeUtilities.LIntType;
					}
				} else {
					// Without the flag every signed integer constant is typed as the 64-bit LINT,
					// whatever its size.
					_type = TypeUtilities.LIntType;
				}
			} else if (_constantValue is UInt64) {
				if (bUseSmallestIntType) {
                    // Picks the narrowest unsigned type. For example, 255 gives USINT, 256 gives
                    // UINT, 70000 gives UDINT and 4294967296 gives ULINT.
                    UInt64 value = (UInt64)_constantValue;
					//determine smallest unsigned integer type
					if (value <= 255) {
						_type = TypeUtilities.USintType;
					} else if (value <= 65535) {
						_type = TypeUtilities.UIntType;
					} else if (value <= 4294967295) {
						_type = TypeUtilities.UDIntType;
					} else {
						_type = TypeUtilities.ULIntType;
					}
				} else {
					_type = TypeUtilities.ULIntType;
				}
			} else if (_constantValue is Double) {
				_type = TypeUtilities.LRealType;
			} else if (_constantValue is String) {
				_type = TypeUtilities.StringType;
			} else if (_constantValue is Boolean) {
				_type = TypeUtilities.BoolType;
			}
		}
		
		#endregion

		#region  OnlineVar
		
		/// <summary>
		/// Determines whether its variable is readable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		/// <returns>true</returns>
		public Boolean IsGood(IGlobalContext globalContext) {
			// A constant needs no controller access, so it is always readable and never reports a
			// monitoring error.
			return true;
		}
		
		/// <summary>
		/// Returns the <see cref="VarRefState"/> for this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		/// <returns>VarRefState.OK</returns>
		public VarRefState GetState(IGlobalContext globalContext) {
			return VarRefState.OK;
		}

		/// <summary>
		/// Returns value of this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		/// <returns>the value of this variable</returns>
		public Object GetValue(IGlobalContext globalContext) {
			return _constantValue;
		}
		
		/// <summary>
		/// Returns value of variable as a double
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public Double GetValueAsDouble(IGlobalContext globalContext) {
			Object value = GetValue(globalContext);
			return Utilities.ConvertToDouble(value);
		}
		
		/// <summary>
		/// Returns value of variable as a string
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public String GetValueAsString(IGlobalContext globalContext) {
			Object value = GetValue(globalContext);
			// Convert.ToString returns an empty string for null and formats numbers with the
			// current culture.
			return Convert.ToString(value);
		}
		
		/// <summary>
		/// Resume this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		/// <returns>true</returns>
		public Boolean Resume(IGlobalContext globalContext) {
			return true;
		}
		
		/// <summary>
		/// Releases this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public void Release(IGlobalContext globalContext) { }
		
		/// <summary>
		/// Suspends this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public void Suspend(IGlobalContext globalContext) { }
		
		/// <summary>
		/// Writes value of this variable, does nothing for a constant
		/// </summary>
		/// <param name="obj">value to write</param>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public void WriteValue(Object obj, IGlobalContext globalContext) { }
		
		/// <summary>
		/// Writes value of this variable, does nothing for a constant
		/// </summary>
		/// <param name="obj">value to write</param>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public void WriteValueAsDouble(Double obj, IGlobalContext globalContext) { }
		
		/// <summary>
		/// Writes value of this variable, does nothing for a constant
		/// </summary>
		/// <param name="obj">value to write</param>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		public void WriteValueAsString(String obj, IGlobalContext globalContext) { }
		
		/// <summary>
		/// Gets checksum of this variable
		/// </summary>
		/// <param name="globalContext">the <see cref="IGlobalContext"/></param>
		/// <returns>the hashcode of constantValue</returns>
		public Int64 GetChecksum(IGlobalContext globalContext) {
			// The Int32 hash is widened to Int64. Equal constants yield equal checksums, and a
			// null value throws here.
			return _constantValue.GetHashCode();
		}
		
		/// <summary>
		/// Dispose object
		/// </summary>
		public void Dispose() { }
		
		#endregion

		#region  Properties

		/// <summary>
		/// Returns the <see cref="ICompiledType"/> of this variable
		/// </summary>
		public ICompiledType Type {
			get { return _type; }
		}
		
		/// <summary>
		/// Returns null, the variable does not belong to a visual element
		/// </summary>
		public IVisualElementIEC OwningElement {
			get { return null; }
		}

		/// <summary>
		/// Returns string representation of constant
		/// </summary>
		public String InstancePath {
			// A null constant throws NullReferenceException here.
			get { return _constantValue.ToString(); }
		}

        #endregion

    }
	
}
