/*
 * Supplies the tree-table model, its node type and a cell renderer for the cross-communication
 * page. SercosCCModel defines six read-only text columns, three for the producer and three for the
 * consumer. It turns each CrossCommunication into a root CCNode that shows the producer and the
 * first consumer, plus one child CCNode per further consumer. The page sets CCProducerValid and
 * CCConsumerValid on the nodes, and MyCCLabelTreeTableViewRenderer reads those flags while drawing
 * to paint invalid cells red. Structural edits go through the model's methods, so the view
 * receives inserted, removed, changed and structure-changed events.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Label renderer that colours cells by node validity: columns 0 to 2 turn red when
    /// CCProducerValid is false, and columns 3 to 5 when CCConsumerValid is false. Read-only nodes
    /// use a lightened colour.
    /// </summary>
    internal class MyCCLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
		#region Constructor
        public MyCCLabelTreeTableViewRenderer(bool bPathEllipses) 
            : base(bPathEllipses)
        {
        }
		#endregion	//constructor


        /// <summary>
        /// Retrieves the color in which the value should be displayed.
        /// </summary>
        /// <param name="node">The node to be displayed.</param>
        /// <param name="nColumnIndex">The column index of the field to be displayed.</param>
        /// <returns>The color for the value.</returns>
        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            CCNode ccNode = (node.View.GetModelNode(node) as CCNode);
            // The producer check is tested first, but it covers only columns below 3, so a row
            // with both flags false is red in all six columns.
            if (ccNode != null && !ccNode.CCProducerValid && nColumnIndex < 3 )
            {
                if (ccNode.ReadOnly)
                {
                    return new SolidBrush(ControlPaint.LightLight(Color.Red));
                }
                else
                {
                    return new SolidBrush(Color.Red);
                }
            }
            else if (ccNode != null && !ccNode.CCConsumerValid && nColumnIndex >= 3 )
            {
                if (ccNode.ReadOnly)
                {
                    return new SolidBrush(ControlPaint.LightLight(Color.Red));
                }
                else
                {
                    return new SolidBrush(Color.Red);
                }
            }
            else if (ccNode != null && ccNode.ReadOnly)
            {
                // Valid read-only nodes get a lightened version of the view's fore colour;
                // everything else falls back to the base renderer.
                return new SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
            }
            else
            {
                return base.GetForeColorBrush(node, nColumnIndex);
            }
        }
		#region Public Fields, Constants
        public static ITreeTableViewRenderer NormalString
		{
			get { return s_normalString; }
		}
		#endregion
		#region Static Fields
        /// <summary>
        /// A single shared instance with path ellipses off, used by all six columns of the model.
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new MyCCLabelTreeTableViewRenderer(false);
		#endregion
    }

    #region MyCCTreeTableModel
    /// <summary>
    /// Tree-table model for the page: it builds the column set and wraps the underlying model's
    /// add, remove and event calls. Each of these calls also works out a node's index from its
    /// parent, or from the sentinel for root nodes.
    /// </summary>
    internal class SercosCCModel : AbstractTreeTableModel
    {
        private TreeTableView _view;

        public SercosCCModel(TreeTableView view) 
        {
            _view = view;

            // Column order must match CCNode's COLUMN_ constants, 0 to 2 for the producer and 3 to
            // 5 for the consumer, because GetValue and the renderer select by index. All columns
            // share the renderer and the text-box editor, but CCNode reports every cell
            // non-editable.
            base.UnderlyingModel.AddColumn(strings.TreetableCCProducerName, HorizontalAlignment.Left, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableCCIDN, HorizontalAlignment.Left, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableCCName, HorizontalAlignment.Left, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableCCConsumerName, HorizontalAlignment.Right, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableCCIDN, HorizontalAlignment.Right, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableCCName, HorizontalAlignment.Left, MyCCLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        public void RaiseChanged(CCNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A child's index comes from its parent's list and a root's index from the sentinel. A
            // root node is passed as its own parent in the event.
            int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : base.UnderlyingModel.Sentinel.GetIndex(node);
            CCNode parent = node.Parent != null ? node.Parent as CCNode : node;

            RaiseChanged(new TreeTableModelEventArgs(parent, nIndex, node));
        }

        public void RemoveNode(CCNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            try
            {
                // The index is taken before the child is removed, because afterwards GetIndex
                // returns -1. Any failure is passed on to the caller.
                int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : base.UnderlyingModel.Sentinel.GetIndex(node);
                // A child is detached from its parent's list, and a removed event is raised with
                // the index taken beforehand. A root node is removed through the underlying model
                // by its index.
                if (node.Parent != null)
                {
                    CCNode parent = (CCNode)node.Parent;
                    parent.RemoveChild(node);
                    RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, node));
                }
                else
                {
                    base.UnderlyingModel.RemoveRootNode(nIndex);
                }
            }
            catch
            {
                throw;
            }
        }

        public void Invalidate(CCNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Same index and parent rule as RaiseChanged, but it raises a structure-changed event;
            // the edit handler calls it after removing surplus children.
            int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : base.UnderlyingModel.Sentinel.GetIndex(node);
            CCNode parent = node.Parent != null ? node.Parent as CCNode : node;

            RaiseStructureChanged(new TreeTableModelEventArgs(parent, nIndex, node));
        }

        /// <summary>
        /// The root node keeps the whole CrossCommunication and shows Consumer[0], and each later
        /// consumer becomes a child. Example: consumers C0, C1 and C2 give a root row showing C0
        /// with children C1 and C2. EndUpdate runs in finally even if adding fails.
        /// </summary>
        public CCNode AddNode(CrossCommunication item)
        {
            CCNode node = null;
            try
            {
                _view.BeginUpdate();
                node = new CCNode(item, this);
                base.UnderlyingModel.AddRootNode(node);
                if (item.Consumer.Count > 1)
                {
                    for (int i = 1; i < item.Consumer.Count; i++)
                    {
                        AddChildNode(node, (CCSetting)item.Consumer[i]);
                    }
                }
            }
            finally
            {
                _view.EndUpdate();
            }
            return node;
        }

        public void AddChildNode(CCNode parent, CCSetting item)
        {
            try
            {
                _view.BeginUpdate();
                // The CCNode constructor appends the child to the parent's list, so GetIndex
                // returns the child's new last position for the inserted event.
                CCNode child = new CCNode(item, this, parent);
                RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(child), child));
            }
            finally
            {
                _view.EndUpdate();
            }
        }

        public TreeTableView View
        {
            get { return _view; }
        }
    }
    #endregion    // MyCCTreeTableModel

    #region MyCCTreeTableNode
    /// <summary>
    /// One table row. A root node holds a CrossCommunication in ItemData and has no Parent; a child
    /// node holds one CCSetting in Setting and has a Parent. The edit handler tells them apart by
    /// testing whether ItemData is null.
    /// </summary>
    internal class CCNode : ITreeTableNode
    {
        public const int COLUMN_CONSUMER_NAME = 3;
        public const int COLUMN_CONSUMER_IDN = 4;
        public const int COLUMN_CONSUMER_FG = 5;

        public const int COLUMN_PRODUCER_NAME = 0;
        public const int COLUMN_PRODUCER_IDN = 1;
        public const int COLUMN_PRODUCER_FG = 2;

        private CrossCommunication _node;
        private SercosCCModel _model;
        private CCNode _root;
        private CCNode _parent;
        private ArrayList _children = new ArrayList();
        private CCSetting _setting = null;
        private bool _bReadOnly = false;

        /// <summary>
        /// Both flags start true, so rows draw normally until the page's RefreshTable has checked
        /// them.
        /// </summary>
        private bool _bCCProducerValid = true;
        private bool _bCCConsumerValid = true;

        //
        // Constructors
        //

        public CCNode(CrossCommunication item, SercosCCModel model)
        {
            _node = item;
            _model = model;
            _root = this;
        }

        /// <summary>
        /// Adds itself to the parent's child list, so callers must not add it again; with a null
        /// parent it becomes its own root.
        /// </summary>
        public CCNode(CCSetting item, SercosCCModel model, CCNode parent)
        {
            if (parent == null)
            {
                _root = this;
            }
            else
            {
                parent._children.Add(this);
            }

            _setting = item;
            _model = model;
            _parent = parent;
        }

        //
        // ITreeTableNode Members
        //

        public CrossCommunication ItemData
        {
            get { return _node; }
            set { _node = value; }
        }

        public CCSetting Setting
        {
            get { return _setting; }
            set { _setting = value; }
        }

        public bool ReadOnly
        {
            get { return _bReadOnly; }
            set { _bReadOnly = value;}
        }

        public bool CCProducerValid
        {
            get { return _bCCProducerValid; }
            set { _bCCProducerValid = value; }
        }

        public bool CCConsumerValid
        {
            get { return _bCCConsumerValid; }
            set { _bCCConsumerValid = value; }
        }

        /// <summary>
        /// Root rows read the producer and Consumer[0]; they return empty consumer text when there
        /// are no consumers and throw for an unknown column. Child rows fill only the three
        /// consumer columns and return empty text for the producer columns.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            if (_parent == null)
            {
                switch (nColumnIndex)
                {
                    case COLUMN_CONSUMER_FG:
                        if (_node.Consumer.Count > 0)
                        {
                            return ((CCSetting)_node.Consumer[0]).stIDNName;
                        }
                        return string.Empty;
                    case COLUMN_CONSUMER_IDN:
                        if (_node.Consumer.Count > 0)
                        {
                            return ((CCSetting)_node.Consumer[0]).IDN.ToString();
                        }
                        return string.Empty;
                    case COLUMN_CONSUMER_NAME:
                        if (_node.Consumer.Count > 0)
                        {
                            return ((CCSetting)_node.Consumer[0]).stName;
                        }
                        return string.Empty;
                    case COLUMN_PRODUCER_FG:
                        return ((CCSetting)_node.Producer).stIDNName;
                    case COLUMN_PRODUCER_IDN:
                        return ((CCSetting)_node.Producer).IDN.ToString();
                    case COLUMN_PRODUCER_NAME:
                        return ((CCSetting)_node.Producer).stName;
                    default:
                        throw new ArgumentOutOfRangeException("nColumnIndex");
                }
            }
            else
            {
                switch (nColumnIndex)
                {
                    case COLUMN_CONSUMER_FG:
                        return _setting.stIDNName;
                    case COLUMN_CONSUMER_IDN:
                        return _setting.IDN.ToString();
                    case COLUMN_CONSUMER_NAME:
                        return _setting.stName;
                    default:
                        return string.Empty;
                }
            }
        }

        public bool HasChildren
        {
            get { return ChildCount > 0;}
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public virtual void RemoveChild(CCNode node)
        {
            _children.Remove(node);
        }

        /// <summary>
        /// Every cell is read-only, consistent with IsEditable returning false, so any attempt to
        /// write throws.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This cell is read-only.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            // Returns -1 for a node that is not a direct child.
            return _children.IndexOf(node);
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // An index at or past the end returns null; a negative index reaches the ArrayList,
            // which throws.
            if (nIndex < _children.Count)
            {
                return (ITreeTableNode)_children[nIndex];
            }
            else
            {
                return null;
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return _parent; }
        }
    }
    #endregion    // MyCCTreeTableNode
}
