/*
 * Builds one row of the import tree table for a stream entry, and its constructor recursively
 * builds the whole subtree below it by asking the model which child entries to show for the
 * selected target object. The node serves the tree table through ITreeTableNode and hands the view
 * a snapshot of icon, name and checked state for its single column. Setting Checked pushes the
 * value to every descendant and, when checking, marks each ancestor checked; each real change
 * raises a change event on the model. PurgeEmptyFolders prunes folder leaves bottom-up after
 * construction, and CompareTo orders nodes by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Implicitly sortable children which represents a single row in the treetable.
    /// </summary>
    internal class ImportObjectNode : ITreeTableNode, IComparable
    {
        private IPSObjectStreamEntry _entry;
        private ImportObjectNode _parentNode;
        private AbstractImportObjectsModel _model;
        /// <summary>
        /// The order of this list is the child order the tree table sees; SwapChildren reorders it
        /// in place.
        /// </summary>
        private LList<ImportObjectNode> _childNodes = new LList<ImportObjectNode>();

        private Image _image;
        /// <summary>
        /// Rows start checked, so a freshly built tree selects everything by default.
        /// </summary>
        private bool _bChecked = true;

        internal ImportObjectNode(IMetaObject selectedMetaObject, IPSObjectStreamEntry entry, AbstractImportObjectsModel model) : this(selectedMetaObject, entry, null, model)
        { }

        private ImportObjectNode(IMetaObject selectedMetaObject, IPSObjectStreamEntry entry, ImportObjectNode parentNode, AbstractImportObjectsModel model)
        {
            _entry = entry;
            _parentNode = parentNode;
            _model = model;

            // Falls back to the embedded unknown-type icon when the model has none; the bitmap is
            // converted once here and reused by every GetValue call.
            Icon icon = _model.GetIcon(entry);
            if (icon == null)
                icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ObjectCommands.Resources.UnknownObjectType.ico");
            _image = Bitmap.FromHicon(icon.Handle);

            // Entry and parent must already be assigned above, because the model's child lookup
            // reads this node's Entry and walks up through Parent.
            IEnumerable<IPSObjectStreamEntry> childEntries = model.GetChildEntries(this, selectedMetaObject);
            foreach (IPSObjectStreamEntry childEntry in childEntries)
            {
                _childNodes.Add(new ImportObjectNode(selectedMetaObject, childEntry, this, model));
            }
        }

        #region ITreeTableNode Members

        public int ChildCount
        {
            get { return _childNodes.Count; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _childNodes[nIndex];
        }

        /// <summary>
        /// Gives -1 both for a node of another type and for an ImportObjectNode that is not a child
        /// of this one.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            if (node is ImportObjectNode)
            {
                return _childNodes.IndexOf((ImportObjectNode)node);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// A new data object is created on each call, so a snapshot taken earlier does not follow
        /// later changes to the checked state.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex != 0)
                throw new ArgumentOutOfRangeException("nColumnIndex");

            return new ImportObjectNodeData(_image, _entry.MetaObject.Name, _bChecked);
        }

        public bool HasChildren
        {
            get { return _childNodes.Count > 0; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return _parentNode; }
        }
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        /// <summary>
        /// Swaps in place without raising a change event.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ImportObjectNode node = _childNodes[nIndex1];
            _childNodes[nIndex1] = _childNodes[nIndex2];
            _childNodes[nIndex2] = node;
        }

        #endregion

        /// <summary>
        /// Returns or sets wether this node acts on the checked child nodes recursively.
        /// Checking recursively call the checked setter of the child nodes as well as of the parent node down to the root node.
        /// </summary>
        internal bool Checked
        {
            get
            {
                return _bChecked;
            }
            set
            {
                // Own state is set first, then each child's Checked setter runs, so the value
                // reaches the whole subtree. Unchecking leaves ancestors alone. Example: checking
                // a leaf under an unchecked folder A under root R checks the leaf, then A and R,
                // without checking A's other children.
                SetCheckedNonRecursive(value);

                for (int i = 0; i < ChildCount; i++)
                {
                    ((ImportObjectNode)GetChild(i)).Checked = value;
                }

                if (value)
                {
                    for (ImportObjectNode node = _parentNode; node != null; node = node._parentNode)
                    {
                        node.SetCheckedNonRecursive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the node if does not hold currently. Notifies all listeners.
        /// </summary>
        private void SetCheckedNonRecursive(bool bChecked)
        {
            // Raises an event only on an actual change, so setting the same value again is silent.
            if (bChecked != _bChecked)
            {
                _bChecked = bChecked;
                this._model.RaiseChanged(new TreeTableModelEventArgs(_parentNode, -1, this));
            }
        }

        /// <summary>
        /// Returns the holded Entry.
        /// </summary>
        internal IPSObjectStreamEntry Entry
        {
            get
            {
                return _entry;
            }
        }

        #region IComparable Members

        /// <summary>
        /// Any object that is not an ImportObjectNode, null included, makes this node compare as
        /// smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            ImportObjectNode ion = obj as ImportObjectNode;
            if (ion == null)
            {
                return -1;
            }

            return String.Compare(Entry.MetaObject.Name, ion.Entry.MetaObject.Name, true);
        }
        #endregion

        /// <summary>
        /// Clears all child nodes that are empty folders and returns true if the node itself is an empty folder.
        /// </summary>
        /// <returns>True if this node can be removed.</returns>
        internal bool PurgeEmptyFolders()
        {
            // Runs backwards so RemoveAt does not shift the indices still to be visited.
            for (int n = _childNodes.Count - 1; n >= 0; --n)
            {
                if (_childNodes[n].PurgeEmptyFolders())
                {
                    _childNodes.RemoveAt(n);
                }
            }

            // Non-folder leaves are kept. Example: folder F holding only an empty folder G; G
            // returns true and is removed, F is then empty and also returns true.
            return _childNodes.Count == 0 && (this.Entry.Object is IFolderObject);
        }
    }
}
