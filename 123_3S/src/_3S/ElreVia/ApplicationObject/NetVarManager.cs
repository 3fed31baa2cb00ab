/*
 * Groups network variables into send and receive packet lists and generates the task code that
 * drives them. NetVarManager.AddObject looks up an object's signature and picks or creates a
 * NetVarPDOList whose properties match. It then passes each declared variable to
 * NetVarPDOList.AddVariable, which breaks structures, arrays, enums, aliases and subranges down to
 * elementary members and places each one in a NetVarPDO packet. The sizes returned are summed so
 * the manager can compare them with a target's maximum list size. VarNWMan must be set before
 * AddTaskStartCode or AddTaskEndCode emit anything, and they emit nothing until packets exist.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.ApplicationObject
{
	#region class NetVarManager
	/// <summary>
	/// Holds the send and receive packet lists for one set of network variable properties, together
	/// with the library and target settings used to check them and to emit task code.
	/// </summary>
	public class NetVarManager
	{
		public NetVarManager(INetVarProperties nwProps, INetVarLibrary netVarLib, INetVarTargetSettings nwTS)
		{
			_nwProps = nwProps;
			_netVarLib = netVarLib;
			_nwTS = nwTS;
		}

		#region internal data members

		/// <summary>
		/// Compiler version thresholds. AddObject uses the first three to decide whether variable
		/// names are qualified, and AddTaskEndCode uses the last to decide whether Send is guarded
		/// by a status check.
		/// </summary>
		private static readonly Version s_v34180 = new Version(3, 4, 1, 80);
		private static readonly Version s_v34200 = new Version(3, 4, 2, 0);
		private static readonly Version s_v35100 = new Version(3, 5, 1, 0);
		private static readonly Version s_v3540 = new Version(3, 5, 4, 0);

		/// <summary>
		/// Looks up the compiler version manager from the component factory on first use and caches
		/// it. If the lookup does not yield an ICompilerVersionManager, the result stays null and
		/// the lookup is repeated on the next access.
		/// </summary>
		private ICompilerVersionManager CompilerVersionManager
		{
			get
			{
				if (m_compman == null)
					m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as
						ICompilerVersionManager;
				return m_compman;
			}
		}
		private ICompilerVersionManager m_compman = null;

		INetVarProperties _nwProps = null;
		INetVarLibrary _netVarLib = null;
		INetVarTargetSettings _nwTS = null;

		/// <summary>
		/// Each entry is a NetVarPDOList. A list is shared by every added object whose properties
		/// compare equal to it, so one list may hold packets from several objects.
		/// </summary>
		ArrayList _alPDOListSend = new ArrayList();
		ArrayList _alPDOListReceive = new ArrayList();
		ArrayList _alNetVarObjects = new ArrayList();
		/// <summary>
		/// Stay -1 until set from outside; this class only stores them.
		/// </summary>
		int _iIndexInTxPDOs = -1;
		int _iIndexInRxPDOs = -1;
		/// <summary>
		/// Name of the manager instance used in generated code. While it is empty, AddTaskStartCode
		/// and AddTaskEndCode add nothing.
		/// </summary>
		string _stVarNWMan = string.Empty;

		#endregion


		#region implementation of NetVarManager
		/// <summary>
		/// Returns false with a localized message in stError when the signature or scope cannot be
		/// found, when a variable is rejected by AddVariable, or when the object's total size
		/// exceeds the target's limit. The object is recorded in NetVarObjects only on success.
		/// </summary>
		public bool AddObject(NetVarObject nwObject, out string stError)
		{
			stError = string.Empty;
			IPreCompileContext preCompileContext = null;
			ISignature nwObjectSignature = SystemInstances.LanguageModelMgr.FindSignature(nwObject.ObjectGuid, out preCompileContext);
			if (nwObjectSignature == null || preCompileContext == null)
			{
				stError = Helper.I18N("NwVarsInternalError");
				return false;
			}
	
			IPrecompileScope scope = preCompileContext.CreatePrecompileScope(nwObjectSignature.ObjectGuid);
			if (scope == null)
			{
				stError = Helper.I18N("NwVarsInternalError");
				return false;
			}

			// Senders go into the send lists and receivers into the receive lists, so the two
			// directions never share a packet list.
			ArrayList alPDOList = _alPDOListSend;
			if (!nwObject.IsSender)
				alPDOList = _alPDOListReceive;
		
			NetVarPDOList theList = null;
			// The loop has no break, so if several lists have equal settings, the last one found
			// is used.
			foreach (NetVarPDOList nwList in alPDOList)
			{
				if (nwList.HasEqualSettings(nwObject.NetVarProperties))
					theList = nwList;
			}
			if (theList == null)
			{
				theList = new NetVarPDOList(nwObject.IsSender, nwObject.NetVarProperties, nwObject.NetVarTargetSettings);
				alPDOList.Add(theList);
			}

			int nSize = 0;
			foreach (IVariable varSign in nwObjectSignature.All)
			{
				string varName = varSign.Name;
				if (CompilerVersionManager.CompilerVersionToUse() >= s_v35100
					|| (CompilerVersionManager.CompilerVersionToUse() >= s_v34180 && CompilerVersionManager.CompilerVersionToUse() < s_v34200))
					varName = nwObjectSignature.Name + "." + varSign.Name;

				// AddVariable returns the byte count it placed, or -1 with stError already set, so
				// the error passes straight to the caller.
				int nVarSize = theList.AddVariable(varName, varSign.Type, scope, nwObject.Application, varSign, out stError);
				if (nVarSize <= 0)
					return false;
				nSize += nVarSize;
			}

			// check MaxGVLSize:
			if (_nwTS is INetVarTargetSetting2)
			{
				INetVarTargetSetting2 ts2 = _nwTS as INetVarTargetSetting2;
				// Only targets that implement the extended settings interface impose a limit. The
				// limit is checked against the sum for this object alone, not against everything
				// already in the list.
				int maxSize = ts2.GetMaxGVLSize(_nwProps.ProtocolName);
				if (nSize > maxSize)
				{
					stError = Helper.I18N("MaxGVLSizeReached", maxSize);
					return false;
				}
			}

			_alNetVarObjects.Add(nwObject);
			return true;
		}
		
		/// <summary>
		/// Adds a call of the manager instance, in the form name();, only when a name is set and at
		/// least one send or receive packet exists.
		/// </summary>
		public void AddTaskStartCode(ArrayList alStartCode)
		{
			if (VarNWMan != string.Empty)
			{
				if (PDOCountSend > 0 || PDOCountReceive > 0)
					alStartCode.Add(VarNWMan + "();\r\n");
			}
		}

		public void AddTaskEndCode(ArrayList alEndCode)
		{
			if (VarNWMan != string.Empty && PDOCountSend > 0)
			{
				if (CompilerVersionManager != null && CompilerVersionManager.CompilerVersionToUse() >= s_v3540)
				{
					alEndCode.Add("IF " + VarNWMan + ".nStatus = 5 THEN\r\n");
					alEndCode.Add("\t" + VarNWMan + ".Send();\r\n");
					alEndCode.Add("END_IF\r\n");
				}
				else
				{
					alEndCode.Add(VarNWMan + ".Send();\r\n");
				}
			}
		}

		public ArrayList PDOListSend
		{
			get
			{
				return _alPDOListSend;
			}
		}
		public ArrayList PDOListReceive
		{
			get
			{
				return _alPDOListReceive;
			}
		}
		public INetVarProperties NetVarProperties
		{
			get
			{
				return _nwProps;
			}
		}
		public ArrayList NetVarObjects
		{
			get
			{
				return _alNetVarObjects;
			}
		}
		
		/// <summary>
		/// Counts packets across all send lists, not the lists themselves. A value above zero is
		/// what makes the start and end code generators emit anything.
		/// </summary>
		public int PDOCountSend
		{
			get
			{
				int nCount = 0;
				foreach (NetVarPDOList nwList in _alPDOListSend)
				{
					nCount += nwList.PDOs.Count;
				}
				return nCount;
			}
		}
		public int PDOCountReceive
		{
			get
			{
				int nCount = 0;
				foreach (NetVarPDOList nwList in _alPDOListReceive)
				{
					nCount += nwList.PDOs.Count;
				}
				return nCount;
			}
		}

		/// <summary>
		/// True when the library's manager signature has a parameter marked as a unique task id.
		/// False when the library has no manager signature.
		/// </summary>
		public bool HasUniqueTaskId
		{
			get
			{
				ISignature nvmSign = _netVarLib.FindNetVarManager();
				if (nvmSign == null)
					return false;
				foreach (INetVarParameter param in _netVarLib.Parameter)
				{
					if (param.Signature == nvmSign && param.IsUniqueTaskId())
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Reads the unique task id parameter from the properties and falls back to the parameter's
		/// default when it is not set. Returns 0 when there is no manager signature or no such
		/// parameter.
		/// </summary>
		public int UniqueTaskId
		{
			get
			{
				ISignature nvmSign = _netVarLib.FindNetVarManager();
				if (nvmSign == null)
					return 0;
				foreach (INetVarParameter param in _netVarLib.Parameter)
				{
					if (param.Signature == nvmSign && param.IsUniqueTaskId())
					{
						string val = string.Empty;
						if (!_nwProps.GetParameterValue(param.Name, out val))
							val = param.DefaultValue;
						// int.Parse throws if the stored or default value is not an integer.
						return int.Parse(val);
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Name of the unique task id parameter, or an empty string when none exists.
		/// </summary>
		public string UniqueTaskIdMember
		{
			get
			{
				ISignature nvmSign = _netVarLib.FindNetVarManager();
				if (nvmSign == null)
					return string.Empty;
				foreach (INetVarParameter param in _netVarLib.Parameter)
				{
					if (param.Signature == nvmSign && param.IsUniqueTaskId())
						return param.Name;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Two settings match when the task names are equal and every parameter belonging to the
		/// manager signature has the same value in both. If the library has no manager signature,
		/// the task name alone decides.
		/// </summary>
		public bool HasEqualSettings(INetVarProperties nwProps)
		{
			if (_nwProps.TaskName != nwProps.TaskName)
				return false;

			ISignature nvmSign = _netVarLib.FindNetVarManager();
			if (nvmSign == null)
				return true;
			foreach (INetVarParameter param in _netVarLib.Parameter)
			{
				if (param.Signature == nvmSign)
				{
					string val1 = string.Empty;
					// The success flag of GetParameterValue is ignored, so a parameter missing on
					// both sides counts as equal.
					_nwProps.GetParameterValue(param.Name, out val1);
					string val2 = string.Empty;
					nwProps.GetParameterValue(param.Name, out val2);
					if (val1 != val2)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Stored for callers; nothing in this class reads it.
		/// </summary>
		public int IndexInTxPDOs
		{
			set
			{
				_iIndexInTxPDOs = value;
			}
			get
			{
				return _iIndexInTxPDOs;
			}
		}
		
		public int IndexInRxPDOs
		{
			set
			{
				_iIndexInRxPDOs = value;
			}
			get
			{
				return _iIndexInRxPDOs;
			}
		}
		public string TaskName
		{
			get
			{
				return _nwProps.TaskName;
			}
		}
		public string VarNWMan
		{
			get
			{
				return _stVarNWMan;
			}
			set
			{
				_stVarNWMan = value;
			}
		}
		#endregion
	}
	#endregion

	#region NetVarPDOList
	/// <summary>
	/// Holds the packets of one direction for one set of properties and breaks variables down into
	/// elementary members that fit into NetVarPDO packets of the target's package size.
	/// </summary>
	public class NetVarPDOList
	{
		private static readonly Version s_v35200 = new Version(3, 5, 2, 0);

		private INetVarProperties _nwProps = null;
		private INetVarTargetSettings _nwTS = null;
		/// <summary>
		/// Each entry is a NetVarPDO. A packet's position in this list is passed to it as its
		/// number when it is created.
		/// </summary>
		private ArrayList _alNetVarPDOList = new ArrayList();
		private bool _bSend = true;
		/// <summary>
		/// Increased once for each new packet created in AddVariable.
		/// </summary>
		private int _nCurrentSubIndex = 0;
		private int _nPacketSize = 0;

		public NetVarPDOList(bool bSend, INetVarProperties nwProp, INetVarTargetSettings nwTS)
		{
			_bSend = bSend;
			_nwProps = nwProp;
			_nwTS = nwTS;
			// Package size is read once, here, and passed to every packet this list creates.
			_nPacketSize = _nwTS.GetPackageSize(_nwProps.ProtocolName);
		}
		
		public ArrayList PDOs
		{
			get
			{
				return _alNetVarPDOList;
			}
		}
		public INetVarProperties NetVarProperties
		{
			get
			{
				return _nwProps;
			}
		}

		#region private methods
		/// <summary>
		/// Recursively appends a comma and each index of dimension iStartIndex to stAccess, and
		/// adds complete index strings to alAccess at the last dimension. For bounds [1..2, 0..1],
		/// a call from "1" at index 1 adds "1,0" and "1,1", so the last dimension varies fastest.
		/// </summary>
		private void AddDimensions(ArrayList alAccess, string stAccess, int iStartIndex, int[] arLower, int[] arUpper)
		{
			if (iStartIndex > arLower.Length)
				return;

			// A dimension whose upper bound is below its lower bound adds nothing. AddVariable
			// rejects such bounds before calling this.
			for (int i = arLower[iStartIndex] ; i <= arUpper[iStartIndex] ; ++i)
			{
				string stDim = stAccess + "," + i.ToString();
				if (iStartIndex == arLower.Length - 1)
					alAccess.Add(stDim);
				else
					AddDimensions(alAccess, stDim, iStartIndex + 1, arLower, arUpper);
			}
		}
		#endregion

		/// <summary>
		/// Linear search over all precompiled signatures for the given id. Returns null when there
		/// is no match or no signature array.
		/// </summary>
		private static ISignature GetSignature(int nSignatureId)
		{
			ISignature[] arrSign = SystemInstances.LanguageModelMgr.AllPrecompiledSignatures(true, true);
			if (arrSign != null)
			{
				foreach (ISignature sign in arrSign)
				{
					if (sign.Id == nSignatureId)
						return sign;
				}
			}
			return null;
		}
		

		/// <summary>
		/// Returns the total size placed for the variable, or -1 with a localized message in
		/// stError. Derived types are broken down recursively until elementary members remain, and
		/// each of those goes into a packet. The IVariable is passed only for the top-level call
		/// and is null in the recursive calls, so the direct address check applies only to declared
		/// variables.
		/// </summary>
		public int AddVariable(string stVarName, IType type, IPrecompileScope scope, ApplicationObject appl, IVariable var, out string stError)
		{
			stError = string.Empty;
			if (type == null)
			{
				stError = Helper.I18N("UnknownType", stVarName);
				stError = Helper.I18N("NetVarsError", stError);
				return -1;
			}

			if (var != null && var.Address != null)
			{
				ICompilerVersionManager m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as
					ICompilerVersionManager;
				if (m_compman.CompilerVersionToUse() >= s_v35200)
				{
					stError = Helper.I18N("DirectAdressNotAllowed", var.OrgName);
					stError = Helper.I18N("NetVarsError", stError);
					return -1;
				}
			}
			
			int nSize = -1;
			string stErr = string.Empty;
			switch (type.Class)
			{
				case TypeClass.Userdef:
					// resolve RTTI
					IUserdefType2 userType = type as IUserdefType2;
					// User-defined types are looked up by name in a global scope of the
					// application's precompile context. If the scope or the signature cannot be
					// found, nSize stays -1 and the error is set below.
					IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(appl.MetaObject.ObjectGuid);
					IPrecompileScope2 scope2 = context.CreatePrecompileScope(Guid.Empty) as IPrecompileScope2;
					if (scope2 != null)
					{
						ISignature sign = scope2.FindSignatureGlobal(userType.NameExpression);
						if (sign != null)
						{
							// An enum is sized through the base type of its first value's type. An
							// enum without values, or whose value type is not IEnumType2, is
							// rejected.
							if (sign.GetFlag(SignatureFlag.Enum))
							{
								// check if there is a value
								IVariable[] vars = sign.All;
								if (vars.Length == 0)
								{
									stError = Helper.I18N("NetVarsError", stVarName);
									return -1;
								}

								// enum types without base type are not allowed
								IEnumType2 enumType = vars[0].Type as IEnumType2;
								if (enumType == null)
								{
									stError = Helper.I18N("NetVarsError", stVarName);
									return -1;
								}
								
								nSize = AddVariable(stVarName, enumType.BaseType, scope, appl, null, out stError);
								if (nSize <= 0)
									return -1;
							}
							else if (sign.GetFlag(SignatureFlag.Type))
							{
								// check if there is a value
								IVariable[] vars = sign.All;
								// A type alias is resolved by recursing into the type of its first
								// declared variable.
								if (vars.Length == 0)
								{
									stError = Helper.I18N("NetVarsError", stVarName);
									return -1;
								}

								// only type name, no base type
								// read the declaration
								nSize = AddVariable(stVarName, vars[0].Type, scope, appl, null, out stError);
								if (nSize <= 0)
									return -1;
							}
							else if (sign.GetFlag(SignatureFlag.Union))
							{
								stError = Helper.I18N("NetVarsError", stVarName);
								stError += Helper.I18N("UnionNotAllowed");
								return -1;
							}
							else
							{
								// resolve STRUCT
								nSize = 0;
								// Any other signature is treated as a structure. Each component
								// becomes name.component, and their sizes are summed. A structure
								// without components yields 0, which callers treat as failure.
								foreach (IVariable compVar in sign.All)
								{
									int nTempSize = AddVariable(stVarName + "." + compVar.Name, compVar.Type, scope, appl, null, out stError);
									if (nTempSize <= 0)
										return -1;
									nSize += nTempSize;
								}
							}
						}
					}
					// Covers a signature or scope that could not be resolved. A failed recursion
					// has already returned.
					if (nSize < 0)
						stError = Helper.I18N("NetVarsError", stVarName);
					break;
				case TypeClass.Array:
					IArrayType arType = type as IArrayType;
					// Both bounds of every dimension must resolve to literal or constant integers,
					// and the lower bound must not exceed the upper bound.
					if (arType.Dimensions.Length == 0)
					{
						stError = Helper.I18N("NetVarsError", stVarName);
						return -1;
					}
					int[] arLower = new int[arType.Dimensions.Length];
					int[] arUpper = new int[arType.Dimensions.Length];
					for (int i = 0 ; i < arType.Dimensions.Length ; ++i)
					{
						// lower dimension:
						IExpression2 dimLow = arType.Dimensions[i].LowerBorder as IExpression2;

						// resolve the constant border:
						int nLow = 0;
						if (!NetVarLanguageModel.ResolveLiteralExpression(dimLow as IExpression2, scope, out nLow))
						{
							stError = Helper.I18N("NetVarsError", dimLow.ToString());
							stError = stError + Helper.I18N("NotAllowed") + ". ";
							stError = stError + Helper.I18N("LiteralOrConstantExpected") + ".";
							return -1;
						}
						
						arLower[i] = nLow;

						// upper dimension:
						IExpression2 dimHigh = arType.Dimensions[i].UpperBorder as IExpression2;

						// resolve the constant border:
						int nHigh = 0;
						if (!NetVarLanguageModel.ResolveLiteralExpression(dimHigh as IExpression2, scope, out nHigh))
						{
							stError = Helper.I18N("NetVarsError", dimHigh.ToString());
							stError = stError + Helper.I18N("NotAllowed") + ". ";
							stError = stError + Helper.I18N("LiteralOrConstantExpected") + ".";
							return -1;
						}

						if (nHigh < nLow)
						{
							stError = Helper.I18N("NetVarsError", stVarName);
							return -1;
						}
						arUpper[i] = nHigh;
					}
					
					// Builds every index combination as text. For ARRAY[1..2, 0..1] this gives 1,0
					// then 1,1 then 2,0 then 2,1, and each element is added as name[1,0] and so
					// on.
					ArrayList alASText = new ArrayList();
					// first dimension:
					for (int i = arLower[0] ; i <= arUpper[0] ; ++i)
					{
						string stDim = i.ToString();
						if (arType.Dimensions.Length > 1)
							AddDimensions(alASText, stDim, 1, arLower, arUpper);
						else                                       
							alASText.Add(stDim);
					}
					// array elements:
					nSize = 0;
					for (int i = 0 ; i < alASText.Count ; ++i)
					{
						int nTempSize = AddVariable(stVarName + "[" + alASText[i] + "]", arType.Base, scope, appl, null, out stError);
						if (nTempSize <= 0)
							return -1;
						nSize += nTempSize;
					}
					break;
				case TypeClass.Subrange:
					// A subrange is sized as its base type.
					ISubrangeType2 subRangeType = type as ISubrangeType2;
					if (subRangeType == null)
					{
						stError = Helper.I18N("NetVarsError", stVarName);
						stError = stError + Helper.I18N("SubrangeTypesNotAllowed");
						return -1;
					}
					
					// continue with base type
					nSize = AddVariable(stVarName, subRangeType.BaseType, scope, appl, null, out stError);
					if (nSize <= 0)
						return -1;
					break;
				case TypeClass.Reference:
					stError = Helper.I18N("NetVarsError", stVarName);
					stError = stError + Helper.I18N("ReferencesNotAllowed");
					return -1;
				default:
					// With packing enabled, an elementary variable is first offered to the last
					// packet. A result of 0 with no error means the packet is full, and a new one
					// is created. An error message ends the whole call.
					if (_nwProps.PackVariables && _alNetVarPDOList.Count > 0)
					{
						stErr = string.Empty;
						NetVarPDO lastPDO = _alNetVarPDOList[_alNetVarPDOList.Count - 1] as NetVarPDO;
						nSize = lastPDO.AddVariable(stVarName, type, scope, out stErr);
						// > 0: packed successful
						if (nSize > 0)
							break;
						// 0: not enough space in last packet -> create new packet
						// -1: error occured
						if (!string.IsNullOrEmpty(stErr))
						{
							stError = stErr;
							return -1;
						}
					}

					stErr = string.Empty;
					int nPDONum = _alNetVarPDOList.Count;
					// The list identifier from the properties is parsed as an integer, which
					// throws if it is not numeric. The new packet's number is the current packet
					// count, so numbering starts at 0.
					NetVarPDO nwPDO = new NetVarPDO(_bSend, int.Parse(_nwProps.ListIdentifier), nPDONum, _nwProps, _nPacketSize);
					nSize = nwPDO.AddVariable(stVarName, type, scope, out stErr);
					if (nSize <= 0)
					{
						stError = stErr;
						return -1;
					}
					
					// The packet is kept only after the variable was accepted, so a failure leaves
					// no empty packet behind.
					_alNetVarPDOList.Add(nwPDO);
					_nCurrentSubIndex++;
					break;
			} // switch (type.Class)
			return nSize;
		}
		
		/// <summary>
		/// Delegates to the properties' own comparison. AddObject uses it to decide whether an
		/// object may join this list.
		/// </summary>
		public bool HasEqualSettings(INetVarProperties nwProps)
		{
			return _nwProps.HasEqualSettings(nwProps);
		}

		/// <summary>
		/// Parsed on every access. Throws if the stored identifier is not an integer.
		/// </summary>
		public int ListIdentifier
		{
			get
			{
				return int.Parse(_nwProps.ListIdentifier);
			}
		}
	}
	#endregion
}
