/*
 * Wraps each importable object in a tree-table node and builds the node's whole child subtree from
 * the object's Children at creation. Setting Checked pushes the value to every descendant and,
 * when true, also ticks every ancestor without touching that ancestor's other children. Each
 * change of a node's own state raises a changed event on the shared model. For configuration
 * objects the state is also copied into MarkedForImport. GetValue supplies the single column's
 * display data, and the node rejects edits.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLImportObjectNode : ITreeTableNode, IComparable
    {
        private AbstractPLCopenXMLImportObject _object;

        private PLCopenXMLImportObjectNode _parentNode;

        private PLCopenXMLImportObjectsModel _model;

        /// <summary>
        /// Whether the cell shows a checkbox. Children inherit the parent's setting.
        /// </summary>
        private bool _checkable;

        private Image _image;

        private LList<PLCopenXMLImportObjectNode> _childNodes = new LList<PLCopenXMLImportObjectNode>();

        /// <summary>
        /// Nodes start checked, so a freshly built tree has everything selected.
        /// </summary>
        private bool _bChecked = true;

        internal PLCopenXMLImportObjectNode(AbstractPLCopenXMLImportObject obj, PLCopenXMLImportObjectsModel model, bool checkable)
            : this(obj, null, model, checkable)
        {
        }

        private PLCopenXMLImportObjectNode(AbstractPLCopenXMLImportObject obj, PLCopenXMLImportObjectNode parentNode, PLCopenXMLImportObjectsModel model, bool checkable)
        {
            _object = obj;
            _parentNode = parentNode;
            _model = model;
            _checkable = checkable;
            // The icon handle is converted to a bitmap once, at construction.
            _image = Bitmap.FromHicon(obj.Icon.Handle);
            if (obj.Children != null)
            {
                foreach (AbstractPLCopenXMLImportObject child in obj.Children)
                {
                    // Recursion builds the subtree eagerly. Each child gets this node as its
                    // parent and shares the model.
                    _childNodes.Add(new PLCopenXMLImportObjectNode(child, this, _model, checkable));
                }
            }
        }

        internal AbstractPLCopenXMLImportObject Object
        {
            get { return _object; }
        }

        public int ChildCount
        {
            get { return _childNodes.Count; }
        }

        public bool HasChildren
        {
            get { return _childNodes.Count > 0; }
        }

        public ITreeTableNode Parent
        {
            get { return _parentNode; }
        }

        public bool Checked
        {
            get { return _bChecked; }
            // Sets its own state first, then descendants through the recursive setter, then
            // ancestors through the non-recursive one. Example: checking a leaf checks its parent
            // and grandparent, but siblings keep their state. Unchecking a leaf leaves its
            // ancestors checked.
            set
            {
                SetCheckedNonRecursive(value);
                for (int i = 0; i < ChildCount; i++)
                {
                    ((PLCopenXMLImportObjectNode)GetChild(i)).Checked = value;
                }
                if (value)
                {
                    for (PLCopenXMLImportObjectNode parent = _parentNode; parent != null; parent = parent._parentNode)
                    {
                        parent.SetCheckedNonRecursive(true);
                    }
                }
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _childNodes[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            PLCopenXMLImportObjectNode importNode = node as PLCopenXMLImportObjectNode;
            if (importNode != null)
            {
                return _childNodes.IndexOf(importNode);
            }
            // Nodes of another type give -1.
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex != 0)
            {
                // Only column 0 exists, matching the one column the model adds.
                throw new ArgumentOutOfRangeException("nColumnIndex");
            }
            // Each call returns a fresh snapshot, so later changes to the node are not reflected
            // in an earlier result.
            return new PLCopenXMLObjectNodeData(_image, _object.Name, _bChecked, _checkable);
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            PLCopenXMLImportObjectNode temp = _childNodes[nIndex1];
            _childNodes[nIndex1] = _childNodes[nIndex2];
            _childNodes[nIndex2] = temp;
        }

        public int CompareTo(object obj)
        {
            // Ordering comes from the wrapped objects. An argument of another type throws
            // InvalidCastException.
            return _object.CompareTo(((PLCopenXMLImportObjectNode)obj)._object);
        }

        public void SetCheckedNonRecursive(bool bChecked)
        {
            // The event is raised only on an actual change, so repeated sets are silent.
            if (bChecked != _bChecked)
            {
                _bChecked = bChecked;
                _model.RaiseChanged(new TreeTableModelEventArgs(_parentNode, -1, this));
            }
            // Runs even when the state did not change, keeping MarkedForImport in line with the
            // requested value.
            ConfigurationPLCopenXMLImportObject configurationObject = Object as ConfigurationPLCopenXMLImportObject;
            if (configurationObject != null)
            {
                configurationObject.MarkedForImport = bChecked;
            }
        }
    }
}
