/*
 * Builds a tree of path items that turns a hierarchy of namespaces, signatures and their children
 * into generated declarations and initialisation statements, in an older text form and a newer
 * expression-model form. ParentPathItem.SortedContent sorts a node's children, leaves out constant
 * items and gives each remaining child its Index, and every generated name uses that index. A
 * namespace's declarations set its ChildVariableName before its children are visited, because the
 * children's names extend it. Init code then fills each node's name, type, child array, child
 * count and father link, and recurses into the children. EnumDeclarationItem is a separate data
 * item that only holds an initial value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;


using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// ABC for a path to a tree item</summary>
    [TypeGuid("{5DEB9146-652F-432a-81DA-01AB02720883}")]
    [StorageVersion("3.3.0.0")]
    public abstract class SymbolPathItem : DataSourceItemBase
    {
    	/// <summary>
    	/// Parameterless constructor; it sets the base name fields to empty strings, not null.
    	/// </summary>
    	public SymbolPathItem()
    	{
    		_stName = string.Empty;
    		_stQualifiedName = string.Empty;
    	}
    	
    	public SymbolPathItem(string stName, string stQualifiedName, Guid objectGuid) : base(stName, stQualifiedName, objectGuid)
    	{
    	}
    	
		/// <summary>
		/// Name of the arrays that hold this item's children; VariableName and the declaration code
		/// build the children's names from it.
		/// </summary>
		public abstract string ChildVariableName
		{
			get;
			set;
		}

		/// <summary>
		/// Write-only, and only ParentPathItem.SortedContent sets it, so a child's position is
		/// stale until its parent's SortedContent has been read again.
		/// </summary>
		public int Index
		{
			set
			{
				_iIndex = value;
			}
		}
		
		/// <summary>
		/// A root is its own variable, ChildVariableName plus "__", or null when no name has been
		/// set yet; any other item is an element of its parent's child array. With root "Dev", the
		/// root is "Dev__" and its child at index 2 is "Dev[2]".
		/// </summary>
		public virtual string VariableName
		{
			get
			{
			    if (Parent == null)
			    {
			        if (ChildVariableName == null)
			            return null;
			        return string.Format("{0}{1}", ChildVariableName, "__");
			    }
			    // Uses the parent's ChildVariableName, so the parent must be a SymbolPathItem and
			    // must already have its name set.
			    return string.Format("{0}[{1}]", ((SymbolPathItem)Parent).ChildVariableName, _iIndex);
			}
		}

		[Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
		public abstract void AddInitcode(StringBuilder sbInit);

		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public abstract void AddDeclarations(StringBuilder sbBranches, StringBuilder sbLeafs, string stPrefix);

		/// <summary> 
		/// Variable name for the expression model.
		/// </summary>
		internal virtual IExpression VariableNameExpr(LanguageModelHelper lmHelp)
		{
            // An empty suffix gives the node variable itself; VariableNameInterfaceExpr passes
            // "ITF" for the matching interface variable.
            return VariableNameExprHelp(string.Empty, lmHelp);
		}

		/// <summary>
		/// Same scheme as VariableName with "ITF" inserted, giving "DevITF__" for a root and
		/// "DevITF[2]" for a child.
		/// </summary>
		public virtual string VariableNameInterface
		{
			get
			{
                if (Parent == null)
			    {
			        if (ChildVariableName == null)
			            return null;
				    return string.Format("{0}ITF{1}", ChildVariableName, "__");
			    }
				return string.Format("{0}ITF[{1}]", ((SymbolPathItem)Parent).ChildVariableName, _iIndex);
			}
		}
		
		/// <summary> 
		/// Like VariableName, but return the variable creating an ITF element.
		/// </summary>
		internal virtual IExpression VariableNameInterfaceExpr(LanguageModelHelper lmHelp)
		{
            return VariableNameExprHelp("ITF", lmHelp);
		}

        /// <summary>
        /// Expression-model counterpart of VariableName and VariableNameInterface, so generated
        /// names must stay in step with those properties.
        /// </summary>
        private IExpression VariableNameExprHelp(string suffix, LanguageModelHelper lmHelp)
        {
            Debug.Assert(suffix != null, "suffix != null");
            Debug.Assert(lmHelp != null, "lmHelp != null");
		    if (Parent == null)
		    {
                Debug.Assert(ChildVariableName != null, "ChildVariableName != null");
		        return lmHelp.CreateVarExpr(string.Format("{0}{1}{2}", ChildVariableName, suffix, "__"));
		    }
		    SymbolPathItem parent = Parent as SymbolPathItem;
            Debug.Assert(parent != null, "parent != null");
            Debug.Assert(parent.ChildVariableName != null, "parent.ChildVariableName != null");
            // The element is selected by _iIndex, so this gives a valid access only after the
            // parent's SortedContent has assigned the index.
            return lmHelp.CreateLiteralArrayAccess(parent.ChildVariableName + suffix, _iIndex);
        }
        
        /// <summary>
        /// Interface counterpart of the child array, declared next to it with the same bounds.
        /// </summary>
        public virtual string ChildVariableNameInterface
        {
        	get
        	{
        		return (ChildVariableName + "ITF");
        	}
        }

        /// <summary>
        /// Text form of the node type; NodeTypeExpr builds the same path as a component access.
        /// </summary>
        public virtual string NodeType
        {
        	get
        	{
        		return "Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.StructuredNode";
        	}
        }

        /// <summary>
        /// -1 until the parent's SortedContent assigns a real position.
        /// </summary>
        protected int _iIndex = -1;


		internal virtual IExpression NodeTypeExpr(LanguageModelHelper lmHelp)
		{
            Debug.Assert(lmHelp != null, "lmHelp != null");
		    return lmHelp.CreateCompoAccess("Data_Server", "SymbolicVarsBase", new string[] { "Collections", "InstancePathBuildingNodeType", "StructuredNode" });
		}
        
        /// <summary>
        /// The base version returns _items unsorted and with constants still included;
        /// ParentPathItem overrides it.
        /// </summary>
        public virtual IList SortedContent
        {
        	get
        	{
        		return _items;
        	}
        }

		internal abstract void FillDeclarations(List<Variable> result, string prefix);

		internal abstract void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp);
    }
    
	/// <summary>
	/// ABC for parent path items in a tree.
	/// </summary>
	[TypeGuid("{5104D6FF-E1B5-4aae-A41B-76F4BC7484BF}")]
	[StorageVersion("3.3.0.0")]
	public abstract class ParentPathItem : SymbolPathItem
	{
		public ParentPathItem()
		{
		}
		
		public ParentPathItem(string stName, string stQualifiedName, Guid objectGuid) : base(stName, stQualifiedName, objectGuid)
		{
		}
		
		 [Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
		public override void AddInitcode(StringBuilder sbInit)
		{
			// Sets the interface variable to the node, then the node's name and type; a node with
			// no children stops after these three lines.
			sbInit.AppendFormat("{0} := {1};\n", VariableNameInterface, VariableName);	//fill basic members for tree representation
			sbInit.AppendFormat("{0}._pstName := ADR('{1}');\n", VariableName, Name);
			sbInit.AppendFormat("{0}._type := {1};\n", VariableName, NodeType);
			  
			IList childs = SortedContent;
			if(childs == null || childs.Count == 0)
				return;
			// The child count and the array reference both come from the filtered list, so
			// constant items get no slot.
			sbInit.AppendFormat("{0}._pChildren := ADR({1});\n", VariableName, ChildVariableNameInterface);
			sbInit.AppendFormat("{0}._iChildCount := {1};\n", VariableName, SortedContent.Count);	//fill childs for tree representation
			// The root's father is written as 0; any other node points at its parent's node
			// variable.
			if (Parent != null)
				sbInit.AppendFormat("{0}._Father := {1};\n", VariableName, ((SymbolPathItem)Parent).VariableName);
			else
				sbInit.AppendFormat("{0}._Father := 0;\n", VariableName);

			for (int i = 0; i < childs.Count; ++i)
			{
				SymbolPathItem item = childs[i] as SymbolPathItem;
				
				item.AddInitcode(sbInit);
			}
		}
		
		/// <summary>
		/// Emits the same statements as AddInitcode in the same order, but as expression-model
		/// statements appended to result.
		/// </summary>
		internal override void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
            Debug.Assert(result != null, "result != null");
		    Debug.Assert(lmHelp != null, "lmHelp != null");
		    IExpression var = VariableNameExpr(lmHelp);
            result.AddStatement(lmHelp.Builder.CreateAssignmentStatement(null, VariableNameInterfaceExpr(lmHelp), var));
		    result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_pstName", lmHelp.CreateAdrExpression(lmHelp.LIT(Name))));
            result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_type", NodeTypeExpr(lmHelp)));
            IList childs = SortedContent;
		    // A leaf-less node gets only its name, type and interface assignment, just like the
		    // text version.
		    if (childs == null || childs.Count == 0)
		        return;
            result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_pChildren", lmHelp.CreateAdrExpression(lmHelp.CreateVarExpr(ChildVariableNameInterface))));
            result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_iChildCount", lmHelp.LIT(childs.Count)));
		    if (Parent != null)
                result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_Father", ((SymbolPathItem)Parent).VariableNameExpr(lmHelp)));
			else
                result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(var), "_Father", lmHelp.LIT(0)));
			// Depth first: a node's statements always come before those of its children.
			for (int i = 0; i < childs.Count; ++i)
			{
				SymbolPathItem item = childs[i] as SymbolPathItem;
                item.FillInitCode(result, lmHelp);
			}
		}
		
		/// <summary>
		/// Sorts _items in place, then returns a list without ConstantVariablePathItem entries and
		/// numbers each returned item from 0. Returns null when _items is null.
		/// </summary>
		public override IList SortedContent
		{
			get
			{
        		if (_items != null)
        		{
					// The sort reorders _items itself, so the stored order changes each time this
					// is read.
					SymbolPathEntryComparer comparer = new SymbolPathEntryComparer();
					_items.Sort(comparer);
					//make new array without constant variables. Wo must not delete them from original array.
					IList itemsWithoutConstants = _items;
   					// Walks backward so that RemoveAt does not shift items not yet checked. Sorted
   					// [A, K, B] with K constant: B stays, K is removed from a copy, giving [A, B].
   					for (int i = itemsWithoutConstants.Count - 1; i >= 0 ; --i)
   					{
						if (itemsWithoutConstants[i] is ConstantVariablePathItem)
						{
							if (ReferenceEquals(itemsWithoutConstants, _items))
							{
								itemsWithoutConstants = new ArrayList(_items);
							}
							itemsWithoutConstants.RemoveAt(i);
						}
   					}
					// Indexes follow the filtered order, so in [A, B] A gets 0 and B gets 1 even
					// though B was at position 2 in _items.
					for (int i = 0; i < itemsWithoutConstants.Count; ++i)
					{
						SymbolPathItem item = itemsWithoutConstants[i] as SymbolPathItem;
						item.Index = i;
					}

					// With no constants this is _items itself, not a copy.
					return itemsWithoutConstants;
        		}
        		else
        			return _items;
			}
		}
	}
	
	/// <summary>
	/// Implementation of path items that are namespaces of a larger namespace hierarchy.
	/// Can be device instances, Applications, etc.
	/// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{F2958269-D797-4515-872D-B0A46964F90B}")]
    [DebuggerDisplay("NamespacePathItem: {Name}")]
	internal class NamespacePathItem : ParentPathItem
	{
		/// <summary>
		/// Stored name of the child arrays; the declaration methods set it and init code reads it.
		/// </summary>
		protected string _stChildVariableName;

		public override IDataSourceItem Duplicate()
		{
			NamespacePathItem item = new NamespacePathItem();
			DuplicateBase(item);
			return item;
		}

		
		/// <summary>
		/// Only this constructor sets _icon, but the Icon override below does not read it.
		/// </summary>
		public NamespacePathItem()
		{
			_icon = DeviceProviderSourceNode.DEVICE_SOURCE_ICON;
		}

		public NamespacePathItem(string stName, string stQualifiedName, Guid objectGuid) : base(stName, stQualifiedName, objectGuid)
		{
		}

        /// <summary>
        /// A namespace with a parent shows the application icon; a root shows the device icon.
        /// </summary>
        public override System.Drawing.Icon Icon
        {
            get
            {
                if (Parent != null)
                {
                    return ApplicationProviderSourceNode.APPLICATION_SOURCE_ICON;
                }
                return DeviceProviderSourceNode.DEVICE_SOURCE_ICON;
            }
        }

		public override string ChildVariableName
		{
			get
			{
				return _stChildVariableName;
			}
			set
			{
				_stChildVariableName = value;
			}
		}

		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public override void AddDeclarations(StringBuilder sbBranches, StringBuilder sbLeafs, string stPrefix)
		{
			// Sorting first assigns child indexes, which the names built below depend on.
			IList childs = SortedContent;
			
			if(childs == null || childs.Count == 0)
				return;
			
			// The root uses the prefix and its name; every other array extends the parent's array
			// name by "_" and its index. With root "Dev" and child "App" at index 0, the arrays are
			// "Dev" and "Dev_0".
			ChildVariableName = Parent != null ? ((SymbolPathItem)Parent).ChildVariableName + "_" + _iIndex : stPrefix + Name;
			
			// Bounds run from 0 to count minus 1, so three children give ARRAY[0..2].
			sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, SortedContent.Count-1, "Data_Server.SymbolicVarsBase.BranchTreeNode");
			sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableNameInterface, SortedContent.Count-1, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode");
			// Children that have a parent build their names from this node's ChildVariableName, so
			// only the root actually uses the prefix.
			stPrefix += "_";
			for (int i = 0; i < childs.Count; ++i)
			{
				SymbolPathItem item = childs[i] as SymbolPathItem;
				if(item != null)
					item.AddDeclarations(sbBranches, sbLeafs, stPrefix);
			}
			// Only the root declares its own node and interface variables; every other node is an
			// element of its parent's arrays.
			if (Parent == null)
			{
				sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, "Data_Server.SymbolicVarsBase.BranchTreeNode");
				sbBranches.AppendFormat("\t{0} : {1};\n", VariableNameInterface, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode");
			}
		}
		
		/// <summary>
		/// Expression-model version of AddDeclarations with the same naming and order: the name is
		/// set, the arrays are added, the children are visited, and then the root's own variables
		/// are added.
		/// </summary>
		internal override void FillDeclarations(List<Variable> result, string prefix)
		{
            Debug.Assert(result != null, "result != null");
		    Debug.Assert(prefix != null, "prefix != null");
            IList childs = SortedContent;
		    if (childs == null || childs.Count == 0)
		        return;
		    // Must run before the children are visited, because their names and the root's
		    // VariableName are read from it; a node without children never has it set.
		    ChildVariableName = Parent != null ? ((SymbolPathItem)Parent).ChildVariableName + "_" + _iIndex : prefix + Name;
		    // Both arrays are static and have the same bounds, one element per filtered child.
		    result.Add(new Variable(ChildVariableName, string.Format("ARRAY[0..{0}] OF {1}", SortedContent.Count - 1, "Data_Server.SymbolicVarsBase.BranchTreeNode"), VarFlag.Static));
            result.Add(new Variable(ChildVariableNameInterface, string.Format("ARRAY[0..{0}] OF {1}", SortedContent.Count - 1, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode"), VarFlag.Static));
		    prefix = prefix + '_';
		    for (int i = 0; i < childs.Count; ++i)
		    {
		        SymbolPathItem item = childs[i] as SymbolPathItem;
		        if (item != null)
		            item.FillDeclarations(result, prefix);
		    }
		    // A root without children returns early above, so it declares neither array nor node.
		    if (Parent == null)
		    {
                result.Add(new Variable(VariableName, "Data_Server.SymbolicVarsBase.BranchTreeNode", VarFlag.Static));
                result.Add(new Variable(VariableNameInterface, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode", VarFlag.Static));
		    }
		}

		
		public override string HtmlDocumentation
		{
			get
			{
				return null;
			}
		}

		
		public override string Type
		{
			get
			{
				return null;
			}
		}
	}
	
	/// <summary>
	/// Path item for signatures.
	/// </summary>
	[TypeGuid("{B91FB4E4-CE35-4b47-B54F-C41AB48A49FB}")]
	[StorageVersion("3.3.0.0")]
    [DebuggerDisplay("SignaturePathItem: {Name}")]
	internal class SignaturePathItem : ParentPathItem
	{
	    /// <summary>
	    /// Used when no icon can be found for the signature's object.
	    /// </summary>
	    private static readonly System.Drawing.Icon DEFAULT_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(SignatureDataSourceItem), "PELTELOR.ElreVia.DataSourceObject.Resources.VarSmall.ico");
	    /// <summary>
	    /// The array name is "__" plus the parent's array name, "_" and Name, e.g. "__Dev_0_Main".
	    /// The prefix passed from the parent is not used.
	    /// </summary>
	    private static readonly string NAME_PREFIX = "__";

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Type")]
        [DefaultDuplication(DuplicationMethod.ByValue)]
        private string _stType;

		/// <summary>
		/// _stType is copied here; the other fields are copied by DuplicateBase.
		/// </summary>
		public override IDataSourceItem Duplicate()
		{
			SignaturePathItem item = new SignaturePathItem();
			item._stType = _stType;
			DuplicateBase(item);
			return item;
		}
		
		public SignaturePathItem()
		{
		}
		
		/// <summary>
		/// Throws ArgumentNullException for a null signature. The icon is looked up only for a
		/// non-empty object GUID, and DEFAULT_ICON is used if none is found.
		/// </summary>
		public SignaturePathItem(ISignature signature, string stName, string stQualifiedName, Guid objectGuid) : base(stName, stQualifiedName, objectGuid)
		{
			if (signature == null)
				throw new ArgumentNullException("signature");
			_stType = Common.GetPOUTypeString(signature);
			if (objectGuid != Guid.Empty)
				_icon = Common.GetIcon(Utilities.FindProjectHandleFromLibraryPath(signature.LibraryPath), objectGuid);
			if (_icon == null)
				_icon = DEFAULT_ICON;
			AttributesTransferrer.CopyAttributes(this, signature);
		}
		
		public SignaturePathItem(string stName, string stQualifiedName, Guid objectGuid, string stType, System.Drawing.Icon icon) : base(stName, stQualifiedName, objectGuid)
		{
			_stType = stType;
			_icon = icon;
		}
		
		
		/// <summary>
		/// Computed on every read and the setter ignores values, so the declaration code cannot
		/// rename a signature's arrays.
		/// </summary>
		public override string ChildVariableName
		{
			get
			{
				return NAME_PREFIX + (Parent == null ? Name : ((SymbolPathItem)Parent).ChildVariableName + "_" + Name);
			}
			set
			{
			}
		}


		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public override void AddDeclarations(StringBuilder sbBranches, StringBuilder sbLeafs, string stPrefix)
		{
			IList childs = SortedContent;
			
			if(childs == null || childs.Count == 0)
				return;
			
			// Signature children are declared into the leaf builder with leaf node elements; this
			// method does not visit the children.
			sbLeafs.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, SortedContent.Count-1, "DataItemLeafTreeNode");
			sbLeafs.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableNameInterface, SortedContent.Count-1, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode");
		}
		/// <summary>
		/// Declares only the two child arrays; the prefix is not used and there is no recursion.
		/// </summary>
		internal override void FillDeclarations(List<Variable> result, string prefix)
		{
		    IList childs = SortedContent;
		    if (childs == null || childs.Count == 0)
		        return;
            result.Add(new Variable(ChildVariableName, string.Format("ARRAY[0..{0}] OF {1}", SortedContent.Count - 1 , "DataItemLeafTreeNode"), VarFlag.Static));
            result.Add(new Variable(ChildVariableNameInterface, string.Format("ARRAY[0..{0}] OF {1}", SortedContent.Count - 1, "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode"), VarFlag.Static));
		}
		
		public override string HtmlDocumentation
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
				sb.Append("<HTML>");
				sb.Append("<BODY FONT=\"Tahoma\">");
				sb.Append(QualifiedName);
				sb.Append("</BODY>");
				sb.Append("</HTML>");
				return sb.ToString();
			}
		}
		
		/// <summary>
		/// Looks the icon up lazily in the primary project and stores the result, falling back to
		/// DEFAULT_ICON, so later reads return the stored icon.
		/// </summary>
		public override System.Drawing.Icon Icon
		{
			get
			{
				if(_icon == null && _guid != Guid.Empty && SystemInstances.Engine.Projects.PrimaryProject != null)
					_icon = Common.GetIcon(SystemInstances.Engine.Projects.PrimaryProject.Handle, _guid);
				if(_icon == null)
					_icon = DEFAULT_ICON;
				return _icon;
			}
		}
		public override string Type
		{
			get
			{
				return _stType;
			}
		}

	}
	
	[TypeGuid("{CF5CD22E-1133-4219-8BD3-7CE6DB3F7491}")]
	[StorageVersion("3.3.0.0")]
    [DebuggerDisplay("EnumDeclarationItem: {Name}")]	
	internal class EnumDeclarationItem : DataSourceItemBase
	{
		[DefaultDuplication(DuplicationMethod.ByReference)]
		[DefaultSerialization("Initial")]
		[StorageVersion("3.4.1.0")]
		private string _stInitial;

		public EnumDeclarationItem()
		{
		}

		/// <summary>
		/// The name is also used as the qualified name, and the object GUID is empty.
		/// </summary>
		public EnumDeclarationItem(string stName, string stInitial) : base(stName, stName, Guid.Empty)
		{
			_stInitial = stInitial;
		}

		
		public override IDataSourceItem Duplicate()
		{
			EnumDeclarationItem item = new EnumDeclarationItem();
			item._stInitial = _stInitial;
			DuplicateBase(item);
			return item;			
		}


		public override string HtmlDocumentation
		{
			get
			{
				return string.Empty;
			}
		}
		public override string Type
		{
			get
			{
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The initial value given at construction and copied by Duplicate.
		/// </summary>
		public string InitialValue
		{
			get
			{
				return  _stInitial;
			}
		}	
	}
}
