/*
 * Single-column, read-only tree of text messages shown in a TreeTableView. DiagnosisModel creates
 * DiagnosisNode objects and tells the view about them: root nodes go through the underlying model,
 * while a child adds itself to its parent's list in its constructor and the model then raises an
 * insert event at the index found there. Every insertion runs between BeginUpdate and EndUpdate on
 * the view, and nodes never accept edits.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
    class DiagnosisModel : AbstractTreeTableModel
    {
        private TreeTableView _view;

        public DiagnosisModel(TreeTableView view)
        {
            _view = view;
            // One column with an empty header; DiagnosisNode.GetValue serves only index 0, so the
            // column count has to stay at one.
            UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// ad root node to the tree
        /// </summary>
        /// <param name="stText">string in node</param>
        public DiagnosisNode AdRootNode(string stText)
        {
            DiagnosisNode ddTreeEntry = null;
            // Any exception while adding is swallowed, so the method can return null; the finally
            // block still ends the view update so the view is not left frozen.
            try
            {
                _view.BeginUpdate();
                ddTreeEntry = new DiagnosisNode(stText, this, null);
                UnderlyingModel.AddRootNode(ddTreeEntry);
            }
            catch
            {
            }
            finally
            {
                _view.EndUpdate();
            }
            return ddTreeEntry;
        }

        /// <summary>
        /// Add an child node to the tree
        /// </summary>
        /// <param name="stText"></param>
        /// <param name="parent"></param>
        public DiagnosisNode AddChildNode(string stText, DiagnosisNode parent)
        {
            DiagnosisNode ddTreeEntry = null;
            try
            {
                _view.BeginUpdate();
                // The node constructor has already appended the new node to the parent's child
                // list, so GetIndex returns its real position for the insert event.
                ddTreeEntry = new DiagnosisNode(stText, this, parent);
                RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(ddTreeEntry), ddTreeEntry));
                // Every insert expands the whole tree so that new messages are visible.
                _view.ExpandAll();
            }
            catch
            {
            }
            finally
            {
                _view.EndUpdate();
            }

            return ddTreeEntry;
        }

        /// <summary>
        /// Clears all nodes
        /// </summary>
        public void Clear()
        {
            // Only the root nodes are removed, and unlike the add methods this is not wrapped in a
            // view update.
            UnderlyingModel.ClearRootNodes();
        }

        // Properties
        public TreeTableView View
        {
            get { return _view; }
        }
    }

    class DiagnosisNode : ITreeTableNode
    {
        private DiagnosisModel _model;
        private DiagnosisNode _root;
        private DiagnosisNode _parent;
        ArrayList _children = new ArrayList();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public DiagnosisNode(string stText, DiagnosisModel model, DiagnosisNode parent)
        {
            // A node without a parent is its own root; a node with one is appended to that
            // parent's children, so children keep insertion order.
            if (parent == null)
                _root = this;
            else
                parent._children.Add(this);

            _stText = stText;
            _model = model;
            _parent = parent;
        }

        /// <summary>
        /// Returns value of specified column index of this node.
        /// </summary>
        /// <param name="nColumnIndex">column index</param>
        public object GetValue(int nColumnIndex)
        {
            // Get converter
            IConverterToIEC converter = SystemInstances.LanguageModelMgr
                .GetConverterToIEC(true, true, DisplayMode.Keyword);

            // Column 0 is the only column and returns the node text; any other index throws.
            switch (nColumnIndex)
            {
                case 0:
                    return _stText;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        // Properties
        public bool HasChildren
        {
            get
            {
                return ChildCount > 0;
            }
        }
        public int ChildCount
        {
           get
            {
                return _children.Count;
            }
        }

        public string Text
        {
            get { return _stText; }
        }

        /// <summary>
        /// Not implemented due to interface requirements.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This cell is read-only.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            // Returns -1 when the node is not a direct child, as ArrayList.IndexOf does.
            return _children.IndexOf(node);
        }
        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // Indices at or past the child count give null instead of throwing; a negative index
            // reaches the ArrayList and throws.
            if (nIndex < _children.Count)
                return (ITreeTableNode)_children[nIndex];
            else
                return null;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        #region variable
        private string _stText = string.Empty;
        #endregion
    }
}
