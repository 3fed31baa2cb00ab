/*
 * Supports turning visualization type-node trees into generated code. TypeNodeComparer orders
 * nodes by CRC id, and TypeNodeTypeInformation pairs a node with a library path behind a
 * type-information interface. TypeNodeUtilities walks Parent links upward to find the root or the
 * nearest animation pointer, and to build dotted paths from normalized identifiers.
 * LocalVarTypeNode and its three subclasses present one local variable as a childless, parentless
 * type node; its name and cast text come from the converter context's identifier generator and
 * data types. VisuElementFactory gathers structure entries through AddFactoryMethod, and GetCode
 * later emits a factory class that picks a constructor by comparing lower-cased type names, so
 * entries must be added before GetCode runs.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElem
{
  using System;
	using System.Text;
	using System.Collections;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.VisualObject;

	/// <summary>
	/// Sorts type nodes ascending by CRCIdNumber; a pair in which either object is not an ITypeNode
	/// compares as equal and yields 0.
	/// </summary>
	internal sealed class TypeNodeComparer:IComparer{
		public int Compare(object x, object y) {
			int retVal = 0;
			if(x is ITypeNode && y is ITypeNode) {
				ITypeNode datax = (ITypeNode)x;
				ITypeNode datay = (ITypeNode)y;
				// Explicit comparisons return -1 or 1 directly, so no long difference is narrowed
				// to int; ids 5 and 9 give -1, 9 and 5 give 1, and equal ids give 0.
				if(datax.CRCIdNumber<datay.CRCIdNumber) {
					retVal = -1;
				}
				else if(datax.CRCIdNumber>datay.CRCIdNumber) {
					retVal = 1;
				}
			}
			return retVal;
		}
	}

	/// <summary>
	/// Name and attribute lookups are read from the wrapped node each time, while LibraryPath is
	/// only the string passed at construction and is not taken from the node.
	/// </summary>
	internal sealed class TypeNodeTypeInformation:ITypeInformation2{
		private ITypeNode _typeNode;
		private string _stLibraryPath;

		internal TypeNodeTypeInformation(ITypeNode typeNode,string stLibraryPath) {
			_typeNode = typeNode;
			_stLibraryPath = stLibraryPath;
		}

		public string Name {
			get {return _typeNode.Name;}
		}

		public bool HasAttribute(string stAttribute) {
			return _typeNode.Attributes.HasAttribute(stAttribute);
		}

		public string LibraryPath {
			get {return _stLibraryPath;}
		}
		
	}

	internal abstract class TypeNodeUtilities{
		/// <summary>
		/// Climbs to the topmost ancestor, which is the node itself when it has no parent, and
		/// reports whether that root carries the "MultipleUsage" attribute. The loop reads
		/// typeNode.Parent first, so a null argument throws.
		/// </summary>
		internal static bool BelongsToMultipleUsageNode(ITypeNode typeNode){
			bool retVal = false;
			ITypeNode tnParent = typeNode;
			while(tnParent.Parent != null) {
				tnParent = tnParent.Parent;
			}
			if(tnParent != null) {
				retVal = tnParent.Attributes.HasAttribute("MultipleUsage");
			}
			return retVal;
		}

		/// <summary>
		/// Checks only ancestors, never the node itself, and stops at the first IPointerTypeNode
		/// whose IsPointerToAnimation is true. A pointer that is not an animation pointer leaves
		/// retVal false, so the climb continues; for leaf -&gt; P1 (plain pointer) -&gt; P2
		/// (animation pointer) -&gt; root, the result becomes true at P2.
		/// </summary>
		internal static bool BelongsToAnimationNode(ITypeNode typeNode){
			bool retVal = false;
			ITypeNode tnParent = typeNode;
			while(tnParent != null && tnParent.Parent != null && !retVal) {
				tnParent = tnParent.Parent;
				if(tnParent != null && tnParent is IPointerTypeNode) {
					IPointerTypeNode ptnParent = ((IPointerTypeNode)tnParent);
					retVal = ptnParent.IsPointerToAnimation;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the normalized identifier of the topmost ancestor's name, or of typeNode's own
		/// name when it has no parent.
		/// </summary>
		internal static string GetRootNodeInstanceName(IConverterContext converterContext,ITypeNode typeNode){
			ITypeNode tnParent = typeNode;
			while(tnParent.Parent != null) {
				tnParent = tnParent.Parent;
			}
			return converterContext.IdentifierGenerator.GetNormalizedIdentifier(tnParent.Name,IdentifierType.Generic);
		}

		/// <summary>
		/// Climbs the same way as BelongsToAnimationNode and stops on the first animation-pointer
		/// ancestor. If there is none, the loop ends on the root; if typeNode has no parent, it
		/// stays on typeNode itself.
		/// </summary>
		internal static string GetAnimationParentNodeInstanceName(IConverterContext converterContext,ITypeNode typeNode){
			bool bFoundAnimationNode = false;
			ITypeNode tnParent = typeNode;
			while(tnParent != null && tnParent.Parent != null && !bFoundAnimationNode) {
				tnParent = tnParent.Parent;
				if(tnParent != null && tnParent is IPointerTypeNode) {
					IPointerTypeNode ptnParent = ((IPointerTypeNode)tnParent);
					bFoundAnimationNode = ptnParent.IsPointerToAnimation;
				}
			}
			string stName = converterContext.IdentifierGenerator.GetNormalizedIdentifier(tnParent.Name,IdentifierType.Generic);
			string stQualifiedName = stName;
			// Each further ancestor is prefixed, so the result reads root-first; a found node
			// "Anim" under "Inner" under "Root" yields "Root.Inner.Anim" after normalization.
			for(ITypeNode tnNextParent = tnParent.Parent;tnNextParent != null;tnNextParent = tnNextParent.Parent) {
				stQualifiedName = converterContext.IdentifierGenerator.GetNormalizedIdentifier(tnNextParent.Name,IdentifierType.Generic) + "." + stQualifiedName;
			}
			return stQualifiedName;
		}

		/// <summary>
		/// Builds a root-first dotted path ending with typeNode's normalized name, which is
		/// appended even when empty. Ancestors whose normalized name is null or empty are left out,
		/// so Root -&gt; "" -&gt; Leaf gives "Root.Leaf" rather than "Root..Leaf".
		/// </summary>
		internal static string GetBasicTypeNodePath(IConverterContext converterContext,ITypeNode typeNode) {
			StringBuilder sb = new StringBuilder();
			string stName = converterContext.IdentifierGenerator.GetNormalizedIdentifier(typeNode.Name,IdentifierType.Generic);
			sb.Append(stName);
			for(ITypeNode tnNextParent = typeNode.Parent;tnNextParent != null;tnNextParent = tnNextParent.Parent) {
				stName = converterContext.IdentifierGenerator.GetNormalizedIdentifier(tnNextParent.Name,IdentifierType.Generic);
				if(!string.IsNullOrEmpty(stName)) {
					// When everything gathered so far is empty, no dot is inserted, so an empty
					// leaf name does not leave a trailing dot after the first nonempty ancestor.
					if(sb.Length > 0) {
						sb.Insert(0,'.');
					}
					sb.Insert(0,stName);
				}
			}
			return sb.ToString();
		}

	}

}

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElem.TypeNode
{
  using System;
	using System.Collections;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.VisualObject;

	/// <summary>
	/// Base for type nodes that stand for one local variable instead of a tree position. Parent is
	/// always null and its setter ignores values, there are no children, IdNumber is 0, and
	/// CompletePath equals Name. Subclasses supply the name, the data-type string, the variable
	/// behind Type and the cast expression.
	/// </summary>
	internal abstract class LocalVarTypeNode:ITypeNode{
		protected IConverterContext _converterContext;
		private long _lCrcId;
		private ITypeNodeType _TypeNodeType;
		private TypeNodeAttributes _TypeNodeAttributes;

		internal abstract string GetObjectCast(string stObjectVariable);
		protected abstract IVariable TypeNodeTypeVariable { get;}
		protected abstract string DataType { get;}
		public abstract string Name { get;}

		protected LocalVarTypeNode(IConverterContext converterContext,long lCrcId){
			_converterContext = converterContext;
			_lCrcId = lCrcId;
			_TypeNodeAttributes = new TypeNodeAttributes();
		}
		/// <summary>
		/// Builds the TypeNodeType on first access of Type and caches it, so TypeNodeTypeVariable
		/// and DataType are read only once and later changes to them are not reflected.
		/// </summary>
		private ITypeNodeType GetTypeNodeType() {
			if(_TypeNodeType == null) {
				_TypeNodeType=new TypeNodeType(TypeNodeTypeVariable,DataType);
			}
			return _TypeNodeType;
		}

		#region ITypeNode
		public ITypeNode Parent {
			get {
				return null;
			}
			set {
			}
		}

		public ITypeNode GetChild(int iPos) {
			return null;
		}

		public int ChildCount {
			get {return 0;}
		}

		public void Accept(ITypeNodeVisitor vis) {}

		public ITypeNodeType Type {
			get {
				return GetTypeNodeType();
			}
		}

		public ITypeNodeAttributes Attributes{
			get {
					return _TypeNodeAttributes;
			}
		}

		/// <summary>
		/// String equality between this node's normalized Name and the other node's CompletePath;
		/// tnOther must not be null.
		/// </summary>
		public bool PathEquals(ITypeNode tnOther){
			return Name.Equals(tnOther.CompletePath);
		}
		/// <summary>
		/// Returns the same instance, since the node holds no child structure that would need
		/// copying.
		/// </summary>
		public ITypeNode FlatCopy {
			get {return this;}
		}

		public short IdNumber {
			get {
				return 0;
			}
		}

		public long CRCIdNumber {
			get {
				return _lCrcId;
			}
		}

		public string CompletePath{
			get {return Name;}
		}

		public IEnumerator GetEnumerator(){
			return null;
		}
		#endregion ITypeNode

		/// <summary>
		/// QualifiedName is always the data-type string, while Name prefers the variable's name and
		/// falls back to the data-type string only when no variable was supplied.
		/// </summary>
		private class TypeNodeType:ITypeNodeType{
			private IVariable _variable;
			private string _stDatatype;
			internal TypeNodeType(IVariable variable,string stDatatype) {
				_variable = variable;
				_stDatatype = stDatatype;
			}
			public TypeClass Class {
				get {
					return _variable.Type.Class;
				}
			}

			public string QualifiedName {
				get {return _stDatatype;}
			}

			public string Name {
				get {
					if(_variable == null) {
							return _stDatatype;
					}
					return _variable.Name;
				}
			}
		}

		/// <summary>
		/// Empty attribute set: every lookup reports false and every value is an empty string, so
		/// MultipleUsage checks on these nodes are false.
		/// </summary>
		private class TypeNodeAttributes:ITypeNodeAttributes{
			public bool HasAttribute(string stAttr) {return false;}
			public string GetAttributeValue(string stAttr) {return string.Empty;}
		}
	}

	internal sealed class ElementaryVarTypeNode:LocalVarTypeNode{
		private IVariable _variable;
		private IDataType _datatype;
		private string _stDatatype;
		/// <summary>
		/// Passes 0 as the CRC id, so all elementary nodes compare equal under TypeNodeComparer.
		/// </summary>
		internal ElementaryVarTypeNode(IConverterContext converterContext,IVariable variable,IDataType datatype,string stDatatype):base(converterContext,0) {
			_variable = variable;
			_datatype = datatype;
			_stDatatype = stDatatype;
		}

		/// <summary>
		/// Produces a cast in the generated code, for example "(INT)obj" for a data type whose code
		/// is "INT" and the object variable "obj".
		/// </summary>
		internal override string GetObjectCast(string stObjectVariable) {
			return string.Format("({0}){1}",_datatype.GetCode(_converterContext),stObjectVariable);
		}

		protected override IVariable TypeNodeTypeVariable {
			get {
				return _variable;
			}
		}

		public override string Name {
			get {
				return _converterContext.IdentifierGenerator.GetNormalizedIdentifier(_variable.Name,IdentifierType.Generic);
			}
		}
		protected override string DataType {
			get {
				return _stDatatype;
			}
		}
	}

	internal sealed class PointerVarTypeNode:LocalVarTypeNode{
		private IVar _variable;
		internal PointerVarTypeNode(IConverterContext converterContext,IVar variable,long lCrcId):base(converterContext,lCrcId) {
			_variable = variable;
		}

		/// <summary>
		/// The cast type comes from the wrapped variable's own type code, not from a separately
		/// passed data type as in ElementaryVarTypeNode.
		/// </summary>
		internal override string GetObjectCast(string stObjectVariable) {
			return string.Format("({0}){1}",_variable.Type.GetCode(_converterContext),stObjectVariable);
		}

		protected override IVariable TypeNodeTypeVariable {
			get {
				return _variable.Var;
			}
		}

		protected override string DataType {
			get {
				return _variable.Type.ToString();
			}
		}

		public override string Name {
			get {
				return _converterContext.IdentifierGenerator.GetNormalizedIdentifier(_variable.Name,IdentifierType.Generic);
			}
		}
	}

		/// <summary>
		/// Node for a component of a structure variable; its Name is the "structure.component"
		/// path, and the CRC id is supplied by the caller.
		/// </summary>
		internal sealed class StructureComponentVarTypeNode:LocalVarTypeNode{
		private string _stStructureVariableName;
		private IVariable _variable;
		private IDataType _datatype;

		internal StructureComponentVarTypeNode(IConverterContext converterContext,string stStructureVariableName,IVariable variable,long lCrcId):base(converterContext,lCrcId) {
			_stStructureVariableName = stStructureVariableName;
			_variable = variable;
			// The component's data type is resolved once at construction through the context's
			// factory and reused by every later cast.
			_datatype = converterContext.DataTypeFactory.GetDataType(variable.Type);
		}

		/// <summary>
		/// Appends "[]" when the component has the "ieccodeconversion_array" attribute, so the cast
		/// becomes "(REAL[])obj" instead of "(REAL)obj".
		/// </summary>
		internal override string GetObjectCast(string stObjectVariable) {
			string stArray = string.Empty;
			if(_variable.HasAttribute("ieccodeconversion_array")) {
				stArray = "[]";
			}
			return string.Format("({0}{1}){2}",_datatype.GetCode(_converterContext),stArray,stObjectVariable);
		}

		protected override IVariable TypeNodeTypeVariable {
			get {
				return _variable;
			}
		}

		protected override string DataType {
			get {
				return _variable.Type.ToString();
			}
		}

		public override string Name {
			get {
				IIdentifierGenerator idGen = _converterContext.IdentifierGenerator;
				// The two parts are normalized separately and then joined, so structure "stVar"
				// with component "x" gives "stVar.x" after normalization.
				string stStructureVariableName = idGen.GetNormalizedIdentifier(_stStructureVariableName,IdentifierType.Generic);
				string stVariableName = idGen.GetNormalizedIdentifier(_variable.Name,IdentifierType.Generic);
				return string.Format("{0}.{1}",stStructureVariableName,stVariableName); 
			}
		}
	}
}

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Flags to determine certain aspects of the code generation for visualizations.
	/// This enum is used as long value for portability reasons.
	/// </summary>
	[Flags]
	public enum VisuConversionFlags:long {
		/// <summary>
		/// Each of these three values is a distinct single bit, so they can be combined with
		/// bitwise OR and tested independently.
		/// </summary>
		GenerateVisualElementFactory = 1L<<36,
		GenerateVisualizationInstance = 1L<<37,
		GeneratePaintResult = 1L<<38,
		GenerateAllPublicAccess = 481036339472L
	}

	internal sealed class VisuElementFactory:IAdditionalClass{
		public const string CLASS_NAME = "__VisuElementFactory";
		public const string INTERFACE_NAME = "IGeneratedElementObjectFactory";
		private const string FACTORY_METHOD_NAME = "CreateElement";
		private const string FACTORY_METHOD_PARAMETER = "stTypeName";
		private IConverterContext _converterContext;
		/// <summary>
		/// Kept in insertion order, which sets the order of the generated if/else-if chain; for
		/// duplicate type names only the first added entry can ever match.
		/// </summary>
		private List<VisuElementFactoryEntry> _lstEntries = new List<VisuElementFactoryEntry>();//Dynamic List
		internal VisuElementFactory(IConverterContext converterContext) {
			_converterContext = converterContext;
		}

		/// <summary>
		/// Emits the factory class text. With an IConverterContext2 in extension mode, the class
		/// name gets the extension-name suffix and the base interface is implemented. Otherwise the
		/// interface with "2" appended is used, a hashtable of extension instances is declared, and
		/// extension-access code runs after the case chain; a plain IConverterContext gets neither
		/// addition.
		/// </summary>
		public string GetCode(IConverterContext converterContext) {
			IndentedStringBuilder sb = new IndentedStringBuilder(converterContext.Indent);
			string stClassName = CLASS_NAME;
			IConverterContext2 cc2 = converterContext as IConverterContext2;
			// Must follow the same suffix rule as the ClassName property, or the emitted class
			// would not match the name reported for it.
			if(cc2 != null && cc2.GenerateExtension) {
				stClassName += cc2.ExtensionName;
			}
			sb.Indent();
			string stInterfaceName = INTERFACE_NAME;
			if(cc2 != null && !cc2.GenerateExtension) {
				stInterfaceName += "2";
			}
			sb.AppendLine(string.Format("public class {0} {1} {2}",stClassName,converterContext.TargetLanguageSpecials.Implements,converterContext.Utilities.GetFullyQualified(converterContext,"PELTELOR.ElreVia.VisuGenerated",stInterfaceName)));
		sb.AppendLine("{");
		sb.Indent();
			if(cc2 != null && !cc2.GenerateExtension) {
				sb.AppendLine(((IConverterContext)cc2).TargetLanguageSpecials.HashtableType + " _extensionInstances = null;");
				sb.AppendLine(((ITargetLanguageSpecials2)converterContext.TargetLanguageSpecials).AddExtensionInstance(false,"generatedElementObjectFactory",converterContext.Utilities.GetFullyQualified(converterContext,"PELTELOR.ElreVia.VisuGenerated",INTERFACE_NAME)));
			}
			// The generated method takes the type name as a native string plus the global context
			// parameter, and that same parameter is passed on to each constructor.
			sb.AppendLineFormat("public {0} {1}({2} {3}, {4})"
				,converterContext.Utilities.GetFullyQualified(converterContext,"PELTELOR.ElreVia.VisuGenerated","IVisualElementIEC")
				,FACTORY_METHOD_NAME
				,converterContext.TargetLanguageSpecials.NativeStringType
				,FACTORY_METHOD_PARAMETER
				,converterContext.Utilities.GetGlobalContextParameterDeclaration(converterContext,false)
			);
			sb.AppendLine("{");
			sb.Indent();
				// bFirst makes the first entry open the chain with "if" and the rest continue with
				// "else if"; with no entries, only the extension access, if any, and "return
				// null;" are emitted.
				bool bFirst = true;
				foreach(VisuElementFactoryEntry entry in _lstEntries) {
					CreateElementCase(converterContext,sb,entry,bFirst);
					bFirst = false;
				}
				if(cc2 != null && !cc2.GenerateExtension) {
					sb.AppendLine(((ITargetLanguageSpecials2)converterContext.TargetLanguageSpecials).ExtensionAccess("generatedElementObjectFactory",converterContext.Utilities.GetFullyQualified(converterContext,"PELTELOR.ElreVia.VisuGenerated",INTERFACE_NAME),converterContext.Utilities.GetFullyQualified(converterContext,"PELTELOR.ElreVia.VisuGenerated","IVisualElementIEC"),FACTORY_METHOD_NAME,string.Format("stTypeName, {0}",converterContext.Utilities.GetGlobalContextParameter(converterContext,false))));
				}
				// Reached only when no case matched, because every generated case returns.
				sb.AppendLine("return null;");
			sb.DeIndent();
			sb.AppendLine("}");
		sb.DeIndent();
		sb.AppendLine("}");
		sb.DeIndent();
			return sb.ToString();
		}

		private void CreateElementCase(IConverterContext converterContext,IndentedStringBuilder sb,VisuElementFactoryEntry entry,bool bFirst) {
			string stPrefix = bFirst ? "if" : "else if";
			// Matching ignores case: the stored name is lowered here during generation, and the
			// runtime argument is lowered through the target language's method, so entry "MyElem"
			// and argument "MYELEM" both become "myelem".
			sb.AppendLineFormat("{0} ({1}.{2}().{3}( \"{4}\" ))",stPrefix,FACTORY_METHOD_PARAMETER,converterContext.TargetLanguageSpecials.StringToLowerMethod,converterContext.TargetLanguageSpecials.StringEqualsMethod,entry.TypeName.ToLowerInvariant());
			sb.Indent();
			sb.AppendLineFormat("return new {0}({1});",entry.QualifiedTypeName,converterContext.Utilities.GetGlobalContextParameter(converterContext,false));
			sb.DeIndent();
		}

		internal void AddFactoryMethod(IConverterContext converterContext,IStructureInformation structureInformation) {
			_lstEntries.Add(new VisuElementFactoryEntry(converterContext,structureInformation));
		}

		public string ClassName {
			get {
				string stClassName = CLASS_NAME;
				// Uses the same naming rule as GetCode but with the context stored at
				// construction, so the two agree only when GetCode receives that same context.
				if(_converterContext is IConverterContext2 && ((IConverterContext2)_converterContext).GenerateExtension) {
					stClassName += ((IConverterContext2)_converterContext).ExtensionName;
				}
				return stClassName;
			}
		}

		public string Namespace {
			get {
				return _converterContext.PublicAccessNamespace;
			}
		}

		private class VisuElementFactoryEntry{
			private string _stTypeName;
			private string _stQualifiedType;
			public VisuElementFactoryEntry(IConverterContext converterContext,IStructureInformation structureInformation) {
				// Structure is cast to IDataType, so a structure that is not one throws
				// InvalidCastException. Its generated code is used after "new", while the
				// signature name is what the case chain matches.
				_stQualifiedType = ((IDataType)structureInformation.Structure).GetCode(converterContext);
				_stTypeName = structureInformation.Signature.Name;
			}

			public string QualifiedTypeName {
				get {return _stQualifiedType;}
			}

			public string TypeName {
				get {return _stTypeName;}
			}
		}
	}

}
