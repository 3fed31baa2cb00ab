/*
 * Describes one data type as a node in a data-source tree and generates the type-descriptor
 * declarations and init code for it. SetTypeData or SetUserdefTypeData fills the node from a
 * compiled type or a signature through an LMMTypeInfo adapter. AddTypeNodes then computes the size
 * and builds the inner structure. For arrays, user-defined types and member types it creates
 * further SymbolTypeItems recursively and registers them in a shared GeneratedTypeList under their
 * type-variable names. User-defined types also get variable path items as children.
 * FillDeclarations and FillInitCode, or their obsolete text counterparts, turn the filled node
 * into code, so they must run after AddTypeNodes has set size, dimensions and children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// A persisted data-source item carrying everything needed to emit one type descriptor: type
	/// text, type-id literal, size, array dimensions, base type names, library id and child
	/// members.
	/// </summary>
	[TypeGuidAttribute("{62EEA34C-B2A5-4a6b-94E4-AA3A379BAD21}")]
	[StorageVersionAttribute("3.3.0.0")]
	[DebuggerDisplay("{DebugInfo}")]
	public class SymbolTypeItem : DataSourceItemBase, IDataSourceItemLibraryInfo, ICompilerelevantUpdateable
	{
		/// <summary>
		/// Joins VariableName to the Components and ComponentsPtr suffixes and builds the property
		/// type name; GetTypeVariableName keeps only its own leading "T_" and strips every other
		/// separator.
		/// </summary>
		private static readonly string NAME_SEPARATOR = "_";
		/// <summary>
		/// Loaded once when the type is initialized and shared by every instance; Icon falls back
		/// to it when no project icon can be resolved.
		/// </summary>
		private static readonly System.Drawing.Icon DEFAULT_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(SignatureDataSourceItem), "PELTELOR.ElreVia.DataSourceObject.Resources.VarSmall.ico");

        /// <summary>
        /// Shown by DebuggerDisplay; an empty type string is printed as "(null)" as well, so null
        /// and empty look the same in the debugger.
        /// </summary>
        private string DebugInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Type: ");
                if (string.IsNullOrEmpty(_stType))
                {
                    sb.Append("(null)");
                }
                else
                {
                    sb.Append(_stType);
                }
                sb.Append(", LibId: ").Append(_stLibraryId);
                return sb.ToString();
            }
        }

		/// <summary>
		/// Copies the persisted fields into a fresh item and gives each dimension its own Clone so
		/// the copy's bounds can change independently. _typeInfo, _icon and the selection flags are
		/// not copied, so a duplicate needs SetTypeData or SetUserdefTypeData again before
		/// AddTypeNodes. Base-class state is left to DuplicateBase.
		/// </summary>
		public override IDataSourceItem Duplicate()
		{
			SymbolTypeItem item = new SymbolTypeItem();
			item._stType = _stType;
			item._stTypeId = _stTypeId;
			item._stBaseType = _stBaseType;
			item._size = _size;
			item._stDecl = _stDecl;
			// _dimensions is initialized to an empty array and only ever replaced by another
			// array, so Length is safe here; for non-array types the copy gets an empty array too.
			item._dimensions = new ArrayDataSourceDimension[_dimensions.Length];
			for (int i = 0; i < this._dimensions.Length; i++)
			{
				item._dimensions[i] = (ArrayDataSourceDimension)this._dimensions[i].Clone();
			}
			item._stAdditionalBaseType = this._stAdditionalBaseType;
			item._tc = this._tc;
			item._stLibraryId = this._stLibraryId;
			item._stOriginalSignatureName = _stOriginalSignatureName;
			item._signatureOverloadPossible = _signatureOverloadPossible;

			this.DuplicateBase(item);
			return item;
		}

		/// <summary>
		/// Produces a minimal HTML 4 page whose body is only the item's QualifiedName.
		/// </summary>
		public override string HtmlDocumentation
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
				sb.Append("<HTML>");
				sb.Append("<BODY FONT=\"Tahoma\">");
				sb.Append(this.QualifiedName);
				sb.Append("</BODY>");
				sb.Append("</HTML>");
				return sb.ToString();
			}
		}

		/// <summary>
		/// Resolves the icon lazily and caches it in _icon. Once the default icon has been stored,
		/// later calls return it even if a primary project appears afterwards.
		/// </summary>
		public override System.Drawing.Icon Icon
		{
			get
			{
				// A project icon is only looked up when a non-empty guid and a primary project are
				// both available.
				if (this._icon == null && this._guid != Guid.Empty && SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					this._icon = Common.GetIcon(SystemInstances.Engine.Projects.PrimaryProject.Handle, this._guid);
				}
				if (this._icon == null)
				{
					this._icon = DEFAULT_ICON;
				}

				return this._icon;
			}
		}

		/// <summary>
		/// Type text shown to the user; FillGeneralTypeInfoData sets it from the type info, and
		/// AddTypeNodesArray replaces it with the array text whose bounds are evaluated, e.g.
		/// "ARRAY [0..9] OF INT".
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("Type")]
		[StorageVersionAttribute("3.3.0.0")]
		protected string _stType;

		/// <summary>
		/// Fully qualified TypeClass literal such as
		/// "Data_Server.SymbolicVarsBase.TypeClass.TYPE_INT", or "TYPE_STRUCT" for signature-based
		/// types; FillInitCode parses it back into an expression.
		/// </summary>
		[DefaultSerializationAttribute("TypeId")]
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[StorageVersionAttribute("3.3.0.0")]
		protected string _stTypeId;

		/// <summary>
		/// Byte size taken from the type info in AddTypeNodes; it stays 0 until then and is the
		/// only value Update refreshes.
		/// </summary>
		[DefaultSerializationAttribute("Size")]
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[StorageVersionAttribute("3.3.0.0")]
		protected int _size;

		public override string Type
		{
			get
			{
				return this._stType;
			}
		}

		/// <summary>
		/// The "T_" type-variable name; VariableName returns it and GeneratedTypeList keys use it,
		/// so changing its derivation renames emitted variables.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("BaseType")]
		[StorageVersionAttribute("3.3.0.0")]
		protected string _stBaseType = String.Empty;

		public String BaseType
		{
			get
			{
				return this._stBaseType;
			}
		}

		/// <summary>
		/// Evaluated array bounds written by AddTypeNodesArray; empty for every other type class,
		/// which gives zero dimensions in the init code.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("Dimensions")]
		[StorageVersionAttribute("3.3.0.0")]
		protected ArrayDataSourceDimension[] _dimensions = new ArrayDataSourceDimension[0];

		/// <summary>
		/// For arrays this holds the element's already mangled "T_" name and is used directly as a
		/// variable. For derived user-defined types it holds the unmangled derived base name, which
		/// FillInitCodeUserdef mangles when emitting. For enums it holds the base type's text.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("ArrayBaseType")]
		protected string _stAdditionalBaseType = String.Empty;

		internal string AdditionalBaseType
		{
			get
			{
				return this._stAdditionalBaseType;
			}
		}

		public TypeClass TypeClass
		{
			get
			{
				return this._tc;
			}
		}

		/// <summary>
		/// Stays Userdef until FillGeneralTypeInfoData copies the real class from the type info;
		/// the init and declaration code switch on it.
		/// </summary>
		[DefaultSerializationAttribute("TypeClass")]
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[StorageVersionAttribute("3.3.0.0")]
		protected TypeClass _tc = Core.LanguageModel.TypeClass.Userdef;

		public String Declaration
		{
			get
			{
				return this._stDecl;
			}
			set
			{
				this._stDecl = value;
			}
		}

		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("Declaration")]
		[StorageVersionAttribute("3.3.0.0")]
		protected string _stDecl;

		/// <summary>
		/// When set, AddTypeNodesUserdef refreshes existing child items in place instead of
		/// creating new ones, and skips members that have no child yet.
		/// </summary>
		public Boolean Selection
		{
			get
			{
				return this._bSelection;
			}
			set
			{
				this._bSelection = value;
			}
		}

		private bool _bSelection = false;
		/// <summary>
		/// Marks that this item has already been moved to the end of the GeneratedTypeList, so the
		/// move in AddTypeNodesUserdef happens at most once per item.
		/// </summary>
		private bool _bMovedInArrayList;

		internal bool MovedInArrayList
		{
			get
			{
				return this._bMovedInArrayList;
			}
			set
			{
				this._bMovedInArrayList = value;
			}
		}

		public string LibraryId
		{
			get { return _stLibraryId; }
		}

		/// <summary>
		/// Taken from the signature's LibraryPath in SetUserdefTypeData; on compilers from 3.5.2 up
		/// to but not including 3.5.3 it can be set to null for standard-library or no-overload
		/// types.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("LibId")]
		[StorageVersionAttribute("3.4.1.0")]
		protected string _stLibraryId = string.Empty;

		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("OrgSignName")]
		[StorageVersionAttribute("3.4.1.0")]
		protected string _stOriginalSignatureName;

		internal string OriginalSignatureName
		{
			get { return _stOriginalSignatureName; }
		}

		/// <summary>
		/// Stays true unless SetUserdefTypeData finds a standard-library or
		/// "dataserver_donotoverload" signature on a 3.5.3 or later compiler.
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplicationAttribute(DuplicationMethod.ReferenceToOriginalObject)]
		[DefaultSerializationAttribute("OverloadSignature")]
		[StorageVersion("3.5.3.0")]
		protected bool _signatureOverloadPossible = true;

		internal bool SignatureOverloadPossible
		{
			get { return _signatureOverloadPossible; }
		}

		#region LMM helpers

		/// <summary>
		/// Gives one interface over the two sources of type data, a compiled type or a signature,
		/// so FillGeneralTypeInfoData and AddTypeNodes need not know which one they hold.
		/// </summary>
		protected abstract class LMMTypeInfo
		{
			public abstract TypeClass TypeClass { get; }
			public abstract int Size(IScope scope);
			public abstract IArrayType GetAsArrayType();
			public abstract string AsString { get; }
			public abstract ICompiledType BaseType { get; }
			public abstract int SignatureId { get; }
			public abstract string TypeId { get; }
		}

		/// <summary>
		/// Forwards every query to the wrapped compiled type. GetAsArrayType and SignatureId cast
		/// it, so they only succeed for array and user-defined types respectively; the callers
		/// reach them only on those class branches.
		/// </summary>
		protected class LMMCompiledTypeInfo : LMMTypeInfo
		{
			ICompiledType _type;

			public LMMCompiledTypeInfo(ICompiledType type)
			{
				Debug.Assert(type != null, "type != null");

				_type = type;
			}

			public override TypeClass TypeClass
			{
				get { return _type.Class; }
			}

			public override int Size(IScope scope)
			{
				return _type.Size(scope);
			}

			public override IArrayType GetAsArrayType()
			{
				return (IArrayType)_type;
			}

			public override string AsString
			{
				get { return _type.ToString(); }
			}

			public override ICompiledType BaseType
			{
				get { return _type.BaseType; }
			}

			public override int SignatureId
			{
				get { return ((IUserdefType)_type).SignatureId; }
			}

			public override string TypeId
			{
				get { return GetTypeId(this._type); }
			}
		}

		/// <summary>
		/// Describes a user-defined type only by its signature. The qualified name is derived once
		/// in the constructor, the class is always Userdef and the type id always "TYPE_STRUCT".
		/// The array and base-type queries throw, but AddTypeNodes only reaches them for the Array
		/// and Enum classes, which this adapter never reports.
		/// </summary>
		protected class LMMSignatureBasedTypeInfo : LMMTypeInfo
		{
			ISignature _sign;
			string _stTypeNameQualified;

			public LMMSignatureBasedTypeInfo(ISignature sign, WalkCompileContextInfo walkInfo)
			{
				Debug.Assert(sign != null);

				this._sign = sign;
				TypeDeriver helper = new TypeDeriver(walkInfo);
				this._stTypeNameQualified = helper.DeriveType(sign);
			}

			public override TypeClass TypeClass
			{
				get { return TypeClass.Userdef; }
			}

			public override int Size(IScope scope)
			{
				// Note: This function is called only for TypeClasses Array and Enum. 
				// Since a signature does not reveal such typeinformation this function will be called on a different LMMTypeInfo
				return _sign.Size;
			}

			public override IArrayType GetAsArrayType()
			{
				throw new InvalidOperationException("LMMSignatureBasedTypeInfo does not yield an Array Type");
			}

			public override string AsString
			{
				get { return _stTypeNameQualified; }
			}

			public override ICompiledType BaseType
			{
				get { throw new InvalidOperationException("LMMSignatureBasedTypeInfo does not yield a BaseType"); }
			}

			public override int SignatureId
			{
				get { return this._sign.Id; }
			}

			public override string TypeId
			{
				get { return "TYPE_STRUCT"; }
			}
		}

		#endregion

		/// <summary>
		/// Leaves _typeInfo unset; one of the Set...TypeData methods must run before AddTypeNodes,
		/// whose assertion checks this.
		/// </summary>
		public SymbolTypeItem()
		{
		}

		/// <summary>
		/// Adapter set by SetTypeData or SetUserdefTypeData and read by FillGeneralTypeInfoData,
		/// AddTypeNodes and the AddTypeNodes helpers; Duplicate does not copy it.
		/// </summary>
		private LMMTypeInfo _typeInfo;

		/// <summary>
		/// Fills the item from a compiled type. The optional signature and variable only matter for
		/// property naming in GetTypeVariableName, and they are dropped when the user-defined
		/// branch below hands over to SetUserdefTypeData.
		/// </summary>
		public void SetTypeData(ICompiledType type, ISignature optDeclaringSignature, IVariable optVar, WalkCompileContextInfo walkInfo)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (walkInfo == null)
				throw new System.ArgumentNullException("walkInfo");

			// use a signature based type if given for supporting external userdeftypes
			if (type.Class == TypeClass.Userdef && CompilerVersions.GE_V34_1)
			{
				// On compilers from 3.4.1, user-defined types always go through their signature so
				// types from other libraries resolve. The early return skips the compiled-type
				// adapter and the property-based naming.
				SetUserdefTypeData(((IUserdefType)type).SignatureId, walkInfo);
				return;
			}

			this._typeInfo = new LMMCompiledTypeInfo(type);
			// Computed before FillGeneralTypeInfoData; a member that is a call-monitored property
			// gets a "_Lib_Sign_Var_PROPERTY" based name here instead of its type name.
			this._stBaseType = GetTypeVariableName(type, optDeclaringSignature, optVar, walkInfo);

			FillGeneralTypeInfoData();
		}

		/// <summary>
		/// Looks the signature up by id in the walk scope, wraps it, records library id and
		/// original name, derives the "T_" name from the qualified type text, and finally copies
		/// the signature's attributes onto this item.
		/// </summary>
		public void SetUserdefTypeData(int iSignatureId, WalkCompileContextInfo walkInfo)
		{
			Debug.Assert(CompilerVersions.GE_V34_1);

			ISignature sign = walkInfo.Scope[iSignatureId];
			Debug.Assert(sign != null, "signature != null");

			this._typeInfo = new LMMSignatureBasedTypeInfo(sign, walkInfo);

			_stLibraryId = sign.LibraryPath;
			// Signatures whose library path starts with "standard," (case-insensitive), or that
			// carry "dataserver_donotoverload", are handled specially: from 3.5.3 the library id
			// is kept and overloading is disabled, and before that the library id is set to null.
			if (CompilerVersions.GE_V35_2)
			{
				// Temporary collecting AF missing dut of std lib here
				// Currently with following affected types: 
				// 'POU_PROCESSING_ERRORS'; 'POU_STATISTICS'
				// Introduced also in other Dut generations. 
				if ((!string.IsNullOrEmpty(_stLibraryId) && _stLibraryId.StartsWith("standard,", StringComparison.OrdinalIgnoreCase))
					|| sign.HasAttribute("dataserver_donotoverload"))
				{
					if (CompilerVersions.GE_V35_3)
					{
						_signatureOverloadPossible = false;
					}
					else
					{
						_stLibraryId = null;
					}
				}
			}
			_stOriginalSignatureName = sign.Name;
			// For example a derived name "MyLib.ST_Data" becomes "T_MyLibSTData".
			this._stBaseType = GetTypeVariableName(this._typeInfo.AsString);

			FillGeneralTypeInfoData();

			AttributesTransferrer.CopyAttributes(this, sign);
		}

		/// <summary>
		/// Name and Type deliberately receive the same text. TypeClass and TypeId come from the
		/// adapter, so these three values always describe the same source.
		/// </summary>
		private void FillGeneralTypeInfoData()
		{
			Debug.Assert(this._typeInfo != null, "_typeInfo != null");

			_stName = _stType = this._typeInfo.AsString;
			this._tc = this._typeInfo.TypeClass;
			_stTypeId = this._typeInfo.TypeId;
		}

		public string VariableName
		{
			get
			{
				return this._stBaseType;
			}
		}

		public string VariableType
		{
			get
			{
				return GetVariableType();
			}
		}

		public string TypeId
		{
			get
			{
				return _stTypeId;
			}
		}

		/// <summary>
		/// Creates the child list on first use. Insert throws if nIndex is negative or greater than
		/// the current count, and Parent is set only after a successful insert.
		/// </summary>
		public void InsertItem(int nIndex, IDataSourceItem item)
		{
			if (item == null)
				throw new System.ArgumentNullException("item");

			if (this._items == null)
				this._items = new System.Collections.ArrayList();

			this._items.Insert(nIndex, item);
			item.Parent = this;
		}

		/// <summary>
		/// Maps a type class to its enum-literal path, e.g. Int gives "TYPE_INT" and then
		/// "Data_Server.SymbolicVarsBase.TypeClass.TYPE_INT". Subranges and enums take their base
		/// type's class, so an enum over DINT yields TYPE_DINT. Any class not listed throws
		/// InvalidOperationException.
		/// </summary>
		private static string GetTypeId(ICompiledType type)
		{
			Debug.Assert(type != null);

			string ids;
			switch (type.Class)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					ids = "TYPE_BOOL";
					break;
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.LWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.LInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.ULInt:
				case TypeClass.Real:
				case TypeClass.LReal:
				case TypeClass.String:
				case TypeClass.WString:
				case TypeClass.Time:
				case TypeClass.Date:
				case TypeClass.LTime:
					ids = "TYPE_" + type.Class.ToString().ToUpperInvariant();
					break;
				case TypeClass.Subrange:
				case TypeClass.Enum:
					ids = "TYPE_" + type.BaseType.Class.ToString().ToUpperInvariant();
					break;
				case TypeClass.DateAndTime:
					ids = "TYPE_DATEANDTIME";
					break;
				case TypeClass.TimeOfDay:
					ids = "TYPE_TIMEOFDAY";
					break;
				case TypeClass.Userdef:
					ids = "TYPE_STRUCT";
					break;
				case TypeClass.Pointer:
					ids = "TYPE_POINTER";
					break;
				case TypeClass.Reference:
					ids = "TYPE_REFERENCE";
					break;
				case TypeClass.Array:
					ids = "TYPE_ARRAY";
					break;
				default:
					throw new InvalidOperationException("Invalid type class");
			}
			return "Data_Server.SymbolicVarsBase.TypeClass." + ids;
		}

		/// <summary>
		/// Text form of FillInitCode that writes one tab-indented, newline-terminated assignment
		/// per property. For arrays the element count is the product of all dimension spans, e.g.
		/// [1..10, 1..5] gives 10*5 = 50 and "_dwSize := _IBaseTypeDesc.GetSize()*50"; with no
		/// dimensions the count stays 1.
		/// </summary>
		[Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
		public virtual void AddInitcode(StringBuilder sb, IScope scope, string stDataSourceName)
		{
			switch (this._tc)
			{
				case TypeClass.Array:
					sb.AppendFormat("\t{0}._IBaseTypeDesc := {1};\n", this.VariableName, this._stAdditionalBaseType);
					sb.AppendFormat("\t{0}._dwNativeSize := {1};\n", VariableName, this._size);
					sb.AppendFormat("\t{0}._iDimensions := {1};\n", VariableName, this._dimensions.Length);
					int iCount = 1;
					for (int i = 0; i < this._dimensions.Length; i++)
					{
						int LowerBound = this._dimensions[i].LowerBound;
						int UpperBound = this._dimensions[i].UpperBound;
						sb.AppendFormat("\t{0}._Dimension[{1}].MinRange := {2};\n", this.VariableName, i, LowerBound);
						sb.AppendFormat("\t{0}._Dimension[{1}].MaxRange := {2};\n", this.VariableName, i, UpperBound);
						iCount = iCount * (UpperBound - LowerBound + 1);
					}
					sb.AppendFormat("\t{0}._dwSize := {0}._IBaseTypeDesc.GetSize()*{1};\n", VariableName, iCount);
					break;
				case TypeClass.Userdef:
					this.AddInitcodeUserdef(sb, scope, stDataSourceName);
					break;
				case TypeClass.String:
					// STRING descriptors get swap size 0, WSTRING gets 2, and every other simple
					// type uses its own byte size as the swap size.
					sb.AppendFormat("\t{0}._typeClass := {1};\n", VariableName, TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", VariableName, this._size);
					sb.AppendFormat("\t{0}._dwSwapSize := 0;\n", VariableName);
					break;
				case TypeClass.WString:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", VariableName, TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", VariableName, this._size);
					sb.AppendFormat("\t{0}._dwSwapSize := 2;\n", VariableName);
					break;
				default:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", VariableName, TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", VariableName, this._size);
					sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", VariableName, this._size);
					break;
			}
		}

		/// <summary>
		/// Text form of FillInitCodeUserdef. _dwSize starts at 0 and each emitted component adds
		/// its descriptor's GetSize(), so the final value is the sum of the included members only.
		/// </summary>
		[Obsolete("Textual language model is no longer up to date. Use FillInitCodeUserdef instead")]
		private void AddInitcodeUserdef(StringBuilder sb, IScope scope, string stDataSourceName)
		{
			Debug.Assert(this._tc == TypeClass.Userdef);

			string stComponentsName = this.VariableName + NAME_SEPARATOR + "Components";
			string stComponentsPtrName = stComponentsName + "ptr";
			// Name of the function block that holds the data; it is the SIZEOF operand and the
			// __LOCALOFFSET prefix below.
			string stFbName = Common.GetFunctionBlockName(stDataSourceName, Name, false, true);

			sb.AppendFormat("\t{0}._dwSize := 0;\n", VariableName);
			sb.AppendFormat("\t{0}._dwNativeSize := {1};\n", VariableName, this._size);

			// Items marked "OriginalDataSourceType" take the plain type size as local native size
			// instead of SIZEOF of the function block.
			if (CompilerVersions.GE_V34_1)
			{
				if (!HasAttribute("OriginalDataSourceType"))
				{
					sb.AppendLine(string.Format("\t{0}._dwLocalNativeSize := SIZEOF({1});", VariableName, stFbName));
				}
				else
				{
					sb.AppendLine(string.Format("\t{0}._dwLocalNativeSize := {1};", VariableName, this._size));
				}

				// A base descriptor is only linked when a base type was recorded and
				// "DataSourceIgnoreParent" is absent.
				if (!string.IsNullOrEmpty(this._stAdditionalBaseType) && !HasAttribute("DataSourceIgnoreParent"))
				{
					sb.AppendLine(string.Format("\t{0}._IBaseTypeDesc := {1};", VariableName, GetTypeVariableName(this._stAdditionalBaseType)));
				}
			}

			int iCount = 0;
			foreach (IDataSourceItem dataSourceItem in GetItems())
			{
				VariablePathItemBase varPathItem = (VariablePathItemBase) dataSourceItem;
				VolatileVariablePathItem varAtomItem = varPathItem as VolatileVariablePathItem;
				// Only volatile members qualify; compilers from 3.4 also drop pointers and
				// references, and from 3.4.1 properties that are not monitored. iCount counts only
				// the members that pass, so component indexes stay dense.
				if ((varAtomItem != null)
					&& (!CompilerVersions.GE_V34 || (varAtomItem.TypeClass != TypeClass.Pointer && varAtomItem.TypeClass != TypeClass.Reference))
					&& (!CompilerVersions.GE_V34_1 || varAtomItem.PropertyInfo != PropertyMonitoringState.PropertyNotMonitored))
				{
					SymbolAccess symbolAccess = varAtomItem.MapToSymbolAccess(varAtomItem.AccessRight);

					sb.AppendFormat("{0}[{1}]._Father := 0;\n", stComponentsName, iCount);
					sb.AppendFormat("{0}[{1}]._pstName := ADR('{2}');\n", stComponentsName, iCount, varAtomItem.Name);
					sb.AppendFormat("{0}[{1}]._ITypeDesc := {2};\n", stComponentsName, iCount, varAtomItem.BaseType);

					string stAddress = null;
					if (varAtomItem.PropertyInfo == PropertyMonitoringState.NoProperty ||
						varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByVar)
					{
						// An address is written only for plain members and variable-monitored
						// properties with a non-negative offset; others leave _pAddress unset.
						if (varAtomItem.Offset >= 0)
						{
							stAddress = varAtomItem.Offset.ToString();
						}
					}
					if (!string.IsNullOrEmpty(stAddress))
					{
						sb.AppendFormat("{0}[{1}]._pAddress := {2};\n", stComponentsName, iCount, stAddress);
					}

					if (CompilerVersions.GE_V34_1)
					{
						if (varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByCall ||
							varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByVar)
						{
							// The local offset is divided by 8, and the member's own address is
							// subtracted when one was written. For example a local offset of 96
							// gives 12, and with _pAddress 4 the correction is "12 - 4".
							string stOffset = string.Format("__LOCALOFFSET({0}.{1}) / 8", stFbName, varAtomItem.Name);
							string stCorrection = string.Empty;
							if (!string.IsNullOrEmpty(stAddress))
							{
								stCorrection = string.Format("- {0}", stAddress);
							}
							sb.AppendFormat("{0}[{1}]._diLocalOffsetCorrection := {2} {3};\n", stComponentsName, iCount, stOffset, stCorrection);
						}
					}

					// The "d" format writes the SymbolAccess enum as its numeric value, not its
					// name.
					sb.AppendFormat("{0}[{1}]._accessRights := {2:d};\n", stComponentsName, iCount, symbolAccess);
					sb.AppendFormat("\t{0}._dwSize := {0}._dwSize + {1}[{2}]._ITypeDesc.GetSize();\n", VariableName, stComponentsName, iCount);
					sb.AppendFormat("{0}[{1}] := ADR({2}[{1}]);\n", stComponentsPtrName, iCount, stComponentsName);

					iCount++;
				}
			}

			// With no qualifying member, _iComponents and _Components are never assigned.
			if (iCount > 0)
			{
				sb.AppendFormat("\t{0}._iComponents := {1};\n", VariableName, iCount);
				sb.AppendFormat("\t{0}._Components := ADR({0}{1}ComponentsPtr);\n", VariableName, NAME_SEPARATOR);
			}
		}

		/// <summary>
		/// Builds the same initialization as AddInitcode as language-model statements appended to
		/// result. The switch follows the class set by FillGeneralTypeInfoData, and size and
		/// dimensions must already have been filled by AddTypeNodes.
		/// </summary>
		internal virtual void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp, string dataSourceName)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");
			Debug.Assert(dataSourceName != null, "dataSourceName != null");

			// e.g. "stStringVarName".
			IExpression varExpr = lmHelp.CreateVarExpr(VariableName);
			switch (this._tc)
			{
				// _stAdditionalBaseType already holds the element's mangled "T_" name here, so it
				// is used as a variable without further conversion.
				case TypeClass.Array:
					// e.g. "stArrayVarName._IBaseTypeDesc := PELTELOR_3_5_1_0__standard;".
					result.AddStatement(lmHelp.CreateAssignToCompo(varExpr, "_IBaseTypeDesc", lmHelp.CreateVarExpr(this._stAdditionalBaseType)));

					// e.g. "stArrayVarName._dwNativeSize := 50;"
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwNativeSize", lmHelp.LIT(this._size)));

					// e.g. "stArrayVarName._iDimensions := 2;"
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_iDimensions", lmHelp.LIT(this._dimensions.Length)));

					// Element count is the product of each span UpperBound - LowerBound + 1, e.g.
					// [1..10, 1..5] gives 50, which multiplies the element descriptor's GetSize()
					// for _dwSize.
					int iCount = 1;
					for (int i = 0; i < this._dimensions.Length; i++)
					{
						int LowerBound = this._dimensions[i].LowerBound;
						int UpperBound = this._dimensions[i].UpperBound;
						// e.g. "stArrayVarName._Dimension_[0].MinRange := 1;"
						IExpression dimensionRange =
							lmHelp.CreateLiteralArrayAccess(lmHelp.CreateCompoAccess(lmHelp.DUP(varExpr), "_Dimension"), i);
						result.AddStatement(lmHelp.CreateAssignToCompo(dimensionRange, "MinRange", lmHelp.LIT(LowerBound)));
						// e.g. "stArrayVarName._Dimension_[0].MaxRange := 10;"
						result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(dimensionRange), "MaxRange", lmHelp.LIT(UpperBound)));

						// e.g. "iCount := 1*(10-1+1)*(5-1+1)"
						iCount = iCount*(UpperBound - LowerBound + 1);
					}
					// e.g. "stArrayVarName._IBaseTypeDesc.GetSize()*50;
					IExpression dupTypeExpr = lmHelp.CreateCompoAccess(lmHelp.DUP(varExpr), "_IBaseTypeDesc");
					IExpression multiplier = lmHelp.Builder.CreateOperatorExpression(null,
						Operator.Multiplication, lmHelp.CreateMethodCallExpression(dupTypeExpr, "GetSize"),
						lmHelp.LIT(iCount));

					// e.g. "stArrayVarName._dwSize := stArrayVarName._IBaseTypeDesc.GetSize()*50"
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSize", multiplier));
					break;
				case TypeClass.Userdef:
					FillInitCodeUserdef(result, lmHelp, dataSourceName);
					break;
				case TypeClass.String:
					// TypeId is a dotted enum path string, so it is parsed into an expression
					// rather than emitted as a literal.
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_typeClass", lmHelp.Builder.ParseExpression(TypeId, true)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSize", lmHelp.LIT(this._size)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSwapSize", lmHelp.LIT(0)));
					break;
				case TypeClass.WString:
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_typeClass", lmHelp.Builder.ParseExpression(TypeId, true)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSize", lmHelp.LIT(this._size)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSwapSize", lmHelp.LIT(2)));
					break;
				default:
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_typeClass", lmHelp.Builder.ParseExpression(TypeId, true)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSize", lmHelp.LIT(this._size)));
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varExpr), "_dwSwapSize", lmHelp.LIT(this._size)));
					break;
			}
		}

		/// <summary>
		/// Emits the struct descriptor and one component entry per qualifying member. Unlike the
		/// text form, the pointer/reference and unmonitored-property filters apply regardless of
		/// compiler version.
		/// </summary>
		private void FillInitCodeUserdef(ISequenceStatement2 result, LanguageModelHelper lmHelp, string dataSourceName)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");
			Debug.Assert(dataSourceName != null, "dataSourceName != null");
			Debug.Assert(this._tc == TypeClass.Userdef, "_tc == TypeClass.Userdef");

			// The Components array holds the entries and Componentsptr holds their addresses; both
			// are declared by FillDeclarations with ChildCount slots.
			IExpression varComponents = lmHelp.CreateVarExpr(this.VariableName + NAME_SEPARATOR + "Components");
			IExpression varComponentsPtr = lmHelp.CreateVarExpr(this.VariableName + NAME_SEPARATOR + "Componentsptr");
			IExpression varFb = lmHelp.CreateVarExpr(Common.GetFunctionBlockName(dataSourceName, Name, false, true));
			IExpression varStructVarName = lmHelp.CreateVarExpr(this.VariableName);

			// e.g. "stStructVarName__dwSize := 0;
			result.AddStatement(lmHelp.CreateAssignToCompo(varStructVarName, "_dwSize", lmHelp.LIT(0)));
			// e.g. "stStructVarName__dwNativeSize := 20;
			result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_dwNativeSize", lmHelp.LIT(this._size)));

			// e.g. "stStructVarName__dwLocalNativeSize := SIZEOF(FB_SomeFb);
			// or
			//      "stStructVarName__dwLocalNativeSize := 20;
			if (!HasAttribute("OriginalDataSourceType"))
			{
				// Without "OriginalDataSourceType" the local native size is SIZEOF of the function
				// block; with it, the stored type size is used.
				result.AddStatement(
					lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_dwLocalNativeSize",
					                           lmHelp.Builder.CreateOperatorExpression(null, Operator.Sizeof, varFb)));
			}
			else
			{
				result.AddStatement(
					lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_dwLocalNativeSize", lmHelp.LIT(this._size)));
			}

			// e.g. "stClassUsedAsSTstruct__IBaseTypeDesc = stRemClassUsedAsSTstruct;
			// Or "EleganceGenerated_Book__IBaseTypeDesc = EleganceGenerated_Literature;
			if (!string.IsNullOrEmpty(this._stAdditionalBaseType)
				&& !HasAttribute("DataSourceIgnoreParent"))
			{
				// Unlike arrays, the recorded base name is unmangled here, so it passes through
				// GetTypeVariableName first.
				result.AddStatement(
					lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_IBaseTypeDesc",
					                           lmHelp.CreateVarExpr(GetTypeVariableName(this._stAdditionalBaseType))));
			}

			int iCount = 0;
			foreach (IDataSourceItem dataSourceItem in GetItems())
			{
				VariablePathItemBase varPathItem = (VariablePathItemBase) dataSourceItem;
				// Components only include volatile variables, no constant entries. 
				// Constant variables can be directly accessed by the corresponding component entries.
				VolatileVariablePathItem varAtomItem = varPathItem as VolatileVariablePathItem;
				// Component indexes come from iCount, which advances only for members that pass
				// this filter, so the entries stay contiguous from index 0.
				if ((varAtomItem != null)
					&& varAtomItem.TypeClass != TypeClass.Pointer && varAtomItem.TypeClass != TypeClass.Reference
					&& varAtomItem.PropertyInfo != PropertyMonitoringState.PropertyNotMonitored)
				{
					SymbolAccess symbolAccess = varAtomItem.MapToSymbolAccess(varAtomItem.AccessRight);

					// e.g. stEleganceGenerated_BookComponents[0]._Father := 0;
					IExpression componentsVarExprIndex = lmHelp.CreateLiteralArrayAccess(varComponents, iCount);
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_Father", lmHelp.LIT(0)));
					// e.g. stEleganceGenerated_BookComponents[0]._pstName := ADR('title');
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_pstName", lmHelp.CreateAdrExpression(lmHelp.LIT(varAtomItem.Name))));
					// e.g. stEleganceGenerated_BookComponents[0]._ITypeDesc := PELTELOR_3_5_1_0__standard;
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_ITypeDesc",
					               lmHelp.CreateVarExpr(varAtomItem.BaseType)));

					// Stays null for call-monitored properties and for negative offsets; a null
					// value suppresses both the _pAddress assignment and the subtraction below.
					IExpression addressExpr = null;
					if (varAtomItem.PropertyInfo == PropertyMonitoringState.NoProperty ||
						varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByVar)
					{
						if (varAtomItem.Offset >= 0)
						{
							addressExpr = lmHelp.LIT(varAtomItem.Offset);
						}
					}
					// e.g. stEleganceGenerated_BookComponents[0]._pAddress := 0;
					if (addressExpr != null)
					{
						result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_pAddress", addressExpr));
					}

					// e.g. stConstantAccess[6]._diLocalOffsetCorrection := __LOCALOFFSET(FB_ConstantAccessDiagnosticsTracing.bCall) / 8 (- 0);
					if (varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByCall ||
						varAtomItem.PropertyInfo == PropertyMonitoringState.PropertyMonitoredByVar)
					{
						// LocalOffset of FB.member divided by 8, minus the _pAddress literal when
						// one exists, e.g. 96 / 8 - 4 = 8.
						IExpression offsetCalculationExpr =
							lmHelp.Builder.CreateOperatorExpression(null, Operator.LocalOffset,
										lmHelp.CreateCompoAccess(lmHelp.DUP(varFb), varAtomItem.Name));
						IExpression divideOffsetExpression =
							lmHelp.Builder.CreateOperatorExpression(null, Operator.Division, offsetCalculationExpr, lmHelp.LIT(8));
						IExpression finalOffsetExpression = null;
						if (addressExpr != null)
						{
							finalOffsetExpression = lmHelp.Builder.CreateOperatorExpression(null, Operator.Subtract,
								divideOffsetExpression, lmHelp.DUP(addressExpr));
						}
						else
						{
							finalOffsetExpression = divideOffsetExpression;
						}
						result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_diLocalOffsetCorrection", 
							finalOffsetExpression));
					}
					// e.g. stEleganceGenerated_BookComponents[0]._accessRights := 3 (= SA_READ|SA_WRITE = 1 | 2);
					result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(componentsVarExprIndex), "_accessRights", lmHelp.LIT((int) symbolAccess)));

					// FB_EleganceGenerated.stEleganceGenerated._dwSize := FB_EleganceGenerated.stEleganceGenerated._dwSize
					//	+ FB_EleganceGenerated.stEleganceGenerated_BookComponents[0]._ITypeDesc.GetSize();
					IExpression dupTypeExprIndex = lmHelp.CreateCompoAccess(lmHelp.DUP(componentsVarExprIndex), "_ITypeDesc");
					IExpression methodCallGet = lmHelp.CreateMethodCallExpression(dupTypeExprIndex, "GetSize");
					IExpression dupDwSizeComponent = lmHelp.CreateCompoAccess(lmHelp.DUP(varStructVarName), "_dwSize");
					IExpression plusOperator = lmHelp.Builder.CreateOperatorExpression(null, Operator.Plus, dupDwSizeComponent, methodCallGet);
					// Accumulates _dwSize := _dwSize + component._ITypeDesc.GetSize(), starting
					// from the 0 assigned above.
					result.AddStatement(lmHelp.Builder.CreateAssignmentStatement(null, lmHelp.DUP(dupDwSizeComponent), plusOperator));

					// ADR(FB_EleganceGenerated.stEleganceGenerated_BookComponents[0]);
					IExpression dupComponentsPtrIndex = lmHelp.CreateLiteralArrayAccess(lmHelp.DUP(varComponentsPtr), iCount);
					IExpression addressOfCompoExpression = lmHelp.CreateAdrExpression(lmHelp.DUP(componentsVarExprIndex));
					// Stores the component's address in the pointer array at the same index, which
					// _Components then points to.
					result.AddStatement(lmHelp.Builder.CreateAssignmentStatement(null, dupComponentsPtrIndex, addressOfCompoExpression));

					iCount++;
				}
			}

			// _iComponents and _Components are only assigned when at least one member produced an
			// entry.
			if (iCount > 0)
			{
				result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_iComponents", lmHelp.LIT(iCount)));
				result.AddStatement(
					lmHelp.CreateAssignToCompo(lmHelp.DUP(varStructVarName), "_Components",
					                           lmHelp.CreateAdrExpression(lmHelp.DUP(varComponentsPtr))));
			}
		}

		/// <summary>
		/// Text form of FillDeclarations; before compiler 3.4.1 the component array uses
		/// DataItemLeafTreeNode elements instead of DataItemLeafTreeNodeComponent.
		/// </summary>
		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public void AddDeclarations(StringBuilder sb, IScope scope)
		{
			sb.AppendFormat("\t{0} : {1};\n", this.VariableName, this.VariableType);

			// "stBaseVar : ARRAY[0..1] OF DataItemLeafTreeNode"
			// "stBaseVarptr : ARRAY[0..1] OF POINTER TO LeafTreeNodeImpl"
			if (TypeClass.Userdef == this._tc && ChildCount > 0)
			{
				string treeNode = CompilerVersions.GE_V34_1 ? "DataItemLeafTreeNodeComponent" : "DataItemLeafTreeNode";
				// Arrays are sized from ChildCount, e.g. 3 children give ARRAY[0..2]; they are
				// only declared for user-defined types that have children.
				sb.AppendFormat("\t{0}{1}Components : ARRAY[0..{2}] OF {3};\n", VariableName, NAME_SEPARATOR, ChildCount - 1, treeNode);
				sb.AppendFormat("\t{0}{1}ComponentsPtr : ARRAY[0..{2}] OF POINTER TO {3};\n", VariableName, NAME_SEPARATOR, ChildCount - 1, "Data_Server.SymbolicVarsBase.LeafTreeNode");
			}
		}

		/// <summary>
		/// Adds the descriptor variable, plus the two component arrays for user-defined types with
		/// children, all flagged External; the element type does not depend on the compiler version
		/// here.
		/// </summary>
		internal void FillDeclarations(List<CodeGeneration.Variable> result)
		{
			Debug.Assert(result != null, "result != null");

			// e.g. "stStringVarName : TypeDesc_Simple".
			result.Add(new CodeGeneration.Variable(VariableName, VariableType, VarFlag.External));

			// e.g. "stStructVarName : TypeDesc_Struct
			//			stStructVarNameComponents : ARRAY[0..1] OF DataItemLeafTreeNodeComponent
			//			stStructVarNamePtr : ARRAY[0..1] OF POINTER TO LeafTreeNode".
			if (TypeClass.Userdef == this._tc && ChildCount > 0)
			{
				result.Add(new CodeGeneration.Variable(VariableName + NAME_SEPARATOR + "Components",
					string.Format("ARRAY[0..{0}] OF {1}", ChildCount - 1, "DataItemLeafTreeNodeComponent"), VarFlag.External));
				result.Add(new CodeGeneration.Variable(VariableName + NAME_SEPARATOR + "ComponentsPtr",
					string.Format("ARRAY[0..{0}] OF POINTER TO {1}", ChildCount - 1, "Data_Server.SymbolicVarsBase.LeafTreeNode"),
					VarFlag.External));
			}
		}

		/// <summary>
		/// Requires a prior Set...TypeData call. The size is stored first because all init code
		/// reads it. Classes other than Array, Enum and Userdef need nothing further.
		/// </summary>
		public void AddTypeNodes(WalkCompileContextInfo walkInfo, GeneratedTypeList gtl, Boolean bLookInside)
		{
			Debug.Assert(_typeInfo != null);

			this._size = this._typeInfo.Size(walkInfo.Scope);

			switch (this._typeInfo.TypeClass)
			{
				case TypeClass.Array:
					this.AddTypeNodesArray(walkInfo, gtl, bLookInside);
					break;
				case TypeClass.Enum:
					this.AddTypeNodesEnum(walkInfo, gtl, bLookInside);
					break;
				case TypeClass.Userdef:
					this.AddTypeNodesUserdef(walkInfo, gtl, bLookInside);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Evaluates each dimension's bounds in the scope, rewrites the type text with those
		/// values, records the element type's "T_" name and builds the element type item.
		/// </summary>
		private void AddTypeNodesArray(WalkCompileContextInfo walkInfo, GeneratedTypeList gtl, Boolean bLookInside)
		{
			Debug.Assert(this._typeInfo.TypeClass == TypeClass.Array);

			IArrayType at = this._typeInfo.GetAsArrayType();
			// remark: generally, dimension can be different then arrays's base type
			ICompiledType bt = (ICompiledType) at.Base;

			IArrayDimension[] dims = at.Dimensions;
			// The evaluated bounds are collected first and copied into _dimensions afterwards, so
			// the field is replaced in one assignment.
			ArrayList al = new ArrayList(dims.Length);
			bool valid = false;
			int iLower, iUpper;
			for (int i = 0; i < dims.Length; i++)
			{
				iLower = dims[i].LowerBorderInt(ref valid, walkInfo.Scope);
				iUpper = dims[i].UpperBorderInt(ref valid, walkInfo.Scope);
				al.Add(new ArrayDataSourceDimension(iLower, iUpper));
			}

			// Replaces the text set by FillGeneralTypeInfoData with the bound-evaluated form, e.g.
			// "ARRAY [0..9] OF REAL".
			_stType = CheckArrayConstants(walkInfo.Scope, this._typeInfo);

			this._stAdditionalBaseType = GetTypeVariableName(bt, null, null, walkInfo);
			this._dimensions = new ArrayDataSourceDimension[al.Count];
			al.CopyTo(this._dimensions);

			// The element type is only built when the list lacks it or bLookInside forces a
			// rebuild; the new item is filled recursively, gets a user-defined element's signature
			// attributes, and is handed to AddTypeIfNew under the element name.
			if (bLookInside || !gtl.Contains(this._stAdditionalBaseType))
			{
				SymbolTypeItem item = new SymbolTypeItem();
				// recursively add underlying typeinfo
				item.SetTypeData(bt, null, null, walkInfo);
				item.AddTypeNodes(walkInfo, gtl, bLookInside);

				//copy the pragmas to the new (base-) type
				if (bt is IUserdefType)
				{
					int iSignBase = ((IUserdefType)bt).SignatureId;
					ISignature signBase = walkInfo.Scope[iSignBase];
					AttributesTransferrer.CopyAttributes(item, signBase);
				}
				gtl.AddTypeIfNew(this._stAdditionalBaseType, item);
			}
		}

		private void AddTypeNodesEnum(WalkCompileContextInfo walkInfo, GeneratedTypeList gtl, Boolean bLookInside)
		{
			Debug.Assert(this._typeInfo.TypeClass == TypeClass.Enum);

			// Disable due to incompleteness 
			if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 2, 0, 4))
				return;

			// The enum signature is found by the type's text, and values are added only when
			// exactly one signature matches.
			ISignature[] findSign = walkInfo.Scope.FindSignature(this._typeInfo.AsString);

			if (findSign != null && findSign.Length == 1)
			{
				ISignature sign = findSign[0];

				if ((object)_typeInfo.BaseType != null)
				{
					_stAdditionalBaseType = _typeInfo.BaseType.ToString();
				}

				// A qualified-only enum passes that attribute on to this item so the generated
				// code respects it.
				if (sign.HasAttribute(CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY))
				{
					AddAttribute(CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY);
				}

				IVariable[] vars = sign.All;
				foreach (IVariable var in vars)
				{
					// The initial value is kept as text, or null when the value has no explicit
					// initializer.
					String stInitVal = ((object)var.Initial != null) ? var.Initial.ToString() : null;
					EnumDeclarationItem enumDclItem = new EnumDeclarationItem(var.OrgName, stInitVal);
					this.AddItem(enumDclItem);
				}
			}
		}

		/// <summary>
		/// Builds the member list of a user-defined type: one path item per member, which is
		/// updated in place when Selection is set, and one type item per member type in gtl.
		/// Base-type handling depends on the compiler version.
		/// </summary>
		private void AddTypeNodesUserdef(WalkCompileContextInfo walkInfo, GeneratedTypeList gtl, Boolean bLookInside)
		{
			Debug.Assert(this._typeInfo.TypeClass == TypeClass.Userdef);

			int iSign = this._typeInfo.SignatureId;
			ISignature sign = walkInfo.Scope[iSign];

			// Only compilers before 3.4.1 keep the textual declaration of the signature.
			if (!CompilerVersions.GE_V34_1)
			{
				this._stDecl = Common.FindTextDeclOfSign(sign);
			}

			IVariable[] vars = sign.All;

			// The scope lookup by base id yields null when there is no base signature, which skips
			// all inheritance handling.
			ISignature signBase = walkInfo.Scope[sign.BaseSignatureId];
			Dictionary<IVariable, object> dctVarsSign = new Dictionary<IVariable, object>();

			if (signBase != null)
			{
				// From 3.4.1 the base type becomes its own descriptor item linked through
				// _stAdditionalBaseType, and only the type's own members are listed. Items marked
				// "OriginalDataSourceType" skip this.
				if (CompilerVersions.GE_V34_1)
				{
					// collect additional base type with TypeDeriver
					if (!sign.HasAttribute("OriginalDataSourceType"))
					{
						TypeDeriver helper = new TypeDeriver(walkInfo);
						_stAdditionalBaseType = helper.DeriveType(signBase);

						string stTypeName = GetTypeVariableName(this._stAdditionalBaseType);
						if (bLookInside || !gtl.Contains(stTypeName))
						{
							SymbolTypeItem item = new SymbolTypeItem();
							item.SetUserdefTypeData(signBase.Id, walkInfo);
							item.AddTypeNodes(walkInfo, gtl, bLookInside);
							AttributesTransferrer.CopyAttributes(item, signBase);
							gtl.AddTypeIfNew(stTypeName, item);
						}
					}
				}
				else
				{
					// let's get the vars of inherited sign
					ArrayList alVars = new ArrayList();
					// Before 3.4.1 base members are appended after the own members and remembered
					// in dctVarsSign, so they get "IgnoreDutGeneration" later. Because own members
					// come first, the duplicate checker keeps a derived property over a base
					// property of the same name and type.
					alVars.AddRange(sign.All);
					alVars.AddRange(signBase.All);
					vars = new IVariable[alVars.Count];
					alVars.CopyTo(vars);
					alVars.Clear();
					//fill Dictionary with base vars of inherited sign
					foreach (IVariable base_var in signBase.All)
					{
						dctVarsSign[base_var] = null;
					}
				}
			}

			// One checker per call, so duplicate detection applies only within this type's member
			// list.
			DuplicatePropertyVariableChecker dupPropertyVarChecker = new DuplicatePropertyVariableChecker();

			// The last member by offset is computed lazily, at most once, and only when some
			// member is skipped.
			bool lastVarDetermined = false;
			IVariable lastVar = null;
			foreach (IVariable var in vars)
			{
				// In selection mode only members that already have a child item are processed.
				if (_bSelection)
				{
					// Needed if only the selection updates the cached symbol table. 
					if ((object)FindVariablePathItem(var.OrgName) == null)
					{
						continue;
					}
				}

				if (!CompilerVersions.GE_V34_1)
				{
					if (dupPropertyVarChecker.Ignore(this, walkInfo, var, vars, ref lastVar, ref lastVarDetermined))
					{
						continue;
					}
				}

				// A skipped member still gets a placeholder item when it is the member with the
				// highest offset, through CheckedIgnoreOfLastVariable.
				if (Utilities.IsVariableToIgnore(var, walkInfo.CompileContext))
				{
					if (!lastVarDetermined)
					{
						lastVar = FindLastVariable(vars);
						lastVarDetermined = true;
					}
					CheckedIgnoreOfLastVariable(walkInfo, var, lastVar);
					continue;
				}

				// Computed with the declaring signature and member, so call-monitored properties
				// receive their "_PROPERTY" based name.
				string stName = GetTypeVariableName(var.CompiledType, sign, var, walkInfo);

				bool bIgnorePropertyVariable = false;
				PropertyInformation pi = GetOptionalPropertyInfo(var, sign);
				Debug.Assert(pi != null);
				// A monitored property is reported to the collector, and is marked
				// "IgnorePropertyVariable" when the collector says a base class already declares
				// it.
				if (pi.IsMonitoredProperty)
				{
					walkInfo.TypesInformationCollector.PropertyFound(var, sign);

					if (walkInfo.TypesInformationCollector.IsPropertyDeclaredInBaseClass(var, sign))
					{
						bIgnorePropertyVariable = true;
					}
				}

				VariablePathItemBase item = null;
				if (!this._bSelection)
				{
					// Constants become items only for base types whose initial value evaluates to
					// a string; other constants get no child item at all.
					if (var.HasFlag(VarFlag.Constant))
					{
						if (Common.IsBaseType(var.CompiledType.Class))
						{
							string stValue = Common.EvaluateConstantExpression(walkInfo, sign.Id, var.Initial);

							if (stValue != null)
							{
								// var.OrgName is used for backward resolving
								item = new ConstantVariablePathItem(walkInfo, sign, var, stValue, var.OrgName, "");
							}
						}
					}
					else
					{
						item = new VolatileVariablePathItem(walkInfo, sign, var, var.OrgName, "", true);
					}
					if (item != null)
					{
						// A "DataSource" attribute on the member overrides the item's access
						// right.
						if (var.HasAttribute("DataSource"))
						{
							item.AccessRight = Common.GetAccessRight(var.GetAttributeValue("DataSource"));
						}

						// Reenable the IgnoreDutGeneration on build time of tree
						if (dctVarsSign.ContainsKey(var))
						{
							item.AddAttribute("IgnoreDutGeneration", string.Empty);
						}

						if (bIgnorePropertyVariable)
						{
							item.AddAttribute("IgnorePropertyVariable");
						}

						this.AddItem(item);
					}
				}
				else
				{
					// Selection mode refreshes offset, monitoring state and base type of an
					// existing volatile item, and adds or removes "IgnorePropertyVariable" to
					// match the current base-class check.
					VolatileVariablePathItem existingItem = this.FindVariablePathItem(var.OrgName) as VolatileVariablePathItem;
					if (existingItem != null)
					{
						item = existingItem;
						existingItem.Offset = var.DataLocation.Offset;
						existingItem.PropertyInfo = pi.MonitoringType;
						existingItem.BaseType = stName;

						if (bIgnorePropertyVariable)
						{
							// Update in case of base class derived property variable
							if (!item.HasAttribute("IgnorePropertyVariable"))
							{
								item.AddAttribute("IgnorePropertyVariable", string.Empty);
							}
						}
						else
						{
							// In the case of a base class derived variable movement
							if (item.HasAttribute("IgnorePropertyVariable"))
							{
								item.RemoveAttribute("IgnorePropertyVariable");
							}
						}
					}
				}

				// The member's type item is built unless gtl already has it and bLookInside is
				// false; call-monitored properties use PropertySymbolTypeItem, which receives the
				// property information.
				if (bLookInside || !gtl.Contains(stName))
				{
					SymbolTypeItem item_t;
					if (pi.MonitoringType == PropertyMonitoringState.PropertyMonitoredByCall)
					{
						item_t = new PropertySymbolTypeItem(pi);
					}
					else
					{
						item_t = new SymbolTypeItem();
					}

					item_t.SetTypeData(var.CompiledType, sign, var, walkInfo);
					AttributesTransferrer.CopyAttributes(item_t, var);
					// Attributes are copied from the member before the recursive AddTypeNodes, so
					// the nested build already sees them.
					item_t.AddTypeNodes(walkInfo, gtl, bLookInside);

					// workaround for missing BaseType property of the data source item
					if (item_t.TypeClass == TypeClass.Array && (object)item is VolatileVariablePathItem)
					{
						((VolatileVariablePathItem) item).BaseType = (item_t.BaseType);
						// For array members the path item's base type and the gtl key are both
						// taken from the array item's own VariableName.
						stName = item_t.BaseType;
					}

					gtl.AddTypeIfNew(stName, item_t);
				}
			}//end foreach

			// MoveToEnd() of last variable does not work, if last member isn't a leaf (bug 24248)
			SymbolTypeItem last = gtl[this.VariableName];
			if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
			{

				if ((this._bSelection && !this._bMovedInArrayList)
					|| ((last != null) && last.Selection && !last._bMovedInArrayList))
				{
					// Move last declared native type to the end of the list. 
					int refCurrentIndex = gtl.IndexOf(this);
					int idxFound = -1;
					if (refCurrentIndex >= 0 && refCurrentIndex < gtl.Count - 1)
					{
						idxFound = refCurrentIndex;
					}
					else
					{
						for (int i = 0; i < gtl.Count - 1; i++)
						{
							if (gtl[i].VariableName == this.VariableName)
							{
								idxFound = i;
								break;
							}
						}
					}
					if (idxFound >= 0)
					{
						SymbolTypeItem last_n = gtl[idxFound];
						if (!last_n._bMovedInArrayList)
						{
							gtl.MoveToEnd(idxFound);
							last_n._bMovedInArrayList = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the getter and setter sub-signatures named "__GET" or "__SET" plus the property
		/// name, compared exactly, and stops once both are found. Only a getter with a data
		/// location makes the property call-monitored. For example a getter at area 2, offset 16
		/// and a setter at offset 20 give ByCall(2, 16, 20).
		/// </summary>
		private static PropertyInformation GetPropertyInformation(ISignature signFb, IVariable varProperty)
		{
			Debug.Assert(signFb != null);
			Debug.Assert(varProperty != null);

			ISignature signGetter = null;
			ISignature signSetter = null;

			string stGetName = string.Format("__GET" + varProperty.Name, "");
			string stSetName = string.Format("__SET" + varProperty.Name, "");

			int iGetOffset = -1;
			int iSetOffset = -1;
			int iArea = -1; // Remark: Area 0 = ImplicitY. This area cannot have a Guid.

			foreach (ISignature sign in signFb.SubSignatures)
			{
				if ((signGetter == null) && (sign.Name == stGetName))
				{
					signGetter = sign;

					if (signSetter != null)
					{
						break;
					}
				}
				if ((signSetter == null) && (sign.Name == stSetName))
				{
					signSetter = sign;

					if (signGetter != null)
					{
						break;
					}
				}
			}
			// Getter signature: __getvariablename(done access to variable by call using initialized parameters)
			if (signGetter != null && signGetter.FPDataLocation != null)
			{
				// Remark: If a property consists of only a getter or only a setter, we can use interface memory for
				// both functions. Why: Getter or setter only exist in interface.
				// In the case, there is a getter and a setter interface is used (if function block does not have an implementation part).
				iArea = signGetter.FPDataLocation.Area;
				// When both exist the setter's area overwrites the getter's; the setter offset
				// stays -1 if there is no setter.
				iGetOffset = signGetter.FPDataLocation.Offset;
			}

			// Setter signature: __setvariablename(write access to variable without extra call using initialized parameters)
			// Setter and getter both exist -> interface area is used to calculated offset.
			// Getter or setter single signature use: If there is a single getter or setter signature block area is used. 

			if (signSetter != null && signSetter.FPDataLocation != null)
			{
				// Remark: If a property consists of only a getter or only a setter, we can use interface memory for
				// both functions. That is as expected.
				iArea = signSetter.FPDataLocation.Area;
				iSetOffset = signSetter.FPDataLocation.Offset;
			}


			// A setter without a getter, or a getter without data location, gives NoProperty.
			if (iArea == -1 || iGetOffset == -1)
			{
				return PropertyInformation.NoProperty;
			}
			else
			{
				return new PropertyInformation(PropertyMonitoringState.PropertyMonitoredByCall, iArea, iGetOffset, iSetOffset);
			}
		}

		/// <summary>
		/// Returns the member with the largest offset in the range from 0 to just below
		/// Int32.MaxValue. Ties keep the first one, and null is returned when none qualifies, e.g.
		/// offsets [0, 8, 8, -1] pick index 1.
		/// </summary>
		private static IVariable FindLastVariable(IVariable[] vars)
		{
			if (vars == null)
			{
				return null;
			}

			// Init with smallest integer value. 
			// also offset may be negative if variable is located on that area.
			int iMaxOffset = int.MinValue;
			int iIndexFirstOffsetlast = -1;

			// Determine variable at last interface offset within current implementation context.
			for (int i = 0; i < vars.Length; i++)
			{
				IDataLocation dL = vars[i].DataLocation;
				// For instance POU_MINITECPROCESSINGERRORS. Missing dataLocation! 
				if (dL != null)
				{
					int iCurOffset = dL.Offset;
					if (iCurOffset >= 0 && iCurOffset < Int32.MaxValue && iCurOffset > iMaxOffset)
					{
						iMaxOffset = iCurOffset;
						iIndexFirstOffsetlast = i;
					}
				}
			}
			if (iIndexFirstOffsetlast < 0)
			{
				return null;
			}

			return vars[iIndexFirstOffsetlast];
		}

		private void CheckedIgnoreOfLastVariable(WalkCompileContextInfo walkInfo, IVariable varCurrent, IVariable varLast)
		{
			// Adds a sized placeholder item only outside selection mode, on compilers from 3.4,
			// and only when the skipped member is the very same object as the last member found.
			if ((!this._bSelection) && ReferenceEquals(varCurrent, varLast) && CompilerVersions.GE_V34)
			{
				this.AddItem(new VolatileVariablePathItem(walkInfo, varCurrent, varCurrent.OrgName, varCurrent.CompiledType.Size(walkInfo.Scope)));
			}
		}

		#region Helper methods

		/// <summary>
		/// Prefixes "T_" and keeps only letters and digits, e.g. "ARRAY [0..9] OF INT" becomes
		/// "T_ARRAY09OFINT". Names that differ only in punctuation therefore give the same key.
		/// </summary>
		public static string GetTypeVariableName(string stTypeName)
		{
			Debug.Assert(stTypeName != null, "stTypeName != null");

			StringBuilder sb = new StringBuilder();
			sb.Append("T" + NAME_SEPARATOR);
			for (int i = 0; i < stTypeName.Length; i++)
			{
				if (Char.IsLetterOrDigit(stTypeName[i]))
				{
					sb.Append(stTypeName[i]);
				}
			}
			return sb.ToString();
		}

		public static string GetTypeVariableName(ISignature signature, WalkCompileContextInfo walkInfo)
		{
			TypeDeriver helper = new TypeDeriver(walkInfo);
			return GetTypeVariableName(helper.DeriveType(signature));
		}

		/// <summary>
		/// From 3.4.1 the name comes from TypeDeriver, before that from the type's ToString. A
		/// call-monitored property replaces it with "_" + library path + "_" + signature name + "_"
		/// + member name + "_PROPERTY" before the mangling.
		/// </summary>
		public static string GetTypeVariableName(ICompiledType type, ISignature optDeclaringSignature, IVariable optVar, WalkCompileContextInfo walkInfo)
		{
			Debug.Assert(type != null);

			string stName;
			if (CompilerVersions.GE_V34_1)
			{
				TypeDeriver helper = new TypeDeriver(walkInfo);
				stName = helper.DeriveType(type);
			}
			else
			{
				stName = type.ToString();
			}

			if (optDeclaringSignature != null)
			{
				// GetOptionalPropertyInfo returns NoProperty for a null member, so optVar.Name is
				// only reached when a member was given.
				if (GetOptionalPropertyInfo(optVar, optDeclaringSignature).MonitoringType == PropertyMonitoringState.PropertyMonitoredByCall)
				{
					string stOwningLibId = optDeclaringSignature.LibraryPath + NAME_SEPARATOR + optDeclaringSignature.Name;
					stName = NAME_SEPARATOR + stOwningLibId + NAME_SEPARATOR + optVar.Name + NAME_SEPARATOR + "PROPERTY";
				}
			}

			return GetTypeVariableName(stName);
		}

		/// <summary>
		/// Decides how a member is monitored. No member, a compiler before 3.4.1 or no property
		/// attribute gives NoProperty. A property without a monitoring attribute, or with an
		/// unrecognized value, gives NotMonitoredProperty. "call" needs a found getter to give
		/// ByCall, and "variable" gives MonitoredByVar.
		/// </summary>
		public static PropertyInformation GetOptionalPropertyInfo(IVariable optVar, ISignature optSignature)
		{
			// call without variable info
			if (optVar == null)
			{
				return PropertyInformation.NoProperty;
			}

			if (CompilerVersions.GE_V34_1 && optVar.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
			{
				if (optVar.HasAttribute(CompileAttributes.ATTRIBUTE_MONITORING))
				{
					string monitoringType = optVar.GetAttributeValue(CompileAttributes.ATTRIBUTE_MONITORING);
					// A "call" property whose getter cannot be found falls through and is reported
					// as NotMonitoredProperty.
					if (monitoringType == CompileAttributes.ATTRIBUTEVALUE_CALL && optSignature != null)
					{
						PropertyInformation pi = GetPropertyInformation(optSignature, optVar);
						if (pi.MonitoringType == PropertyMonitoringState.PropertyMonitoredByCall)
						{
							return pi;
						}
					}
					if (monitoringType == CompileAttributes.ATTRIBUTEVALUE_VARIABLE)
					{
						return PropertyInformation.MonitoredByVar;
					}
				}
				return PropertyInformation.NotMonitoredProperty;
			}

			return PropertyInformation.NoProperty;
		}


		/// <summary>
		/// Only arrays are rebuilt with evaluated bounds; every other class keeps the adapter's
		/// text.
		/// </summary>
		private string CheckArrayConstants(IScope scope, LMMTypeInfo typeInfo)
		{
			Debug.Assert(typeInfo != null, "typeInfo != null");

			if (typeInfo.TypeClass == TypeClass.Array)
			{
				return CheckArrayConstants(scope, typeInfo.GetAsArrayType());
			}

			return typeInfo.AsString;
		}

		/// <summary>
		/// Recurses into the element type, so nested arrays render as "ARRAY [0..3] OF ARRAY [1..2]
		/// OF INT" and multi-dimensional ones as "ARRAY [0..9, 1..5] OF REAL".
		/// </summary>
		private string CheckArrayConstants(IScope scope, IType type)
		{
			if (type.Class == TypeClass.Array)
			{
				IArrayType arrayType = (IArrayType) type;
				IType baseType = arrayType.Base;
				IArrayDimension[] arrayDimensions = arrayType.Dimensions;
				StringBuilder returnString = new StringBuilder();
				returnString.Append("ARRAY [");
				for (int i = 0; i < arrayDimensions.Length; i++)
				{
					bool valid = false;
					int low = arrayDimensions[i].LowerBorderInt(ref valid, scope);
					int high = arrayDimensions[i].UpperBorderInt(ref valid, scope);
					returnString.AppendFormat("{0}..{1}", low, high);
					if (i < arrayDimensions.Length - 1)
						returnString.Append(", ");
				}
				returnString.AppendFormat("] OF {0}", CheckArrayConstants(scope, baseType));
				return returnString.ToString();
			}
			return ((object)type).ToString();

		}

		/// <summary>
		/// Selects the descriptor function block type by compiler version and class; from 3.4.1 a
		/// user-defined type with a recorded base type uses the derived struct descriptor.
		/// </summary>
		protected virtual string GetVariableType()
		{
			if (CompilerVersions.GE_V34_1)
			{
				switch (this._tc)
				{
					case TypeClass.Array:
						return "Data_Server.SymbolicVarsBase.TypeDesc_Array_Remote";
					case TypeClass.Userdef:
						if (string.IsNullOrEmpty(this._stAdditionalBaseType))
						{
							return "Data_Server.SymbolicVarsBase.TypeDesc_Struct_Remote";
						}
						return "Data_Server.SymbolicVarsBase.TypeDesc_Struct_Derived_Remote";
					default:
						return "Data_Server.SymbolicVarsBase.TypeDesc_Simple";
				}
			}
			return GetVariableTypeOld();
		}

		private string GetVariableTypeOld()
		{
			switch (this._tc)
			{
				case TypeClass.Array:
					return "Data_Server.SymbolicVarsBase.TypeDesc_Array";
				case TypeClass.Userdef:
					return "Data_Server.SymbolicVarsBase.TypeDesc_Struct";
				default:
					return "Data_Server.SymbolicVarsBase.TypeDesc_Simple";
			}
		}

		#endregion

		#region ICompilerelevantUpdateable Members

		/// <summary>
		/// Only the size is taken over from the new item; every other field keeps its current
		/// value.
		/// </summary>
		public void Update(IDataSourceItem itemWithNewData)
		{
			SymbolTypeItem other = itemWithNewData as SymbolTypeItem;

			Debug.Assert(other != null, "other != null");

			_size = other._size;
		}


		#endregion

		/// <summary>
		/// Tracks each property member by name plus type text, case-insensitively, e.g. "Speed" +
		/// "INT". The first occurrence is kept; later ones are skipped, but the last member by
		/// offset still gets its placeholder.
		/// </summary>
		private class DuplicatePropertyVariableChecker
		{
			Dictionary<string, object> _dictIgnoreDupilcatePropertyVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			# region "public"

			/// <summary>
			/// Returns true when the member must be skipped. A first-seen property is recorded and
			/// returns false, and non-property members always return false.
			/// </summary>
			internal bool Ignore(SymbolTypeItem stiCaller, WalkCompileContextInfo walkInfo,
				IVariable variable, IVariable[] variables, ref IVariable lastVar, ref bool bLastVarDetermined)
			{
				// This situation may happen if:
				// 1. Property __get was programmed (E.G.: a read internal variable)
				// 2. A virtual access function was declared within base classes
				// 3. Also, a virtual derived access function was declared within derived classes(using OVERLOAD)
				//    to update additional senders and/or receivers
				// In this case the DataSource: Property sysvariable of the base class may be postponed as a 
				//  derived class declares a read property with the same variable name (not signature name).
				if (IsPropertyVar(variable))
				{
					string stPropertyRef = variable.Name + variable.CompiledType.ToString();

					if (_dictIgnoreDupilcatePropertyVars.ContainsKey(stPropertyRef))
					{
						if (!bLastVarDetermined)
						{
							lastVar = SymbolTypeItem.FindLastVariable(variables);
							bLastVarDetermined = true;
						}

						stiCaller.CheckedIgnoreOfLastVariable(walkInfo, variable, lastVar);
						return true;
					}

					_dictIgnoreDupilcatePropertyVars.Add(stPropertyRef, null);
				}

				return false;
			}

			#endregion
		}
		private static bool IsPropertyVar(IVariable var)
		{
			Debug.Assert(var != null);

			if (var.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Linear, case-insensitive search of the children by name that returns the first match or
		/// null; every child is cast to VariablePathItemBase.
		/// </summary>
		private VariablePathItemBase FindVariablePathItem(String stName)
		{
			foreach (IDataSourceItem item in this.GetItems())
			{
				VariablePathItemBase vpi = (VariablePathItemBase)item;
				if (String.Compare(vpi.Name, stName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return vpi;
				}
			}
			return null;
		}
	}
}
