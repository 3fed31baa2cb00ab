/*
 * Represents one configurable input of a visual element: its signature name, name, description and
 * a member list holding the configured values. The description tree is taken from a shared
 * optimized tree looked up by signature name and is combined with this instance's member list on
 * each read. CreatePropertyTree builds a property view group for the input and fills two maps,
 * property item to type node id and object to property node; PropertiesChanged later uses them to
 * write edited values back into members. Instances come from CreateComplexInput, and a
 * deserialized stored tree is turned into a member list once in AfterDeserialize.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
    [TypeGuid("{1DE566F6-72A7-494C-9353-9A418172C96E}")]
    [StorageVersion("3.3.0.0")]
    public class ComplexInput : GenericObject2, IComplexInput3
    {
        #region Fields
        #region object model

        /// <summary>
        /// Holds the stored tree only between loading and AfterDeserialize, which converts it into
        /// the member list and then clears it.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DescriptionTree")]
        [DefaultDuplication(DuplicationMethod.CopyReference)]
        private ITypeNodeTree _DescriptionTree;
        /// <summary>
        /// Loaded from the signature name on first need and reused afterwards.
        /// </summary>
        private OptimizedTypeNodeTree _optimizedDescriptionTree;

        /// <summary>
        /// Holds values keyed by type node id; GetVisualElemMember appends entries on demand.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("VisualElemMemberList")]
        [DefaultDuplication(DuplicationMethod.CopyReference)]
        private VisualElemMemberList _memberList;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("SignatureName")]
        [DefaultDuplication(DuplicationMethod.CopyReference)]
        private string _stSignName;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Name")]
        [DefaultDuplication(DuplicationMethod.CopyReference)]
        private string _stName;
        /// <summary>
        /// Set only by UpdateLocalization; while it is null, LocalizedName falls back to the stored
        /// name.
        /// </summary>
        private string _stNameLocalized;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Description")]
        [DefaultDuplication(DuplicationMethod.CopyReference)]
        private string _stDescription = String.Empty;
        private string _stDescriptionLocalized;

        #endregion

        #region working

        /// <summary>
        /// Maps property items to boxed long type node ids; PropertiesChanged unboxes them as long.
        /// </summary>
        private Hashtable _htPropertyItem2TypeNodeId = new Hashtable();
        /// <summary>
        /// Maps objects to their property view nodes; GetTypeNode searches it in reverse.
        /// </summary>
        private Hashtable _htObject2PropertyNode = new Hashtable();

        #endregion

        #endregion

        #region Ctor and co



        public ComplexInput() { }

        /// <summary>
        /// Rejects null, initializes from the information, and applies localization only when the
        /// information also implements IVisualElementInputInformation5.
        /// </summary>
        public static ComplexInput CreateComplexInput(IVisualElementInputInformation info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            ComplexInput ci = new ComplexInput();
            ci.Init(info);

            IVisualElementInputInformation5 info5 = info as IVisualElementInputInformation5;
            if (info5 != null)
            {
                ci.UpdateLocalization(info5);
            }

            return ci;
        }

        internal void UpdateLocalization(IVisualElementInputInformation5 info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // This overwrites any earlier localized values, including with null, which restores
            // the fallback to the stored texts.
            this._stNameLocalized = info.LocalizedName;
            this._stDescriptionLocalized = info.Description;
        }

        #endregion

        #region IComplexInput implementation

        public bool IsConfigured
        {
            get
            {
                // With the newer compiler and a known tree, the input counts as configured only if
                // at least one value is set and every RequiredConfiguration node is filled.
                // Otherwise it counts as configured when any member's value is non-empty as text,
                // so a stored 0 counts because "0" is not empty.
                if (CompilerVersions.GE_3_3_2_0)
                {
                    IsConfiguredTypeNodeTreeVisitor visitor = new IsConfiguredTypeNodeTreeVisitor();
                    // Refreshes the cached tree on every call, so that the check below does not
                    // run on a stale or missing tree.
                    this._optimizedDescriptionTree = OptimizedTypeNodeTree.TreeForInput(this._stSignName);
                    if (this._optimizedDescriptionTree != null)
                    {
                        return visitor.IsConfigured(this.DescriptionTree);
                    }
                }
                for (int i = 0; i < _memberList.Count; i++)
                {
                    IVisualElemMember member = _memberList[i];
                    if (member.Value != null
                        && member.Value.ToString().Length > 0)
                    {
                        return true;
                    }
                }

                return false;
            }


        }
        #endregion

        public IPropertyViewNode GetPropertyViewNode(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Unknown objects yield null.
            return (IPropertyViewNode)_htObject2PropertyNode[obj];
        }

        public ITypeNode GetTypeNode(IPropertyViewNode propertyNode)
        {
            if (propertyNode == null)
            {
                return null;
            }

            // Linear reverse lookup that returns the first ITypeNode key mapped to the given node.
            foreach (object obj in _htObject2PropertyNode.Keys)
            {
                if (_htObject2PropertyNode[obj].Equals(propertyNode)
                    && obj is ITypeNode)
                {
                    return obj as ITypeNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Both maps are filled together while building the property tree, so they are cleared
        /// together.
        /// </summary>
        internal void InvalidatePropertyView()
        {
            _htObject2PropertyNode.Clear();
            _htPropertyItem2TypeNodeId.Clear();
        }

        #region object model properties

        public string Name
        {
            get
            {
                return this._stName;
            }
        }

        public string Description
        {
            get
            {
                // A localized description wins even when it is an empty string, since only null
                // falls back.
                if (_stDescriptionLocalized != null)
                    return _stDescriptionLocalized;
                return this._stDescription;
            }
        }

        public string ImplementationName
        {
            get
            {
                return this._stSignName;
            }
        }

        /// <summary>
        /// Write-only setter; null is rejected so that the tree lookup always has a name.
        /// </summary>
        internal string ImplementationNameInternal
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ImplementationNameInternal");
                }

                this._stSignName = value;
            }
        }

        public ITypeNodeTree DescriptionTree
        {
            // Combines the shared optimized tree with this instance's member list on each read, so
            // the result reflects the current values.
            get
            {
                if (this._optimizedDescriptionTree == null)
                {
                    this._optimizedDescriptionTree = OptimizedTypeNodeTree.TreeForInput(_stSignName);
                }

                return this._optimizedDescriptionTree.GetTypeNodeTreeByInstance(this._memberList, null, VisualTargetType.None, null);
            }
        }

        internal ITypeNode[] GetTypeNodes()
        {
            if (this._optimizedDescriptionTree == null)
            {
                this._optimizedDescriptionTree = OptimizedTypeNodeTree.TreeForInput(_stSignName);
            }
            // Returns the bare node array, without the member values that DescriptionTree merges
            // in.
            return this._optimizedDescriptionTree.TypeNodes;
        }

        /// <summary>
        /// A missing member is created and appended so that later lookups find it; its name and
        /// value come from the mapped property view node, or else it gets an empty name and a null
        /// value.
        /// </summary>
        public IVisualElemMember GetVisualElemMember(long id)
        {
            IVisualElemMember ivem = _memberList.GetVisualElemMemberByTypeNodeId(id);
            if (ivem == null)
            {
                IPropertyViewNode pvn = GetPropertyViewNode(id);

                if (pvn != null)
                {
                    ivem = new VisualElemMember(id, pvn.Item.Name, pvn.Item.DataObject);
                }
                else
                {
                    ivem = new VisualElemMember(id, String.Empty, null);
                }

                _memberList.Add(ivem);
            }

            return ivem;
        }


        public void CreatePropertyTree(IPropertyViewNode pnRoot, Guid owningObjectGuid, GenericVisualElem caller)
        {
            // Clears both maps first so that entries from a previously built tree do not linger.
            InvalidatePropertyView();

            IPropertyViewNode pvnInput = Utilities.CreatePropertyViewNode(LocalizedName, Description, "", PropertyViewAccess.Public, PropertyViewType.Group, null, null);

            if (pvnInput is IGenericInterfaceExtensionProvider
                && ((IGenericInterfaceExtensionProvider)pvnInput).IsFunctionAvailable("SetId"))
            {
                // Builds the request <Input><Value>name</Value></Input> that passes the node's
                // item name as its id.
                XmlDocument requestForId = new XmlDocument();
                requestForId.AppendChild(requestForId.CreateElement("Input"));
                requestForId.DocumentElement.AppendChild(requestForId.CreateElement("Value"));
                requestForId.DocumentElement["Value"].InnerText = pvnInput.Item.Name;
                ((IGenericInterfaceExtensionProvider)pvnInput).CallFunction("SetId", requestForId);
            }


            pnRoot.AppendChild(pvnInput);

            pvnInput.ParentNode = pnRoot;

            int iprojectHandle = caller._EditorContext.ProjectHandle;

            // A negative handle from the editor context falls back to the primary project's
            // handle, if a primary project exists.
            if (iprojectHandle < 0 && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                iprojectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            PropertyTreeGeneratorVisitor visitor = new PropertyTreeGeneratorVisitor(pvnInput,
                null, this._htPropertyItem2TypeNodeId, this._htObject2PropertyNode,
                iprojectHandle,
                owningObjectGuid, null, null, String.Empty, null);


            // Every node the visitor creates is tagged with the element's identification and this
            // input's name.
            visitor.TagToSetInAllCreatedNodes = new ComplexInputTag(caller.Identification, this._stName);

            visitor.SetCaller(caller);

            // Visiting fills the two maps that PropertiesChanged and GetTypeNode depend on.
            this.DescriptionTree.Accept(visitor);

            IPropertyViewNode2 pvn2 = pvnInput as IPropertyViewNode2;
            if (pvn2 != null)
            {
                //calculate the special category from the difference categories of the children if all categories are the same.
                pvnInput.Item.Category = PropertyTreeUtilities.GetCategoryCombinationOfAllChildren(pvn2);
                //if there is still no category (no children, or case above), assign a default category
                if (String.IsNullOrEmpty(pvnInput.Item.Category))
                    PropertyTreeUtilities.AssignCategoryRecursively(pvn2, "Input|Standard");
            }
        }

        /// <summary>
        /// Used when an item is not found directly: it matches nodes by a non-empty
        /// IPropertyViewNode3 id and returns the type node id stored for the matching item.
        /// </summary>
        private object GetTypeNodeId(IPropertyViewNode pn)
        {
            foreach (object obj in this._htObject2PropertyNode.Keys)
            {
                IPropertyViewNode per = this._htObject2PropertyNode[obj] as IPropertyViewNode;
                if (per != null
                    && per is IPropertyViewNode3
                    && pn is IPropertyViewNode3
                    && ((IPropertyViewNode3)per).GetId() == ((IPropertyViewNode3)pn).GetId()
                    && !string.IsNullOrEmpty(((IPropertyViewNode3)per).GetId()))
                {
                    return this._htPropertyItem2TypeNodeId[per.Item];
                }
            }

            return null;
        }

        /// <summary>
        /// The values are paired with the nodes by index; the old values are returned in the same
        /// order, except that a mapped node with a null new value adds no entry.
        /// </summary>
        public ArrayList PropertiesChanged(object[] changedNodes, ArrayList values)
        {
            int idx = 0;
            ArrayList oldValues = new ArrayList();
            foreach (IPropertyViewNode pv in changedNodes)
            {
                object newValue = values[idx];

                object typeNodeId = this._htPropertyItem2TypeNodeId[pv.Item];
                if (typeNodeId == null)
                {
                    typeNodeId = GetTypeNodeId(pv);
                }

                if (typeNodeId != null)
                {
                    // Unboxing requires the stored id to be a boxed long.
                    long lTypeNodeId = (long)typeNodeId;
                    IVisualElemMember member = GetVisualElemMember(lTypeNodeId);
                    Debug.Assert(member != null);
                    if (member != null
                        && newValue != null)
                    {
                        oldValues.Add(member.Value);
                        // The property item and the member are both updated, so the view and the
                        // stored value agree.
                        pv.Item.DataObject = newValue;
                        member.Value = newValue;
                    }
                }
                else
                {
                    // An unmapped node has nothing written; its current value is returned
                    // unchanged.
                    oldValues.Add(pv.Item.DataObject);
                }

                idx++;
            }

            return oldValues;
        }
        public string LocalizedName
        {
            get
            {
                // Falls back to the stored name when no localization was applied.
                return _stNameLocalized != null ?
                        _stNameLocalized : _stName;
            }
        }

        #endregion

        /// <summary>
        /// Needs a non-null stored tree; AfterDeserialize checks this before calling it.
        /// </summary>
        public void CreateMemberListFromDescriptionTree()
        {
            _memberList = new VisualElemMemberList();
            VisualElemMemberListGeneratorVisitor memberList = new VisualElemMemberListGeneratorVisitor(_memberList);
            this._DescriptionTree.Accept(memberList);
            // Initialize Member list only once! reset the internal description tree
            this._DescriptionTree = null;
        }

        #region dynamic actions

        public override void AfterDeserialize()
        {
            // The base class is restored first, and only then is the loaded tree converted.
            base.AfterDeserialize();
            if (_DescriptionTree != null)
            {
                CreateMemberListFromDescriptionTree();
            }
        }

        /// <summary>
        /// Call after pv clone
        /// </summary>
        internal Hashtable PropertyItem2TypeNodeIdTable
        {
            get { return this._htPropertyItem2TypeNodeId; }
            set { this._htPropertyItem2TypeNodeId = value; }
        }
        /// <summary>
        /// Call after pv clone
        /// </summary>
        internal Hashtable Object2PropertyNodeTable
        {
            get { return this._htObject2PropertyNode; }
            set { this._htObject2PropertyNode = value; }
        }


        #endregion


        /// <summary>
        /// Copies the identity and text fields, starts an empty member list and loads the optimized
        /// tree right away.
        /// </summary>
        private void Init(IVisualElementInputInformation info)
        {
            this._stSignName = info.TypeName;
            this._stName = info.Name;
            this._stDescription = info.Description;
            this._memberList = new VisualElemMemberList();

            this._optimizedDescriptionTree = OptimizedTypeNodeTree.TreeForInput(info.TypeName);
        }
    }
}
