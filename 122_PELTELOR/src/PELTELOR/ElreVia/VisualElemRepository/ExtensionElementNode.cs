using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Node of the extension tree. Extension nodes form levels 0 company, 1 name and 2 version.
    /// Below a version hang element nodes, one per visual element in the extension's repository
    /// content, and below each element hang sub element nodes, one per entry of SubElementTypes.
    /// </summary>
    internal class ExtensionElementNode : ITreeTableNode
    {
        /// <summary>
        /// Level 1 (name) has no constant. Column 0 shows icon and text; column 1 shows the Active
        /// checkbox.
        /// </summary>
        private const int COMPANY_LEVEL = 0;
        private const int VERSION_LEVEL = 2;
        private const int COLUMN_NAME = 0;
        private const int SELECTED = 1;

        private int _nLevel;
        private bool _bElementNode;
        private bool _bSubElementNode;
        /// <summary>
        /// Set when this node's name matched an existing node at its level and its content was
        /// merged into that node. The caller then discards this node.
        /// </summary>
        private bool _bNodeExists = false;
        private IVisualElementIdentification _element;
        private IVisualizationExtension _extension;
        private string _stName;
        private ExtensionElementNode _parent;
        private ExtensionElementNode[] _children;
        private List<ExtensionElementNode> _rootNodes;
        /// <summary>
        /// -1 marks an element node; values from 0 to SubElementTypes.Length - 1 mark sub element
        /// nodes.
        /// </summary>
        private int _iSubIndex = -1;
        private ITreeTableModel _owningModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionElementNode"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="element">The element identification.</param>
        /// <param name="iSubIndex">index of the sub element in <c>element</c>.</param>
        public ExtensionElementNode(ExtensionElementNode parent, IVisualElementIdentification element, int iSubIndex)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // Any value other than -1 must be a valid sub index. For example, with 3 sub element
            // types only 0, 1 and 2 are allowed.
            if (iSubIndex != -1)
            {
                if (iSubIndex < 0 || iSubIndex >= element.SubElementTypes.Length)
                    throw new ArgumentOutOfRangeException("iSubIndex");
            }
            _bSubElementNode = iSubIndex != -1;
            _bElementNode = !_bSubElementNode;

            _element = element;
            _iSubIndex = iSubIndex;
            _parent = parent;

            // Element nodes build their sub element children at once; sub element nodes get no
            // children.
            if (this.ElementNode)
                FillChildNodes(null, element);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionElementNode"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="element">The element.</param>
        public ExtensionElementNode(ExtensionElementNode parent, IVisualElementIdentification element)
            : this(parent, element, -1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionElementNode"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="data">The data.</param>
        /// <param name="nLevel">The level.</param>
        /// <param name="rootNodes">List of the Company root nodes, needed to find them for putting the versions to the right branch</param>
        public ExtensionElementNode(ITreeTableModel owningModel, ExtensionElementNode parent, IVisualizationProfile2 data, int nLevel, List<ExtensionElementNode> rootNodes)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (!(data is IVisualizationExtension))
                throw new ArgumentNullException("data");
            _extension = (IVisualizationExtension)data;
            _nLevel = nLevel;
            _rootNodes = rootNodes;
            _parent = parent;
            _owningModel = owningModel;
            // The shown name depends on the level. Deeper levels leave _stName null.
            switch (this._nLevel)
            {
                case COMPANY_LEVEL:
                    _stName = _extension.Company;
                    break;
                case 1:
                    _stName = _extension.Name;
                    break;
                case VERSION_LEVEL:
                    _stName = _extension.Version;
                    break;
                default:
                    break;
            }
            // Children are built in the constructor, so creating a company node builds the whole
            // branch down to the sub elements.
            FillChildNodes(data, null);
        }

        #region members

        private void FillChildNodes(IVisualizationProfile2 data, IVisualElementIdentification id)
        {
            // At the version level the children are the extension's repository elements. The
            // content must be an IRepositoryContent, or the cast throws.
            if (_nLevel == VERSION_LEVEL)
            {
                Debug.Assert(data != null && id == null);
                IRepositoryProfile repProfile = data.RepositoryProfile;
                // All the visual element will be added as children
                ArrayList children = new ArrayList();
                foreach (IVisualElementIdentification vi in ((IRepositoryContent)repProfile.Content).Elements)
                {
                    children.Add(new ExtensionElementNode(this, vi));
                }
                _children = new ExtensionElementNode[children.Count];
                children.CopyTo(_children);
            }
            else if (this.ElementNode)
            {
                Debug.Assert(data == null && id != null);
                ArrayList children = new ArrayList();
                for (int i = 0; i < id.SubElementTypes.Length; i++)
                {
                    children.Add(new ExtensionElementNode(this, id, i));
                }
                _children = new ExtensionElementNode[children.Count];
                children.CopyTo(_children);
            }
            else
            {
                // Merging into existing branches: the company level searches the existing root
                // nodes, deeper levels search their parent's children.
                ExtensionElementNode[] startNodes = null;
                if (_nLevel == COMPANY_LEVEL)
                    startNodes = _rootNodes.ToArray();
                else
                    startNodes = _parent._children;
                foreach (ExtensionElementNode child in startNodes)
                {
                    // Names are compared with case-sensitive ordinal equality.
                    if (child != null && child._stName.Equals(_stName))
                    {
                        _bNodeExists = true;
                        // The deeper node is built under the matching node and may merge further
                        // itself. For example, with the same company and name but a new version,
                        // the company and name nodes merge, and only the version node is appended
                        // under the existing name node.
                        ExtensionElementNode en = new ExtensionElementNode(_owningModel, child, data, _nLevel + 1, _rootNodes);
                        if (!en.NodeExists)
                            child.AddChild(en);
                    }
                }
                // No match exists, so this node starts its own branch with exactly one child for
                // the next level.
                if (!_bNodeExists)
                {
                    // Add a dummy child so that the expandio button is there, in case everything will be
                    // filled in later (the child is then replaced)
                    _children = new ExtensionElementNode[1];
                    _children[0] = new ExtensionElementNode(_owningModel, this, data, _nLevel + 1, _rootNodes);
                }
            }
        }

        /// <summary>
        /// Appends by copying into an array one element longer. It is only called on nodes that did
        /// not merge, whose _children is already set.
        /// </summary>
        public void AddChild(ExtensionElementNode node)
        {
            int i = 0;
            ExtensionElementNode[] oldChildren = _children;
            _children = new ExtensionElementNode[oldChildren.Length + 1];
            for (i = 0; i < oldChildren.Length; i++)
            {
                _children[i] = oldChildren[i];
            }
            _children[i] = node;
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the Node exists.
        /// </summary>
        /// <value><c>true</c> if [node exists]; otherwise, <c>false</c>.</value>
        public bool NodeExists
        {
            get
            {
                return _bNodeExists;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Version Node.
        /// </summary>
        /// <value><c>true</c> if [version node]; otherwise, <c>false</c>.</value>
        public bool VersionNode
        {
            get
            {
                return (_nLevel == VERSION_LEVEL);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a top-level node for an element.
        /// </summary>
        /// <value><c>true</c> if [element node]; otherwise, <c>false</c>.</value>
        public bool ElementNode
        {
            get
            {
                return _bElementNode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a sub element.
        /// </summary>
        /// <value><c>true</c> if this instance is a sub element; otherwise, <c>false</c>.</value>
        public bool SubElementNode
        {
            get
            {
                return _bSubElementNode;
            }
        }

        /// <summary>
        /// Returns the index into the <see cref="IVisualElementIdentification.SubElementCount"/> property of the element
        /// that this node represents.
        /// </summary>
        /// <value>The index.</value>
        /// <exception cref="InvalidOperationException"><see cref="SubElementNode"/> is false.</exception>
        public int SubElementIndex
        {
            get
            {
                if (!this.SubElementNode)
                    throw new InvalidOperationException("SubElementIndex not supported by this element");
                return _iSubIndex;
            }
        }

        /// <summary>
        /// Gets the extension this instance is showing.
        /// </summary>
        public IVisualizationExtension Extension
        {
            get
            {
                return _extension;
            }
        }

        #region ITreeTableNode Members

        /// <summary>
        /// Returns if the node has children.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                // A null array and an empty array both mean no children.
                return ((_children != null) && (_children.Length > 0));
            }
        }

        /// <summary>
        /// Returns how many child nodes there are.
        /// </summary>
        public int ChildCount
        {
            get
            {
                if (_children == null)
                    return 0;
                return (_children.Length);
            }
        }

        /// <summary>
        /// Returns the value for a specified column.
        /// </summary>
        /// <param name="nColumnIndex">Column index.</param>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_NAME:
                    {
                        // image and text column
                        try
                        {
                            // Defaults to the generic icon. An element node uses its own icon only
                            // when it has exactly one small icon; a sub element node uses the icon
                            // at its own index.
                            string stText = string.Empty;
                            System.Drawing.Image image = Common.Images.VisualElemSmall;
                            if (this.ElementNode)
                            {
                                stText = _element.Name;
                                if (_element.SmallIcons.Length == 1 && _element.SmallIcons[0] != null)
                                    image = _element.SmallIcons[0].ToBitmap();
                            }
                            else if (this.SubElementNode)
                            {
                                stText = _element.SubElementTypes[this.SubElementIndex];
                                if (_element.SmallIcons.Length > this.SubElementIndex && _element.SmallIcons[this.SubElementIndex] != null)
                                    image = _element.SmallIcons[this.SubElementIndex].ToBitmap();
                            }
                            else
                            {
                                stText = ((ExtensionElementNode)this)._stName;
                                image = Common.Images.LibrarySmall;
                            }

                            return new IconLabelTreeTableViewCellData(image, stText);
                        }
                        catch (Exception e)
                        {
                            // ignore errors for robustness
                            return new IconLabelTreeTableViewCellData(null, e.Message);
                        }
                    }
                case SELECTED:
                    // Use the cell content of the checkbox to put the Active state
                    return _extension != null ? _extension.Active : false;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Modifies the value for a specified column.
        /// </summary>
        /// <param name="nColumnIndex">Column index.</param>
        public void SetValue(int nColumnIndex, object value)
        {
            // only the active cell may be modified
            if (nColumnIndex == SELECTED && VersionNode)
            {
                // unselect other selected ONLY FOR THIS COMPANY
                bool bActive = _extension.Active;

                ExtensionElementNode unselectedNode = null;
                // Only the versions under the same name node are cleared. At most one version per
                // company and name is active, while other names of that company keep their state.
                foreach (ExtensionElementNode subNode in _parent._children)
                {
                    if (subNode._extension.Active)
                    {
                        subNode._extension.Active = false;
                        unselectedNode = subNode;
                    }
                }
                // Toggles from the state captured before clearing. Clicking the active version
                // leaves every version inactive; clicking an inactive one activates it and
                // deactivates the previously active one.
                _extension.Active = !bActive;

                // Passes the deactivated sibling, or null when none was active, together with this
                // node.
                _owningModel.RaiseChanged(new TreeTableModelEventArgs(unselectedNode, -1, this));
            }
            else
            {
                throw new InvalidOperationException("Cannot modify the cells of this node.");
            }
        }

        /// <summary>
        /// Returns the index of a child node.
        /// </summary>
        /// <param name="node">The child node.</param>
        public int GetIndex(ITreeTableNode node)
        {
            Debug.Assert(_children != null);
            if (node is ExtensionElementNode)
            {
                ExtensionElementNode visuNode = (ExtensionElementNode)node;
                // Compares by reference and returns -1 when the node is not a child.
                return Array.IndexOf<ITreeTableNode>(_children, node);
            }
            return -1;
        }

        /// <summary>
        /// Swaps two children.
        /// </summary>
        /// <param name="nIndex1">Index of child 1.</param>
        /// <param name="nIndex2">Index of child 2.</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            Debug.Assert(_children != null);
            ExtensionElementNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
        }

        /// <summary>
        /// Returns a child node by index.
        /// </summary>
        /// <param name="nIndex">Child node index.</param>
        public ITreeTableNode GetChild(int nIndex)
        {
            Debug.Assert(_children != null);
            return _children[nIndex];
        }

        /// <summary>
        /// Determines whether this instance is editable.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>
        /// 	<c>true</c> if this instance is editable; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEditable(int nColumnIndex)
        {
            // Must stay in step with the condition in SetValue, which throws for every other cell.
            return nColumnIndex == SELECTED && VersionNode;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        #endregion
    }
}
