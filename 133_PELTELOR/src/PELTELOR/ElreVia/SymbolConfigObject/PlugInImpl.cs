/*
 * Builds a tree of symbol path entries (a root, namespaces, signatures and variables) and turns it
 * into structured-text declarations, initialisation code and an export stream. Parent entries keep
 * their children in an LDictionary stored in Content. On first access to SortedContent they sort
 * the children by case-insensitive name and give each child its position as Index. A child's
 * VariableName uses that Index as a subscript into its father's child array. AddDeclarations must
 * run before AddInitcode, because namespace entries set their ChildVariableName only during
 * declaration. Library version thresholds choose between sorted and unsorted node types, and
 * between address forms for references and properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;


using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Impementation of interface IBootApplicationSettings
    /// </summary>
    class SymbolConfigBootApplicationSettings : IBootApplicationSettings
	{
        /// <summary>
        /// Holds the three boot-application flags given at construction; each property reads and
        /// writes its field directly.
        /// </summary>
        public SymbolConfigBootApplicationSettings(bool bOnDownload, bool bOnOnlineChange, bool bRemind)
		{
			_bOnDownload = bOnDownload;
			_bOnOnlChange = bOnOnlineChange;
			_bRemind = bRemind;			
		}

        public bool CreateBootApplicationOnDownload
		{
			get { return _bOnDownload; }
			set	{ _bOnDownload = value; }
		}

        public bool CreateBootApplicationOnOnlineChange
		{
			get { return _bOnOnlChange; }
			set	{ _bOnOnlChange = value; }
		}

        public bool RemindBootApplicationOnProjectClose
		{
			get { return _bRemind; }
			set	{ _bRemind = value; }
		}

		bool _bOnDownload;
		bool _bOnOnlChange;
		bool _bRemind;
	}

	/// <summary>
	/// Sorting the entrys ascending
	/// </summary>
    class SymbolPathEntryComparer : IComparer, IComparer<SymbolPathEntry>
    {
        /// <summary>
        /// Compares two strings case-insensitively under the invariant culture, character by
        /// character. It returns the character difference at the first mismatch, 1 when B is a
        /// proper prefix of A, -1 when A is a proper prefix of B, and 0 when they are equal. It
        /// also returns 0 when either argument is not a non-null string. For example, "abc" vs
        /// "ABD" gives 'c'-'d' = -1; "ab" vs "abc" gives -1; "abc" vs "ab" gives 1.
        /// </summary>
        int MyCompare(Object a, Object b)
        {
            string stTextA = a as string;
            string stTextB = b as string;
            if (stTextA != null && stTextB != null)
            {
                char[] charTextB = stTextB.ToCharArray();
                int iCounter = 0;
                string stLowerCaseTextA = stTextA.ToLower(CultureInfo.InvariantCulture);
                for (int iIndexA = 0; iIndexA < stLowerCaseTextA.Length; iIndexA++)
                {
                    char charA = stLowerCaseTextA[iIndexA];
                    // Checked before reading B, so a B shorter than A ends the comparison with 1
                    // instead of an index overflow.
                    if (iCounter >= charTextB.Length)			//B ends
                        return 1;
                    else if (charA != Char.ToLower(charTextB[iCounter], 
                        CultureInfo.InvariantCulture))
                        return charA - Char.ToLower(charTextB[iCounter], 
                            CultureInfo.InvariantCulture);
                    iCounter++;
                }
                // Reached only when every character of A matched, so only the lengths decide the
                // result.
                if (iCounter == charTextB.Length)	//A ends B, A===B
                    return 0;
                else								//A ends A, A<B 
                    return -1;
            }
            return 0;
        }
		
		/// <summary>
		/// Comparezion of two Objects (string is allowed too)
		/// </summary>
		/// <param name="x">first comparation object</param>
		/// <param name="y">second comparation object</param>
		/// <returns>0 if equal, -1 if lower and 1 if greater</returns>
        public int Compare(Object x , Object y)
        {
            // A non-SymbolPathEntry argument becomes null here, and the typed overload then throws
            // InvalidOperationException.
            SymbolPathEntry entryA = x as SymbolPathEntry;
            SymbolPathEntry entryB = y as SymbolPathEntry;

            return Compare(entryA, entryB);
        }

        #region IComparer<SymbolPathEntry> Members

        public int Compare(SymbolPathEntry entryX, SymbolPathEntry entryY)
        {
            if (entryX == null || entryY == null)
                throw new InvalidOperationException("Cannot compare objects that are not of type SymbolPathEntry");

            // Orders entries by Name only, so two children with names differing only in case
            // compare as equal and their relative order after sorting is not defined by this
            // comparer.
            return MyCompare(entryX.Name, entryY.Name);
        }

        #endregion
    }

	#region SymbolPathEntry
	/// <summary>
	/// Derived classes represent path entries of upcoming symbol access mechanisms.
	/// </summary>
	[TypeGuid("{C76FD80A-35DE-4a37-9FC3-8EE2E4DEEE29}")]
    public abstract class SymbolPathEntry
    {
		protected SymbolPathEntry() {}

		#region Public
		/// <summary>
		/// Get the variable name according to current entry index and Symbol mechanism
		/// </summary>
		public virtual string VariableName
		{
			// Top-level entries name themselves ChildVariableName + "__". Nested entries are
			// element _iIndex of the father's child array; for example, a father whose
			// ChildVariableName is "P_A" and an index of 2 give "P_A[2]". Index defaults to -1
			// until the father's SortedContent has been built, so the father must be sorted before
			// this name is usable.
			get 
			{
				if (Father == null)
				{
					if (ChildVariableName == null)
						return null;
					else
						return string.Format("{0}{1}", ChildVariableName, NAME_SEPARATOR);
				}
				else
					return string.Format("{0}[{1}]", Father.ChildVariableName, _iIndex);
			}
        }


        public virtual string VariableNameInterface
        {
            get
            {
                // Mirrors VariableName with an "ITF" suffix on the array or variable name; for
                // example, the same father and index 2 give "P_AITF[2]".
                if (Father == null)
                { 
                    if (ChildVariableName == null)
                        return null;
                    else
                        return string.Format("{0}ITF{1}", ChildVariableName, NAME_SEPARATOR);
                }
                else
                    return string.Format("{0}ITF[{1}]", Father.ChildVariableName, _iIndex);
            }
        }

        public virtual string ChildVariableNameInterface
        {
            // Names the interface array that parallels the child array declared under
            // ChildVariableName.
            get { return ChildVariableName + "ITF"; }
        }
		/// <summary>
		/// Generate name that is used as variablename declaration and as part of variablename initialisation.
		/// </summary>
		public virtual string ChildVariableName
		{
			set {}
            // The base setter ignores values and the getter returns the empty string; only
            // namespace entries store an assigned name.
            get { return "";}
		}


        public object Content
        {
            get { return _object; }
            set { _object = value; }
        }

		/// <summary>
		/// Returns the node type needed as attribute in initialisation of symbol mechanism
		/// </summary>
		public virtual string NodeType
		{
			get { return "IecVarAccessLibrary.SymbolicVarsBase.InstancePathBuildingNodeType.StructuredNode"; }
		}

		/// <summary>
		/// Add declarations of global vars (IBaseTreeNode for branches and LeafTreeNode for leafes (only SignaturePathEntry)
		/// </summary>
		/// <param name="sbBranches"></param>
		/// <param name="sbLeafs"></param>
		/// <param name="stPrefix">Name prefix for all created globale variable names (do not delete, used in case of multiple symbol access files!)</param>
        public abstract void AddDeclarations(LStringBuilder sbBranches, LStringBuilder sbLeafs, string stPrefix);

		/// <summary>
		/// Add initialisation code for symbol access mechanism.
		/// </summary>
		/// <param name="sbInit">Stringbuilder to be extended</param>
		/// <param name="scope">Scope to resolve variables</param>
        public abstract void AddInitcode(LStringBuilder sbInit, IScope scope);

        public abstract void Export(SymbolExport export, IScope scope);

        /// <summary>
        /// Sorted list is provided (internal Add function)
        /// </summary>
        public virtual IList<SymbolPathEntry> SortedContent
        {
            get
            {
                // Built once and cached, so later changes to Content are not reflected. The base
                // version wraps a single SymbolPathEntry Content in a one-element list with index
                // 0; any other Content gives an empty list.
                if (_sortedContent == null)
                {
                    _sortedContent = new LList<SymbolPathEntry>();
                    SymbolPathEntry entry = Content as SymbolPathEntry;
                    if (entry != null)
                        _sortedContent.Add(entry);
                    if (entry != null) entry.Index = 0;
                }
                return _sortedContent;
            }
        }

        /// <summary>The access of the entry's symbol (a variable's; others have none).</summary>
        public virtual SymbolAccess Access
        {
            get { return SymbolAccess.None; }
            set { }
        }

        public virtual string Namespace
        {
            get {return _sNamespace;}
            set {_sNamespace = value;}
        }

        public virtual string ModifiedNamespace
        {
            get { return _sModifiedNamespace; }
            set { _sModifiedNamespace = value; }
        }

        public virtual string GlobalNamespace
        {
            get { return _sGlobalNamespace; }
            set { _sGlobalNamespace = value; }
        }

        public string Name
        {
            get { return _stName; }
            set { _stName = value; }
        }

        public string ModifiedName
        {
            get { return _stModifiedName; }
            set { _stModifiedName = value; }
        }

        public SymbolPathEntry Father
		{
			get {return _father;}
			set {_father = value;}
		}

		public int Index
		{
			set {_iIndex = value;}
		}
		#endregion

		#region Internal
		public static readonly string IBASETREENODE						= "IecVarAccessLibrary.SymbolicVarsBase.IBaseTreeNode";
		public static readonly string SORTEDBRANCHTYPE					= "IecVarAccessSortedBranchTreeNode";
        public static readonly string BRANCHTYPE						= "IecVarAccessLibrary.SymbolicVarsBase.BranchTreeNode";
		public static readonly string SORTEDLEAFTYPE					= "IecVarAccessSortedLeafTreeNode";
		public static readonly string LEAFTYPE							= "IecVarAccessLeafTreeNode";
		public static readonly string LEAFTYPEBASE						= "IecVarAccessLibrary.SymbolicVarsBase.LeafTreeNode";
		public static readonly string PROPERTYINFO						= "IecVarAccessLibrary.SymbolicVarsBase.PropertyInfo";

        protected LList<SymbolPathEntry> _sortedContent;
        protected string _stName;
        protected string _stModifiedName;
        protected object _object;
        protected SymbolPathEntry _father;
        protected string _sNamespace;
        protected string _sGlobalNamespace;
        protected string _sModifiedNamespace;

		/// <summary>
		/// -1 marks an entry that has not yet been placed by its father's SortedContent.
		/// </summary>
		protected int _iIndex = -1;

		private static readonly string NAME_PREFIX						= "__";
		private static readonly string NAME_SEPARATOR					= NAME_PREFIX;
		#endregion

    }
	#endregion

	#region ParentPathEntry
	/// <summary>
	/// base class for all path entrys that stores children (as Dictionary) at Content
	/// </summary>
    abstract class ParentPathEntry : SymbolPathEntry
    {
        public override void AddInitcode(LStringBuilder sbInit, IScope scope)
		{
            // Entries with no children emit nothing, and neither do their descendants.
            IList<SymbolPathEntry> entrys = SortedContent;
			if (entrys == null || entrys.Count == 0)
				return;

			// Each node's interface slot is assigned from the node itself. Then the child array
			// address, child count, father link (0 at the top), name and node type are written
			// before the children initialise themselves in sorted order.
			sbInit.AppendFormat("\t{0} := {1};\n", VariableNameInterface, VariableName);
            sbInit.AppendFormat("\t{0}._pChildren := ADR({1});\n", VariableName, ChildVariableNameInterface);
            sbInit.AppendFormat("\t{0}._iChildCount := {1};\n", VariableName, SortedContent.Count);
            if (Father != null)
            {
                sbInit.AppendFormat("\t{0}._Father := {1};\n", VariableName, Father.VariableName);
            }
            else
            {
                sbInit.AppendFormat("\t{0}._Father := 0;\n", VariableName);
            }
			sbInit.AppendFormat("\t{0}._pstName := ADR('{1}');\n", VariableName, Name);				
			sbInit.AppendFormat("\t{0}._type := {1};\n", VariableName, NodeType);			

			for (int i = 0; i < entrys.Count; i++)
			{
				SymbolPathEntry entry = entrys[i];
				// SYMCFG-31 - the pass should handle variables that wasn't found in the excellent scope.
				// For example, AnyPointer and property variables in passive properties.
				try
				{
					// Each child's failure is rethrown unless its text contains the localized
					// NoPopertyAttributes message; only that case is skipped, and the remaining
					// children still get their code.
					entry.AddInitcode(sbInit, scope);
				}
				catch (Exception ex)
				{
					// No exception to handle 
					if (!ex.ToString().Contains(string.Format(Strings.GetString("SymbolConfig.Error.NoPopertyAttributes"))))
						throw ex;
				}
			}
		}

        public override void Export(SymbolExport export, IScope scope)
        {
            IList<SymbolPathEntry> entrys = SortedContent;
            if (entrys == null || entrys.Count == 0)
                return;

            // Only the topmost entry opens and closes the node list, so a whole subtree lands in
            // one list.
            if (_father == null)
                export.OpenNodeList();

            // Children are exported, and the node is closed, only when the export accepts this
            // node; a rejected node drops its whole subtree.
            if (export.AddNode(this, scope))
            {
                for (int i = 0; i < entrys.Count; i++)
                {
                    SymbolPathEntry entry = entrys[i];
                    entry.Export(export, scope);
                }

                export.CloseNode();
            }

            if (_father == null)
                export.CloseNodeList();
        }

		/// <summary>
		/// Sorted list is provided (internal Add function)
		/// </summary>
        public override IList<SymbolPathEntry> SortedContent
		{
			get
			{
				if (_sortedContent == null)
				{
					// Content must be an LDictionary<string, SymbolPathEntry> here; the cast fails
					// for any other type. The sorted position of each child becomes its Index and
					// so its array subscript in generated names.
					_sortedContent = new LList<SymbolPathEntry>(((LDictionary<string, SymbolPathEntry>)Content).Values);
                    SymbolPathEntryComparer clComparer = new SymbolPathEntryComparer();
					_sortedContent.Sort(clComparer);
					for (int i = 0; i < _sortedContent.Count; i++)
					{
						SymbolPathEntry entry = _sortedContent[i];
						entry.Index = i;
					}
				}
				return _sortedContent;
			}
		}
    }
	#endregion

	#region NamespacePathEntry
	class NamespacePathEntry : ParentPathEntry
    {
		public NamespacePathEntry()
		{
			_libVersion = new Version("3.2.2.0");
			_bApplication = false;
		}

		public NamespacePathEntry(Version libVersion)
		{
			_libVersion = libVersion;
			if (_libVersion == null)
				_libVersion = new Version("3.2.2.0");
			_bApplication = false;
		}

		public NamespacePathEntry(Version libVersion, bool bApplication)
		{
			_libVersion = libVersion;
			if (_libVersion == null)
				_libVersion = new Version("3.2.2.0");
			_bApplication = bApplication;
		}

		public override string ChildVariableName
		{
			get{ return _stChildVariableName; }
			set{ _stChildVariableName = value; }
		}

		public bool IsApplication
		{
			get {return _bApplication;}
		}

		/// <summary>
		/// Sets ChildVariableName to stPrefix plus ModifiedName when one exists, otherwise plus
		/// Name. A top-level entry also declares its own node and interface variables. The child
		/// array and interface array are then declared with bounds 0..Count-1; for example, three
		/// children give ARRAY[0..2]. Finally each child declares its own variables.
		/// </summary>
		public override void AddDeclarations(LStringBuilder sbBranches, LStringBuilder sbLeafs, string stPrefix)
		{
            IList<SymbolPathEntry> entrys = SortedContent;
			if (entrys == null || entrys.Count == 0)
				return;

            // This assignment is what later gives VariableName and AddInitcode their names, so
            // declarations must precede initialisation.
            if (_stModifiedName != null)
                ChildVariableName = stPrefix + ModifiedName;
            else
                ChildVariableName = stPrefix + Name;

			if (Father == null)
			{
				if (_libVersion < s_version3220)
					sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, BRANCHTYPE);
				else
					sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, SORTEDBRANCHTYPE);
				sbBranches.AppendFormat("\t{0} : {1};\n", VariableNameInterface, IBASETREENODE);
			}
			string stTest = sbBranches.ToString();
			// A plain text search of the branch declarations so far keeps an array name that is
			// reached more than once from being declared twice.
			if (!stTest.Contains(ChildVariableName + " :"))
			{
				if (_libVersion < s_version3220)
					sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, BRANCHTYPE);
				else
					sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, SORTEDBRANCHTYPE);
				sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableNameInterface, entrys.Count - 1, IBASETREENODE);
			}

				
			for (int i = 0; i < entrys.Count; i++)
			{
				SymbolPathEntry entry = entrys[i];
                entry.AddDeclarations(sbBranches, sbLeafs, stPrefix);
			}
		}

		protected string _stChildVariableName;
		protected Version _libVersion;
		protected bool _bApplication;

		protected static Version s_version3220 = new Version("3.2.2.0");
		protected static Version s_version33220 = new Version("3.3.2.20");
		protected static Version s_version3400 = new Version("3.4.0.0");
    }
	#endregion

	#region RootEntry
	class RootEntry : NamespacePathEntry
	{
		public RootEntry(Version libVersion)
		{
			_libVersion = libVersion;
			if (_libVersion == null)
				_libVersion = new Version("3.2.2.0");
			_bApplication = false;
		}
        /// <summary>
        /// Unlike NamespacePathEntry, it always declares its own node and arrays without checking
        /// Father. It also calls AddDeclarations on each grandchild after the child, so repeated
        /// calls rely on the children's text checks to avoid duplicate arrays.
        /// </summary>
        public override void AddDeclarations(LStringBuilder sbBranches, LStringBuilder sbLeafs, string stPrefix)
		{
			IList<SymbolPathEntry> entrys = SortedContent;
			if (entrys == null || entrys.Count == 0)
				return;

            if (_stModifiedName != null)
                ChildVariableName = stPrefix + ModifiedName;
            else
                ChildVariableName = stPrefix + Name;

			if (_libVersion < s_version3220)
				sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, BRANCHTYPE);
			else
				sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, SORTEDBRANCHTYPE);
			sbBranches.AppendFormat("\t{0} : {1};\n", VariableNameInterface, IBASETREENODE);
			if (_libVersion < s_version3220)
				sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, BRANCHTYPE);
			else
				sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, SORTEDBRANCHTYPE);
			sbBranches.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableNameInterface, entrys.Count - 1, IBASETREENODE);

			for (int i = 0; i < entrys.Count; i++)
			{
				SymbolPathEntry entry = entrys[i];
				entry.AddDeclarations(sbBranches, sbLeafs, stPrefix);
				foreach (SymbolPathEntry entry2 in entry.SortedContent)
					entry2.AddDeclarations(sbBranches, sbLeafs, stPrefix);
			}
		}

		/// <summary>
		/// The root itself is never added as a node; only its children are exported, inside one
		/// node list.
		/// </summary>
		public override void Export(SymbolExport export, IScope scope)
		{
            IList<SymbolPathEntry> entrys = SortedContent;
			if (entrys == null || entrys.Count == 0)
				return;

			if (_father == null)
				export.OpenNodeList();

			for (int i = 0; i < entrys.Count; i++)
			{
				SymbolPathEntry entry = entrys[i];
				entry.Export(export, scope);
			}

			if (_father == null)
                export.CloseNodeList();
		}
	}
	#endregion

	#region SignaturePathEntry
	class SignaturePathEntry : ParentPathEntry
    {
		public SignaturePathEntry(Version libVersion)
		{
			_libVersion = libVersion;
			if (_libVersion == null)
				_libVersion = new Version("3.2.2.0");
		}

		/// <summary>
		/// Built from the entry's own names, so stPrefix is not applied and assigned values are
		/// ignored. The result is "__", then the namespace with dots turned into underscores
		/// followed by "__" if a namespace is set, then ModifiedName or else Name; for example,
		/// namespace "A.B" and name "S" give "__A_B__S".
		/// </summary>
		public override string ChildVariableName
		{
			get 
			{
				if (ModifiedName != null)
					return NAME_PREFIX + (Namespace != null && Namespace != string.Empty ? (Namespace.Replace('.', '_') + NAME_PREFIX) : "") + ModifiedName;
				else
					return NAME_PREFIX + (Namespace != null && Namespace != string.Empty ? (Namespace.Replace('.', '_') + NAME_PREFIX) : "") + Name; 
			}
			set{} 
		}

        /// <summary>
        /// Reads the child count straight from the Content dictionary rather than SortedContent. It
        /// writes leaf arrays to sbLeafs and never recurses into the children.
        /// </summary>
        public override void AddDeclarations(LStringBuilder sbBranches, LStringBuilder sbLeafs, string stPrefix)
		{
			LDictionary<string, SymbolPathEntry> entrys = Content as LDictionary<string, SymbolPathEntry>;
			if (entrys == null || entrys.Count == 0)
				return;

			if (Father == null)
			{
				if (_libVersion < s_version3220)
					sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, BRANCHTYPE);
				else
					sbBranches.AppendFormat("\t{0} : {1};\n", VariableName, SORTEDBRANCHTYPE);

				sbBranches.AppendFormat("\t{0} : {1};\n", VariableNameInterface, IBASETREENODE);
			}
			string stTest = sbLeafs.ToString();
			// The duplicate check searches the leaf declarations, since that is where this entry's
			// arrays go.
			if (!stTest.Contains(ChildVariableName + " :"))
			{
				if (_libVersion < s_version3220)
					sbLeafs.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, LEAFTYPE);
				else
					sbLeafs.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableName, entrys.Count - 1, SORTEDLEAFTYPE);
				sbLeafs.AppendFormat("\t{0} : ARRAY[0..{1}] OF {2};\n", ChildVariableNameInterface, entrys.Count - 1, IBASETREENODE);
			}
		}

		protected Version _libVersion;
		private static readonly string NAME_PREFIX						= "__";
		private static Version s_version3220 = new Version("3.2.2.0");
    }
	#endregion

	#region VariablePathEntry
	class VariablePathEntry : SymbolPathEntry
    {
		public VariablePathEntry(Version libVersion)
		{
			_libVersion = libVersion;
			if (_libVersion == null)
				_libVersion = new Version("3.2.2.0");
		}

		public override string ChildVariableName
		{
			// A variable's child name is simply its Name, and assigned values are ignored.
			get{ return Name; }
			set{}
		}

		public override SymbolAccess Access
		{
			get {return _sa;}
			set {_sa = value;}
		}

		public override string NodeType
		{
			get 
			{
				IVariable var = Content as IVariable;
				// Content must be an IVariable; its compiled type decides the node type through
				// GetNodeType.
				return GetNodeType(var.CompiledType);
			}
		}

        /// <summary>
        /// Variables declare nothing; their storage lies in the father's leaf array.
        /// </summary>
        public override void AddDeclarations(LStringBuilder sbBranches, LStringBuilder sbLeafs, string stPrefix)
		{
		}

        /// <summary>
        /// Father must be set, since its VariableName and Name are used unconditionally. Emits the
        /// interface slot, father link, name, type descriptor and address, then the access rights
        /// written as a number.
        /// </summary>
        public override void AddInitcode(LStringBuilder sbInit, IScope scope)
		{
			IVariable variable = Content as IVariable;
			bool isProperty = SymbolConfigObject.IsPropertyVariable(variable);

			sbInit.AppendFormat("\t{0} := {1};\n", VariableNameInterface, VariableName);
			sbInit.AppendFormat("\t{0}._Father := {1};\n", VariableName, Father.VariableName);			
			sbInit.AppendFormat("\t{0}._pstName := ADR('{1}');\n", VariableName, Name);
			string stVarName = "__Symbols." + SymbolTypeNode.GetVariableName(variable.CompiledType, variable, scope);
			sbInit.AppendFormat("\t{0}._ITypeDesc := {1};\n", VariableName, stVarName);

			// The value path starts from OrgName. It is prefixed with the entry's own namespace if
			// that is set, or else with the father's non-empty namespace. Otherwise each
			// ancestor's Name is prepended until the top entry or an application namespace is
			// reached. For example, for x under B under A under an application entry, the path is
			// "A.B.x"; neither the application entry nor the top entry is ever prepended.
			LStringBuilder sbValueName = new LStringBuilder(variable.OrgName);
            SymbolPathEntry father = Father;
            if (Namespace != null)
                sbValueName.Insert(0, Namespace + ".");
            else if (father.Namespace != null && father.Namespace != "")
            {
                sbValueName.Insert(0, father.Namespace + ".");
            }
            else
            {
                while (father != null && father.Father != null)
                {
                    NamespacePathEntry np = father as NamespacePathEntry;
                    if (np != null && np.IsApplication)
                        break;

                    sbValueName.Insert(0, father.Name + ".");
                    father = father.Father;
                }
            }

			if (_libVersion >= s_version35350 && variable.Type.Class == TypeClass.T_REFERENCE)
			{
				sbInit.AppendFormat("\t{0}._pAddress := __REFADR({1});\n", VariableName, sbValueName.ToString());
			}
			else if (isProperty)
			{
				if (_libVersion >= s_version33020)
				{
					string stPropertyInfoName;
					// An empty father name means the property sits directly in a namespace, so the
					// namespace takes its place in the property-info name.
					if (Father.Name.ToString() == "")
						stPropertyInfoName = GetTypeName(variable) + NAME_SEPARATOR + Namespace + NAME_SEPARATOR + variable.Name + NAME_SEPARATOR + "PROPERTYINFO";
					else
						stPropertyInfoName = GetTypeName(variable) + NAME_SEPARATOR + Father.Name.ToString() + NAME_SEPARATOR + variable.Name + NAME_SEPARATOR + "PROPERTYINFO";

					sbInit.AppendFormat("\t{0}._pAddress := ADR({1});\n", VariableName, stPropertyInfoName);
					// The getter and setter pointers are each wrapped in a compile-time defined()
					// check, so a property missing either accessor still compiles.
					sbInit.AppendFormat("\t{{IF defined(variable:{0})}}\n", Father.Name.ToString() + ".__get" + variable.OrgName);
					sbInit.AppendFormat("\t\t{0}.ppfGet := ADR({1}.__get{2});\n", stPropertyInfoName, Father.Name.ToString(), variable.OrgName);
					sbInit.AppendLine("\t{END_IF}");
					sbInit.AppendFormat("\t{{IF defined(variable:{0})}}\n", Father.Name.ToString() + ".__set" + variable.OrgName);
					sbInit.AppendFormat("\t\t{0}.ppfSet := ADR({1}.__set{2});\n", stPropertyInfoName, Father.Name.ToString(), variable.OrgName);
					sbInit.AppendLine("\t{END_IF}");
				}
				else
				{
                    string stError = string.Format(Strings.GetString("SymbolConfig.Error.PropertyNotSupported"), Father.Name.ToString() + "." + variable.OrgName);
					AppendError(sbInit, stError);
				}
			}
			else
			{
				sbInit.AppendFormat("\t{0}._pAddress := ADR({1});\n", VariableName, sbValueName.ToString());
			}
			sbInit.AppendFormat("\t{0}._accessRights := {1:d};\n", VariableName, _sa);
		}

		private void AppendError(LStringBuilder sb, string stErrorText)
		{
			// SYMCFG-20 - The following line instructs the compiler to show the error.
			sb.AppendLine(string.Format("{{error '{0}' show_compile}}", stErrorText));
		}

		public override void Export(SymbolExport export, IScope scope)
		{
			// A variable is a leaf: it is closed as soon as the export accepts it.
			if (export.AddNode(this, scope))
                export.CloseNode();
		}
		
		#region internal
		/// <summary>
		/// Arrays, structures and pointers get their own node types; every other type class is
		/// treated as a value node.
		/// </summary>
		public static string GetNodeType(ICompiledType type)
		{
			switch (type.Class)
			{
			case TypeClass.T_ARRAY:		
			{
				return ("IecVarAccessLibrary.SymbolicVarsBase.InstancePathBuildingNodeType.ArrayNode");
			}
			case TypeClass.T_STRUCT:	
			{
				return ("IecVarAccessLibrary.SymbolicVarsBase.InstancePathBuildingNodeType.StructuredNode");
			}
			case TypeClass.T_POINTER:
			{
				return ("IecVarAccessLibrary.SymbolicVarsBase.InstancePathBuildingNodeType.PointerNode");
			}
			default:
			{
				return ("IecVarAccessLibrary.SymbolicVarsBase.InstancePathBuildingNodeType.ValueNode");
			}
			}
		}

		static private string GetTypeName(IVariable variable)
		{
			// Each character that is not a letter or digit is replaced, in all its occurrences, by
			// "_"; for example, a type text of "POINTER TO INT" becomes "T_POINTER_TO_INT".
			// Property variables get "_PROPERTY" appended.
			string stName = "T" + NAME_SEPARATOR + variable.Type.ToString();
			for (int i = 0; i < stName.Length; i++)
			{
				if (!Char.IsLetterOrDigit(stName[i]))
					stName = stName.Replace(stName[i].ToString(), NAME_SEPARATOR);
			}

			if (SymbolConfigObject.IsPropertyVariable(variable))
				stName += NAME_SEPARATOR + "PROPERTY";
			return stName;
		}

		protected Version _libVersion;
		/// <summary>
		/// Variables default to read-write access until Access is assigned.
		/// </summary>
		private SymbolAccess _sa = SymbolAccess.ReadWrite;

		/// <summary>
		/// This class separates name parts with a single underscore, unlike the double underscore
		/// used by the base and signature entries.
		/// </summary>
		private static readonly string NAME_SEPARATOR					= "_";

        private static Version s_version33020 = new Version("3.3.0.20");
        private static Version s_version33120 = new Version("3.3.1.20");
        private static Version s_version35350 = new Version("3.5.3.50");
		#endregion
    }
	#endregion
}
