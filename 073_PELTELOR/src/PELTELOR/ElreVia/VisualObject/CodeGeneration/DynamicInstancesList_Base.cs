/*
 * Collects the global variables that generated visualization code needs and gives each one a name.
 * Callers register pointer nodes, dynamic array nodes, referenced visualizations, text strings,
 * elements with complex initialization and nested elements. Each is stored in its own table, and
 * each table asks this object, as its IUniqueNameProvider, for a name when it creates a new entry.
 * Lookup methods later map a registered node or element back to its variable name, or return null.
 * GetDeclarations then gathers every table's variables, all with vartype GVL, in a fixed order and
 * adds the no-copy attribute to most of them on newer compilers.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TaskConfigUtilities;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    #region Visualization Element statics

    /// <summary>
    /// Every nested table receives this instance as its name provider, so every generated variable
    /// name comes from the UniqueName property below.
    /// </summary>
    internal abstract class DynamicInstancesList_Base : IUniqueNameProvider
    {
        /// <summary>
        /// encapsulation of the create declarations routines
        /// add types for pointers here
        /// </summary>
        protected readonly TypeEntryTable _typeEntries;
        
        /// <summary>
        /// Holds one array variable per registered dynamic array node, keyed by node identity.
        /// </summary>
        private readonly DynamicNodeEntryTable _dynamicNodes;
        private readonly VisualizationNodeEntryTable _visualizationNodes;
        /// <summary>
        /// Deduplicates text constants, so nodes with the same text can share one string variable.
        /// </summary>
        private readonly StringInstanceEntryTable _stringInstances;
        private readonly ComplexElemInitInstanceEntryTable _complexInitInstances;
        /// <summary>
        /// Built in the constructor, with the concrete class chosen by compiler version, and
        /// exposed through MultipleUsages.
        /// </summary>
        private readonly MultipleUsageInstances_Base _multipleusages;
        /// <summary>
        /// Copied from the global visual options once at construction, so a later change of that
        /// option does not affect declarations made by this instance.
        /// </summary>
        private readonly bool _bGenerateUnicodeStrings;
        private readonly NestedElementsTable _nestedElements;

        /// <summary>
        /// Read by UniqueName each time a name is requested; it supplies the identifier generator
        /// and the visual object whose name prefixes the generated names.
        /// </summary>
        protected readonly CodeGenContext _context;

        /// <summary>
        /// Creates a new instance based on the specified code generation context and the combination of visualization element usages with initialization code
        /// </summary>
        /// <param name="cgContext">The context of the current code generation process</param>
        /// <param name="complexElementInit">An instance of the service that provides combinations of visualization element usages with initialization code</param>
        internal DynamicInstancesList_Base(CodeGenContext cgContext, ComplexElementInitialization_Base complexElementInit)
        {
            // Checked first because the table setup below reads OptionalTypesMap, ObjectFactory
            // and Identifiers from the context.
            if(cgContext == null)
            {
                throw new ArgumentNullException("cgContext");
            }

            // The tables built here only store this provider, and they request names later, when
            // entries are added; so _context, which UniqueName needs, can safely be assigned last.
            _typeEntries = new TypeEntryTable(this);
            _dynamicNodes = new DynamicNodeEntryTable(this, cgContext.OptionalTypesMap);
            _visualizationNodes = new VisualizationNodeEntryTable(this);
            
            // Compilers older than V3.2 get the multiple-usage implementation from the Obsolete
            // namespace, and all newer ones get the one created by the context's object factory.
            if(CompilerVersions.LT_V32)
            {
                _multipleusages = new Obsolete.MultipleUsageInstancesBefore3200(this);
            }
            else
            {
                _multipleusages = cgContext.ObjectFactory.CreateMultipleUsageInstances(this);
            }
            
            _stringInstances = new StringInstanceEntryTable(this);
            _complexInitInstances = new ComplexElemInitInstanceEntryTable(this, complexElementInit);
            _nestedElements = new NestedElementsTable(this, cgContext.Identifiers, cgContext.ObjectFactory);
            // Snapshot of the global setting; string entries without a forced type use it when
            // they are declared.
            _bGenerateUnicodeStrings = VisualOptionsWatcher.Singleton.UseUnicodeStrings;
            _context = cgContext;
        }

        /// <summary>
        /// Registers a pointer node under the shared variable for its type string; the returned
        /// entry records the array slot this node occupies within that variable.
        /// </summary>
        public void AddDynamicInstance(IPointerTypeNode node, string type)
        {
            // Goes through the pointer table's indexer setter, which appends a new entry and, in
            // debug builds, asserts that the node was not registered before.
            _pointerNodes[node] = _typeEntries.GetPointerNodeEntry(type);
        }

        /// <summary>
        /// Throws ArgumentException if the same node is registered twice; the table also may write
        /// an effective count back into typeNodeTree.
        /// </summary>
        public void AddDynamicInstanceArray(IDynamicArrayNode node, ITypeNodeTree typeNodeTree)
        {
            _dynamicNodes.AddNewEntry(node, typeNodeTree);
        }

        /// <summary>
        /// Each visualization node may be registered only once; a second call throws
        /// ArgumentException.
        /// </summary>
        public void AddVisualizationNodeInstance(IVisualizationNode node, VisualElemIndexOrID elementIndexOrID)
        {
            _visualizationNodes.AddNewEntry(node, elementIndexOrID);
        }

        /// <summary>
        /// Null btn or stVal makes the table throw ArgumentNullException, and identical texts may
        /// be merged into one variable.
        /// </summary>
        public void AddTextstringInstance(IBasicTypeNode btn, string stVal, VisualElemIndexOrID elemIndexOrID)
        {
            _stringInstances.AddInstance(btn, stVal, elemIndexOrID);
        }

        /// <summary>
        /// If the complex-initialization service supplies no function block name for elem, nothing
        /// is recorded, and GetComplexInitInstance then returns null for it.
        /// </summary>
        public void AddComplexInitInstance(IVisualElem elem)
        {
            _complexInitInstances.AddEntry(elem);
        }

        /// <summary>
        /// Both arguments are required, and a description tree without a ChildElementsList node
        /// makes the nested table throw ArgumentException.
        /// </summary>
        public void AddNestedElement(IVisualElem5 nestedElem, IVisualElem[] childElems)
        {
            // childElems is checked before nestedElem, so when both are null the exception names
            // childElems.
            if(childElems == null)
            {
                throw new ArgumentNullException("childElems");
            }
            if(nestedElem == null)
            {
                throw new ArgumentNullException("nestedElem");
            }
            _nestedElements.AddNestedElement(nestedElem, childElems);
        }

        /// <summary>
        /// Yields the info objects in registration order; each holds the generated names of one
        /// nested element.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<NestedElementChildInfo> NestedElements
        {
            get { return _nestedElements.NestedElementsInfo; }
        }

        public MultipleUsageInstances_Base MultipleUsages
        {
            get { return _multipleusages; }
        }

        public bool UnicodeStrings
        {
            get { return _bGenerateUnicodeStrings; }
        }

        /// <summary>
        /// Returns the array variable name for a registered dynamic array node, or null for a null
        /// or unregistered node.
        /// </summary>
        public string GetInstance(IDynamicArrayNode node)
        {
            if(node == null)
            {
                return null;
            }
            // The table indexer returns null for unknown nodes instead of throwing, which is what
            // lets this method fall through to null.
            DynamicNodeEntry entry = _dynamicNodes[node];
            if(entry != null)
            {
                return entry.name;
            }
            return null;
        }

        /// <summary>
        /// Returns the instance variable name of a referenced visualization, not the node's own
        /// name.
        /// </summary>
        public string GetInstance(IVisualizationNode node)
        {
            if(node == null)
            {
                return null;
            }
            VisualizationNodeEntry entry = _visualizationNodes[node];
            if(entry != null)
            {
                return entry.instancename;
            }
            return null;
        }

        /// <summary>
        /// Several nodes with equal text may return the same variable name, because the string
        /// table merges duplicates.
        /// </summary>
        public string GetStringInstance(IBasicTypeNode btn)
        {
            if(btn == null)
            {
                return null;
            }
            return _stringInstances[btn];
        }

        /// <summary>
        /// Lets callers skip generating complex-initialization code when no element produced an
        /// entry.
        /// </summary>
        public bool HasComplexInitInstances()
        {
            return _complexInitInstances.HasEntries;
        }

        /// <summary>
        /// No null check here: the table reads elem.Identification, so elem must not be null.
        /// </summary>
        public string GetComplexInitInstance(IVisualElem elem)
        {
            ComplexElemInitInstanceEntry entry = _complexInitInstances[elem];
            if(entry != null)
            {
                return entry.variable;
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call; the order is type entries, dynamic arrays, visualization
        /// instances, multiple usages, strings, complex-init instances, then nested-element arrays.
        /// </summary>
        public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
        {
            System.Collections.Generic.List<VarInfo> vars = new System.Collections.Generic.List<VarInfo>();
            // The tables yield their variables lazily, so AddRange is the point where their
            // iterators actually run.
            vars.AddRange(AddNoCopyAttribute(_typeEntries.GetDeclarations()));
            vars.AddRange(AddNoCopyAttribute(_dynamicNodes.GetDeclarations()));
            // Visualization instances are the only group passed through without the no-copy step;
            // string entries add their own no_copy attribute.
            vars.AddRange(_visualizationNodes.GetDeclarations());
            vars.AddRange(AddNoCopyAttribute(_multipleusages.GetDeclarations()));
            // Passes the unicode snapshot taken at construction; entries with a forced string type
            // ignore it.
            vars.AddRange(_stringInstances.GetDeclarations(_bGenerateUnicodeStrings));
            vars.AddRange(AddNoCopyAttribute(_complexInitInstances.GetDeclarations()));
            vars.AddRange(AddNoCopyAttribute(_nestedElements.GetDeclarations()));
            return vars;
        }

        /// <summary>
        /// From compiler V3.4.4 on, adds the no-copy attribute to every VarInfo in place and
        /// returns a materialized list; on older compilers the sequence is returned untouched and
        /// stays lazy.
        /// </summary>
        private System.Collections.Generic.IEnumerable<VarInfo> AddNoCopyAttribute(System.Collections.Generic.IEnumerable<VarInfo> varInfos)
        {
            if(CompilerVersions.GE_V34_4)
            {
                System.Collections.Generic.List<VarInfo> vars = new System.Collections.Generic.List<VarInfo>();
                foreach(VarInfo vi in varInfos)
                {
                    // Mutates the VarInfo object itself, so the attribute is also visible to any
                    // other holder of the same object.
                    vi.AddAttribute(CompileAttributes.ATTRIBUTE_NO_COPY);
                    vars.Add(vi);
                }
                return vars;
            }
            return varInfos;
        }

        /// <summary>
        /// Read once by each table whenever it creates a new entry, so every table entry gets its
        /// name from this single generator call.
        /// </summary>
        public string UniqueName
        {
            get
            {
                // The visual object's meta-object name and the fixed base "GEN_Instance" are
                // passed to the generator, which returns the final variable name.
                return _context.IdentifierGenerator.GetUniqueVariableName(_context.VisualObject.MetaObject.Name, "GEN_Instance");
            }
        }

        #region PointerNodeTable

        /// <summary>
        /// This class implements one pointer entry
        /// </summary>
        protected class PointerNodeEntry
        {
            /// <summary>
            /// Slot of this pointer inside its type's array variable; the first pointer of a type
            /// keeps the default 0.
            /// </summary>
            public int index;
            public string type = string.Empty;
        }

        /// <summary>
        /// This class implements one node table 
        /// </summary>
        protected class PointerNodeTable
        {
            /// <summary>
            /// Entries are kept in a list, and the dictionary maps each node to its list position,
            /// so an entry is found by node without a scan.
            /// </summary>
            LList<PointerNodeEntry> _entries = new LList<PointerNodeEntry>();
            LDictionary<IPointerTypeNode, int> _dictEntries = new LDictionary<IPointerTypeNode, int>();

            ///<summary>
            /// Array operator for node table lookups
            ///</summary>
            public PointerNodeEntry this[IPointerTypeNode node]
            {
                get
                {
                    // An unknown node yields null rather than an exception.
                    if (!_dictEntries.ContainsKey(node))
                    {
                        return null;
                    }
                    int nEntry = _dictEntries[node];
                    System.Diagnostics.Debug.Assert(nEntry < _entries.Count);
                    return _entries[nEntry];
                }
                set
                {
                    // Only a debug assertion guards against duplicates; in a release build a
                    // second set appends another entry and repoints the node to it.
                    System.Diagnostics.Debug.Assert(!_dictEntries.ContainsKey(node));
                    _entries.Add(value);
                    // The new entry is the last one in the list, so its index is Count - 1.
                    _dictEntries[node] = _entries.Count - 1;
                }
            }
        }

        /// <summary>
        /// Initialized by a field initializer, so it exists before the constructor body runs and
        /// AddDynamicInstance can use it at any time.
        /// </summary>
        protected readonly PointerNodeTable _pointerNodes = new PointerNodeTable();

        #endregion // PointerNodeTable

        #region TypeEntryTable

        /// <summary>
        /// One variable per distinct pointer type; count starts at 1 because an entry is created
        /// only for its first pointer.
        /// </summary>
        protected class TypeEntry
        {
            public int count = 1;
            public string name = string.Empty;
            public string type = string.Empty;
        }

        /// <summary>
        /// Groups pointer nodes by type string, so all pointers of one type share one variable.
        /// </summary>
        protected class TypeEntryTable
        {
            private IUniqueNameProvider _namesProv;

            LList<TypeEntry> _entries = new LList<TypeEntry>();
            LDictionary<string, int> _dictEntries = new LDictionary<string, int>();

            public TypeEntryTable(IUniqueNameProvider nameprov)
            {
                _namesProv = nameprov;
            }

            /// <summary>
            /// Lookup by exact type string; returns null if the type has not been seen.
            /// </summary>
            public TypeEntry this[string type]
            {
                get
                {
                    if (!_dictEntries.ContainsKey(type))
                    {
                        return null;
                    }
                    int nEntry = _dictEntries[type];
                    System.Diagnostics.Debug.Assert(_entries.Count > nEntry);
                    return _entries[nEntry];
                }
            }

            /// <summary>
            /// Builds the per-node slot for a pointer of the given type, and creates or grows the
            /// shared type entry as a side effect.
            /// </summary>
            public PointerNodeEntry GetPointerNodeEntry(string type)
            {
                PointerNodeEntry nodeEntry = new PointerNodeEntry();
                nodeEntry.type = type;

                // For three pointers of type T: the first creates an entry with count 1 and slot
                // 0, the second raises count to 2 and gets slot 1, and the third raises it to 3
                // and gets slot 2.
                TypeEntry entry = this[type];
                if (entry != null)
                {
                    entry.count++;
                    nodeEntry.index = entry.count - 1;
                }
                else
                {
                    // Only the first pointer of a type requests a name, so all later pointers of
                    // that type reuse it.
                    entry = new TypeEntry();
                    entry.name = _namesProv.UniqueName;
                    entry.type = type;

                    _entries.Add(entry);
                    _dictEntries[type] = _entries.Count - 1;
                }

                return nodeEntry;
            }
  
            /// <summary>
            /// Yields one GVL declaration per distinct type, in the order the types were first
            /// seen.
            /// </summary>
            public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
            {
                foreach (TypeEntry te in _entries)
                {
                    VarInfo vi = VarInfo.Create();

                    // A single pointer is declared as a plain variable of its type; for count 3
                    // the type becomes "ARRAY [0..2] OF T", so slots 0 to 2 are valid.
                    if (te.count > 1)
                    {
                        vi.type = string.Format(@"ARRAY [0..{0}] OF {1}", te.count - 1, te.type);
                    }
                    else
                    {
                        vi.type = te.type;
                    }
                    vi.name = te.name;
                    vi.vartype = Operator.GVL;

                    yield return vi;
                }
            }
        }

        #endregion // TypeEntryTable

        #region DynamicNodeEntryTable

        /// <summary>
        /// count is the node's child count at registration, and it sets the array upper bound in
        /// the declaration.
        /// </summary>
        private class DynamicNodeEntry
        {
            public int count;
            public string type = string.Empty;
            public string name = string.Empty;
        }

        /// <summary>
        /// One array variable per dynamic array node; registration also counts enabled children and
        /// writes that count back into the type tree.
        /// </summary>
        private class DynamicNodeEntryTable
        {
            private IUniqueNameProvider _namesProv;
            private ILocalCodegenTypesMap _optTypesMap;
            private LList<DynamicNodeEntry> _entries = new LList<DynamicNodeEntry>();
            private LDictionary<IDynamicArrayNode, int> _dictEntries = new LDictionary<IDynamicArrayNode, int>();

            public DynamicNodeEntryTable(IUniqueNameProvider nameprov, ILocalCodegenTypesMap optTypesMap)
            {
                _namesProv = nameprov;
                _optTypesMap = optTypesMap;
            }

            /// <summary>
            /// Refuses duplicates: the debug assertion breaks in debug builds and the
            /// ArgumentException stops release builds.
            /// </summary>
            public void AddNewEntry(IDynamicArrayNode node, ITypeNodeTree typeNodeTree)
            {
                System.Diagnostics.Debug.Assert(!_dictEntries.ContainsKey(node), "Hardcoded Breakpoint");
                if(_dictEntries.ContainsKey(node))
                {
                    throw new ArgumentException("node");
                }

                DynamicNodeEntry entry = new DynamicNodeEntry();
                // The full child count sizes the declared array even when some children are
                // disabled; the enabled count only goes to the write-back below.
                entry.count = node.ChildCount;

                #region CountEnabledChilds

                // State for the scan below: enabledElements counts children found enabled, and
                // bEnabledChildConfig records whether any child carried a BOOL configuration at
                // all.
                int enabledElements = 0;
                ITypeNode typeCh = null;
                IStructuredTypeNode typeNodeSt = null;
                IBasicTypeNode enableNodeBt = null;

                bool bEnabledChildConfig = false;
                bool bEnabledValFound = false;
                int iPos = 0;
                bool bEnableVal = false;
                // Declared outside the loop, so a child without ConfigurationDefault keeps the
                // default read for an earlier child, or false if none had one.
                bool bEnableValDefault = false;

                // Only structured children whose ConfigurationType attribute is exactly "BOOL"
                // take part; all other children are ignored by the count.
                for (int i = 0; i < node.ChildCount; i++)
                {
                    typeCh = ((ITypeNode)node).GetChild(i);

                    if (typeCh != null && typeCh is IStructuredTypeNode)
                    {
                        if (typeCh.Attributes.HasAttribute("ConfigurationType"))
                        {
                            if (typeCh.Attributes.GetAttributeValue("ConfigurationType") == "BOOL")
                            {
                                if (typeCh.Attributes.HasAttribute("ConfigurationDefault"))
                                {
                                    // Compared case-insensitively, so "TRUE" and "True" both count
                                    // as true, and any other text counts as false.
                                    bEnableValDefault = typeCh.Attributes.GetAttributeValue("ConfigurationDefault").ToLowerInvariant() == "true" ? true : false;
                                }
                                
                                // Set as soon as one BOOL-configured child exists, even if its
                                // enable value is false, so the write-back below still runs with a
                                // count of 0.
                                bEnabledChildConfig = true;
                                typeNodeSt = (IStructuredTypeNode)typeCh;
                                bEnabledValFound = false;
                                iPos = 0;
                                
                                // Finds the first basic child marked AssignDest; the index
                                // advances only while nothing is found, so the loop stops at that
                                // child.
                                while (!bEnabledValFound && iPos < typeNodeSt.ChildCount)
                                {
                                    typeCh = typeNodeSt.GetChild(iPos);
                                    if (typeCh != null && typeCh is IBasicTypeNode)
                                    {
                                        if (typeCh.Attributes.HasAttribute("AssignDest"))
                                        {
                                            bEnabledValFound = true;
                                            enableNodeBt = (IBasicTypeNode)typeCh;
                                        }
                                        else
                                        {
                                            iPos++;
                                        }
                                    }
                                    else
                                    {
                                        iPos++;
                                    }
                                }

                                // A BOOL-configured child with no AssignDest child is neither
                                // counted as enabled nor as disabled.
                                if (bEnabledValFound)
                                {
                                    bEnableVal = false;
                                    // A null value falls back to the default, a Boolean value is
                                    // used as is, and a value of any other type counts as
                                    // disabled.
                                    if (enableNodeBt.Value == null)
                                    {
                                        bEnableVal = bEnableValDefault;
                                    }
                                    else if (enableNodeBt.Value is Boolean)
                                    {
                                        bEnableVal = (Boolean)enableNodeBt.Value;
                                    }
                                    // For children with values true, null with default "true", and
                                    // false, the count ends at 2.
                                    if (bEnableVal)
                                    {
                                        enabledElements++;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                // The write-back needs both a BOOL-configured child and a type tree; otherwise the
                // tree is left unchanged.
                if (bEnabledChildConfig && typeNodeTree != null)
                {
                    ITypeNode[] allNodes = typeNodeTree.TypeNodes;

                    if (allNodes != null && allNodes.Length > 0)
                    {
                        bEnabledValFound = false;
                        int iPos2 = 0;
                        // Only the first node that has the EffectiveDynamicArrayCount attribute
                        // and is a basic node receives the value; any later matches are left
                        // alone.
                        while(!bEnabledValFound && iPos2 < allNodes.Length)
                        {
                            // The attribute is checked before the type, so every node in the array
                            // must be non-null.
                            if(allNodes[iPos2].Attributes.HasAttribute("EffectiveDynamicArrayCount") && allNodes[iPos2] is IBasicTypeNode)
                            {
                                // Stores the enabled count as an int in the node's Value.
                                bEnabledValFound = true;
                                ((IBasicTypeNode)allNodes[iPos2]).Value = enabledElements;
                            }
                            else
                            {
                                iPos2++;
                            }
                        }
                    }
                }

                // Naming happens after the scan, so any write-back into the tree has already been
                // done when the entry is created.
                entry.name = _namesProv.UniqueName;
                entry.type = Utilities.GetTypeWithOptionalNamespacePrefix(node, _optTypesMap);

                _entries.Add(entry);
                // The entry becomes visible to lookups only after all fields are set.
                _dictEntries[node] = _entries.Count - 1;
            }

            /// <summary>
            /// Returns null for an unregistered node, which GetInstance relies on.
            /// </summary>
            public DynamicNodeEntry this[IDynamicArrayNode node]
            {
                get
                {
                    if (!_dictEntries.ContainsKey(node))
                    {
                        return null;
                    }
                    int nEntry = _dictEntries[node];
                    System.Diagnostics.Debug.Assert(_entries.Count > nEntry);
                    return _entries[nEntry];
                }
            }

            /// <summary>
            /// Each declaration is "ARRAY [0..n-1] OF type" with n taken from the registered child
            /// count; for 4 children the bounds are 0..3.
            /// </summary>
            public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
            {
                foreach (DynamicNodeEntry dne in _entries)
                {
                    VarInfo vi = VarInfo.Create();
                    vi.type = string.Format(@"ARRAY [0..{0}] OF {1}", dne.count - 1, dne.type);
                    vi.name = dne.name;
                    vi.vartype = Operator.GVL;
                
                    yield return vi;
                }
            }
        }
        #endregion // DynamicNodeEntryTable

        #region VisualizationNodeEntryTable

        /// <summary>
        /// Per-node data for one referenced visualization instance; visu is the function block type
        /// name that gets declared.
        /// </summary>
        private class VisualizationNodeEntry
        {
            /// <summary>
            /// Taken from the node's Name at registration.
            /// </summary>
            public string assigndestname;
            public string instancename;
            public string visu;
            public VisualElemIndexOrID elementIndexOrID;
        }

        /// <summary>
        /// One function block instance per visualization node, kept in registration order together
        /// with the node itself.
        /// </summary>
        private class VisualizationNodeEntryTable
        {
            private IUniqueNameProvider _namesProv;
            /// <summary>
            /// Stores node and entry together, because the declarations need the node's IdNumber
            /// for source positions.
            /// </summary>
            private LList<VisualizationWholeEntry> _entries = new LList<VisualizationWholeEntry>();
            private LDictionary<IVisualizationNode, int> _dictEntries = new LDictionary<IVisualizationNode, int>();

            public VisualizationNodeEntryTable(IUniqueNameProvider nameprov)
            {
                _namesProv = nameprov;
            }

            /// <summary>
            /// The duplicate check runs before any name is requested, so a rejected node uses no
            /// generated name.
            /// </summary>
            public void AddNewEntry(IVisualizationNode node, VisualElemIndexOrID elemIndexOrID)
            {
                System.Diagnostics.Debug.Assert(!_dictEntries.ContainsKey(node), "Hardcoded Breakpoint");
                if(_dictEntries.ContainsKey(node))
                {
                    throw new ArgumentException("node");
                }

                VisualizationNodeEntry entry = new VisualizationNodeEntry();
                entry.assigndestname = node.Name;
                entry.instancename = _namesProv.UniqueName;
                // The referenced visualization name plus the common function block extension forms
                // the type of the instance variable.
                entry.visu = node.ReferencedVisualization + Common.VISU_FB_EXTENSION;
                entry.elementIndexOrID = elemIndexOrID;

                // The list index becomes the dictionary value, as in the other tables.
                _entries.Add(new VisualizationWholeEntry(node, entry));
                _dictEntries[node] = _entries.Count - 1;
            }

            /// <summary>
            /// Hands out only the entry part of the stored pair.
            /// </summary>
            public VisualizationNodeEntry this[IVisualizationNode node]
            {
                get
                {
                    if (!_dictEntries.ContainsKey(node))
                    {
                        return null;
                    }
                    int nEntry = _dictEntries[node];
                    System.Diagnostics.Debug.Assert(_entries.Count > nEntry);
                    return _entries[nEntry].theEntry;
                }
            }

            /// <summary>
            /// This class collects one visualization node entry and the node itself,
            /// but isn't publicly accessible
            /// </summary>
            private class VisualizationWholeEntry
            {
                /// <summary>
                /// Kept so GetDeclarations can read node.IdNumber for the source position.
                /// </summary>
                public IVisualizationNode theNode;
                public VisualizationNodeEntry theEntry;

                public VisualizationWholeEntry(IVisualizationNode node, VisualizationNodeEntry entry)
                {
                    theNode = node;
                    theEntry = entry;
                }
            }

            /// <summary>
            /// Yields one GVL instance declaration per visualization node, each with a source
            /// position so compile errors point back to the element and the node.
            /// </summary>
            public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
            {
                // Read once per enumeration instead of once per entry.
                bool bOldCompilerVersion = CompilerVersions.LT_V33;

                foreach (VisualizationWholeEntry entry in _entries)
                {
                    IVisualizationNode node = entry.theNode;
                    VisualizationNodeEntry vne = entry.theEntry;

                    VarInfo vi = VarInfo.Create();
                    vi.vartype = Operator.GVL;

                    // The position is derived from the element index or ID given at registration.
                    VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(vne.elementIndexOrID);
                    // Marks the error position as belonging to the visualization init method, so
                    // compile errors are reported on the root visualization element or the
                    // container node.
                    pos.VisuInitMethod = true;     // zeigt im Fehlerfall Fehlerinfos auf das Root-Visualisierungselement beziehungsweide den 
					// Container-Knoten
                    pos.TypeNodeId = node.IdNumber; // zeigt im Fehlerfall auf den einzelnen Containerknoten.

                    // Each declaration gets its own position object, which combines the element
                    // position with the node id.
                    vi.sourceposition = pos;

                    string stVisu = vne.visu;
                    // Compilers older than V3.3 do not accept the qualified name, so it is cut
                    // after its last '.'.
                    if (bOldCompilerVersion)
                    {
                        // Vor V3.3 wurden visualization-Aufrufe mit abweichender Versionsnummer nicht unterstiuetzt. Vorsichtshalber wird die Versionsnummer
                        // entfernt, falls dieser Compiler aelter als V3.3 ist.
                        int iColon = stVisu.LastIndexOf('.');
                        // A name with no '.' is used unchanged; "LibA.VisuB" has its last '.' at
                        // index 4 and becomes "VisuB".
                        if (iColon >= 0)
                        {
                            stVisu = stVisu.Substring(iColon + 1);  // Falls das '.' nicht gefunden wurde entfaellt diese Berechnung, ansonsten wird alles vor dem letzten Punkt inkl. des letzten Punkts abgeschnitten.
                        }
                    }
                    vi.type = stVisu;
                    vi.name = vne.instancename;
                
                    yield return vi;
                }
            }
        }
        #endregion // VisualizationNodeEntryTable

        #region StringInstanceEntryTable

        /// <summary>
        /// Turns text values into initialized STRING or WSTRING variables, and shares one variable
        /// between all nodes whose text is considered equal.
        /// </summary>
        private class StringInstanceEntryTable
        {
            /// <summary>
            /// GlobalSetting follows the unicode option snapshot, while the two forced values come
            /// from the node's AllocateText attribute.
            /// </summary>
            private enum StringType
            {
                GlobalSetting = 0,
                ForcedString,
                ForcedWstring
            }

            /// <summary>
            /// The first node that registers a text supplies the node id and element position used
            /// for error reporting of the shared variable.
            /// </summary>
            private class StringInstanceEntry
            {
                public string stVal;
                public string instance;
                public VisualElemIndexOrID elemIndexOrID;
                public short sNodeId;
                public StringType typeofString;
            }

            private IUniqueNameProvider _namesProv;
            /// <summary>
            /// Maps each registered node to an index into _entries; several nodes may map to the
            /// same index.
            /// </summary>
            private LDictionary<IBasicTypeNode, int> _dictInfo = new LDictionary<IBasicTypeNode, int>();
            private LList<StringInstanceEntry> _entries = new LList<StringInstanceEntry>();
            /// <summary>
            /// Maps the deduplication key, which is the text or text plus type, to the index of its
            /// entry.
            /// </summary>
            private LDictionary<string, int> _dictAllTexts = new LDictionary<string, int>();

            public StringInstanceEntryTable(IUniqueNameProvider namesprov)
            {
                _namesProv = namesprov;
            }

            /// <summary>
            /// Registers a node's text, either reusing an existing entry with the same key or
            /// creating a new named entry.
            /// </summary>
            public void AddInstance(IBasicTypeNode btn, string stVal, VisualElemIndexOrID elemIndexOrID)
            {
                if(btn == null)
                {
                    throw new ArgumentNullException("btn");
                }
                if(stVal == null)
                {
                    throw new ArgumentNullException("stVal");
                }

                StringType typeofString = StringType.GlobalSetting;

                // Only the exact values "String" and "WString" force a type; any other value, or
                // no attribute, means GlobalSetting.
                string attrValue = btn.Attributes.GetAttributeValue("AllocateText");
                if (attrValue == "String")
                {
                    typeofString = StringType.ForcedString;
                }
                else if (attrValue == "WString")
                {
                    typeofString = StringType.ForcedWstring;
                }

                string stMashedString = stVal;
                if (CompilerVersions.GE_V33_1_0)
                {
                    // Nach Runtime Version 2.6
                    // Strings sind gemaess Runtime-Version nur dann gleich, wenn die eigentlichen Texte identisch sind, und der Stringtyp gleich ist.
                    // Erst ab 3.3.1.0, da vorher die Loader-Compiler inkompatibel waren
                    stMashedString = stVal + "__" + typeofString;
                }

                int nGlobalStringIndex;
                // With an older compiler the key is the plain text, so a later node with the same
                // text shares the first entry and its string type.
                if (_dictAllTexts.TryGetValue(stMashedString, out nGlobalStringIndex))
                {
                    // A reused entry keeps its original name, node id and position; only the node
                    // mapping is added.
                    _dictInfo[btn] = nGlobalStringIndex;
                }
                else
                {
                    // A new entry requests a fresh name and records this node as the source used
                    // for error reporting.
                    StringInstanceEntry entry = new StringInstanceEntry();
                    entry.instance = _namesProv.UniqueName;
                    entry.stVal = stVal;
                    entry.sNodeId = btn.IdNumber;
                    entry.elemIndexOrID = elemIndexOrID;
                    entry.typeofString = typeofString;
                
                    _entries.Add(entry);
                    _dictInfo[btn] = _entries.Count - 1;
                    // Both maps point to the same new index, so later nodes with an equal key find
                    // this entry.
                    _dictAllTexts[stMashedString] = _entries.Count - 1;
                }
            }
            
            /// <summary>
            /// Yields one initialized GVL string variable per distinct entry, in registration
            /// order.
            /// </summary>
            public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations(bool bUnicodeGlobal)
            {
                foreach (StringInstanceEntry entry in _entries)
                {
                    bool bUnicode;
                    // A forced type overrides the global unicode flag; GlobalSetting entries use
                    // bUnicodeGlobal.
                    if (entry.typeofString == StringType.ForcedString)
                    {
                        bUnicode = false;
                    }
                    else if (entry.typeofString == StringType.ForcedWstring)
                    {
                        bUnicode = true;
                    }
                    else
                    {
                        bUnicode = bUnicodeGlobal;
                    }

                    string stStringType = bUnicode ? @"WSTRING" : @"STRING";
                    // WSTRING literals are delimited by double quotes and STRING literals by
                    // single quotes, which also decides which quote character MakeIecString
                    // escapes.
                    char quote = bUnicode ? '"' : '\'';

                    // The length is the character count of the raw text before escaping: "It's" as
                    // STRING gives STRING(4) with init value 'It$'s'.
                    string stTypeFull = string.Format("{0}({1})", stStringType, entry.stVal.Length);

                    VarInfo vi = VarInfo.Create();
                    
                    VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(entry.elemIndexOrID);
                    pos.VisuInitMethod = true;     // zeigt im Fehlerfall Fehlerinfos auf das Root-Visualisierungselement beziehungsweide den Container-Knoten
                    pos.TypeNodeId = entry.sNodeId; // zeigt im Fehlerfall auf den einzelnen Containerknoten.

                    vi.sourceposition = pos;
                    vi.type = stTypeFull;
                    vi.name = entry.instance;
                    vi.vartype = Operator.GVL;
                    // The quote character is placed around the escaped text on both sides.
                    vi.InitValueString = String.Format("{0}{1}{0}", quote, this.MakeIecString(entry.stVal, bUnicode));
                    // String variables always get the no_copy attribute here, whatever the
                    // compiler version, which is why GetDeclarations does not route them through
                    // AddNoCopyAttribute.
                    vi.AddAttribute(@"no_copy");
                    yield return vi;
                }
            }

            /// <summary>
            /// Returns the instance of a string node type within the code of the current context
            /// </summary>
            /// <param name="btn">The string</param>
            /// <returns>The instance name of the string</returns>
            public string this[IBasicTypeNode btn]
            {
                // Returns the shared variable name for a registered node, or null if the node was
                // never added.
                get
                {
                    StringInstanceEntry inst = null;
                    if (!_dictInfo.ContainsKey(btn))
                    {
                        return null;
                    }
                    int nInf = _dictInfo[btn];
                    System.Diagnostics.Debug.Assert(nInf < _entries.Count);
                    inst = _entries[nInf];
                    if(inst == null)
                    {
                        return null;
                    }
                    return inst.instance;
                }
            }

            /// <summary>
            /// Escapes text for an IEC literal: tab, form feed, newline and carriage return become
            /// $T, $P, $N and $R, '$' becomes $$, and other control characters below space become
            /// '$' plus two hex digits.
            /// </summary>
            private string MakeIecString(string stSource, bool bWstring)
            {
                // Capacity is twice the source length, enough for the common two-character escapes
                // without regrowing.
                System.Text.StringBuilder s = new System.Text.StringBuilder(stSource.Length*2);
                foreach (char c in stSource)
                {
                    switch (c)
                    {
                        case '\t':
                            s.Append(@"$T");
                            continue;
                        case '\f':
                            s.Append(@"$P");
                            continue;
                        case '\n':
                            s.Append(@"$N");
                            continue;
                        case '\r':
                            s.Append(@"$R");
                            continue;
                        // A single quote needs escaping only inside a single-quoted STRING
                        // literal; in a WSTRING it is copied as is.
                        case '\'':
                            if (bWstring)
                            {
                                s.Append(@"'");
                                continue;
                            }
                            s.Append(@"$'");
                            continue;
                        // A double quote is escaped only inside a WSTRING literal, whose delimiter
                        // it is; in a STRING it is copied as is.
                        case '\"':
                            if (bWstring)
                            {
                                s.Append(@"$""");
                                continue;
                            }
                            s.Append(@"""");
                            continue;
                        case '$':
                            s.Append(@"$$");
                            continue;
                        // Vertical tab and '#' share the default path: vertical tab (0x0B) is
                        // below space and becomes "$0B", while '#' is copied unchanged.
                        case (char)0xB:
                        case '#':
                        default:
                            // Character 0x01 is written as "$01"; printable characters and
                            // everything at or above space are copied unchanged.
                            if (c < ' ' && c >= 0)
                            {
                                s.AppendFormat("${0:X2}", (int)c);
                            }
                            else
                            {
                                s.Append(c);
                            }
                            continue;
                    }
                }
                return s.ToString();
            }
        }

        #endregion // StringInstanceEntryTable

        #region ComplexElemInitInstanceEntryTable

        /// <summary>
        /// variable is the generated instance name, and type is the function block name supplied by
        /// the complex-initialization service.
        /// </summary>
        private class ComplexElemInitInstanceEntry
        {
            public string variable;
            public string type;
        }

        /// <summary>
        /// Maps visualization elements, by their Identification GUID, to instances of the function
        /// block that performs their complex initialization.
        /// </summary>
        private class ComplexElemInitInstanceEntryTable
        {
            private ComplexElementInitialization_Base _complexElemInitInfo;
            private IUniqueNameProvider _namesProv;
            private System.Collections.Generic.List<ComplexElemInitInstanceEntry> _lstEntries = new System.Collections.Generic.List<ComplexElemInitInstanceEntry>();

            /// <summary>
            /// Keyed by the element's GUID instead of the element object, so any element object
            /// with the same Identification finds the same entry.
            /// </summary>
            private System.Collections.Generic.Dictionary<Guid, int> _dictEntries = new System.Collections.Generic.Dictionary<Guid, int>();

            public ComplexElemInitInstanceEntryTable(IUniqueNameProvider prov, ComplexElementInitialization_Base complexInitInfo)
            {
                // Both dependencies are required; complexInitInfo is needed for every AddEntry
                // call.
                if(complexInitInfo == null)
                {
                    throw new ArgumentNullException("complexInitInfo)");
                }
                if(prov == null)
                {
                    throw new ArgumentNullException("prov");
                }
                _complexElemInitInfo = complexInitInfo;
                _namesProv = prov;
            }

            /// <summary>
            /// Returns null when no entry exists for the element's GUID, including elements that
            /// were skipped because they have no function block.
            /// </summary>
            public ComplexElemInitInstanceEntry this[IVisualElem elem]
            {
                get
                {
                    int entryIndex;
                    bool bFound = _dictEntries.TryGetValue(elem.Identification, out entryIndex);
                    if (!bFound)
                    {
                        return null;
                    }
                    System.Diagnostics.Debug.Assert(entryIndex < _lstEntries.Count);
                    return _lstEntries[entryIndex];
                }
            }

            /// <summary>
            /// True once at least one element produced an entry; elements skipped for lack of a
            /// function block do not count.
            /// </summary>
            public bool HasEntries
            {
                get
                {
                    return _lstEntries.Count > 0;
                }
            }

            /// <summary>
            /// A duplicate GUID throws ArgumentException, even when the first registration produced
            /// no entry.
            /// </summary>
            public void AddEntry(IVisualElem elem)
            {
                // The duplicate check happens before the service is asked, so a repeated element
                // fails before any lookup work.
                System.Diagnostics.Debug.Assert(!_dictEntries.ContainsKey(elem.Identification), "Hardcoded Breakpoint");
                if (_dictEntries.ContainsKey(elem.Identification))
                {
                    throw new ArgumentException("elem");
                }
                // A null function block name means the element needs no complex initialization.
                string complexVeInitFbName = _complexElemInitInfo.GetFbName(elem);
                if (complexVeInitFbName == null)
                {
                    // Returning here records nothing, so a later AddEntry for the same element is
                    // not treated as a duplicate.
                    return;
                }
                ComplexElemInitInstanceEntry entry = new ComplexElemInitInstanceEntry();
                entry.variable = _namesProv.UniqueName;
                entry.type = complexVeInitFbName;
                _lstEntries.Add(entry);
                // The list index is stored under the GUID, matching the indexer's lookup.
                _dictEntries[elem.Identification] = _lstEntries.Count - 1;
            }

            /// <summary>
            /// Yields one GVL function block instance per recorded element, in registration order.
            /// </summary>
            public System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
            {
                foreach (ComplexElemInitInstanceEntry cinst in _lstEntries)
                {
                    VarInfo vi = VarInfo.Create();
                    vi.type = cinst.type;
                    vi.name = cinst.variable;
                    vi.vartype = Operator.GVL;
                    yield return vi;
                }
            }
        }

        #endregion // ComplexElemInitInstanceEntryTable

        #region Nested elements

        /// <summary>
        /// Records nested elements with their children and declares, for each one, an array of the
        /// library's visual element interface type.
        /// </summary>
        sealed class NestedElementsTable
        {
            /// <summary>
            /// Dependencies are checked only by debug assertions; the public AddNestedElement
            /// checks its own arguments with exceptions.
            /// </summary>
            internal NestedElementsTable(IUniqueNameProvider namesProv, ILibraryIdentifiers idents, ICodegenerationObjectFactory factory)
            {
                Debug.Assert(namesProv != null, "namesProv != null");
                Debug.Assert(idents != null, "idents != null");
                Debug.Assert(factory != null, "factory != null");

                _namesProv = namesProv;
                _idents = idents;
                _factory = factory;
            }

            /// <summary>
            /// Each call requests one new name for the interface array and looks up the
            /// child-structure path for the element's type.
            /// </summary>
            internal void AddNestedElement(IVisualElem5 nestedElem, IVisualElem[] childElems)
            {
                Debug.Assert(nestedElem != null);
                Debug.Assert(childElems != null);

                // GetChildrenStructVarName runs before the info object is created, so a type
                // without a ChildElementsList node throws and nothing is added.
                _nestedElems.Add(new NestedElementChildInfo(nestedElem, childElems, this._namesProv.UniqueName, GetChildrenStructVarName(nestedElem), _factory));
            }

            /// <summary>
            /// Exposes the live list, so results reflect all nested elements added so far.
            /// </summary>
            internal System.Collections.Generic.IEnumerable<NestedElementChildInfo> NestedElementsInfo
            {
                get { return this._nestedElems; }
            }

            /// <summary>
            /// Builds the list eagerly; each array has one slot per child instance name, and its
            /// element type is the library's visual element interface identifier.
            /// </summary>
            internal System.Collections.Generic.IEnumerable<VarInfo> GetDeclarations()
            {
                System.Collections.Generic.List<VarInfo> vars = new System.Collections.Generic.List<VarInfo>();

                foreach(NestedElementChildInfo inf in this._nestedElems)
                {
                    VarInfo vi = VarInfo.Create();
                    // For three child instance names the type is "ARRAY[0..2] OF" followed by the
                    // interface identifier.
                    vi.type = string.Format(@"ARRAY[0..{0}] OF {1}", (inf.ChildInstanceNames.Count - 1), this._idents.Interfaces.IVisualElement);
                    vi.name = inf.InterfaceArrayName;
                    vi.vartype = Operator.GVL;

                    vars.Add(vi);
                }

                return vars;
            }

            /// <summary>
            /// Finds the path of the type node marked ChildElementsList in the element's
            /// description tree, with one lookup per type name.
            /// </summary>
            private string GetChildrenStructVarName(IVisualElem elem)
            {
                string attrName;
                // The cache is keyed by TypeName, so all elements of one type share the path found
                // for the first of them.
                if(this._childStructVarCache.TryGetValue(elem.TypeName, out attrName))
                {
                    return attrName;
                }

                // Only the first matching node is used if the tree contains several.
                ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(elem.DescriptionTree, "ChildElementsList");
                if(nodes.Length == 0)
                {
                    // Failed lookups are not cached, so the search and this exception repeat for
                    // each element of that type.
                    throw new System.ArgumentException("An invalid nested element is used");
                }

                // Stores the node's complete path, not its name.
                attrName = nodes[0].CompletePath;
                this._childStructVarCache.Add(elem.TypeName, attrName);

                return attrName;
            }

            readonly IUniqueNameProvider _namesProv;
            readonly ILibraryIdentifiers _idents;
            readonly System.Collections.Generic.List<NestedElementChildInfo> _nestedElems = new System.Collections.Generic.List<NestedElementChildInfo>();
            /// <summary>
            /// Type names are compared case-insensitively, so names that differ only in case share
            /// one cached path.
            /// </summary>
            readonly System.Collections.Generic.Dictionary<string, string> _childStructVarCache = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Passed to every NestedElementChildInfo created by AddNestedElement.
            /// </summary>
            ICodegenerationObjectFactory _factory;

        }

        #endregion
    }
    #endregion // Visualization Element statics
}
