using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using System.Diagnostics;


namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Represents nominal type for visualizations used within function blocks.
    /// </summary>
    /// <remarks>
    /// There are following cases to consider to retrieve a reference to a visualization of this type:
    /// - Visualization is a global object (metaobject in standard obj list of the root node)
    ///   -> visualization name in this type node and GUID=Guid.Empty
    /// - Visualization is non global (metaobject in another register node) and user won't get access to 'this' type node
    ///   -> visualization name in this type node and GUID set accordingly
    /// - Visualization is a non global metaobject, user will get access to 'this' type node (probably implicitely)
    ///   -> visualization name in this type node and GUID set accordingly
    ///      GUID has same value than nValueParemeter in VisuNodeReference tag
    ///
    /// So it must definitely be persistent that visualization name is part of type node and all scenarios above are satisfied by current implementation.
    /// </remarks>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{F8DB32FF-BDD5-49E9-9014-6D9A6DEA5D8C}")]
    public class VisualizationNode : TypeNode, IVisualizationNode4
    {
        /// <summary>
        /// Empty since version 3.3.6.0.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("VisuNodeReference")]
        [DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        string _VisuOld;
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("VisNodeRefs33")]
        [DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        string _stVisu;

        /// <summary>
        /// This table supplies ids to child BasicTypeNodes. When it is null, GetAssignableChildren
        /// fills it before building children.
        /// </summary>
        private Hashtable _ids;

        public VisualizationNode()
        {
        }

        public VisualizationNode(TypeNode parent, ITypeNodeType type, string stVar, Hashtable ids)
            : base(parent, type, stVar, ids, null)
        {
            // The table is kept so that children built later use the same ids as the base node.
            _ids = ids;
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // Conversion runs only when no name was loaded but the older field holds a value, so a
            // loaded _stVisu always wins.
            if (_stVisu == null && _VisuOld != null)
            { // try to guess the name, since v3.3.6.0 only the name was stored, previously there could be a GUID
                // A value with exactly three dot-separated parts keeps only its last part, so
                // "A.B.Visu1" gives "Visu1". Any other count, including a plain name with no dots,
                // is taken unchanged.
                string[] parts = _VisuOld.Split('.');
                if (parts.Length == 3)
                {
                    _stVisu = parts[2];
                }
                else
                {
                    _stVisu = _VisuOld;
                }
            }
        }

        /// <summary>
        /// Get/Set storage of GUID to referenced VisualizationNode. This property should not be used anymore.
        /// Instead ReferencedVisualization is used and storage of visu name was introduced.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("VisuNodeReferenceGuid")]
        [DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        public Guid VisuNodeReferenceGuid
        {
            // This always returns Guid.Empty, so the GUID is never written again.
            get
            {
                //since v3.3.6.0 this field remains empty
                return Guid.Empty;
            }
            // A non-empty GUID stores the name of the matching object in _VisuOld, which
            // AfterDeserialize then turns into _stVisu. Guid.Empty or a GUID with no match leaves
            // _VisuOld unchanged.
            set
            {
                if (value != Guid.Empty)
                {
                    IMetaObjectStub stub = Utilities.FindMetaObjectStubInAllProjects(value);
                    if (stub != null)
                    {
                        _VisuOld = stub.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns name of associated visualization used for this type node.
        /// </summary>
        public string ReferencedVisualization
        {
            get
            {
                return _stVisu;
            }
            set
            {
                // Children are rebuilt only when the name actually changes, so setting the same
                // name keeps the existing children. _VisuOld is cleared in either case so that
                // AfterDeserialize cannot replace the new name.
                bool change = (value != _stVisu);
                _stVisu = value;
                _VisuOld = null;

                if (change)
                {
                    // The handle -1 makes GetAssignableChildren search signatures globally by name
                    // instead of searching the project.
                    AddInputChildren(-1, Guid.Empty, null, null, 0);
                }
            }
        }

        public override void Accept(ITypeNodeVisitor vis)
        {
            vis.visit(this);
        }

        /// <summary>
        /// Returns flat copy of VisualizationNode. Member _stVisu is copied.
        /// </summary>
        public override ITypeNode FlatCopy
        {
            get
            {
                VisualizationNode copy = new VisualizationNode();
                // Going through the setter also clears _VisuOld and, for a non-null name, adds
                // input children found by the global search.
                copy.ReferencedVisualization = _stVisu; // never hand over reference to existing String since VisualElem is frequently cloned to act as undo/redo

                return copy;
            }
        }

        /// <summary>
        /// Overrides TypeNode.MergeNode. Merges informations of VisualizationNode.
        /// </summary>
        /// <param name="tnOld">VisualizationNode of previous version.</param>
        protected override void MergeNode(TypeNode tnOld)
        {
            Debug.Assert(tnOld is VisualizationNode);
            VisualizationNode vnOld = (VisualizationNode)tnOld;

            // don't  assign value parameter -> notification and feedback to UI
            // this is only a merge within VisualizationNode to adopt assigned values to data types if possible.
            // So no real value change.
            _stVisu = vnOld._stVisu;
        }


        /// <summary>
        /// Overrides TypeNode.OnBeforeMerge. Adds childs according to value of _stVisu.
        /// </summary>
        /// <param name="tnOld">VisualizationNode of previous version.</param>
        protected override void OnBeforeMerge(TypeNode tnOld)
        {
            Debug.Assert(tnOld is VisualizationNode);

            VisualizationNode vnOld = (VisualizationNode)tnOld;
            // The name must be taken from the old node before AddInputChildren, since the inputs
            // are looked up by _stVisu.
            _stVisu = vnOld._stVisu;

            // The handle -1 limits the lookup to the global signature search.
            AddInputChildren(-1, Guid.Empty, null, null, 0);
        }

        /// <summary>
        /// This is the project-aware form of the ReferencedVisualization setter. When
        /// danReferencesTab is given, its entry at iPos is also added as a child.
        /// </summary>
        internal void SetReferencedVisualization(string stVisu, int nProjectHandle, Guid gdApp, IVisualElem visualElem, DynamicArrayNode danReferencesTab, int iPos)
        {
            bool change = (stVisu != _stVisu);
            _stVisu = stVisu;
            _VisuOld = null;

            if (change)
            {
                AddInputChildren(nProjectHandle, gdApp, visualElem, danReferencesTab, iPos);
            }
        }

        private void AddInputChildren(int nProjectHandle, Guid gdApp, IVisualElem visualElem, DynamicArrayNode danReferencesTab, int iPos)
        {
            // Add BasicTypeNodes if ReferenceNode is assigned.
            TypeNode tnReferenceTab;
            BasicTypeNode tnRef;

            if (danReferencesTab != null)
            {
                // At most one entry is appended, so iPos may be at most ChildCount. For example,
                // with ChildCount 3, iPos can be up to 3.
                if (danReferencesTab.ChildCount <= iPos)
                {
                    danReferencesTab.AddChild();
                }
                tnReferenceTab = (TypeNode)danReferencesTab.GetChild(iPos);

                // add TypeNodeAssignableFlag to all childs
                for (int i = 0; i < tnReferenceTab.ChildCount; i++)
                {
                    tnRef = tnReferenceTab.GetChild(i) as BasicTypeNode;
                    if (tnRef != null)
                    {
                        // Every basic child of the reference entry is marked assignable; children
                        // of other node kinds are skipped.
                        tnRef.Flags |= BasicTypeNodeFlags.TypeNodeAssignableFlag;
                    }
                }

                // copy BasicTypeNodes from  reference node to own childs
                AddChild(tnReferenceTab);
            }

            // Inputs of the referenced visualization are appended after the reference entry.
            TypeNode[] assignables = GetAssignableChildren(nProjectHandle, gdApp);
            foreach (TypeNode tn in assignables)
            {
                AddChild(tn);
            }
        }

        /// <summary>
        /// One child is built per input of the referenced signature. An empty array is returned
        /// when no signature is found.
        /// </summary>
        private TypeNode[] GetAssignableChildren(int nProjectHandle, Guid gdApp)
        {
            List<TypeNode> plTypeNodes = new List<TypeNode>();

            // similar things already done in Visualization constructor 
            // but Visualization constructor is called on each modification of visualization object
            // so self defined ids shall get lost here...
            if (_ids == null)
            {
                // The default table maps each short from 0 to 254 to itself, which gives 255
                // entries.
                _ids = new Hashtable();
                for (short nChans = 0; nChans < 255; nChans++)
                {
                    _ids[nChans] = nChans;
                }
            }

            int nReferencedVisuDeclarationImplementationType = (int)ObjectListEntries.DECLARATION;
            Guid guidReferencedVisuDeclarationImplementationGuid = Guid.Empty;
            ISignature visuSig = null;
            bool locatedInProject = false;

            // The code falls back to a global signature search by name when no project is given
            // (negative handle) or when the given application object does not exist. Guid.Empty
            // skips that existence check.
            if ((nProjectHandle < 0) || ((gdApp != Guid.Empty) && !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdApp)))
            {
                // only guess a visu with that name
                visuSig = LanguageModelUtilities.FindSignatureGlobally(_stVisu + Constants.VISU_FB_EXTENSION);
            }
            else
            {
                // indeed find visu from all folders from project info forward
                IVisualObjectSearchAlgorithms2 algo = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);
                // The ref arguments receive the type and GUID of the found declaration object,
                // which is read below to get its interface.
                locatedInProject = algo.FindVisualization(_stVisu,
                    nProjectHandle, gdApp,
                    out nReferencedVisuDeclarationImplementationType,
                    out guidReferencedVisuDeclarationImplementationGuid);
            }

            // A visualization not found in the project is still looked up globally by name.
            if (!locatedInProject && visuSig == null)
            {
                visuSig = LanguageModelUtilities.FindSignatureGlobally(_stVisu + Constants.VISU_FB_EXTENSION);
            }

            // The visualization was found in the project but no signature is known yet. Its
            // interface text is parsed under a function block header to obtain one.
            if (locatedInProject && visuSig == null)
            {
                // create own interface source, use IVisualInterfaceService
                IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(nReferencedVisuDeclarationImplementationType,
                            guidReferencedVisuDeclarationImplementationGuid);
                Debug.Assert(obj != null);
                Debug.Assert(obj.Object is IVisualObject);

                IVisualObject refVisu2 = (IVisualObject)obj.Object;
                StringBuilder sb = new StringBuilder();
                sb.Append("FUNCTION_BLOCK TestPou\n");
                IVisualInterfaceService2 ivis = ComponentManager.Singleton.CreateInstance(Guids.VisualInterfaceService) as IVisualInterfaceService2;
                // Without the interface service, the raw interface text of the visualization is
                // appended.
                if (ivis == null)
                {
                    sb.Append(refVisu2.Interface.Text);
                }
                else
                {
                    ivis.Initialize(refVisu2);
                    sb.Append(ivis.GetDeclarationForLanguageModel());
                }
                string text = sb.ToString();
                // parse signature of this pou text only, no other OE extensions should be needed
                // parsing should be lightweight, because parsing is done even by opening this project or working with visualizations.
                IScanner s = SystemInstances.LanguageModelMgr.CreateScanner(text, false, false, true, false);
                s.AllowMultipleUnderlines = false;
                IParser3 p = SystemInstances.LanguageModelMgr.CreateParser(s) as IParser3;
                visuSig = p.ParseInterface();
            }

            if (visuSig != null)
            {
                // add all inputs as unassigned children, merge with existing childs, see use case 1
                foreach (IVariable var in visuSig.AllInputs)
                {
                    TypeNodeType type = new TypeNodeType(var.Type);

                    // References and arrays get a full subtree only with the ExpandFully
                    // attribute. Otherwise they fall through to a single BasicTypeNode like any
                    // other input.
                    if ((var.Type.Class == (TypeClass.ReferenceTo)) || (var.Type.Class == (TypeClass.Array)))
                    {
                        // there does not exist a suitable visual element for "Nominal Types" that 
                        // can be expanded in the visualization or log monitor.
                        if (var.HasAttribute("ExpandFully"))
                        { // create a deep tree for that child from the signature of the type
                            TypeTreeGenerator generator = new TypeTreeGenerator(null);
                            // The attribute is added to this node itself, not to the generated
                            // child.
                            _Attributes.AddAttribute("ExpressionAllowed");
                            TypeNode tn = generator.CreateTypeNodeByVar(this, var, null);


                            // The whole generated subtree is marked not editable, except for its
                            // basic leaves.
                            AddImplicitEditableFalse(tn);
                            tn._Attributes.AttributeConversionDone = true;

                            plTypeNodes.Add(tn);
                            continue;
                        }
                    }

                    BasicTypeNode bTypeNode = new BasicTypeNode(this, var.OrgName,
                        type, true, _ids, null);
                    // A reference type gets ReferenceFlag instead of AssignableFlag, so this code
                    // never adds both.
                    if (var.Type is IReferenceType)
                    {
                        bTypeNode.Flags = bTypeNode.Flags | BasicTypeNodeFlags.ReferenceFlag;
                    }
                    else
                    {
                        bTypeNode.Flags = bTypeNode.Flags | BasicTypeNodeFlags.AssignableFlag;
                    }

                    // mask VAR_InOutput for HMI tag editor
                    if (!IsVisuParamNodeVisibleForUser(var))
                    {
                        // Hidden inputs stay children but carry Visible=False.
                        bTypeNode._Attributes.AddAttribute("Visible", "False");
                    }

                    // copy necessary attributes for visualization
                    CopyNecessaryAttributes(var, bTypeNode);
                    bTypeNode._Attributes.AttributeConversionDone = true;

                    plTypeNodes.Add(bTypeNode);
                }
            }

            return plTypeNodes.ToArray();
        }

        void CopyNecessaryAttributes(IVariable var, TypeNode node)
        {
            Debug.Assert(var != null);
            Debug.Assert(node != null);

            foreach (string attributeName in var.Attributes)
            {
                string attributeValue = var.GetAttributeValue(attributeName);
                // Only attributes accepted by VisuParameterAttributes are copied; the others stay
                // on the variable.
                if (VisuParameterAttributes.CopyAttributeToNode(attributeName, attributeValue))
                {
                    node._Attributes.AddAttribute(attributeName, attributeValue, false);
                }
            }
        }

        bool IsVisuParamNodeVisibleForUser(IVariable var)
        {
            foreach (string attributeName in var.Attributes)
            {
                // A single hiding attribute is enough to hide the parameter. A variable with no
                // attributes is visible.
                if (VisuParameterAttributes.IsHidingAttribute(attributeName, var.GetAttributeValue(attributeName)))
                {
                    return false;
                }
            }

            return true;
        }

        void AddImplicitEditableFalse(TypeNode tnRoot)
        {
            // Basic leaves get no Editable=False, and the recursion stops at them.
            if (tnRoot is BasicTypeNode)
            {
                return;
            }
            tnRoot._Attributes.AddAttribute("Editable", "False");
            foreach (TypeNode tnChild in tnRoot)
            {
                AddImplicitEditableFalse(tnChild);
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Overrides TypeNode.Clone.
        /// </summary>
        /// <returns>Reference to created object.</returns>
        public override object Clone()
        {
            VisualizationNode tnClone = new VisualizationNode();
            CloneIntoTypeNode(tnClone);

            // The name is copied after CloneIntoTypeNode, and AfterClone runs only once all fields
            // are set.
            tnClone._stVisu = CloneHelper.CloneString(_stVisu);
            tnClone.AfterClone();

            return tnClone;
        }
        #endregion

        #region IVisualizationNode2 Members

        /// <summary>
        /// Do always use overload GetDuplicateWithRecentChildren(int,Guid) since nProjectHandle and gdApp have to be provided to complete children. 
        /// Otherwise only implicit inputs are added as childs.  
        /// </summary>
        public IVisualizationNode2 GetDuplicateWithRecentChildren()
        {
            return GetDuplicateWithRecentChildren(-1, Guid.Empty);
        }

        public void UpdateChildren(IVisualizationNode2 accordingNewNode, IVisualElem owningElem)
        {
            if (accordingNewNode == null)
            {
                throw new ArgumentNullException("accordingNewNode");
            }

            // Both nodes must reference the same visualization name, because only the children are
            // taken over.
            if (accordingNewNode.ReferencedVisualization != ReferencedVisualization)
            {
                throw new ArgumentException("accordingNewNode");
            }

            if (owningElem == null)
            {
                throw new ArgumentNullException("owningElem");
            }

            if (_owner == null)
            {
                throw new InvalidOperationException("Unexpected call to IVisualizationNode.UpdateChildren  (_owner not assigned)");
            }

            // The owner must be the very same instance as owningElem; an equal but distinct
            // element is rejected.
            if (!object.ReferenceEquals(_owner, owningElem))
            {
                throw new InvalidOperationException("Inconsistent call to IVisualizationNode.UpdateChildren");
            }

            GenericVisualElem v = (GenericVisualElem)owningElem;

            // remove visual elem members for type nodes being childs of visu node
            foreach (TypeNode tnChild in this)
            {
                // Visual element members are found by the CRC id of each current child, and this
                // loop removes them before new children are attached to the root node.
                long lIdNumber = tnChild.CRCIdNumber;
                IVisualElemMember visualElemMemberToRemove = v.GetVisualElemMember(lIdNumber, "", false, null);
                if (visualElemMemberToRemove != null)
                {
                    v.VisualElemMemberList.Remove(visualElemMemberToRemove);
                }
            }

            // The node held by the member for this node's id receives the new children. If there
            // is no such member, or its value is not a TypeNode, nothing further changes.
            IVisualElemMember elemMemberTypeNodeRoot = v.GetVisualElemMember(CRCIdNumber, string.Empty, false, null);
            TypeNode tnRoot = (elemMemberTypeNodeRoot != null) ? elemMemberTypeNodeRoot.Value as TypeNode : null;
            if (tnRoot != null)
            {
                // assign from accordingNewNode
                tnRoot.Parent = Parent; // proxy class YetAnotherVisualizationNode is not assigned correctly by copy constructor
                tnRoot.RemoveAllChilds();
                foreach (TypeNode tnNew in (IEnumerable)accordingNewNode)
                {
                    tnRoot.AddChild(tnNew);
                    // The id is refreshed only after the child is attached to its new parent.
                    tnNew.UpdateCRCIdNumber();

                    IBasicTypeNode param = tnNew as IBasicTypeNode;
                    if (param != null)
                    {
                        // Only parameters that carry a value get a member assignment; parameters
                        // with a null value are skipped.
                        if (param.Value != null)
                        {
                            IVisualElemMember vemParamAssignment = v.GetVisualElemMember(param.CRCIdNumber, string.Empty,
                                true, param.Value);
                            Debug.Assert(vemParamAssignment != null, "vemParamAssignment != null");
                            vemParamAssignment.Value = param.Value;
                        }
                    }
                }
            }
        }

        public void UpdateReferencedVisualization(string stNewName)
        {
            // This renames without rebuilding children and without clearing _VisuOld, unlike the
            // ReferencedVisualization setter.
            _stVisu = stNewName;
        }

        #endregion

        #region IVisualizationNode4 Members

        /// <summary>
        /// This overload of GetDuplicateWithRecentChildren shall be called by code paths that does not support user input for visu reference selection.
        /// A generic method is only for 'None' or 'Data types' selection possible.
        /// The advantage for passing nProjectHandleContext and gdAppContext here is that a visu may be founf searching in folders of current project.
        /// 
        /// Guess visu reference will be performed for the given project only. Do not use guessed visu references even found in nested libraries, 
        /// since they are just utility to make legacy examples work.
        /// </summary>
        /// <param name="nProjectHandleContext">current project handle</param>
        /// <param name="gdAppContext">guid of current application slection</param>
        /// <returns>VisualizationNode with expanded childs</returns>
        public IVisualizationNode4 GetDuplicateWithRecentChildren(int nProjectHandleContext, Guid gdAppContext)
        {
            // The name is cleared on the copy so that SetReferencedVisualization sees a change and
            // rebuilds the children after RemoveAllChilds. If the name itself is empty, no change
            // is seen and the copy keeps no children.
            VisualizationNode vuCopy = (VisualizationNode)this.Clone();
            vuCopy.RemoveAllChilds();
            vuCopy._stVisu = "";
            vuCopy.SetReferencedVisualization(this.ReferencedVisualization, nProjectHandleContext, gdAppContext, null, null, 0);
            return vuCopy;
        }

        #endregion

        #region IVisualizationNode3 Members
        // Only internally to generate type tree description strings.
        internal void AssignChildrenForDescriptionTreeCreation(IVisualizationNode2 accordingNewNode)
        {
            Debug.Assert(accordingNewNode != null, "accordingNewNode != null");

            // Children of accordingNewNode are attached directly with refreshed ids, and no
            // visualization lookup takes place.
            _stVisu = accordingNewNode.ReferencedVisualization;
            RemoveAllChilds();

            foreach (TypeNode tnChild in (IEnumerable)accordingNewNode)
            {
                AddChild(tnChild);
                tnChild.UpdateCRCIdNumber();
            }
        }

        #endregion
    }
}
