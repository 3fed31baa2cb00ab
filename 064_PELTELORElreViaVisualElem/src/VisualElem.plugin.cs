/*
 * Describes a tree of typed variable nodes and the enum value lists that go with them. The
 * abstract TypeNode keeps the children, attributes linked to the parent's attributes, a name, a
 * type, localization ids and two ids: a short IdNumber and a long CRC id taken from the dotted
 * path or a ChecksumId attribute. The constructor reserves a short id in a shared Hashtable and
 * computes the CRC id. AddChild wires in parent, owner and checksum overrides, then tells the
 * owning visual element to rebuild its description tree. Clone copies the base part through
 * CloneIntoTypeNode, then the subclass fields, then calls AfterClone to relink the cloned
 * children. Array, pointer and structured subclasses add bounds, an animation flag and an assigned
 * or display value.
 */
namespace PELTELOR.ElreVia.VisualElem
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    /// Type node for an array; the bounds are plain ints that are stored exactly as set, with no
    /// check that the lower bound is at most the upper.
    /// </summary>
    [TypeGuid("{B39AD3ED-6BF4-4180-84F6-6072998A3DC1}"), StorageVersion("3.3.0.0")]
    public class ArrayTypeNode : TypeNode, IArrayTypeNode, ITypeNode, IEnumerable
    {
        /// <summary>
        /// Only changed by the LowerBound setter, or copied by Clone and FlatCopy; both
        /// constructors leave it at zero.
        /// </summary>
        [DefaultSerializationAttribute("ArrayTypeNodeLowerBound"), DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.3.0.0")]
        private int m_iLowerBound;
        [DefaultSerializationAttribute("ArrayTypeNodeUpperBound"), DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.3.0.0")]
        private int m_iUpperBound;

        public ArrayTypeNode()
        {
        }

        /// <summary>
        /// The base constructor takes the type before the name, so the arguments are passed in a
        /// different order; it reserves a short id in ids and computes the CRC id.
        /// </summary>
        public ArrayTypeNode(TypeNode parent, string stName, ITypeNodeType type, Hashtable ids, LocalizationInfo localizationInfo) : base(parent, type, stName, ids, localizationInfo)
        {
        }

        /// <summary>
        /// Double dispatch: visit(this) picks the visitor overload for ArrayTypeNode.
        /// </summary>
        public override void Accept(ITypeNodeVisitor vis)
        {
            vis.visit(this);
        }

        /// <summary>
        /// The order matters: CloneIntoTypeNode copies children, type, name, attributes, ids and
        /// localization, then the bounds are set, and AfterClone must run last so the cloned
        /// children point to this copy. The copy's Parent stays null.
        /// </summary>
        public override object Clone()
        {
            ArrayTypeNode node = new ArrayTypeNode();
            base.CloneIntoTypeNode(node);
            node.m_iLowerBound = this.m_iLowerBound;
            node.m_iUpperBound = this.m_iUpperBound;
            node.AfterClone();
            return node;
        }

        /// <summary>
        /// An array node has no state of its own to take over; MergeChildren still handles its
        /// children.
        /// </summary>
        protected override void MergeNode(TypeNode tnOld)
        {
        }

        public int LowerBound
        {
            get
            {
                return this.m_iLowerBound;
            }
            set
            {
                this.m_iLowerBound = value;
            }
        }

        /// <summary>
        /// A copy without children or parent. ids is null, so no id is reserved. The original _sId
        /// is then written over whatever the constructor chose. The constructor computes the CRC id
        /// while the parent is null and before the attributes are replaced, so the CRC id is not
        /// taken from the source.
        /// </summary>
        public override ITypeNode FlatCopy
        {
            get
            {
                return new ArrayTypeNode(null, base.m_stName, base.m_TypeNodeType, null, base.LocalizationInfo) { 
                    _sId = base._sId, 
                    m_iLowerBound = this.m_iLowerBound, 
                    m_iUpperBound = this.m_iUpperBound, 
                    m_Attributes = base.m_Attributes.DeepCopy
                };
            }
        }

        public int UpperBound
        {
            get
            {
                return this.m_iUpperBound;
            }
            set
            {
                this.m_iUpperBound = value;
            }
        }
    }

    /// <summary>
    /// Base of every type node. Subclasses supply Accept, FlatCopy, Clone and MergeNode, and call
    /// CloneIntoTypeNode and AfterClone when cloning.
    /// </summary>
    [StorageVersion("3.3.0.0"), TypeGuid("{561DC3FA-56C0-4137-BBA0-0B51C64198B4}")]
    public abstract class TypeNode : GenericObject2, ITypeNode, IEnumerable, ITypeNode2, ITypeNode3, INodeWithDescription
    {
        /// <summary>
        /// Holds only TypeNode objects; every loop and the indexer cast entries to TypeNode.
        /// </summary>
        [DefaultSerializationAttribute("TypeNodeChildren"), DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.3.0.0")]
        protected ArrayList m_alChildren = new ArrayList();
        /// <summary>
        /// SetParent links these to the parent node's attributes in the constructor, AfterClone and
        /// AfterDeserialize.
        /// </summary>
        [DefaultDuplicationAttribute(DuplicationMethod.Deep), DefaultSerializationAttribute("TypeNodeAttributes"), StorageVersion("3.3.0.0")]
        protected TypeNodeAttributes m_Attributes = new TypeNodeAttributes2();
        /// <summary>
        /// Not serialized; AfterDeserialize on the parent sets it again for each child.
        /// </summary>
        private TypeNode m_Parent;
        [DefaultSerializationAttribute("TypeNodeName"), StorageVersion("3.3.0.0"), DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        protected string m_stName;
        [DefaultDuplicationAttribute(DuplicationMethod.Deep), DefaultSerializationAttribute("TypeNodeType"), StorageVersion("3.3.0.0")]
        protected ITypeNodeType m_TypeNodeType;
        [DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.4.3.0"), DefaultSerializationAttribute("LibraryId")]
        protected string _stLibraryId;
        [DefaultSerializationAttribute("DescriptionTextID"), StorageDefaultValue(null), StorageVersion("3.5.1.0"), DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        protected string _descriptionTextId;
        [DefaultDuplicationAttribute(DuplicationMethod.Deep), DefaultSerializationAttribute("DisplayTextId"), StorageVersion("3.4.3.0")]
        protected string _stDisplayTextId;
        [DefaultSerializationAttribute("DescriptionUseParent"), StorageVersion("3.5.1.0"), StorageDefaultValue(false), DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        protected bool _useParentDescription;
        /// <summary>
        /// Short id. The constructor makes it unique within the ids table it is given.
        /// UpdateCRCIdNumber derives it from the CRC id only while it equals
        /// TypeTreeGenerator.INVALID_ID.
        /// </summary>
        [DefaultSerializationAttribute("TypeNodeId"), DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.3.0.0")]
        protected short _sId;
        /// <summary>
        /// Long id: a parsed ChecksumId attribute, or the CRC32 of CompletePath (with a prefix when
        /// UpdateCRCIdNumberWithPrefix is used).
        /// </summary>
        [DefaultDuplicationAttribute(DuplicationMethod.Deep), StorageVersion("3.3.0.0"), DefaultSerializationAttribute("TypeNodeIdLong")]
        protected long _lId;
        /// <summary>
        /// Not serialized; SetOwner hands it down the tree, and Invalidate uses it.
        /// </summary>
        protected GenericVisualElem _owner;

        public TypeNode()
        {
        }

        /// <summary>
        /// m_Parent is set first so the CRC computed below uses the full dotted path. With ids, the
        /// id is raised from its current value (0 on a new node) until it is free. For example,
        /// keys 0, 1 and 2 give 3. Keys must be boxed shorts for ContainsKey to match, and stepping
        /// past 32767 wraps to -32768.
        /// </summary>
        public TypeNode(TypeNode parent, ITypeNodeType typeNodeType, string stName, Hashtable ids, LocalizationInfo localizationInfo)
        {
            this.m_Parent = parent;
            this.m_TypeNodeType = typeNodeType;
            this.m_stName = stName;
            if (ids != null)
            {
                while (ids.ContainsKey(this._sId))
                {
                    this._sId = (short) (this._sId + 1);
                }
                ids[this._sId] = this._sId;
            }
            this.UpdateCRCIdNumber();
            if (this.m_Parent != null)
            {
                this.m_Attributes.SetParent(this.m_Parent._Attributes);
            }
            this.LocalizationInfo = localizationInfo;
        }

        /// <summary>
        /// Sets the owner on this node and, recursively, on the whole subtree, so Invalidate
        /// anywhere in it reaches the same element.
        /// </summary>
        internal void SetOwner(GenericVisualElem genericVisualElem)
        {
            this._owner = genericVisualElem;
            foreach (TypeNode node in this.m_alChildren)
            {
                node.SetOwner(this._owner);
            }
        }

        /// <summary>
        /// The parent can give a child its checksum. For example, an attribute "ChecksumIdChildx"
        /// with value "0x1A" becomes the child's ChecksumId, so the child's CRC id becomes 26. The
        /// attribute is only added when the child's attributes are TypeNodeAttributes2, but the
        /// recompute runs either way.
        /// </summary>
        private void HandleChildChecksumIds(TypeNode child)
        {
            if (this.Attributes.HasAttribute("ChecksumIdChild" + child.Name))
            {
                TypeNodeAttributes2 attributes = child.Attributes as TypeNodeAttributes2;
                string attributeValue = this.Attributes.GetAttributeValue("ChecksumIdChild" + child.Name);
                if (attributes != null)
                {
                    attributes.AddAttribute("ChecksumId", attributeValue, false);
                }
                child.UpdateCRCIdNumber();
            }
        }

        /// <summary>
        /// Checks the given node first, then each ancestor up to the root; it returns false only
        /// when no node on that chain has the attribute.
        /// </summary>
        protected bool HasAttributeRecursive(ITypeNode parent, string stAttribute)
        {
            for (ITypeNode node = parent; node != null; node = node.Parent)
            {
                if (node.Attributes.HasAttribute(stAttribute))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when no owner has been set, for example on nodes not yet attached to a
        /// visual element.
        /// </summary>
        protected void Invalidate()
        {
            if (this._owner != null)
            {
                this._owner.InvalidateDescriptionTree();
            }
        }

        /// <summary>
        /// Parent is set before HandleChildChecksumIds, so any recomputed CRC uses a path that
        /// includes this node. The child's CRC id is only recomputed when a ChecksumIdChild
        /// attribute matches its name.
        /// </summary>
        public virtual void AddChild(TypeNode child)
        {
            child.Parent = this;
            child.SetOwner(this._owner);
            this.HandleChildChecksumIds(child);
            this.m_alChildren.Add(child);
            this.Invalidate();
        }

        /// <summary>
        /// The children were cloned (and ran their own AfterClone) inside CloneIntoTypeNode; this
        /// links each one back to this copy and to its attributes.
        /// </summary>
        public override void AfterClone()
        {
            base.AfterClone();
            foreach (TypeNode node in this.m_alChildren)
            {
                node._Attributes.SetParent(this.m_Attributes);
                node.m_Parent = this;
            }
        }

        /// <summary>
        /// Restores the parent links and the attribute chaining, which serialization does not
        /// store.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            foreach (TypeNode node in this.m_alChildren)
            {
                node._Attributes.SetParent(this.m_Attributes);
                node.m_Parent = this;
            }
        }

        public abstract void Accept(ITypeNodeVisitor vis);
        public abstract ITypeNode FlatCopy { get; }
        /// <summary>
        /// Uses the indexer, so a bad index throws from ArrayList as ArgumentOutOfRangeException.
        /// </summary>
        public ITypeNode GetChild(int iPos)
        {
            return this[iPos];
        }

        /// <summary>
        /// Runs in this order: OnBeforeMerge hook, then children recursively, then the node's own
        /// MergeNode.
        /// </summary>
        internal void Merge(TypeNode tnOld)
        {
            this.OnBeforeMerge(tnOld);
            this.MergeChildren(tnOld);
            this.MergeNode(tnOld);
        }

        /// <summary>
        /// Each current child is paired with an old child found by name and type. Current children
        /// without a match keep their state, and old children without a match are ignored.
        /// </summary>
        protected void MergeChildren(TypeNode tnOld)
        {
            foreach (TypeNode node in this.m_alChildren)
            {
                TypeNode oldNode = Utilities.FindEquivalentTypeNodeByNameAndType(tnOld.m_alChildren, node);
                if (oldNode != null)
                {
                    node.Merge(oldNode);
                }
            }
        }

        protected abstract void MergeNode(TypeNode tnOld);
        protected virtual void OnBeforeMerge(TypeNode tnOld)
        {
        }

        /// <summary>
        /// Rejects indexes outside 0..ChildCount-1 with IndexOutOfRangeException, then removes the
        /// child and invalidates the owner's description tree.
        /// </summary>
        protected void RemoveChild(int iNumber)
        {
            if ((iNumber < 0) || (iNumber >= this.ChildCount))
            {
                throw new IndexOutOfRangeException(string.Format("Can't remove Treechild with index {0}", iNumber));
            }
            this.m_alChildren.RemoveAt(iNumber);
            this.Invalidate();
        }

        public virtual void RemoveAllChilds()
        {
            this.m_alChildren.Clear();
            this.Invalidate();
        }

        /// <summary>
        /// Parent, owner and enumerator state are not copied. The cloned children still point to
        /// their old parent until the subclass Clone calls AfterClone.
        /// </summary>
        protected virtual void CloneIntoTypeNode(TypeNode tn)
        {
            tn.m_alChildren = new ArrayList(this.m_alChildren.Count);
            foreach (TypeNode node in this.m_alChildren)
            {
                tn.m_alChildren.Add(CloneHelper.CloneTypeNode(node));
            }
            tn.m_TypeNodeType = CloneHelper.CloneTypeNodeType(this.m_TypeNodeType);
            tn.m_stName = CloneHelper.CloneString(this.m_stName);
            tn.m_Attributes = CloneHelper.CloneTypeNodeAttributes(this.m_Attributes);
            tn._sId = this._sId;
            tn._lId = this._lId;
            tn.LocalizationInfo = this.LocalizationInfo;
        }

        /// <summary>
        /// Walks both ancestor chains at once. Each level must match in runtime type and name, and
        /// both chains must reach the root at the same depth. For example, Main.pt and Main.pt with
        /// matching types give true, but pt (at the root) against Main.pt gives false.
        /// </summary>
        public bool PathEquals(ITypeNode tnOther)
        {
            if (!object.Equals(base.GetType(), tnOther.GetType()))
            {
                return false;
            }
            if (this.Name != tnOther.Name)
            {
                return false;
            }
            if ((this.Parent == null) && (tnOther.Parent == null))
            {
                return true;
            }
            if (((this.Parent == null) && (tnOther.Parent != null)) || ((this.Parent != null) && (tnOther.Parent == null)))
            {
                return false;
            }
            if (this.Parent.PathEquals(tnOther.Parent))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enumerates the live child list with no change check, so adding or removing children
        /// during a loop is not detected.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new TreeEnumerator(this.m_alChildren);
        }

        /// <summary>
        /// A Hidden BasicTypeNode returns at once, and its children are skipped too. ChecksumId is
        /// read as hex after a "0x" prefix, otherwise as decimal; a parse failure falls back to the
        /// CRC of CompletePath. An invalid short id becomes the CRC's low 12 bits with bit 0x800
        /// set, giving 2048–4095. For example, 0x12345678 gives 0x678, then 0xE78, which is 3704.
        /// The recomputation then recurses into the children.
        /// </summary>
        public void UpdateCRCIdNumber()
        {
            if ((this is BasicTypeNode) && ((BasicTypeNode) this).HasFlag(BasicTypeNodeFlags.Hidden))
            {
                return;
            }
            if (this.Attributes.HasAttribute("ChecksumId"))
            {
                try
                {
                    string attributeValue = this.Attributes.GetAttributeValue("ChecksumId");
                    if (attributeValue.StartsWith("0x"))
                    {
                        this._lId = long.Parse(attributeValue.Substring(2), NumberStyles.HexNumber);
                    }
                    else
                    {
                        this._lId = long.Parse(attributeValue);
                    }
                }
                catch
                {
                    this._lId = Utilities.CalculateCrc32(this.CompletePath);
                }
            }
            else
            {
                this._lId = Utilities.CalculateCrc32(this.CompletePath);
            }
            if (this._sId == TypeTreeGenerator.INVALID_ID)
            {
                this._sId = (short) this._lId;
                this._sId = (short) (this._sId & 0xfff);
                this._sId = (short) (this._sId | 0x800);
            }
            foreach (TypeNode node in this.m_alChildren)
            {
                node.UpdateCRCIdNumber();
            }
        }

        /// <summary>
        /// Always uses the CRC of prefix plus path, for this node and every descendant. It ignores
        /// ChecksumId and the Hidden flag and leaves the short id alone. For example, "P." with
        /// path "a.b" hashes "P.a.b".
        /// </summary>
        public void UpdateCRCIdNumberWithPrefix(string stPrefix)
        {
            if (stPrefix == null)
            {
                throw new ArgumentNullException("stPrefix");
            }
            this._lId = Utilities.CalculateCrc32(stPrefix + this.CompletePath);
            foreach (TypeNode node in this.m_alChildren)
            {
                node.UpdateCRCIdNumberWithPrefix(stPrefix);
            }
        }

        /// <summary>
        /// Joins names from the root down with dots. For example, root "Main", child "pt" and
        /// grandchild "x" give "Main.pt.x". A Hidden BasicTypeNode gives only its own name, but a
        /// hidden ancestor's name is still included.
        /// </summary>
        public string CompletePath
        {
            get
            {
                if ((this is BasicTypeNode) && ((BasicTypeNode) this).HasFlag(BasicTypeNodeFlags.Hidden))
                {
                    return this.m_stName;
                }
                string path = this.m_stName;
                for (ITypeNode parent = this.m_Parent; parent != null; parent = parent.Parent)
                {
                    path = parent.Name + "." + path;
                }
                return path;
            }
        }

        public int ChildCount
        {
            get
            {
                return this.m_alChildren.Count;
            }
        }

        public TypeNode this[int ind]
        {
            get
            {
                return (TypeNode) this.m_alChildren[ind];
            }
        }

        internal TypeNodeAttributes _Attributes
        {
            get
            {
                return this.m_Attributes;
            }
        }

        /// <summary>
        /// Values that are not TypeNode are stored as null because of the as cast.
        /// </summary>
        public ITypeNode Parent
        {
            get
            {
                return this.m_Parent;
            }
            set
            {
                this.m_Parent = value as TypeNode;
            }
        }

        /// <summary>
        /// Renaming changes CompletePath for this node and its descendants, so the CRC ids are
        /// recomputed through the recursion in UpdateCRCIdNumber.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_stName;
            }
            set
            {
                this.m_stName = value;
                this.UpdateCRCIdNumber();
            }
        }

        public ITypeNodeType Type
        {
            get
            {
                return this.m_TypeNodeType;
            }
            set
            {
                this.m_TypeNodeType = value;
            }
        }

        public ITypeNodeAttributes Attributes
        {
            get
            {
                return this.m_Attributes;
            }
        }

        /// <summary>
        /// Setting this does not update any ids table used by the constructor.
        /// </summary>
        public short IdNumber
        {
            get
            {
                return this._sId;
            }
            set
            {
                this._sId = value;
            }
        }

        public long CRCIdNumber
        {
            get
            {
                return this._lId;
            }
        }

        /// <summary>
        /// Starts before the first element. Current before MoveNext, or after MoveNext returns
        /// false, throws from the ArrayList indexer.
        /// </summary>
        private class TreeEnumerator : IEnumerator
        {
            private ArrayList m_al;
            private int m_iIndex;

            public TreeEnumerator(ArrayList al)
            {
                this.m_al = al;
                this.m_iIndex = -1;
            }

            public bool MoveNext()
            {
                this.m_iIndex++;
                return (this.m_iIndex < this.m_al.Count);
            }

            public void Reset()
            {
                this.m_iIndex = -1;
            }

            public object Current
            {
                get
                {
                    return this.m_al[this.m_iIndex];
                }
            }
        }

        public string LibraryId
        {
            get
            {
                return this._stLibraryId;
            }
        }

        public string DisplayTextId
        {
            get
            {
                return this._stDisplayTextId;
            }
        }

        /// <summary>
        /// True only when both the library id and the display text id are present.
        /// </summary>
        public bool IsLocalizable
        {
            get
            {
                return ((this._stLibraryId != null) && (this._stDisplayTextId != null));
            }
        }

        public string DescriptionTextId
        {
            get
            {
                return this._descriptionTextId;
            }
        }

        /// <summary>
        /// A node with no description id of its own, whose parent is an array, pointer or dynamic
        /// array node, always uses the parent's description; otherwise the stored flag decides.
        /// </summary>
        public virtual bool UseParentDescription
        {
            get
            {
                if (string.IsNullOrEmpty(this._descriptionTextId) && (this.m_Parent != null))
                {
                    if (((this.m_Parent is IArrayTypeNode) || (this.m_Parent is IPointerTypeNode)) || (this.m_Parent is IDynamicArrayNode))
                    {
                        return true;
                    }
                }
                return this._useParentDescription;
            }
        }

        /// <summary>
        /// The getter builds a new LocalizationInfo on each call. Setting null clears all four
        /// fields, and the flag becomes false.
        /// </summary>
        internal LocalizationInfo LocalizationInfo
        {
            get
            {
                return new LocalizationInfo(this._stLibraryId, this._stDisplayTextId, this._descriptionTextId, this._useParentDescription);
            }
            set
            {
                if (value != null)
                {
                    this._stLibraryId = value.LibraryId;
                    this._stDisplayTextId = value.DisplayTextId;
                    this._descriptionTextId = value.DescriptionTextId;
                    this._useParentDescription = value.UseParentDescription;
                }
                else
                {
                    this._stLibraryId = null;
                    this._stDisplayTextId = null;
                    this._descriptionTextId = null;
                    this._useParentDescription = false;
                }
            }
        }
    }

    /// <summary>
    /// One enum value: a null value name is stored as an empty string; the display text id may stay
    /// null.
    /// </summary>
    internal class EnumValue : IEnumValue
    {
        private string _stDisplayTextId;
        private string _stValueName;

        internal EnumValue(string stValueName, string stDisplayTextId)
        {
            if (stValueName == null)
            {
                stValueName = string.Empty;
            }
            this._stValueName = stValueName;
            this._stDisplayTextId = stDisplayTextId;
        }

        public string ValueName
        {
            get
            {
                return this._stValueName;
            }
        }

        public string DisplayTextId
        {
            get
            {
                return this._stDisplayTextId;
            }
        }
    }

    /// <summary>
    /// Holds the enum values in the order the collection enumerates them, together with the library
    /// id used to look up their texts.
    /// </summary>
    internal class EnumValueInformation : IEnumValueInformation, ICloneable
    {
        private string _stLibId;
        private IEnumValue[] _values;

        public EnumValueInformation(ICollection<EnumValue> values, string stLibId)
        {
            this._stLibId = stLibId;
            this._values = new IEnumValue[values.Count];
            int index = 0;
            foreach (EnumValue value in values)
            {
                this._values[index] = value;
                index++;
            }
        }

        /// <summary>
        /// The array is new, but it holds the same EnumValue instances as this object.
        /// </summary>
        public object Clone()
        {
            List<EnumValue> values = new List<EnumValue>();
            foreach (IEnumValue value in this._values)
            {
                values.Add((EnumValue) value);
            }
            EnumValueInformation information = new EnumValueInformation(values, this._stLibId);
            return information;
        }

        public string LibraryId
        {
            get
            {
                return this._stLibId;
            }
        }

        /// <summary>
        /// Returns the internal array itself, so writes by a caller change this object.
        /// </summary>
        public IEnumValue[] EnumValues
        {
            get
            {
                return this._values;
            }
        }
    }

    /// <summary>
    /// Type node for a pointer, with a flag for pointers to animations and an assigned value kept
    /// as a string.
    /// </summary>
    [StorageVersion("3.3.0.0"), TypeGuid("{AA028B23-5C08-40cd-8A4C-A7D7EC07C07D}")]
    public class PointerTypeNode : TypeNode, IPointerTypeNode, ITypeNode, IEnumerable
    {
        [StorageVersion("3.3.0.0"), DefaultDuplicationAttribute(DuplicationMethod.Deep), DefaultSerializationAttribute("PointerTypeNodeIsAnimation")]
        private bool m_bAnimPointer;
        [DefaultSerializationAttribute("PointerTypeNodeAssignValue"), StorageVersion("3.3.0.0"), DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        private string m_stAssignValue;

        public PointerTypeNode()
        {
        }

        public PointerTypeNode(TypeNode parent, string stName, ITypeNodeType type, bool bAnimPointer, Hashtable ids, LocalizationInfo localizationInfo) : base(parent, type, stName, ids, localizationInfo)
        {
            this.m_bAnimPointer = bAnimPointer;
        }

        public override void Accept(ITypeNodeVisitor vis)
        {
            vis.visit(this);
        }

        /// <summary>
        /// Same order as the other Clone methods: base copy, own fields, then AfterClone. The
        /// Parent of the copy stays null.
        /// </summary>
        public override object Clone()
        {
            PointerTypeNode node = new PointerTypeNode();
            base.CloneIntoTypeNode(node);
            node.m_bAnimPointer = this.m_bAnimPointer;
            node.m_stAssignValue = CloneHelper.CloneString(this.m_stAssignValue);
            node.AfterClone();
            return node;
        }

        protected override void MergeNode(TypeNode tnOld)
        {
        }

        public bool IsPointerToAnimation
        {
            get
            {
                return this.m_bAnimPointer;
            }
        }

        /// <summary>
        /// The setter stores value.ToString(), so a null value throws NullReferenceException. The
        /// getter returns that string, or null if it was never set.
        /// </summary>
        public object Value
        {
            get
            {
                return this.m_stAssignValue;
            }
            set
            {
                this.m_stAssignValue = value.ToString();
            }
        }

        /// <summary>
        /// Carries name, type, animation flag, short id, localization and a deep copy of the
        /// attributes; the children and the assigned value are not included.
        /// </summary>
        public override ITypeNode FlatCopy
        {
            get
            {
                return new PointerTypeNode(null, base.m_stName, base.m_TypeNodeType, this.m_bAnimPointer, null, base.LocalizationInfo) { 
                    _sId = base._sId, 
                    m_Attributes = base.m_Attributes.DeepCopy
                };
            }
        }
    }

    /// <summary>
    /// Type node for a structure or function block. It can carry a runtime Value and a display text
    /// taken from its attributes.
    /// </summary>
    [DebuggerDisplay("StructuredTypeNode: Childcount {ChildCount}, Type {Type.Name}"), StorageVersion("3.3.0.0"), TypeGuid("{503C5B2E-E80E-4ee7-AE00-C5B93A62B1AA}")]
    public class StructuredTypeNode : TypeNode, IStructuredTypeNode, ITypeNode, IEnumerable, IStructuredTypeNodeHasValue
    {
        [DefaultSerializationAttribute("StructuredTypeNodeIsAnimation"), StorageVersion("3.3.0.0"), DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        private bool m_bAnimationFb;
        /// <summary>
        /// Has no serialization attribute, and Clone does not copy it.
        /// </summary>
        [DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        private object _Value;

        public StructuredTypeNode()
        {
        }

        public StructuredTypeNode(TypeNode parent, string stName, bool bAnim, ITypeNodeType type, Hashtable ids, LocalizationInfo localizationInfo) : base(parent, type, stName, ids, localizationInfo)
        {
            this.m_bAnimationFb = bAnim;
        }

        public override void Accept(ITypeNodeVisitor vis)
        {
            vis.visit(this);
        }

        /// <summary>
        /// Unlike the other Clone methods, this one gives the copy the source's Parent.
        /// CompletePath then matches the source, but the copy is not in the parent's child list.
        /// </summary>
        public override object Clone()
        {
            StructuredTypeNode node = new StructuredTypeNode();
            base.CloneIntoTypeNode(node);
            node.m_bAnimationFb = this.m_bAnimationFb;
            node.AfterClone();
            node.Parent = base.Parent;
            return node;
        }

        /// <summary>
        /// Runs the dynamic array check only after base.AfterClone has restored the child links.
        /// </summary>
        public override void AfterClone()
        {
            base.AfterClone();
            this.CheckForDynamicArray();
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            this.CheckForDynamicArray();
        }

        /// <summary>
        /// Copies the children into a typed array for Utilities.CheckForDynamicArray.
        /// </summary>
        private void CheckForDynamicArray()
        {
            TypeNode[] childNodes = new TypeNode[this.m_alChildren.Count];
            for (int i = 0; i < this.m_alChildren.Count; i++)
            {
                childNodes[i] = (TypeNode) this.m_alChildren[i];
            }
            Utilities.CheckForDynamicArray(childNodes);
        }

        protected override void MergeNode(TypeNode tnOld)
        {
        }

        /// <summary>
        /// With a DisplayValueId attribute and a library id, returns the localized name, or an
        /// empty string for an empty id. Otherwise it returns the DisplayValue attribute, and if
        /// neither applies, an empty string.
        /// </summary>
        public override string ToString()
        {
            base.ToString();
            if (this.Attributes.HasAttribute("DisplayValueId") && (this._stLibraryId != null))
            {
                string attributeValue = this.Attributes.GetAttributeValue("DisplayValueId");
                if (string.IsNullOrEmpty(attributeValue))
                {
                    return string.Empty;
                }
                return LocalizedProperties.Singleton.GetLocalizedName(this._stLibraryId, attributeValue);
            }
            if (this.Attributes.HasAttribute("DisplayValue"))
            {
                return this.Attributes.GetAttributeValue("DisplayValue");
            }
            return string.Empty;
        }

        public bool IsAnimationFb
        {
            get
            {
                return this.m_bAnimationFb;
            }
        }

        public override ITypeNode FlatCopy
        {
            get
            {
                // Carries name, animation flag, type, short id, localization and a deep copy of
                // the attributes; the children and Value are not included.
                return new StructuredTypeNode(null, base.m_stName, this.m_bAnimationFb, base.m_TypeNodeType, null, base.LocalizationInfo) { 
                    _sId = base._sId, 
                    m_Attributes = base.m_Attributes.DeepCopy
                };
            }
        }

        /// <summary>
        /// Only code in the same assembly can set this.
        /// </summary>
        public object Value
        {
            get
            {
                return this._Value;
            }
            internal set
            {
                this._Value = value;
            }
        }
    }
}
