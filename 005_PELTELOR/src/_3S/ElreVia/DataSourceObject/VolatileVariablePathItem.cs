/*
 * Models a monitored variable path item that produces the initialisation code for a runtime
 * descriptor of one variable. Each constructor chains through the private one, which hides the
 * item from default monitoring and grants ReadWrite access. The richer constructors then derive
 * type text, byte offset, icon and address info from a compiled variable. FillInitCode emits
 * language-model assignments for the descriptor's parent, name, type descriptor, address and
 * access rights, and then calls InitAddressInfo for absolute or property-by-call details.
 * AddInitcode writes the same assignments as text, with layouts that depend on the compiler
 * version. DeriveInstanceName supplies the dotted instance path, built by walking the chain of
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
	[TypeGuid("{81115036-A275-4521-B514-9EDD822447D0}")]
	[StorageVersion("3.3.0.0")]
	[System.Diagnostics.DebuggerDisplay("VolatileVariablePathItem: {Name}")]
	class VolatileVariablePathItem : VariablePathItemBase, ICompilerelevantUpdateable
	{
		#region Members
		/// <summary>
		/// Byte offset taken from the variable's DataLocation, or -1 when the variable has no data
		/// location.
		/// </summary>
		[DefaultSerialization("Offset"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Shallow)]
		private int _nOffset = 0;

		/// <summary>
		/// Only serialized and copied by Duplicate within this class.
		/// </summary>
		[DefaultSerialization("InputAssigns"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Shallow)]
		private string _stInputAssigns = null;
		
		/// <summary>
		/// Filled by DeriveTypeInformation from the variable's optional property info, so it stays
		/// at its default for the byte-block and icon constructors.
		/// </summary>
		[DefaultSerialization("PropertyInfo"), StorageVersion("3.4.1.0"), DefaultDuplication(DuplicationMethod.Shallow)]
		private PropertyMonitoringState _propertyInfo;
		#endregion

		#region Ctors
		/// <summary>
		/// Offset starts at 0 here, not -1, until deserialization or Duplicate overwrites it.
		/// </summary>
		public VolatileVariablePathItem()
		{
			//empty ctor, nessessary for serialization
		}

		/// <summary>
		/// Requires address info that the factory can wrap, and copies the variable's attributes.
		/// </summary>
		public VolatileVariablePathItem(WalkCompileContextInfo walkInfo, ISignature optSignature, IVariable variable, string stName, string stQualifiedName, IAddressInfo addressInfo)
			: this(stName, stQualifiedName)
		{
			if (walkInfo == null) throw new ArgumentNullException("walkInfo");
			if (variable == null) throw new ArgumentNullException("variable");
			if (addressInfo == null) throw new ArgumentNullException("addressinfo");
			// Checked before any state is derived, so unsupported address info fails without
			// touching the item.
			if (!SerializableAddressInfoFactory.Singleton.CanCreate(addressInfo)) throw new ArgumentException("addressinfo");

			DeriveTypeInformation(walkInfo, optSignature, variable);

			// -1 marks a variable without a data location; the other compiled-variable
			// constructors use the same convention.
			if (variable.DataLocation != null)
				_nOffset = variable.DataLocation.Offset;
			else
				_nOffset = -1;

			// Keeps the object the factory creates from addressInfo rather than addressInfo
			// itself.
			_addrInfo = SerializableAddressInfoFactory.Singleton.Create(addressInfo);

			_stIcon = Utilities.GetIconFromVariable(variable);
			_icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);

			AttributesTransferrer.CopyAttributes(this, variable);

			// Runs after DeriveTypeInformation so that it can overwrite the array type text
			// derived there with bounds resolved to integers.
			SetArrayTypeWithoutConstants(walkInfo, variable);
		}

		/// <summary>
		/// Same derivation as the address-info constructor, but it stores empty address info and
		/// copies no attributes from the variable.
		/// </summary>
		public VolatileVariablePathItem(WalkCompileContextInfo walkInfo, ISignature optSignature, IVariable variable, string stName, string stQualifiedName, bool bEmptyAddrInfo)
			: this(stName, stQualifiedName)
		{
			if (walkInfo == null) throw new ArgumentNullException("walkInfo");
			if (variable == null) throw new ArgumentNullException("variable");
			if (variable.Type == null) throw new ArgumentNullException("variable.Type");

			DeriveTypeInformation(walkInfo, optSignature, variable);

			if (variable.DataLocation != null)
				_nOffset = variable.DataLocation.Offset;
			else
				_nOffset = -1;

			_stIcon = Utilities.GetIconFromVariable(variable);
			_icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);

			_addrInfo = SerializableAddressInfoFactory.Singleton.CreateEmpty();

			SetArrayTypeWithoutConstants(walkInfo, variable);
		}

		/// <summary>
		/// Describes a raw block of bytes without deriving type information, so _propertyInfo keeps
		/// its default. For example, an iSize of 4 gives the type "ARRAY[0..3] OF BYTE" with type
		/// class Pointer, an empty base type and an empty qualified name.
		/// </summary>
		public VolatileVariablePathItem(WalkCompileContextInfo walkInfo, IVariable variable, string stName, int iSize)
			: this(stName, "")
		{
			if (walkInfo == null) throw new ArgumentNullException("walkInfo");
			if (variable == null) throw new ArgumentNullException("variable");
			if (variable.Type == null) throw new ArgumentNullException("variable.Type");

			_stType = String.Format("ARRAY[0..{0}] OF BYTE", iSize - 1);
			_tc = TypeClass.Pointer;
			_stBaseType = String.Empty;

			if (variable.DataLocation != null)
				_nOffset = variable.DataLocation.Offset;
			else
				_nOffset = -1;

			_stIcon = Utilities.GetIconFromVariable(variable);
			_icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);

			_addrInfo = SerializableAddressInfoFactory.Singleton.CreateEmpty();
		}

		/// <summary>
		/// Sets only the icon; type, offset and address info stay as the private constructor left
		/// them.
		/// </summary>
		public VolatileVariablePathItem(string stName, string stQualifiedName, System.Drawing.Icon icon)
			: this(stName, stQualifiedName)
		{
			_icon = icon;
		}

		/// <summary>
		/// Every public constructor chains here, so each item starts with MonitorByDefault "false"
		/// and ReadWrite access.
		/// </summary>
		private VolatileVariablePathItem(string stName, string stQualifiedName)
			: base(stName, stQualifiedName)
		{
			//it has been decided that every monitoring element will be
			//invisible by default in the upcoming version
			AddAttribute("MonitorByDefault", "false");

			// Written into the generated code through MapToSymbolAccess.
			_accessRight = DataSourceAccessRights.ReadWrite;
		}
		#endregion

		#region Type derivation

		/// <summary>
		/// Recursively builds the array type text with each bound evaluated to an integer in
		/// walkInfo.Scope. For a dimension 0..N, where N resolves to 9, and an INT base, the result
		/// is "ARRAY [0..9] OF " followed by the base type from DeriveType. Nested arrays recurse,
		/// which gives text such as "ARRAY [0..1] OF ARRAY [0..2] OF ...". Non-array types are
		/// handed straight to DeriveType.
		/// </summary>
		private string CheckArrayConstants(WalkCompileContextInfo walkInfo, ICompiledType type)
		{
			ICompiledType baseType;
			IArrayType at;
			IArrayDimension[] dims;
			bool checkFlag = false;

			if (type.Class == TypeClass.Array)
			{
				baseType = ((IArrayType)type).Base as ICompiledType;
				at = type as IArrayType;
				dims = at.Dimensions;

				StringBuilder type_string = new StringBuilder();
				type_string.Append("ARRAY [");

				for (int i = 0; i < dims.Length; i++ )
				{
					int lower;
					int upper;
					// Resolving against the scope turns named constants in the bounds into
					// numbers.
					lower = dims[i].LowerBorderInt(ref checkFlag, walkInfo.Scope);
					upper = dims[i].UpperBorderInt(ref checkFlag, walkInfo.Scope);

					type_string.AppendFormat("{0}..{1}", lower, upper);
					// Adds the separator only between dimensions, never after the last one.
					if (i < (dims.Length - 1))
						type_string.Append(", ");
				}

				type_string.AppendFormat("] OF {0}", CheckArrayConstants(walkInfo, baseType));

				return type_string.ToString();
			}
			else
			{
				return DeriveType(walkInfo, type);
			}
		}

		/// <summary>
		/// Calls the base first so that the shared type fields are set before the property
		/// monitoring state is added.
		/// </summary>
		protected override void DeriveTypeInformation(WalkCompileContextInfo walkInfo, ISignature optSignature, IVariable variable)
		{
			base.DeriveTypeInformation(walkInfo, optSignature, variable);

			//The monitoring attribute of the store is if the property is monitorable READ.
			_propertyInfo = SymbolTypeItem.GetOptionalPropertyInfo(variable, optSignature).MonitoringType;
		}

		/// <summary>
		/// Only array-typed variables are rewritten; every other type keeps the text the base
		/// derived.
		/// </summary>
		private void SetArrayTypeWithoutConstants(WalkCompileContextInfo walkInfo, IVariable variable)
		{
			if (variable != null && variable.CompiledType.Class == TypeClass.Array)
			{	
				//Automatic generation of arrays using constants are not supported c.f. CDS-8662

				_stType = CheckArrayConstants(walkInfo, variable.CompiledType);
			}
		}

		#endregion

		public override string NodeType
		{
			get
			{
				// Uses the stored type class, so an item from the byte-block constructor, which
				// sets Pointer, reports PointerNode. GetNodeType applies the same mapping to a
				// compiled type.
				switch (this._tc)
				{
					case TypeClass.Array: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.ArrayNode";
					case TypeClass.Userdef: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.StructuredNode";
					case TypeClass.Pointer: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.PointerNode";
					default: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.ValueNode";
				}
			}
		}

		/// <summary>
		/// Maps a data source access right to the symbol access right in order to write into the declaration part of the compilation
		/// </summary>
		public SymbolAccess MapToSymbolAccess(DataSourceAccessRights accessRight)
		{
			switch (accessRight)
			{
				case DataSourceAccessRights.ReadWrite: return SymbolAccess.ReadWrite;
				case DataSourceAccessRights.Read: return SymbolAccess.Read;
				case DataSourceAccessRights.None:
				// Any value not listed, as well as None, falls through to SymbolAccess.None.
				default: return SymbolAccess.None;
			}
		}

		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public override void AddDeclarations(StringBuilder sbBranches, StringBuilder sbLeafs, string stPrefix)
		{
			//not used
		}

		internal override void FillDeclarations(List<Variable> result, string prefix)
		{
			//not used
		}

		#region Initialisation Code

		/// <summary>
		/// Statement order: first the interface variable is assigned from the item variable, then
		/// the descriptor fields, and finally the address-info block from InitAddressInfo.
		/// </summary>
		internal override void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");

			IExpression myVarExpression = VariableNameExpr(lmHelp);
			result.AddStatement(
				lmHelp.Builder.CreateAssignmentStatement(null, VariableNameInterfaceExpr(lmHelp), myVarExpression));

			// Parent must be a SymbolPathItem. Another type makes the cast throw, and a null
			// Parent makes the call on it throw.
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(myVarExpression), "_Father", ((SymbolPathItem)Parent).VariableNameExpr(lmHelp)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(myVarExpression), "_pstName", lmHelp.CreateAdrExpression(lmHelp.LIT(Name))));
			// _stBaseType is parsed as an expression; the byte-block constructor leaves it empty.
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(myVarExpression), "_ITypeDesc", lmHelp.Builder.ParseExpression(_stBaseType, true)));

			// The instance's address is used twice, for _pAddress and for _info.pLocVarBaseAddr.
			IExpression varInstanceExpression = lmHelp.Builder.ParseExpression(DeriveInstanceName(), true);
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(myVarExpression), "_pAddress", lmHelp.CreateAdrExpression(varInstanceExpression)));
			
			// The access right is written as the integer value of the mapped SymbolAccess.
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(myVarExpression), "_accessRights", lmHelp.LIT((int)MapToSymbolAccess(_accessRight))));

			IExpression infoDataExpr = lmHelp.CreateCompoAccess(lmHelp.DUP(myVarExpression), "_info");
			result.AddStatement(
				lmHelp.CreateAssignToCompo(infoDataExpr, "pLocVarBaseAddr", lmHelp.CreateAdrExpression(lmHelp.DUP(varInstanceExpression))));

			InitAddressInfo(result, lmHelp);
		}

		[Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
		public override void AddInitcode(StringBuilder sbInit)
		{
			// Textual counterpart of FillInitCode; each line is one assignment, for example
			// "v._pstName := ADR('x');".
			sbInit.AppendFormat("{0} := {1};\n", VariableNameInterface, VariableName);
			sbInit.AppendFormat("{0}._Father := {1};\n", VariableName, ((SymbolPathItem)Parent).VariableName);
			sbInit.AppendFormat("{0}._pstName := ADR('{1}');\n", VariableName, Name);
			sbInit.AppendFormat("{0}._ITypeDesc := {1};\n", VariableName, _stBaseType);

			string stVarInstance = DeriveInstanceName();
			sbInit.AppendFormat("{0}._pAddress := ADR({1});\n", VariableName, stVarInstance.ToString());
			// The "d" format writes the enum as its integer, matching the int cast in
			// FillInitCode.
			sbInit.AppendFormat("{0}._accessRights := {1:d};\n", VariableName, MapToSymbolAccess(_accessRight));
			sbInit.AppendFormat("{0}._info.pLocVarBaseAddr := ADR({1});\n", VariableName, stVarInstance.ToString());

			InitAddressInfo_Textual(sbInit);
		}

		private string DeriveInstanceName()
		{
			StringBuilder sbInstance = new StringBuilder(_stName);
			SymbolPathItem telem = (SymbolPathItem)Parent;
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
			{
				//use qualified struct variables here too to prevent naming conflicts
				while (telem != null)
				{
					sbInstance.Insert(0, telem.Name + ".");
					telem = (SymbolPathItem)telem.Parent;
				}
			}
			else
			{
				while (telem != null && telem.Parent != null)
				{
					sbInstance.Insert(0, telem.Name + ".");
					telem = (SymbolPathItem)telem.Parent;
				}
			}
			return sbInstance.ToString();
		}

		[Obsolete("Textual language model is no longer up to date. Use InitAddressInfo instead")]
		private void InitAddressInfo_Textual(StringBuilder sbInit)
		{
			// On GE_V34_1 the typed addrInfo union layout is written; older compilers get flat
			// _info fields with a bAbsoluteAddr flag.
			if (_addrInfo is IAbsoluteAddressInfo)
			{
				var ai = (IAbsoluteAddressInfo)_addrInfo;
				if (CompilerVersions.GE_V34_1)
				{
					sbInit.AppendFormat("{0}._info.addrInfoType := DataItemAddrInfoType.Absolute;\n", VariableName);
					sbInit.AppendFormat("{0}._info.addrInfo.absolute.wRemoteVarArea := {1};\n", VariableName, ai.Area);
					sbInit.AppendFormat("{0}._info.addrInfo.absolute.dwRemoteVarBaseOffset := {1};\n", VariableName, ai.Offset);
					sbInit.AppendFormat("{0}._info.addrInfo.absolute.btRemoteVarBitOffset := {1};\n", VariableName, ai.BitOffset);
				}
				else
				{
					sbInit.AppendFormat("{0}._info.bAbsoluteAddr := TRUE;\n", VariableName);
					sbInit.AppendFormat("{0}._info.wRemoteVarArea := {1};\n", VariableName, ai.Area);
					sbInit.AppendFormat("{0}._info.dwRemoteVarBaseOffset := {1};\n", VariableName, ai.Offset);
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 1, 20))
					{
						sbInit.AppendLine(String.Format(
							@"{{IF defined(variable:__DATASERVER_VERSION_3_2_0_3)}}
								{0}._info.btRemoteVarBitOffset := {1};
							{{END_IF}}", VariableName, ai.BitOffset));
					}
				}
			}
			else if (_addrInfo is IPropertyAddressInfo)
			{
				var ai = (IPropertyAddressInfo)_addrInfo;
				if (CompilerVersions.GE_V34_1)
				{
					sbInit.AppendFormat("{0}._info.addrInfoType := DataItemAddrInfoType.PropertyByCall;\n", VariableName);
					sbInit.AppendFormat("{0}._info.addrInfo.propByCall.iRemoteAreaInst := {1};\n", VariableName, ai.AreaInstance);
					sbInit.AppendFormat("{0}._info.addrInfo.propByCall.diRemoteOffsetInst := {1};\n", VariableName, ai.OffsetInstance);
					sbInit.AppendFormat("{0}._info.addrInfo.propByCall.iRemoteAreaCode := {1};\n", VariableName, ai.AreaProperty);
					sbInit.AppendFormat("{0}._info.addrInfo.propByCall.diRemoteOffsetGet := {1};\n", VariableName, ai.OffsetGet);
					sbInit.AppendFormat("{0}._info.addrInfo.propByCall.diRemoteOffsetSet := {1};\n", VariableName, ai.OffsetSet);
				}
				else
				{
					// Older compilers only get told the address is not absolute; no property
					// offsets are written.
					sbInit.AppendFormat("{0}._info.bAbsoluteAddr := FALSE;\n", VariableName);
				}
			}
			else
			{
				// On newer compilers, other address info emits nothing.
				if (!CompilerVersions.GE_V34_1)
				{
					sbInit.AppendFormat("{0}._info.bAbsoluteAddr := FALSE;\n", VariableName);
				}
			}
		}
		
		/// <summary>
		/// Chooses by runtime type, absolute first. When the info is neither absolute nor
		/// property-based, no statements are added. Unlike the textual path there is no
		/// compiler-version branch, so the addrInfoType layout is always used.
		/// </summary>
		private void InitAddressInfo(ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");

			var ab = _addrInfo as IAbsoluteAddressInfo;
			var prop = _addrInfo as IPropertyAddressInfo;
			if (ab != null)
				InitAbsoluteAddressInfo(ab, result, lmHelp);
			else if (prop != null)
				InitPropertyAddressInfo(prop, result, lmHelp);	
		}

		/// <summary>
		/// Sets addrInfoType to Absolute, then writes area, byte offset and bit offset into
		/// _info.addrInfo.absolute. The bit offset is cast to int for the literal.
		/// </summary>
		private void InitAbsoluteAddressInfo(IAbsoluteAddressInfo addressInfo, ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
			Debug.Assert(addressInfo != null, "addressInfo != null");
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");

			IExpression varInfo = lmHelp.CreateCompoAccess(VariableNameExpr(lmHelp), "_info");

			IExpression addrInfooab = lmHelp.CreateCompoAccess(lmHelp.CreateCompoAccess(varInfo, "addrInfo"), "absolute");
			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(varInfo), "addrInfoType", lmHelp.CreateCompoAccess("DataItemAddrInfoType", "Absolute")));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfooab, "wRemoteVarArea", lmHelp.LIT(addressInfo.Area)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfooab, "dwRemoteVarBaseOffset", lmHelp.LIT(addressInfo.Offset)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfooab, "btRemoteVarBitOffset", lmHelp.LIT((int)addressInfo.BitOffset)));
		}

		/// <summary>
		/// Sets addrInfoType to PropertyByCall, then writes the instance area and offset, the code
		/// area, and the getter and setter offsets into _info.addrInfo.propByCall.
		/// </summary>
		private void InitPropertyAddressInfo(IPropertyAddressInfo prop, ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
			Debug.Assert(prop != null, "prop != null");
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");

			IExpression varInfo = lmHelp.CreateCompoAccess(VariableNameExpr(lmHelp), "_info");
			IExpression addrInfoprop = lmHelp.CreateCompoAccess(lmHelp.CreateCompoAccess(varInfo, "addrInfo"), "propByCall");

			result.AddStatement(
				lmHelp.CreateAssignToCompo(lmHelp.DUP(varInfo), "addrInfoType", lmHelp.CreateCompoAccess("DataItemAddrInfoType", "PropertyByCall")));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfoprop, "iRemoteAreaInst", lmHelp.LIT(prop.AreaInstance)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfoprop, "diRemoteOffsetInst", lmHelp.LIT(prop.OffsetInstance)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfoprop, "iRemoteAreaCode", lmHelp.LIT(prop.AreaProperty)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfoprop, "diRemoteOffsetGet", lmHelp.LIT(prop.OffsetGet)));
			result.AddStatement(
				lmHelp.CreateAssignToCompo(addrInfoprop, "diRemoteOffsetSet", lmHelp.LIT(prop.OffsetSet)));
		}
		#endregion
		
		public static string GetNodeType(ICompiledType type)
		{
			// A null type throws here.
			switch (type.Class)
			{
				case TypeClass.Array: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.ArrayNode";
				case TypeClass.Userdef: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.StructuredNode";
				case TypeClass.Pointer: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.PointerNode";
				default: return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.ValueNode";
			}
		}
		
		#region IDataSourceItem Members

		public override IDataSourceItem Duplicate()
		{
			// Copies the three fields declared here, then DuplicateBase copies the inherited
			// state.
			var result = new VolatileVariablePathItem();
			result._nOffset = _nOffset;
			result._stInputAssigns = _stInputAssigns;
			result._propertyInfo = _propertyInfo;

			DuplicateBase(result);
			return result;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns or sets byteoffset of variable in the process image
		/// </summary>
		public int Offset
		{
			// Holds -1 when the source variable had no data location.
			get { return _nOffset; }
			set { _nOffset = value; }
		}

		/// <summary>
		/// Returns or sets the monitable available attribute
		/// </summary>
		public PropertyMonitoringState PropertyInfo
		{
			get { return this._propertyInfo; }
			set { _propertyInfo = value; }
		}
		#endregion
	}
}
