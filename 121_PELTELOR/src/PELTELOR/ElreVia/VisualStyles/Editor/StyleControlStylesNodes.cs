//----------------------------------------------------------------------------------
//
// Description   : Model holding information about style and usage
//
//


#region Using

using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.VisualStyles.Resources;

#endregion

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    #region Helper Types

    /// <summary>
    /// Wrapper of a StyleDataEntry that internally splits the entry name at the token separator sign
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("TokenizedEntry: {string.Join(\" \", _stNameTokens)}")]
    internal class TokenizedEntry
        : IComparable<TokenizedEntry>
    {
        // Attribute(s)
        private string[] _stNameTokens;
        private StyleDataEntry _entry;

        // Operation(s)

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="entry">    The style data entry. </param>
        public TokenizedEntry(StyleDataEntry entry)
        {
            _entry = entry;
            // Splits the name once into tokens, so later changes to the entry's Name are not
            // reflected here. Because empty entries are removed, leading, trailing or doubled
            // separators yield no empty tokens, and a name made only of separators (or an empty
            // name) gives a TokenCount of zero.
            _stNameTokens = entry.Name.Split(new char[] { StyleControlStylesModel.TOKEN_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <see cref="IComparable{T}.CompareTo(T)" />
        public int CompareTo(TokenizedEntry other)
        {
            // Compares position by position up to the length of the shorter token list.
            // String.CompareTo is culture-sensitive, so the order follows the current culture
            // rather than raw character codes.
            for (int i = 0; i < Math.Min(_stNameTokens.Length, other._stNameTokens.Length); i++)
            {
                int nComparisonResult = _stNameTokens[i].CompareTo(other._stNameTokens[i]);
                if (nComparisonResult != 0)
                {
                    return nComparisonResult;
                }
            }

            // Reached only when all shared tokens are equal, so the shorter name sorts first. With
            // tokens [A, B] against [A, B, C], the loop finds no difference and 2 - 3 = -1 is
            // returned. With [A, C] against [A, B, C], the loop already returns a positive value
            // at index 1.
            int nLengthComparison = _stNameTokens.Length - other._stNameTokens.Length;
            return nLengthComparison != 0 ? nLengthComparison : 0;
        }

        /// <summary>
        /// The number of tokens in this entry
        /// </summary>
        public int TokenCount { get { return _stNameTokens.Length; } }

        /// <summary>
        /// Returns the token at a given index position
        /// </summary>
        /// <param name="nIndex">Position within the tokens; must be greater or equal to zero and less than <see cref="TokenCount"/></param>
        /// <returns>The requested token</returns>
        /// <exception cref="ArgumentOutOfRangeException">If nIndex is not a valid token index</exception>
        public string GetToken(int nIndex)
        {
            // Rejects negative indices and indices at or past TokenCount. On a zero-token entry
            // every index is rejected, including TokenCount - 1 = -1.
            if (nIndex < 0 || nIndex >= _stNameTokens.Length)
            {
                throw new ArgumentOutOfRangeException("nIndex", nIndex, "Argument out of range");
            }
            return _stNameTokens[nIndex];
        }

        /// <summary>
        /// The enclosed tokenized style entry
        /// </summary>
        public StyleDataEntry StyleEntry { get { return _entry; } }

        /// <summary>
        /// Updates the token value at a given position.
        /// </summary>
        /// <param name="value">The new token value</param>
        /// <param name="iIndex">The index of the token; must be greater or equal to zero and less than <see cref="TokenCount"/></param>
        internal void SetToken(string value, int iIndex)
        {
            // Only the cached token array changes; the wrapped entry's Name is left as it was.
            // There is no range check here, so an invalid index surfaces as the array's own
            // IndexOutOfRangeException.
            _stNameTokens[iIndex] = value;
        }
    }

    /// <summary>
    /// Base class of the STRUCT needed to represent the style entries in a hierarchical TreeView control
    /// </summary>
    internal abstract class StyleEntriesHierarchicalNodeBase
        : IStyleEntriesTreeNode
    {
        // Attribute(s)
        private List<IStyleEntriesTreeNode> _children = new List<IStyleEntriesTreeNode>();
        // Operation(s)

        /// <see cref="IStyleEntriesTreeNode.NodeName"/>
        public abstract string NodeName { get; }

        /// <see cref="IStyleEntriesTreeNode.Entry"/>
        public abstract StyleDataEntry Entry { get; }

        /// <summary>
        /// Appends to the plain child list without setting any parent link or raising any
        /// notification; this hierarchy is only enumerated when StyleControlStylesNode builds its
        /// own tree from it.
        /// </summary>
        internal void AddChild(IStyleEntriesTreeNode node)
        {
            _children.Add(node);
        }

        /// <see cref="IStyleEntriesTreeNode.SetNameToken(string, int)"/>
        public abstract void SetNameToken(string value, int index);

        #region IEnumerable<IStyleEntriesTreeNode> Members
        /// <see cref="System.Collections.Generic.IEnumerable{IStyleEntriesTreeNode}" />
        public IEnumerator<IStyleEntriesTreeNode> GetEnumerator()
        {
            // Children are enumerated in the order they were added, and that order becomes the
            // child order of the StyleControlStylesNode built from this node.
            return _children.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members
        /// <see cref="System.Collections.Generic.IEnumerable" />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// TreeNode for virtual entries within the hierarchy
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EntriesTreeNode (virtual): {NodeName}, ChildCount: {_children.Count}")]
    internal class StyleVirtualEntriesTreeNode
        : StyleEntriesHierarchicalNodeBase
    {
        // Attribute(s)
        private string _token;
        // Operation(s)

        internal StyleVirtualEntriesTreeNode(string nodeName)
        {
            // A virtual node carries only a name token and has no style entry of its own; it
            // exists to group the entries whose names share this token.
            _token = nodeName;
        }

        /// <see cref="IStyleEntriesTreeNode.NodeName" />
        public override string NodeName
        {
            get { return _token; }
        }

        /// <see cref="IStyleEntriesTreeNode.Entry" />
        public override StyleDataEntry Entry
        {
            // A null Entry is what StyleControlStylesNode tests to show empty cells and to block
            // editing of value, type, attributes and comment for grouping nodes.
            get { return null; }
        }

        /// <see cref="IStyleEntriesTreeNode.SetNameToken(string, int)" />
        public override void SetNameToken(string value, int index)
        {
            // The index is ignored because a virtual node holds exactly one token, which is
            // replaced as a whole.
            _token = value;
        }
    }

    /// <summary>
    /// TreeNode for the root element within the style model
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EntriesTreeNode SENTINEL")]
    internal class StyleEntriesSentinelNode
        : StyleEntriesHierarchicalNodeBase
    {
        // Attribute(s)
        // Operation(s)

        /// <see cref="IStyleEntriesTreeNode.NodeName" />
        public override string NodeName
        {
            // The sentinel has a fixed name and no entry; renaming it does nothing.
            get { return "<SENTINEL>"; }
        }

        /// <see cref="IStyleEntriesTreeNode.Entry" />
        public override StyleDataEntry Entry
        {
            get { return null; }
        }

        /// <see cref="IStyleEntriesTreeNode.SetNameToken(string, int)" />
        public override void SetNameToken(string value, int index)
        {
        }
    }

    /// <summary>
    /// The flat representation of the style entries.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EntriesTreeNode (flat): {NodeName}")]
    internal class StyleFlatEntriesNode
        : IStyleEntriesTreeNode
    {
        // Attribute(s)
        private StyleDataEntry _entry;
        // Operation(s)

        internal StyleFlatEntriesNode(StyleDataEntry entry)
        {
            // The flat node wraps the entry directly with no tokenizing, so its displayed name is
            // the full entry name.
            _entry = entry;
        }

        #region IStyleEntriesTreeNode Members

        /// <see cref="IStyleEntriesTreeNode.NodeName" />
        public string NodeName
        {
            get { return _entry.Name; }
        }

        /// <see cref="IStyleEntriesTreeNode.Entry" />
        public StyleDataEntry Entry
        {
            get { return _entry; }
        }

        /// <see cref="IStyleEntriesTreeNode.SetNameToken(string, int)" />
        public void SetNameToken(string value, int index)
        {
            // The index is ignored; unlike StyleEntriesTreeNode, which only changes a cached
            // token, this assigns the whole new value to the entry's Name.
            _entry.Name = value;
        }

        #endregion

        #region IEnumerable<IStyleEntriesTreeNode> Members

        /// <see cref="IEnumerable{IStyleEntriesTreeNode}.GetEnumerator()" />
        public System.Collections.Generic.IEnumerator<IStyleEntriesTreeNode> GetEnumerator()
        {
            // A flat node never has children, so the StyleControlStylesNode constructor creates
            // none below it.
            return new List<IStyleEntriesTreeNode>().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <see cref="System.Collections.Generic.IEnumerable" />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator is likewise empty, keeping both enumeration paths
            // consistent.
            return new IStyleEntriesTreeNode[0].GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Normal TreeNode for the style entries
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EntriesTreeNode: {NodeName}, ChildCount: {_children.Count}")]
    internal class StyleEntriesTreeNode
        : StyleEntriesHierarchicalNodeBase
    {
        // Attribute(s)
        private TokenizedEntry _optEntry;
        // Operation(s)

        internal StyleEntriesTreeNode(TokenizedEntry entry)
        {
            // The tokenized wrapper is kept, so the displayed name and any renames work on tokens
            // rather than on the full entry name.
            _optEntry = entry;
        }

        #region IStyleEntriesTreeNode Members

        /// <see cref="IStyleEntriesTreeNode.Entry" />
        public override StyleDataEntry Entry
        {
            get { return _optEntry.StyleEntry; }
        }

        /// <see cref="IStyleEntriesTreeNode.NodeName" />
        public override string NodeName
        {
            // Shows only the last token, since the earlier tokens are represented by the ancestor
            // nodes. For an entry with zero tokens this index is -1, and GetToken throws
            // ArgumentOutOfRangeException.
            get { return _optEntry.GetToken(_optEntry.TokenCount - 1); }
        }

        /// <see cref="IStyleEntriesTreeNode.SetNameToken(string, int)" />
        public override void SetNameToken(string value, int iIndex)
        {
            // Forwards to the tokenized wrapper, so only the cached token changes and the entry's
            // Name is left untouched.
            _optEntry.SetToken(value, iIndex);
        }
        #endregion
    }

    /// <summary>
    /// Base class for tree nodes within the visual style editor
    /// </summary>
    internal abstract class StyleControlNodeBase
        : ITreeTableNode
    {
        // Attribute(s)
        private StyleControlNodeBase _parent;
        /// <summary>
        /// Holds ITreeTableNode, but the AddChild and InsertChild methods below only ever add
        /// StyleControlNodeBase instances.
        /// </summary>
        private List<ITreeTableNode> _children = new List<ITreeTableNode>();
        /// <summary>
        /// Every child-list change is reported through this model, so a node must be constructed
        /// with the same model as the tree it joins.
        /// </summary>
        private StyleControlStylesModel _model;
        private long _lNodeId;
        // Operation(s)

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="model"></param>
        public StyleControlNodeBase(StyleControlStylesModel model)
        {
            _model = model;
            // The id is requested from the model once at construction; it can be replaced later
            // through NodeId.
            _lNodeId = model.UniqueId();
        }

        /// <see cref="ITreeTableNode.GetValue(int)" />
        public abstract object GetValue(int nColumnIndex);

        #region Internal Helpers

        /// <summary>
        /// Adds a child to the children collection.
        /// </summary>
        /// <remarks>
        /// This implies firing of TreeTableModelChanged event.
        /// </remarks>
        /// <param name="node">The node to add to the children collection</param>
        /// <exception cref="ArgumentNullException">If <paramref name="node"/> is <c>null</c>.</exception>
        internal void AddChild(StyleControlNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // The parent link is set before the list change and before the event, so listeners
            // that walk Parent from the new node already see it attached.
            node._parent = this;
            _children.Add(node);
            // The reported index is Count - 1, which is the slot the new child was just appended
            // to.
            _model.RaiseInserted(new TreeTableModelEventArgs(this, _children.Count - 1, node));
        }

        /// <summary>
        /// Inserts a child to the children collection at a given point.
        /// </summary>
        /// <remarks>
        /// This implies firing of TreeTableModelChanged event.
        /// </remarks>
        /// <param name="node">The node to add to the children collection</param>
        /// <param name="index">The index within the children collection</param>
        /// <exception cref="ArgumentNullException">If <paramref name="node"/> is <c>null</c></exception>
        internal void InsertChild(int index, StyleControlNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            node._parent = this;
            // List.Insert accepts any index from 0 to ChildCount inclusive, so passing ChildCount
            // appends at the end.
            _children.Insert(index, node);
            _model.RaiseInserted(new TreeTableModelEventArgs(this, index, node));
        }

        /// <summary>
        /// Removes a child node and deletes the parent link of the child.
        /// </summary>
        /// <remarks>
        /// This implies firing of TreeTableModelChanged event.
        /// </remarks>
        /// <param name="index">The index within the children collection</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="index"/> is an invalid index</exception>
        internal void RemoveAt(int index)
        {
            // GetChild validates the index, so a bad index throws here before the list or any
            // parent link is changed.
            ITreeTableNode nodeRemove = GetChild(index);

            _children.RemoveAt(index);

            // Only StyleControlNodeBase children carry a parent field that can be cleared; other
            // ITreeTableNode implementations are removed from the list but keep whatever parent
            // they report.
            StyleControlNodeBase styleNode = nodeRemove as StyleControlNodeBase;
            if (styleNode != null)
            {
                styleNode._parent = null;
            }

            // The event carries both the old index and the removed node, because after the removal
            // neither can be looked up from this parent any more.
            _model.RaiseRemoved(new TreeTableModelEventArgs(this, index, nodeRemove));
        }

        internal long NodeId
        {
            get { return _lNodeId; }
            // The setter lets the id assigned at construction be overwritten from inside the
            // assembly.
            set { _lNodeId = value; }
        }

        /// <summary>
        /// Exposes the same parent as Parent, but typed as StyleControlNodeBase, so internal
        /// callers can reach the model helpers without a cast.
        /// </summary>
        internal StyleControlNodeBase _Parent { get { return _parent; } }

        /// <summary>
        /// The model which enclosed this node.
        /// </summary>
        protected StyleControlStylesModel Model { get { return _model; } }
        #endregion

        #region ITreeTableNode Members

        /// <see cref="ITreeTableNode.ChildCount" />
        public int ChildCount
        {
            get { return _children.Count; }
        }

        /// <see cref="ITreeTableNode.GetChild(int)" />
        public ITreeTableNode GetChild(int nIndex)
        {
            // Valid indices run from 0 to ChildCount - 1; with no children, every index throws.
            if (nIndex < 0 || nIndex >= _children.Count)
            {
                throw new ArgumentOutOfRangeException("nIndex");
            }
            return _children[nIndex];
        }

        /// <see cref="ITreeTableNode.GetIndex(ITreeTableNode)" />
        public int GetIndex(ITreeTableNode node)
        {
            // List.IndexOf returns -1 when the node is not a direct child of this node.
            return _children.IndexOf(node);
        }

        /// <see cref="ITreeTableNode.HasChildren" />
        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        /// <see cref="ITreeTableNode.IsEditable(int)" />
        public virtual bool IsEditable(int nColumnIndex)
        {
            // Every column is read-only by default; only subclasses that override this method
            // allow editing.
            return false;
        }

        /// <see cref="ITreeTableNode.Parent" />
        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        /// <see cref="ITreeTableNode.SetValue(int, Object)" />
        public virtual void SetValue(int nColumnIndex, Object value)
        {
            // Pairs with the IsEditable default: any write to a node type that does not override
            // SetValue fails.
            throw new InvalidOperationException("Tried to modify a readonly node");
        }

        /// <summary>
        /// Swaps two children in the children collection
        /// </summary>
        /// <param name="nIndex1"></param>
        /// <param name="nIndex2"></param>
        /// <exception cref="ArgumentOutOfRangeException">If one of the indices are invalid</exception>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            if (nIndex1 < 0 || nIndex1 >= _children.Count)
            {
                throw new ArgumentOutOfRangeException("nIndex1");
            }
            if (nIndex2 < 0 || nIndex2 >= _children.Count)
            {
                throw new ArgumentOutOfRangeException("nIndex2");
            }
            // Swaps the two slots in place with a temporary. Unlike AddChild, InsertChild and
            // RemoveAt, this method raises no model event.
            ITreeTableNode nodeTemp = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = nodeTemp;
        }
        #endregion
    }

    /// <summary>
    /// The node representing a style entry within the tree
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("StyleControlStylesNode: {_entriesNode.NodeName}, ChildCount: {_children.Count}")]
    internal class StyleControlStylesNode
        : StyleControlNodeBase
    {
        // Attribute(s)
        /// <value>Column index for name</value>
        internal const int NAME_COLUMN = 0;
        /// <value>Column index for value</value>
        internal const int VALUE_COLUMN = 1;
        /// <value>Column index for special type</value>
        internal const int TYPE_COLUMN = 2;
        /// <value>Column index for attributes</value>
        internal const int ATTRIBUTES_COLUMN = 3;
        /// <value>Column index for usage</value>
        internal const int USED_BY_COLUMN = 4;
        /// <value>Column index for comment</value>
        internal const int COMMENT_COLUMN = 5;

        /// <summary>
        /// Either a hierarchical or a flat entries node; all name, entry and rename calls below are
        /// forwarded to it, so this class never needs to know which layout is in use.
        /// </summary>
        private IStyleEntriesTreeNode _entriesNode;

        // Operation(s)

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="model"></param>
        /// <param name="treeNode"></param>
        /// <exception cref="ArgumentNullException">If treeNode is <c>null</c></exception>
        public StyleControlStylesNode(StyleControlStylesModel model, IStyleEntriesTreeNode treeNode)
            : base(model)
        {
            if (treeNode == null)
            {
                throw new ArgumentNullException("treeNode");
            }

            _entriesNode = treeNode;

            // Recursive: each child's constructor builds its own subtree before the child is added
            // here. Inserted events are therefore raised bottom-up, with the deepest nodes
            // reported first. A flat entries node yields no children, so the recursion stops
            // there.
            foreach (IStyleEntriesTreeNode entryNode in treeNode)
            {
                AddChild(new StyleControlStylesNode(model, entryNode));
            }
        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dataEntry"></param>
        /// <exception cref="ArgumentNullException">If dataEntry is <c>null</c></exception>
        public StyleControlStylesNode(StyleControlStylesModel model, StyleDataEntry dataEntry)
            : base(model)
        {
            if (dataEntry == null)
            {
                throw new ArgumentNullException("dataEntry");
            }

            // A single new entry is wrapped according to the model type: in hierarchical mode it
            // is tokenized and shows its last token, otherwise it shows its full name.
            if (Model.ModelType == StyleControlStylesModelType.Hierarchical)
            {
                _entriesNode = new StyleEntriesTreeNode(new TokenizedEntry(dataEntry));
            }
            else
            {
                _entriesNode = new StyleFlatEntriesNode(dataEntry);
            }
        }

        /// <summary>
        /// The model entry represented by this node
        /// </summary>
        public StyleDataEntry StyleEntry
        {
            // Null for virtual and sentinel nodes; every column method below checks this value to
            // decide whether the node has data to show or edit.
            get { return _entriesNode.Entry; }
        }

        /// <summary>
        /// The name of the model entry represented by this node
        /// </summary>
        internal string Name
        {
            get { return _entriesNode.NodeName; }
        }

        /// <summary>
        /// Sets a value to the name of a model entry by index
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="iIndex">The token to update</param>
        internal void SetNameToken(string value, int iIndex)
        {
            // Renames only the underlying entries node. The model notification is issued
            // separately, from SetValue.
            _entriesNode.SetNameToken(value, iIndex);
        }

        #region ITreeTableNode Permutations
        /// <see cref="ITreeTableNode.GetValue(int)" />
        public override object GetValue(int nColumnIndex)
        {
            // Cells without an entry return an empty string instead of null, so renderers always
            // receive a value.
            switch (nColumnIndex)
            {
                case NAME_COLUMN:
                    return _entriesNode.NodeName;
                case VALUE_COLUMN:
                    if (StyleEntry != null)
                    {
                        switch (StyleEntry.Type)
                        {
                            case VisualizationStyleEntryType.Color:
                                return StyleEntry.Value;
                            case VisualizationStyleEntryType.Image:
                                // The cast throws if an Image entry does not hold an
                                // IVisualizationStyleImage.
                                IVisualizationStyleImage image = (IVisualizationStyleImage)StyleEntry.Value;
                                VisualizationStyleImage styleImage = image as VisualizationStyleImage;
                                String stText = image.ImageFilePath;
                                if (styleImage != null)
                                {
                                    // The label prefers the relative path whenever it differs from
                                    // the stored file path, for example showing img\a.png instead
                                    // of a full absolute path. The icon is still looked up by the
                                    // full file path.
                                    if (styleImage.RelativePath != stText)
                                    {
                                        stText = styleImage.RelativePath;
                                    }
                                }
                                return new MyIconLabelCellData(Model.ImagesCache[image.ImageFilePath], stText);
                            case VisualizationStyleEntryType.Font:
                                IVisualizationStyleFont font = (IVisualizationStyleFont)StyleEntry.Value;
                                // The font is wrapped in a ColorFont with a fixed black colour,
                                // the same type the font editor hands back and SetValue expects
                                // for Font entries.
                                return new ColorFont(Color.Black, font.CreateFont());

                            case VisualizationStyleEntryType.Base:
                            case VisualizationStyleEntryType.Int:
                            case VisualizationStyleEntryType.String:
                            default:
                                return StyleEntry.Value;
                        }
                    }
                    return string.Empty;
                case TYPE_COLUMN:
                    if (StyleEntry != null && SpecialTypeStyleEntriesHelper.IsSpecialType(StyleEntry.Type))
                    {
                        // Special types are shown as an index that SpecialTypeStyleEntriesHelper
                        // maps to and from; SetValue expects that same int index back.
                        return SpecialTypeStyleEntriesHelper.IndexFromType(StyleEntry.Type);
                    }
                    return String.Empty;
                case ATTRIBUTES_COLUMN:
                    if (StyleEntry != null)
                    {
                        // Attributes are likewise shown as an index into the helper's value list,
                        // and SetValue converts the returned int back with ValueFromIndex.
                        return StyleAttributesHelper.IndexFromValue(StyleEntry.Attributes);
                    }
                    return string.Empty;
                case USED_BY_COLUMN:
                    if (StyleEntry != null)
                    {
                        // The usage column is computed from the entry name through the model each
                        // time it is read, not stored on the node.
                        return Model.GetUsingElementsString(StyleEntry.Name);
                    }
                    return string.Empty;
                case COMMENT_COLUMN:
                    if (StyleEntry != null)
                    {
                        return StyleEntry.Comment;
                    }
                    return String.Empty;
                default:
                    throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
            }
        }

        /// <see cref="ITreeTableNode.IsEditable(int)" />
        public override bool IsEditable(int nColumnIndex)
        {
            // A read-only model blocks every column, including the name, before any per-column
            // rule is checked.
            if (Model.ReadOnly)
            {
                return false;
            }
            switch (nColumnIndex)
            {
                // The name is editable for grouping nodes too, because renaming a virtual node's
                // token renames the segment shared by all of its descendants.
                case NAME_COLUMN:
                    return true;
                case VALUE_COLUMN:
                    if(StyleEntry == null)
                    {
                        return false;
                    }
                    return true;
                case TYPE_COLUMN:
                    // The type cell is editable only for special types, which matches GetValue
                    // returning an empty string for all other types.
                    return StyleEntry != null && SpecialTypeStyleEntriesHelper.IsSpecialType(StyleEntry.Type);
                case ATTRIBUTES_COLUMN:
                    return StyleEntry != null;
                case COMMENT_COLUMN:
                    return StyleEntry != null;
                case USED_BY_COLUMN:
                    return false;
                default:
                    throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
            }
        }

        /// <see cref="ITreeTableNode.SetValue(int, Object)" />
        public override void SetValue(int nColumnIndex, object value)
        {
            switch (nColumnIndex)
            {
                case NAME_COLUMN:
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (!(value is String))
                    {
                        throw new InvalidOperationException("Tried to assign an unexpected type to a name in a node: " + value.GetType());
                    }
                    // The node does not rename itself here; it passes its depth (TokenIndex) and
                    // the new text to the model, which decides how to apply the change.
                    Model.RaiseNameChanged(this, TokenIndex, (String)value);
                    return;
                case VALUE_COLUMN:
                    if (StyleEntry == null)
                    {
                        throw new InvalidOperationException("Tried to modify a readonly value in a node");
                    }
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    // Base, Int, String and Color values are passed on unchanged; Font and Image
                    // inputs are first converted into the model's own types.
                    object optValue = null;
                    switch (StyleEntry.Type)
                    {
                        case VisualizationStyleEntryType.Base:
                        case VisualizationStyleEntryType.Int:
                        case VisualizationStyleEntryType.String:
                        case VisualizationStyleEntryType.Color:
                            optValue = value;
                            break;
                        case VisualizationStyleEntryType.Font:
                            ColorFont cf = value as ColorFont;
                            if (cf == null)
                            {
                                throw new InvalidOperationException("Tried to assign an unexpected value to a font value in a node: " + value.GetType());
                            }
                            if (cf.Font == null)
                            {
                                throw new ArgumentException("Tried to assign ColorFont without a font", "value");
                            }
                            // Converts points to pixels at the standard ratio of 96 pixels per 72
                            // points, truncating the result. For example, 12 pt becomes 16 and 10
                            // pt becomes 13. Only the font part of the ColorFont is kept.
                            optValue = new VisualizationStyleFont(cf.Font.Name, (int)(cf.Font.SizeInPoints * 4.0f / 3.0f), cf.Font.Style);
                            break;
                        case VisualizationStyleEntryType.Image:
                            String stImagePath = value.ToString();
                            String stRelativePath = stImagePath;
                            Uri uri = null;
                            // A path that cannot be parsed as an absolute URI (such as a relative
                            // path) leaves uri null; the exception is swallowed so that case can
                            // be handled below.
                            try
                            {
                                uri = new Uri(stImagePath);
                            }
                            catch
                            {
                            }
                            // Without a style file path, both the stored path and the label remain
                            // exactly the text that was entered.
                            if (Model.OptionalStyleFilePath != null)
                            {
                                if (uri != null)
                                {
                                    String stModelPath = System.IO.Path.GetDirectoryName(Model.OptionalStyleFilePath);
                                    if (Utilities.IsRelativePathBelow(stModelPath, uri.LocalPath))
                                    {
                                        // Removes the model directory plus one separator
                                        // character. For a style file C:\s\style.xml and an image
                                        // C:\s\img\a.png, the relative path becomes img\a.png.
                                        // This applies only when the helper reports that the file
                                        // lies below that directory.
                                        stRelativePath = uri.LocalPath.Remove(0, stModelPath.Length + 1);
                                    }
                                }
                                else
                                {
                                    // A relative input is resolved against the style file's
                                    // directory to form the full path, while stRelativePath keeps
                                    // the text as it was typed.
                                    stImagePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Model.OptionalStyleFilePath), stImagePath);
                                }
                            }
                            // The entry's value is not changed directly; the converted value is
                            // handed to the model through RaiseValueChanged.
                            optValue = new VisualizationStyleImage(stImagePath, stRelativePath);
                            break;
                        default:
                            throw new InvalidOperationException("Assignment to type " + StyleEntry.Type + " not implemented");
                    }
                    Model.RaiseValueChanged(this, optValue);
                    return;
                case TYPE_COLUMN:
                    if (StyleEntry == null)
                    {
                        throw new InvalidOperationException("Tried to modify a readonly type in a node");
                    }
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (!(value is int))
                    {
                        throw new InvalidOperationException("Tried to assign an unexpected type to a type in a node: " + value.GetType());
                    }
                    // The int index from the type cell is mapped back to an entry type before the
                    // model is notified, mirroring how GetValue produced it.
                    Model.RaiseTypeChanged(this, SpecialTypeStyleEntriesHelper.TypeFromIndex((int)value));
                    return;
                case ATTRIBUTES_COLUMN:
                    if (StyleEntry == null)
                    {
                        throw new InvalidOperationException("Tried to modify readonly attributes in a node");
                    }
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (!(value is int))
                    {
                        throw new InvalidOperationException("Tried to assign an unexpected type to attributes in a node: " + value.GetType());
                    }
                    // The same index-to-value round trip is used for attributes as in GetValue.
                    Model.RaiseAttributesChanged(this, StyleAttributesHelper.ValueFromIndex((int)value));
                    return;
                case COMMENT_COLUMN:
                    if (StyleEntry == null)
                    {
                        throw new InvalidOperationException("Tried to modify a readonly comment in a node");
                    }
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (!(value is String))
                    {
                        throw new InvalidOperationException("Tried to assign an unexpected type to a comment in a node: " + value.GetType());
                    }
                    Model.RaiseCommentChanged(this, (String)value);
                    return;
                default:
                    throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
            }
        }
        #endregion

        #region Internal Helpers
        /// <summary>
        /// Returns the index of the name token in a tokenized style entry name
        /// </summary>
        private int TokenIndex
        {
            get
            {
                // Counts how many ancestors in a row are StyleControlStylesNode instances, which
                // gives the position of this node's token in the entry name. For a style node
                // directly under a category node the result is 0, and for its child it is 1. The
                // walk stops at the first parent of any other type or at the root.
                int nIndex = 0;
                ITreeTableNode node = this;
                // Root node has no parent so we will terminate here
                while (node.Parent != null && node.Parent is StyleControlStylesNode)
                {
                    node = node.Parent;
                    ++nIndex;
                }
                return nIndex;
            }
        }
        #endregion
    }

    #endregion

    #region Style Control (Editor) Model
    /// <summary>
    /// Cell data with an icon and a label whose text representation is the label.
    /// </summary>
    internal class MyIconLabelCellData : IconLabelTreeTableViewCellData
    {
        //restricted usage to VisualStyles
        internal MyIconLabelCellData(Image image, String stText)
          : base(image, stText)
        {
        }

        public override string ToString()
        {
            // Returns the label instead of the default type name, so the cell converts to its path
            // text.
            return Label.ToString();
        }
    }

    /// <summary>
    /// The tree node of a style category.
    /// </summary>
    internal class StyleControlStylesCategoryNode : StyleControlNodeBase
    {
        /// <summary>
        /// The category title, shown in the name column only.
        /// </summary>
        private string _stText;
        /// <summary>
        /// The entry type this category groups. It is stored and exposed through CategoryType but
        /// never used by this node's own methods.
        /// </summary>
        private VisualizationStyleEntryType _type;

        //restricted usage to VisualStyles
        internal StyleControlStylesCategoryNode(StyleControlStylesModel model, string stTitle, VisualizationStyleEntryType type)
            : base(model)
        {
            _stText = stTitle;
            _type = type;
        }

        internal string Category { get { return _stText; } }
        internal VisualizationStyleEntryType CategoryType { get { return _type; } }

        #region StyleControlNodeBase Members

        /// <see cref="StyleControlNodeBase.GetValue" />
        public override object GetValue(int nColumnIndex)
        {
            // Every other column reads as an empty string, never null. Category nodes inherit
            // read-only behaviour, so any SetValue call on them throws.
            if (nColumnIndex == StyleControlStylesNode.NAME_COLUMN)
            {
                return _stText;
            }
            return string.Empty;
        }

        #endregion
    }
    #endregion

    #region Style Control (View) Helper types

    /// <summary>
    /// The renderer used for StyleTreeTableView
    /// </summary>
    internal class GenericRenderer : ITreeTableViewRenderer2
    {
        // Attribute(s)
        // The renderer used for font values.
        // Ownership: this
        private readonly ColoredFontViewRenderer FontRenderer
            = new ColoredFontViewRenderer(false, false);

        // Operation(s)

        /// <see cref="ITreeTableViewRenderer2.NeedsTooltip(TreeTableViewNode, int)" />
        public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
        {
            // The tooltip query is answered by the chosen renderer only if it implements
            // ITreeTableViewRenderer2; any other renderer results in false.
            ITreeTableViewRenderer2 renderer = GetRendererFromNode(node, nColumnIndex) as ITreeTableViewRenderer2;
            return renderer != null && renderer.NeedsTooltip(node, nColumnIndex);
        }

        /// <see cref="ITreeTableViewRenderer2.DrawCell(TreeTableViewNode, int, Graphics)" />
        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Drawing, editable area, width and text are all delegated per cell to the renderer
            // picked for that node's entry type.
            ITreeTableViewRenderer renderer = GetRendererFromNode(node, nColumnIndex);
            renderer.DrawCell(node, nColumnIndex, g);
        }

        /// <see cref="ITreeTableViewRenderer2.GetEditableArea(TreeTableViewNode, int, Graphics)" />
        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            ITreeTableViewRenderer renderer = GetRendererFromNode(node, nColumnIndex);
            return renderer.GetEditableArea(node, nColumnIndex, g);
        }

        /// <see cref="ITreeTableViewRenderer2.GetPreferredWidth(TreeTableViewNode, int, Graphics)" />
        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            ITreeTableViewRenderer renderer = GetRendererFromNode(node, nColumnIndex);
            return renderer.GetPreferredWidth(node, nColumnIndex, g);
        }

        /// <see cref="ITreeTableViewRenderer2.GetStringRepresentation(TreeTableViewNode, int)" />
        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            ITreeTableViewRenderer renderer = GetRendererFromNode(node, nColumnIndex);
            return renderer.GetStringRepresentation(node, nColumnIndex);
        }

        #region Internal Helpers

        private ITreeTableViewRenderer GetRendererFromNode(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("null");
            }
            if (node.View == null)
            {
                throw new ArgumentException("The node is not associated with a view", "node");
            }
            // The view node is mapped back to its model node. Category, sentinel and virtual nodes
            // either fail this cast or have no entry, so they fall through to the label renderer.
            StyleControlStylesNode cNode = node.View.GetModelNode(node) as StyleControlStylesNode;
            if (cNode != null && cNode.StyleEntry != null)
            {
                switch (cNode.StyleEntry.Type)
                {
                    case (VisualizationStyleEntryType.Color):
                        return ColorLabelTreeTableViewRenderer.ColorLabel;
                    case (VisualizationStyleEntryType.Font):
                        // Font cells use this instance's own renderer; Color and Image cells use
                        // shared static renderers.
                        return FontRenderer;
                    case (VisualizationStyleEntryType.Image):
                        return IconLabelTreeTableViewRenderer.PathString;
                }
            }
            // Used for every node without an entry and for all Base, Int and String entries.
            return CategoryAwareLabelRenderer.Singleton;
        }
        #endregion
    }

    /// <summary>
    /// The editors used for StyleTreeTableView
    /// </summary>
    internal class GenericEditor : ITreeTableViewEditor
    {
        // Attribute(s)
        // Ownership: this
        private readonly ColoredFontTreeTableViewEditor FontEditor
            = new ColoredFontTreeTableViewEditor(false);
        // Ownership: this
        private readonly FileTreeTableViewEditor ImageFileEditor
            = new FileTreeTableViewEditor(Strings.ImageFileDlgFilter, Strings.ImageFileDlgTitle, new Guid("{B5739374-87A3-4960-AF7A-B43B332CC68E}"));

        // Operation(s)

        /// <see cref="ITreeTableViewEditor.AcceptEdit(TreeTableViewNode, Control)" />
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Accepting an edit goes to the editor chosen for the node, the same one that
            // BeginEdit picked, because both use the same type dispatch.
            ITreeTableViewEditor editor = GetEditorFromNode(node);
            return editor.AcceptEdit(node, control);
        }

        /// <see cref="ITreeTableViewEditor.BeginEdit(TreeTableViewNode, int, char, ref bool)" />
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ITreeTableViewEditor editor = GetEditorFromNode(node);
            return editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
        }

        /// <see cref="ITreeTableViewEditor.OneClickEdit(TreeTableViewNode, int)" />
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            ITreeTableViewEditor editor = GetEditorFromNode(node);
            return editor.OneClickEdit(node, nColumnIndex);
        }

        #region Internal Helpers

        private ITreeTableViewEditor GetEditorFromNode(TreeTableViewNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("null");
            }
            if (node.View == null)
            {
                throw new ArgumentException("The node is not associated with a view", "node");
            }
            // The editor is chosen by the model node's entry type alone, so every editable column
            // of an entry uses the same editor.
            StyleControlStylesNode cNode = node.View.GetModelNode(node) as StyleControlStylesNode;
            if (cNode != null && cNode.StyleEntry != null)
            {
                switch (cNode.StyleEntry.Type)
                {
                    case (VisualizationStyleEntryType.Color):
                        return ColorTreeTableViewEditor.ColorEditor;
                    case (VisualizationStyleEntryType.Font):
                        return FontEditor;
                    case (VisualizationStyleEntryType.Image):
                        return ImageFileEditor;
                }
            }
            // The text box is the fallback for nodes without an entry and for Base, Int and String
            // entries.
            return TextBoxTreeTableViewEditor.TextBox;
        }
        #endregion
    }

    /// <summary>
    /// Category-aware renderer base implementation
    /// </summary>
    internal class CategoryAwareFixedChoiceRenderer : FixedChoiceTreeTableViewRenderer
    {
        //restricted usage to VisualStyles
        internal CategoryAwareFixedChoiceRenderer(ICollection collection)
            : base(collection)
        {
        }

        /// <see cref="GenericTreeTableViewRenderer{T}.GetBackColorBrush(TreeTableViewNode, int)" />
        override protected Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.View == null)
            {
                throw new ArgumentNullException("node is not associated with a view");
            }

            ITreeTableNode modelNode = node.View.GetModelNode(node);
            if (modelNode is StyleControlStylesCategoryNode)
            {
                // Category rows get a light grey background; all other rows keep the base
                // renderer's colour. A new brush is created on every call, and DrawCell disposes
                // it through its using block.
                return new SolidBrush(System.Drawing.Color.LightGray);
            }
            return base.GetBackColorBrush(node, nColumnIndex);
        }

        /// <see cref="ITreeTableViewRenderer2.DrawCell(TreeTableViewNode, int, Graphics)" />
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.View == null)
            {
                throw new ArgumentNullException("node is not associated with a view");
            }

            ITreeTableNode modelNode = node.View.GetModelNode(node);
            if (modelNode is StyleControlStylesCategoryNode)
            {
                // Category rows are painted here as a filled background with plain text, bypassing
                // the base renderer entirely.
                StringFormat format = GetStringFormat(node.View, nColumnIndex);
                Rectangle rectCell = node.GetBounds(nColumnIndex, CellBoundsPortion.CONTENT);

                using (Brush brushBackColor = GetBackColorBrush(node, nColumnIndex))
                using (Brush brushForeColor = GetForeColorBrush(node, nColumnIndex))
                using (Font font = new Font(node.View.Font, GetFontStyle(node, nColumnIndex)))
                {
                    g.FillRectangle(brushBackColor, rectCell);
                    // The category value is converted to text with the renderer's own conversion
                    // before it is drawn.
                    g.DrawString(ConvertToString(modelNode.GetValue(nColumnIndex)), font, brushForeColor, rectCell, format);
                }
                return;
            }
            base.DrawCell(node, nColumnIndex, g);
        }
    }

    /// <summary>
    /// Category-aware renderer base implementation
    /// </summary>
    internal class CategoryAwareLabelRenderer : MultilineTextTreeTableViewRenderer
    {
        /// <summary>
        /// A single shared instance, returned by GenericRenderer for every cell that has no
        /// type-specific renderer.
        /// </summary>
        static public readonly CategoryAwareLabelRenderer Singleton = new CategoryAwareLabelRenderer();

        //restricted usage to VisualStyles
        internal CategoryAwareLabelRenderer()
            : base()
        {
        }

        /// <see cref="GenericTreeTableViewRenderer{T}.GetBackColorBrush(TreeTableViewNode, int)" />
        override protected Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.View == null)
            {
                throw new ArgumentNullException("node is not associated with a view");
            }

            ITreeTableNode modelNode = node.View.GetModelNode(node);
            if (modelNode is StyleControlStylesCategoryNode)
            {
                // Same background rule as CategoryAwareFixedChoiceRenderer: light grey for
                // category rows, the base colour for everything else.
                return new SolidBrush(System.Drawing.Color.LightGray);
            }
            return base.GetBackColorBrush(node, nColumnIndex);
        }

        /// <see cref="ITreeTableViewRenderer2.DrawCell(TreeTableViewNode, int, Graphics)" />
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.View == null)
            {
                throw new ArgumentNullException("node is not associated with a view");
            }

            ITreeTableNode modelNode = node.View.GetModelNode(node);
            if (modelNode is StyleControlStylesCategoryNode)
            {
                StringFormat format = GetStringFormat(node.View, nColumnIndex);
                Rectangle rectCell = node.GetBounds(nColumnIndex, CellBoundsPortion.CONTENT);

                using (Brush brushBackColor = GetBackColorBrush(node, nColumnIndex))
                using (Brush brushForeColor = GetForeColorBrush(node, nColumnIndex))
                using (Font font = new Font(node.View.Font, GetFontStyle(node, nColumnIndex)))
                {
                    g.FillRectangle(brushBackColor, rectCell);
                    // The direct cast relies on the category node's GetValue, which returns its
                    // title for the name column and an empty string for all other columns.
                    g.DrawString((String)modelNode.GetValue(nColumnIndex), font, brushForeColor, rectCell, format);
                }
                return;
            }
            base.DrawCell(node, nColumnIndex, g);
        }
    }
    #endregion
}
