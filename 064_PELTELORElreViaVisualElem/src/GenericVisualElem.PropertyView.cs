/*
 * Builds the designer property tree for a visual element and answers lookups between property-view
 * nodes, type nodes and the element's stored members. The node-adding methods hang nodes under the
 * shared `_sentinel` root and record them in `m_htObject2PropertyViewNode` and
 * `m_htPropertyViewItem2TypeNodeId`. The getters read the same two tables and fall back to the
 * configured complex inputs. `GetVisualElemMember` can build the tree on demand when a member is
 * created without a value. Rectangle-change events become an offset plus stretch factors, which
 * Shift and Ctrl reshape to keep the aspect ratio or to resize around the centre.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElemRepository;


using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem.Table;

namespace PELTELOR.ElreVia.VisualElem
{
    partial class GenericVisualElem
    {
        #region private Methods

        /// <summary>
        /// When debug mode is on, adds a read-only "Debug" branch under the sentinel with the
        /// element GUID, the owning-object GUID and this element's index in its owner's element
        /// list.
        /// </summary>
        private void AddOptionalDebugNodes()
        {
            if (OptionHelper.DebugMode)
            {
                IPropertyViewNode nodeDebug = Utilities.CreatePropertyViewNode("Debug", "Information for debugging purposes", "Debug",
                                                                              PropertyViewAccess.ReadOnly, PropertyViewType.None,
                                                                              null, null);
                // The parent link is set by hand after appending, in the same way as
                // `InsertNodeToParent`.
                _sentinel.AppendChild(nodeDebug);
                nodeDebug.ParentNode = _sentinel;

                IPropertyViewNode nodeGuid = Utilities.CreatePropertyViewNode("ElementGuid", null, "Debug",
                                                                              PropertyViewAccess.ReadOnly, PropertyViewType.String,
                                                                              _guidIdentification.ToString(), null);
                nodeDebug.AppendChild(nodeGuid);
                nodeGuid.ParentNode = nodeDebug;

                IPropertyViewNode nodeOwningObject = Utilities.CreatePropertyViewNode("OwningObjectGuid", null, "Debug",
                                                                              PropertyViewAccess.ReadOnly, PropertyViewType.String,
                                                                              _guidOwningObject.ToString(), null);
                nodeDebug.AppendChild(nodeOwningObject);
                nodeOwningObject.ParentNode = nodeDebug;

                // Stays "Invalid" if the owner cannot be read or cast, or if no list entry matches
                // this element's Identification.
                string stNumber = "Invalid";
                IMetaObject mo;
                IVisualObject visu;
                IVisualElemList list;
                int i;
                // Any exception from the object manager lookup or the casts is swallowed, so the
                // debug branch still appears and shows "Invalid".
                try
                {
                    mo =
                        (IMetaObject)
                        SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                                  _guidOwningObject);
                    visu = (IVisualObject) mo.Object;
                    list = visu.VisualElemList;
                    // Linear scan; the first entry with an equal Identification gives the index,
                    // e.g. a match at position 3 shows "3".
                    for (i = 0; i < list.Count; i++)
                    {
                        if (list[i].Identification == Identification)
                        {
                            stNumber = i.ToString();
                            break;
                        }
                    }
                }
                catch
                {
                }

                // Adds the index node even when the lookup failed, so the debug branch has three
                // children whenever it is built.
                IPropertyViewNode nodeNumberInList = Utilities.CreatePropertyViewNode("Element Number", "The number of this element in the ElementList of this VisualObject. (May not be up to date if some elements have been deleted!)", "Debug",
                                                                              PropertyViewAccess.ReadOnly, PropertyViewType.String,
                                                                              stNumber, null);
                nodeDebug.AppendChild(nodeNumberInList);
                nodeNumberInList.ParentNode = nodeDebug;
            }
        }
        #region VisuElementDesignTime

        /// <summary>
        /// Creates the editable element-name node and registers it in both lookup tables: once
        /// under the InstanceName value and once under its item.
        /// </summary>
        private void AddNamePropertyViewNode()
        {
            IPropertyViewNodeItemFactory factory =
                (IPropertyViewNodeItemFactory)
                ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);

            IPropertyViewItem item = factory.CreatePropertyViewItem();
            Debug.Assert(item != null);

            IPropertyViewNode node = factory.CreatePropertyViewNode();
            Debug.Assert(node != null);

            // The ID is set through `IPropertyViewNode3` when the node supports it, and again
            // through the generic extension call below when that is available.
            if (node is IPropertyViewNode3)
            {
                (node as IPropertyViewNode3).SetId(Strings.PropertyTree_ElementName_Name);
            }

            item.Name = Strings.PropertyTree_ElementName_Name;
            item.Description = Strings.PropertyTree_ElementName_Description;
            item.Access = PropertyViewAccess.ReadWrite;
            item.Category = LocalizedStandardCategory.GetStandardCategory(DescriptionTree);
            item.DataObject = InstanceName;
            item.Tag = PropertyViewItemTag.ElementName;
            node.Item = item;

            // The generic extension path takes its argument as XML of the form
            // `<Input><Value>name</Value></Input>`, built here from the item name.
            if (node is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)node).IsFunctionAvailable("SetId"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateElement("Input"));
                xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("Value"));
                xmlDoc.DocumentElement["Value"].InnerText = item.Name;
                ((IGenericInterfaceExtensionProvider)node).CallFunction("SetId", xmlDoc);
            }

            // Sort flag 10 places the name ahead of the text and tooltip ID nodes, which use 21
            // and are commented as coming after the element name.
            if (node is IPropertyViewNode3) (node as IPropertyViewNode3).SortFlag = 10;

            // Uses OR so that any flag bits already set on the node are kept.
            if (node is IPropertyViewNode4) (node as IPropertyViewNode4).AdditionalFlag |= 1;//Element name should have MultiEdit flag.

            _sentinel.AppendChild(node);
            // Keyed by the InstanceName string, so `GetPropertyViewNode(InstanceName)` returns
            // this node.
            m_htObject2PropertyViewNode[InstanceName] = node;

            m_htPropertyViewItem2TypeNodeId[node.Item] = node;
        }

        /// <summary>
        /// Adds read-only nodes for the text ID and the tooltip ID, each one only when its string
        /// is non-empty, so zero, one or two nodes result.
        /// </summary>
        private void AddTextIDTooltipIDPropertyViewNodeIfNecessary()
        {
            IPropertyViewNodeItemFactory factory =
                (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);

            IPropertyViewItem item;
            IPropertyViewNode node;

            string stTextID = TextId;
            if (!String.IsNullOrEmpty(stTextID))
            {
                item = factory.CreatePropertyViewItem();
                Debug.Assert(item != null);

                node = factory.CreatePropertyViewNode();
                Debug.Assert(node != null);

                if (node is IPropertyViewNode3)
                {
                    (node as IPropertyViewNode3).SetId(Strings.PropertyTree_ElementTextID_Name);
                }

                item.Name = Strings.PropertyTree_ElementTextID_Name;
                item.Description = Strings.PropertyTree_ElementTextID_Description;
                item.Access = PropertyViewAccess.ReadOnly;
                // An empty category, unlike the name node, which takes the standard category of
                // the description tree.
                item.Category = "";
                item.DataObject = stTextID;
                // Both ID nodes reuse the ElementName tag.
                item.Tag = PropertyViewItemTag.ElementName;
                node.Item = item;

                if (node is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)node).IsFunctionAvailable("SetId"))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.AppendChild(xmlDoc.CreateElement("Input"));
                    xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("Value"));
                    xmlDoc.DocumentElement["Value"].InnerText = item.Name;
                    ((IGenericInterfaceExtensionProvider)node).CallFunction("SetId", xmlDoc);
                }

                if (node is IPropertyViewNode3) (node as IPropertyViewNode3).SortFlag = 21;//after ElementName

                _sentinel.AppendChild(node);
                // Keyed by the ID string itself; if the tooltip ID equals the text ID, the tooltip
                // node below replaces this entry in the table.
                m_htObject2PropertyViewNode[stTextID] = node;

                m_htPropertyViewItem2TypeNodeId[node.Item] = node;
            }

            string stTooltipID = TooltipId;
            if (!String.IsNullOrEmpty(stTooltipID))
            {
                item = factory.CreatePropertyViewItem();
                Debug.Assert(item != null);

                node = factory.CreatePropertyViewNode();
                Debug.Assert(node != null);

                if (node is IPropertyViewNode3)
                {
                    (node as IPropertyViewNode3).SetId(Strings.PropertyTree_ElementTooltipID_Name);
                }

                item.Name = Strings.PropertyTree_ElementTooltipID_Name;
                item.Description = Strings.PropertyTree_ElementTooltipID_Description;
                item.Access = PropertyViewAccess.ReadOnly;
                item.Category = "";
                item.DataObject = stTooltipID;
                item.Tag = PropertyViewItemTag.ElementName;
                node.Item = item;

                if (node is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)node).IsFunctionAvailable("SetId"))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.AppendChild(xmlDoc.CreateElement("Input"));
                    xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("Value"));
                    xmlDoc.DocumentElement["Value"].InnerText = item.Name;
                    ((IGenericInterfaceExtensionProvider)node).CallFunction("SetId", xmlDoc);
                }

                if (node is IPropertyViewNode3) (node as IPropertyViewNode3).SortFlag = 21;//after ElementName

                _sentinel.AppendChild(node);
                // Keyed by the tooltip ID string, just as the text ID node is keyed by its own
                // string.
                m_htObject2PropertyViewNode[stTooltipID] = node;

                m_htPropertyViewItem2TypeNodeId[node.Item] = node;
            }

        }

        /// <summary>
        /// Erstellt und fügt für jeden definierten Input einen Knoten im PropertyTree ein
        /// </summary>
        /// <param name="theParentNode">Der Parent node unter dem die Inputs Knoten eingefügt werden sollen</param>
        public void AddInputPropertyViewNodes(IPropertyViewNode theParentNode, bool bHideSpecialCases)
        {
            // A `HideChildByName` attribute whose value contains "m_pInputHandler" anywhere
            // suppresses the whole input configuration branch.
            IVisualElementIdentification5 idElement = Common.VisualElementRepository.FindInstalledElement(_stTypeName) as IVisualElementIdentification5;
            if (idElement != null && idElement.HasAttribute("HideChildByName"))
            {
                string hideChild = idElement.GetAttributeValue("HideChildByName");
                if (!string.IsNullOrEmpty(hideChild))
                {
                    if (hideChild.Contains("m_pInputHandler"))
                    {
                        return;
                    }
                }
            }

            CreateComplexInputsIfNeeded();//Other wise there might be <Inputs> in xml file laying around once they are no needed

            // Root of the input configuration, tagged "InputConfigurationRoot"; its category
            // starts empty and is replaced at the end from its children.
            IPropertyViewNode node = Utilities.CreatePropertyViewNode(
                Strings.InputsConfiguration,
                Strings.PropertyNodeInput_Description,
                "",
                PropertyViewAccess.ReadOnly,
                PropertyViewType.None,
                null, "InputConfigurationRoot");

            if (node is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)node).IsFunctionAvailable("SetId"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateElement("Input"));
                xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("Value"));
                xmlDoc.DocumentElement["Value"].InnerText = node.Item.Name;
                ((IGenericInterfaceExtensionProvider)node).CallFunction("SetId", xmlDoc);
            }

            // The event helper adds one node per available event under the root and registers
            // those nodes in both lookup tables.
            InputEventHelper eventHelper = InputEventHelper.CreateInstance(this);

            eventHelper.AddPropertyViewNodes(node, eventHelper.AvailableEvents, m_htObject2PropertyViewNode, m_htPropertyViewItem2TypeNodeId);

            ITypeNode[] childrenOfSimpleInput = null;

            foreach (ComplexInput input in _htConfiguredComplexInputs.Values)
            {
                // In this mode, the two type nodes `bTapOnEnterIfCaptured` and
                // `bToggleOnCapturedUp` of each complex input are set invisible before that input
                // builds its property subtree.
                if (bHideSpecialCases)
                {
                    childrenOfSimpleInput = input.GetTypeNodes();
                    if (childrenOfSimpleInput != null && childrenOfSimpleInput.Length > 0)
                    {
                        for (int i = 0; i < childrenOfSimpleInput.Length; i++)
                        {
                            if ("bTapOnEnterIfCaptured".Equals(childrenOfSimpleInput[i].Name) || "bToggleOnCapturedUp".Equals(childrenOfSimpleInput[i].Name))
                            {
                                Utilities.SetNodeVisible(childrenOfSimpleInput[i], false);
                            }
                        }
                    }
                }

                // Each configured complex input adds its own subtree under the root; these nodes
                // are reached later through `ComplexInput.GetPropertyViewNode` and `GetTypeNode`.
                input.CreatePropertyTree(node, _guidOwningObject, this);
            }

            // The root, with its keyboard-usage node, is attached to the parent only when events
            // or inputs produced at least one child; an empty root is dropped.
            if (node.ChildCount > 0)
            {
                AddKeyboardUsageNode(node);
                InsertNodeToParent(theParentNode, node);
            }
            // The category is recomputed from all children even when the root was not attached.
            IPropertyViewNode2 simple = node as IPropertyViewNode2;
            if (simple != null)
            {
                node.Item.Category = PropertyTreeUtilities.GetCategoryCombinationOfAllChildren(simple);
            }
        }

        /// <summary>
        /// Erstellt einen PropertyView-Node für den UserMgmgt (falls dieser benötigt wird bzw. falls die Hilfsmittel-Property des Elementes mit UserMgmgt konfiguriert wurde.
        /// </summary>
        public void AddUserManagementNode()
        {
            // Returns without adding anything when no user management is configured for this
            // element type and owner.
            if (!Utilities.VisuUsermanagementExists(_stTypeName, OwningObjectGuid, false))
                return;

            UserManagementTag nodeTag = new UserManagementTag(_guidOwningObject);
            // The same list instance is shown as the node's data and wrapped below, so edits
            // through either one reach the same list.
            ArrayList alRights = UserManagementAccessRights;

            IPropertyViewNode node = Utilities.CreatePropertyViewNode(Strings.AccessRights,
                                                                      Strings.UserMgmt_Description,
                                                                      Strings.Category_Standard,
                                                                      PropertyViewAccess.ReadWrite,
                                                                      PropertyViewType.UserMgmt_RightsEditor,
                                                                      alRights, nodeTag);

            if (node is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)node).IsFunctionAvailable("SetId"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateElement("Input"));
                xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("Value"));
                xmlDoc.DocumentElement["Value"].InnerText = node.Item.Name;
                ((IGenericInterfaceExtensionProvider)node).CallFunction("SetId", xmlDoc);
            }

            // The ID is set here after the generic SetId call; nodes that support both get it
            // twice with the same name.
            IPropertyViewNode3 node3 = node as IPropertyViewNode3;
            if (node3 != null)
            {
                node3.SetId(Strings.AccessRights);
                // Such a large value sorts the access rights node after the name (10) and ID (21)
                // nodes.
                node3.SortFlag = 9000000; //High sort flag
            }

            node.Item.ObjectWrapper = new  UserManagementPropertyWrapper(alRights);

            _sentinel.AppendChild(node);
            // The key is the list returned by `UserManagementAccessRights`; ArrayList compares by
            // reference, so a later lookup finds this node only with that same list instance.
            m_htObject2PropertyViewNode[UserManagementAccessRights] = node;

            m_htPropertyViewItem2TypeNodeId[node.Item] = node;
        }

        /// <summary>
        /// Sets the parent link first and then appends; both arguments must be non-null.
        /// </summary>
        private void InsertNodeToParent(IPropertyViewNode nodeParent, IPropertyViewNode node)
        {
            Debug.Assert(nodeParent != null);
            Debug.Assert(node != null);

            node.ParentNode = nodeParent;
            nodeParent.AppendChild(node);
        }

        /// <summary>
        /// Does nothing without a hotkey configuration; otherwise the hotkeys helper builds its
        /// nodes beneath the inputs root.
        /// </summary>
        private void AddKeyboardUsageNode(IPropertyViewNode inputsParentNode)
        {
            Debug.Assert(inputsParentNode != null);

            if (_editorContext.HotkeysConfiguration == null)
                return;

            VisualElementHotkeysHelper hotkeysHelper = new VisualElementHotkeysHelper(this, _editorContext.HotkeysConfiguration);
            hotkeysHelper.BuildPropertyNodes(inputsParentNode);
        }

        /// <summary>
        /// Builds the bulk of the property tree by walking the description tree with a visitor that
        /// appends nodes to `_sentinel` and fills both lookup tables.
        /// </summary>
        private void AddGenericPropertyViewNodes()
        {
            // A negative project handle in the editor context is replaced by the primary project's
            // handle when a primary project exists.
            int nProjectHandle = _editorContext.ProjectHandle;
            if (nProjectHandle < 0 && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            IVisualElementIdentification idElement = Common.VisualElementRepository.FindInstalledElement(_stTypeName);
            ITypeNodeTree tree = DescriptionTree;

            PropertyTreeGeneratorVisitor visitor = new PropertyTreeGeneratorVisitor(_sentinel, tree, m_htPropertyViewItem2TypeNodeId, m_htObject2PropertyViewNode,
                                                                                    nProjectHandle, _guidOwningObject, _editorContext.TargetConstraints,
                                                                                    _editorContext.CurrentlyActiveStyle, _stName, idElement as IVisualElementIdentification5);
            visitor.SetCaller(this);

            // Table and ComboBoxTable elements get some type nodes hidden before the walk, so the
            // visitor sees the reduced tree.
            if (tree != null && _stName == "Table" || _stName == "ComboBoxTable")
            {
                TreeBuilder.Instance.HideNodes(tree, this);
            }

            tree.Accept(visitor);
        }

        /// <summary>
        /// Removes the member from this element's member list, after which `GetVisualElemMember`
        /// with `bCreate` would make a new one.
        /// </summary>
        internal void Remove(IVisualElemMember visualElemMember)
        {
            _memberList.Remove(visualElemMember);
        }

        /// <summary>
        /// Returns null for a null key, a missing key or a stored value that is not a
        /// `GenericVisualElem`.
        /// </summary>
        internal GenericVisualElem GetSubelement(object key)
        {
            GenericVisualElem veSubelement = null;

            if (key != null && _subElements.ContainsKey(key))
            {
                Object objToTest = _subElements[key];
                if (objToTest is GenericVisualElem)
                {
                    veSubelement = (GenericVisualElem)objToTest;
                }
            }

            return veSubelement;
        }

        /// <summary>
        /// Drops every stored member by swapping in a fresh empty list and giving it this element
        /// as owner.
        /// </summary>
        internal void DeleteVisualElemMembers()
        {
            _memberList = new VisualElemMemberList();
            _memberList.SetOwner(this);
        }

        #endregion VisuElementDesignTime

        #endregion


        #region IVisualElem2 Members

        /// <summary>
        /// Returns the IVisualElemMember pointed to by the specified path.
        /// </summary>
        /// <param name="stPathForCRCCalculation">The path for the TypeNode.</param>
        public IVisualElemMember GetVisualElemMember(string stPathForCRCCalculation)
        {
            // The member ID is the CRC32 of the parent path followed by the given path, so the
            // same relative path gives different IDs in elements with different parent paths.
            return this.GetVisualElemMember(Utilities.CalculateCrc32(_stParentPath + stPathForCRCCalculation), stPathForCRCCalculation, false, null);
        }

        /// <summary>
        /// Returns the IVisualElemMember pointed to by the specified path.
        /// </summary>
        /// <param name="stPathForCRCCalculation">The path for the TypeNode.</param>
        /// <param name="bCreate">If true, creates the element if it doesn't exist.</param>
        public IVisualElemMember GetVisualElemMember(string stPathForCRCCalculation, bool bCreate, object initValue)
        {
            // Same ID rule as the overload above, with creation and an initial value passed
            // through.
            return GetVisualElemMember(Utilities.CalculateCrc32(_stParentPath + stPathForCRCCalculation), stPathForCRCCalculation, bCreate, initValue);
        }

        /// <summary>
        /// Return the IVisualElemMember pointed to by TypeNodeId.
        /// </summary>
        /// <param name="id">TypeNodeId</param>
        /// <param name="bCreate">If true, creates the element if it doesn't exist.</param>
        /// <param name="initValue">initial value</param>
        public IVisualElemMember GetVisualElemMember(long id, string stPathForDebuggingPurposesOnly, bool bCreate, object initValue)
        {
            // Looks the member up by type-node ID; it is created and added only when it is missing
            // and `bCreate` is true.
            IVisualElemMember member = this._memberList.GetVisualElemMemberByTypeNodeId(id);

            if (member == null && bCreate)
            {
                if (initValue == null)
                {
                    // Without an initial value, the default comes from the property node's data,
                    // so the tree is built first if no node has been registered yet.
                    if (this.m_htObject2PropertyViewNode.Count == 0)
                    {
                        this.CreatePropertyTree();
                    }

                    IPropertyViewNode node = GetPropertyViewNode((object)id);

                    // With no matching property node, the new member starts with an empty string
                    // as its value.
                    if (null == node)
                        member = new VisualElemMember(id, _stParentPath + stPathForDebuggingPurposesOnly, string.Empty);
                    else
                        member = new VisualElemMember(id, _stParentPath + stPathForDebuggingPurposesOnly, node.Item.DataObject);
                }
                else
                    member = new VisualElemMember(id, this._stParentPath + stPathForDebuggingPurposesOnly, initValue);

                // The member has just been constructed and is added so that the next lookup with
                // the same ID finds it.
                if (member != null)
                    this._memberList.Add(member);
            }

            return member;
        }

        /// <summary>
        /// Returns the corresponding PropertyViewNode (is an IPropertyViewNode) or
        /// null if nodeOrTypeID is neither a PropertyNode nor a TypeID.
        /// </summary>
        public object GetPropertyNodeAsObject(object obj)
        {
            return GetPropertyViewNode(obj);
        }

        /// <summary>
        /// Returns the IPropertyViewNode for the object (e.g. the TypeNodeId (long), or the Designation).
        /// </summary>
        public IPropertyViewNode GetPropertyViewNode(object obj)
        {
            // Hashtable throws on a null key, so a null argument returns null before the lookup.
            if (obj == null)
            {
                return null;
            }

            IPropertyViewNode node = (IPropertyViewNode)this.m_htObject2PropertyViewNode[obj];

            if (node != null)
            {
                return node;
            }

            // Keys not in the table are tried against each complex input in turn, and the first
            // node found wins.
            ComplexInput[] input = this.ConfiguredComplexInputs;

            foreach(ComplexInput i in input)
            {
                node = i.GetPropertyViewNode(obj);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Liefert den entsprechenden TypeNode (ITypeNode) zu einem Property-Knoten.
        /// </summary>
        public ITypeNode GetTypeNodeByObject(object propertyNode)
        {
            // The argument must be null or an `IPropertyViewNode`; any other type makes the cast
            // throw.
            return GetTypeNode((IPropertyViewNode)propertyNode);
        }

        /// <summary>
        /// Liefert den entsprechenden TypeNode zu einem Property-Knoten.
        /// </summary>
        public ITypeNode GetTypeNode(IPropertyViewNode propertyNode)
        {
            // Finds the type node for a property node in four steps and returns the first hit:
            // direct table entry, reverse scan of the object table, complex inputs, then matching
            // node IDs.
            if (propertyNode == null)
            {
                return null;
            }

            // Indexes the item table with the node and returns the value only when it is a type
            // node.
            ITypeNode typeNode = this.m_htPropertyViewItem2TypeNodeId[propertyNode] as ITypeNode;
            if (typeNode != null)
            {
                return typeNode;
            }

            // Reverse search: returns a key that is a type node and maps to this exact node; the
            // cost grows with the table size.
            foreach (Object o in this.m_htObject2PropertyViewNode.Keys)
            {
                if (this.m_htObject2PropertyViewNode[o].Equals(propertyNode) && o is ITypeNode)
                {
                    return o as ITypeNode;
                }
            }

            foreach(ComplexInput input in this._htConfiguredComplexInputs.Values)
            {
                Object o = input.GetTypeNode(propertyNode);
                if(o != null && o is ITypeNode){
                    return o as ITypeNode;
                }
            }

            // Last resort for a different node instance with the same non-empty
            // `IPropertyViewNode3` ID, such as a node from an earlier build of the tree.
            foreach (Object o in this.m_htObject2PropertyViewNode.Keys)
            {
                IPropertyViewNode pvn = (m_htObject2PropertyViewNode[o] as IPropertyViewNode);
                if (pvn != null && pvn is IPropertyViewNode3 && propertyNode is IPropertyViewNode3 && (pvn as IPropertyViewNode3).GetId() == (propertyNode as IPropertyViewNode3).GetId() && !String.IsNullOrEmpty((pvn as IPropertyViewNode3).GetId()) && o is ITypeNode)
                {
                    return o as ITypeNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an object containing frame information if the instance represents a frame (frame.IsFrame).
        /// <seealso cref="IsFrame"/>
        /// </summary>
        public IVisualFrameInfo FrameInformation
        {
            get
            {
                // Null when this element is not a frame, which is exactly what `IsFrame` tests.
                return _FrameInfo;
            }
        }

        /// <summary>
        /// Returns true if the instance represents a frame (Constant.VisualElementIdentifications.CFrameIdentification).
        /// <seealso cref="FrameInformation"/>
        /// </summary>
        public bool IsFrame
        {
            get
            {
                return this._FrameInfo != null;
            }
        }

        /// <summary>
        /// Returns VisualElement specific additional data
        /// </summary>
        /// <param name="whichData">Key to specify the additional data</param>
        /// <returns>Data or null if there is no data described by key</returns>
        public object GetAdditionalData(object whichData)
        {
            object data = null;
            // Without a delegate there is no element-specific data and null is returned for every
            // key.
            if (_visualElemDelegate != null)
            {
                data = _visualElemDelegate.GetAdditionalData(whichData, this);
            }

            return data;
        }

        /// <summary>
        /// Gibt alle internen im InputHandler zusätzlich zu definierenden Inputs zurück.
        /// D.h. die Events, die nicht automatisch über ihre IsHandled... Eigenschaft erzeugt und verdrahtet werden.
        /// </summary>
        ///
        ///
        /// <value>Eine Menge von IInputEvents</value>
        /// <seealso cref="IInputEvent">IInputEvent</seealso>
        /// <seealso cref="Utilities.CalculateCrc32">Utilities.CalculateCrc32</seealso>
        public IInputEvent[] InternalInputEvents
        {
            get
            {
                IInputEvent[] inputEvents = null;

                // Without a delegate an empty array is returned, so callers can iterate without a
                // null check.
                if (_visualElemDelegate == null)
                {
                    inputEvents = new IInputEvent[0];
                }
                else
                {
                    // The delegate gets the subelement table and this element to build the events.
                    inputEvents = _visualElemDelegate.GetInternalInputEvents(_subElements, this);
                }

                return inputEvents;
            }
        }

        #endregion

        #region IMessageTarget Members
        private void OnElementDescriptionChanged(object sender, VisualElementDescriptionChangedEventArgs e)
        {
            // Any change to the element description is forwarded as a general element change.
            OnElementChanged();
        }

        /// <summary>
        /// Applies a move or resize of the element's rectangle: the offset is applied first, then
        /// the stretch around the possibly adjusted new location.
        /// </summary>
        private void OnRectangleChanged(object sender, VisualElementRectangleChangedEventArgs e)
        {
            int xOff;
            int yOff;
            double xStretch;
            double yStretch;
            bool bForceMirrorX;
            bool bForceMirrorY;

            Rectangle r = e.NewRectangle;
            // `r` is passed by reference because Shift and Ctrl handling can change its position
            // and size before its location is used below.
            GetOffsetAndStretch(e.OldRectangle, ref r, out xOff, out yOff, out xStretch, out yStretch, out bForceMirrorX, out bForceMirrorY, (VisualElem.RectEditPoint)_veVisualElem.TheModifyPoint);

            // The offset is skipped when the rectangle did not move.
            if (xOff != 0 || yOff != 0)
            {
                this.Offset(xOff, yOff);
            }

            Point p = r.Location;
            this.StretchElem(p, xStretch, yStretch, bForceMirrorX, bForceMirrorY);

        }

        /// <summary>
        /// Derives the offset and the x and y stretch factors from the old and new rectangles.
        /// Shift on a corner keeps the aspect ratio, and Ctrl resizes around the centre. Ctrl is
        /// ignored when `_bIgnoreCtrl` is set.
        /// </summary>
        private void GetOffsetAndStretch(Rectangle rOld, ref Rectangle rNew, out int xOff, out int yOff, out double xStretch, out double yStretch,
            out bool bForceMirrorX, out bool bForceMirrorY, VisualElem.RectEditPoint modifyPoint)
        {
            bool bShiftIsPressed = false;
            bool bCTRLisPressed = false;

            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                bShiftIsPressed = true;
            }

            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                bCTRLisPressed = true;
            }

            if (this._bIgnoreCtrl)
            {
                bCTRLisPressed = false;
            }

            // Plain offsets, e.g. old X 10 and new X 25 give xOff 15; the modifier branches may
            // overwrite them.
            xOff = rNew.X - rOld.X;
            yOff = rNew.Y - rOld.Y;

            bForceMirrorX = false;
            bForceMirrorY = false;
            // A zero old width cannot be divided by, so the stretch stays 1.0 and a negative new
            // width forces a horizontal mirror instead.
            if (rOld.Width == 0)
            {
                if (rNew.Width < 0)
                {
                    bForceMirrorX = true;
                }

                xStretch = 1.0;
            }
            else
            {
                // e.g. a width going from 100 to 150 gives an xStretch of 1.5.
                xStretch = ((double)rNew.Width) / rOld.Width;
            }

            if (rOld.Height == 0)
            {
                if (rNew.Height < 0)
                {
                    bForceMirrorY = true;
                }

                yStretch = 1.0;
            }
            else
            {
                yStretch = ((double)rNew.Height) / rOld.Height;
            }

            // Shift without Ctrl on a corner handle sets both factors to the larger one, e.g. 1.5
            // and 1.2 become 1.5 and 1.5 with `bSwitched` set.
            if (bShiftIsPressed && !bCTRLisPressed)
            {
                if (modifyPoint == VisualElem.RectEditPoint.TopLeft || modifyPoint == VisualElem.RectEditPoint.TopRight || modifyPoint == VisualElem.RectEditPoint.BottomLeft || modifyPoint == VisualElem.RectEditPoint.BottomRight)
                {
                    bool bSwitched = false;
                    if (xStretch > yStretch)
                    {
                        bSwitched = true;
                        yStretch = xStretch;
                    }
                    else
                    {
                        xStretch = yStretch;
                    }

                    double dTemp;
                    double dHelp;
                    // When the top edge moves, the height is rebuilt from the common factor with
                    // the bottom edge fixed, e.g. Y 10, height 100 and factor 1.5 give height 150,
                    // Y -40 and yOff -50.
                    if ((bSwitched && modifyPoint == VisualElem.RectEditPoint.TopRight) || modifyPoint == VisualElem.RectEditPoint.TopLeft)
                    {
                        dTemp = rOld.Height * xStretch;
                        dHelp = rOld.Height - dTemp;
                        rNew.Y = (int)(rOld.Y + Math.Round(dHelp));
                        rNew.Height = (int)Math.Round(dTemp);
                        yOff = rNew.Y - rOld.Y;
                    }

                    // When the left edge moves, the width is rebuilt with the right edge fixed,
                    // and X and xOff are shifted by the difference.
                    if ((!bSwitched && modifyPoint == VisualElem.RectEditPoint.BottomLeft) || modifyPoint == VisualElem.RectEditPoint.TopLeft)
                    {
                        double dTemp2 = rOld.Width * yStretch;
                        double dHelp2 = rOld.Width - dTemp2;
                        rNew.X = (int)(rOld.X + Math.Round(dHelp2));
                        rNew.Width = (int)Math.Round(dTemp2);
                        xOff = rNew.X - rOld.X;
                    }
                }
            }
            else if (bCTRLisPressed)
            {
                // bCTRLisPressed == true

                if (bShiftIsPressed)
                {
                    // Ctrl and Shift together on a corner also equalize the factors before the
                    // centred resize below.
                    if (modifyPoint == VisualElem.RectEditPoint.TopLeft || modifyPoint == VisualElem.RectEditPoint.TopRight || modifyPoint == VisualElem.RectEditPoint.BottomLeft || modifyPoint == VisualElem.RectEditPoint.BottomRight)
                    {
                        if (xStretch > yStretch)
                        {
                            yStretch = xStretch;
                        }
                        else
                        {
                            xStretch = yStretch;
                        }
                    }
                }

                // Dragging one edge by d grows the size by 2d in total, so the factor becomes
                // 2s-1. e.g. height 100 dragged to 110 gives s 1.1, factor 1.2 and a growth of 20.
                double dYStretch = yStretch * 2 - 1;
                double dWidthFrame = rOld.Height * dYStretch - rOld.Height;
                // für gerade Breiten
                if ((int)Math.Round(dWidthFrame) % 2 != 0)
                {
                    // Odd growth is bumped up by one, e.g. 15 becomes 16, so the two sides can
                    // move by equal whole pixels.
                    dWidthFrame += 1;
                }

                rNew.Height = (int)Math.Round(rOld.Height + dWidthFrame);
                // Centres the new height: with growth 20 the top moves up by 10 and yOff becomes
                // -10.
                rNew.Y = rOld.Y - (int)Math.Round((rNew.Height - rOld.Height) / 2.0);
                yOff = rNew.Y - rOld.Y;
                if (rOld.Height != 0)
                {
                    // The factor is recomputed from the rounded height, e.g. 120/100 gives 1.2, so
                    // the stretch matches the pixels actually used.
                    yStretch = ((double)rNew.Height) / rOld.Height;
                }

                // Same centred rule for the width, e.g. width 200 dragged to 230 gives factor 1.3
                // and growth 60, so the new width is 260 and X moves left by 30.
                double dXStretch = xStretch * 2 - 1;
                double dHeightFrame = rOld.Width * dXStretch - rOld.Width;

                // für gerade Breiten
                if ((int)Math.Round(dHeightFrame) % 2 != 0)
                {
                    dHeightFrame += 1;
                }

                rNew.Width = (int)Math.Round(rOld.Width + dHeightFrame);
                rNew.X = rOld.X - (int)Math.Round((rNew.Width - rOld.Width) / 2.0);
                xOff = rNew.X - rOld.X;
                if (rOld.Width != 0)
                {
                    xStretch = ((double)rNew.Width) / rOld.Width;
                }
            }
        }

        /// <summary>
        /// A changed frame reference drops the stored member of the counter type node so that its
        /// value is created again, then the property tree is rebuilt.
        /// </summary>
        private void OnFrameReferenceChanged(IBasicTypeNode tnCounter)
        {
            if (tnCounter != null)
            {
                //Neuen Frame ermitteln, indem altes Member gelöscht wird
                IVisualElemMember member = GetVisualElemMember(((ITypeNode)tnCounter).CRCIdNumber, ((ITypeNode)tnCounter).CompletePath, false, null);
                // The member is looked up without creating it, so a missing member leaves the list
                // unchanged.
                if (member != null)
                {
                    _memberList.Remove(member);
                }
            }

            // The tree is rebuilt even when no counter node is given.
            CreatePropertyTree();
        }


        #endregion

        #region IVisualElem Members

        /// <summary>
        /// Returns guids which can be specified in GenericVisualElem.new(bool bUseOnlyDescriptionTree, Guid[] guidsLanguageModel).
        /// GenericVisualElem.new must be called in a ObjectExtension with the code path in Core/IEC_VisuElems/GenericVisualElem/GenericVisualelem.new. 
        /// </summary>
        /// <returns></returns>
        public Guid[] GetElementSpecificLanguageModelGuids()
        {
            // Returns the field itself, so `UpdateElementSpecificLanguageModelGuids` changes what
            // earlier callers hold.
            return this._guidsLanguageModel;
        }

        public void UpdateElementSpecificLanguageModelGuids()
        {
            // Replaces each GUID in place with a new random one; the array keeps its length, and
            // an empty array stays empty.
            for (int i = 0; i < this._guidsLanguageModel.Length; i++)
            {
                this._guidsLanguageModel[i] = Guid.NewGuid();
            }
        }
        #endregion


        #region IVisualElem17 Members
        /// <summary>
        /// Gets or sets the edit state of the VisualElement, e.g. selection. If this property is not set
        /// a backup will no save the whole state. For example: TreeView item selection will not be kept.
        /// </summary>
        public IVisualElemEditState EditState
        {
            get
            {
                // Every read returns a new snapshot object built from the current state.
                return new ElementEditState(this);
            }
            set
            {
                // Only `ElementEditState` values are applied; null or any other implementation is
                // ignored without error.
                if (value != null && value is ElementEditState)
                {
                    ((ElementEditState)value).AssignToElem(this);
                }
            }
        }
        #endregion

        #region IVisualElem17 Members

        /// <summary>
        /// Is called to set available keys provider and the current configuration.
        /// </summary>
        /// <param name="availableKeysProvider">available hotkeys provider</param>
        /// <param name="hotkeysConfig">current hotkeys configuration</param>
        public void SetHotkeysInformation(Object availableKeysProvider, Object hotkeysConfig)
        {
            // The `as` casts turn arguments of the wrong type into null before they are stored.
            this._editorContext.SetHoteysInfo(availableKeysProvider as IAvailableHotkeysProvider, hotkeysConfig as IHotkeysConfiguration);
        }

        /// <summary>
        /// Informs about configuration change of hotkeys.
        /// </summary>
        public event VisualElementHotkeyConfigurationChangedEventHandler HotkeysChanged;

        /// <summary>
        /// Raise hotkeys changed (base method which is not used because of cross dll problems). 
        /// </summary>
        /// <param name="eventArgs">Changed hotkeys</param>
        /// <exception cref="ArgumentNullException">Thrown if event arguments are null</exception>
        internal void RaiseHotkeysChanged(VisualElementHotkeyConfigurationChangedEventArgs eventArgs)
        {
            // Null event arguments are rejected with ArgumentNullException before any subscriber
            // runs.
            if (eventArgs == null)
            {
                throw new ArgumentNullException("eventArgs");
            }

            // Raises the event only when a handler is attached, passing this element as the
            // sender.
            if (HotkeysChanged != null)
            {
                this.HotkeysChanged(this, eventArgs);
            }
        }
        #endregion

    }
}
