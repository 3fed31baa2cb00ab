using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.SymbolConfigObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    internal abstract class AbstractSymbolConfigTreeTableNode : ITreeTableNode, IComparable<AbstractSymbolConfigTreeTableNode>
    {

        #region members
        internal readonly AbstractSymbolConfigContainerTreeTableNode InternalParent;
        internal readonly SymbolConfigEditorBaseModel Model;
        internal readonly int Depth;
        internal readonly string Name;
        #endregion

        #region abstract members
        /// <summary>
        /// returns the value for the column with the given index
        /// this function is used by the visual tree view to generate the display names for the nodes
        /// </summary>
        public abstract Object GetValue(int nColumnIndex);

        /// <summary>
        /// returns whether this node should be displayed in the tree view or not
        /// </summary>
        public abstract bool IsVisible { get; }

        /// <summary>
        /// recursively set the desired check state for this node and all its child nodes
        /// </summary>
        /// <param name="newState"> the desired </param>
        /// <param name="oldStateBackup">If non-null, the number of incremented preselects are written here</param>
        /// <returns> whether any node's checkstate has really been set </returns>
        internal abstract bool SetCheckStateRecursively(CheckState newState, ChildFirstUpdateSet notifiedParents, 
            LList<SetCheckBoxBackup> oldStateBackup);

        /// <summary>
        /// Get the icon that should be displayed for this row (i.e. on the "Symbol" column, when no checkbox is drawn on it)
        /// </summary>
        internal abstract Icon Icon { get; }

        /// <summary>
        /// Can a checkbox be drawn for this node?
        /// </summary>
        internal abstract bool CheckBoxPresent { get; }

        /// <summary>
        /// When a checkbox is drawn on this node, can it be clicked?
        /// </summary>
        internal abstract bool CheckBoxEnabled { get; }

        /// <summary>
        /// returns true iff the node has any visible children
        /// </summary>
        public abstract bool HasChildren { get; }

        /// <summary>
        /// returns the number of visible children of this node
        /// </summary>
        public abstract int ChildCount { get; }

        /// <summary>
        /// returns the visible child with the given index
        /// </summary>
        public abstract ITreeTableNode GetChild(int nIndex);

        /// <summary>
        /// returns the index of the given visible child node
        /// </summary>
        public abstract int GetIndex(ITreeTableNode node);

        /// <summary>
        /// exchange two visible children given by their index
        /// </summary>
        public abstract void SwapChildren(int nIndex1, int nIndex2);
        #endregion

        #region constructors
        /// <summary>
        /// Root dummy node -- Root Nodes use the model to store the root
        /// information instead of keeping an internal parent node, to
        /// avoid to have to recalculate Path information for all children recursively
        /// when a top level parent node changes including the root node
        /// </summary>
        /// <param name="model">model</param>
        /// <param name="ostrName">name</param> 
        internal AbstractSymbolConfigTreeTableNode(SymbolConfigEditorBaseModel model, String stName)
        {
            // Checked only in debug builds. In release, a null model or empty name passes through.
            Debug.Assert(model != null && !String.IsNullOrEmpty(stName));
            // Root nodes have no parent and Depth 0. Overrides that use InternalParent must handle
            // this.
            InternalParent = null;
            this.Model = model;
            CheckState = CheckState.Unchecked;
            this.Name = stName;
            Color = Color.Black;
            Depth = 0;
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="parent"> the parent node </param> 
        /// <param name="name"> the name of this node </param>
        internal AbstractSymbolConfigTreeTableNode(AbstractSymbolConfigContainerTreeTableNode parent, String stName)
        {
            Debug.Assert(parent != null && !String.IsNullOrEmpty(stName));
            this.Model = parent.Model;
            CheckState = CheckState.Unchecked;
            InternalParent = parent;
            this.Name = stName;
            Color = Color.Black;
            // Depth counts edges from the root, so root children have Depth 1.
            Depth = parent.Depth + 1;
        }
        #endregion

        #region TreeTable Interface
        /// <summary>
        /// returns the parent of this node or null for the root node
        /// </summary>
        public virtual ITreeTableNode Parent { get { return this.InternalParent; } }
        
        /// <summary>
        /// for expanding nodes: Node's objects might be kept at different indices in the TreeModelEvent, therefore this is needed
        /// null means this is the root node.
        /// </summary>
        public virtual ITreeTableNode ThisAsVisibleNode { get { return this; } }

        public virtual bool IsEditable(int nColumnIndex) { return false; }
        public virtual void SetValue(int nColumnIndex, Object value) { }

        #endregion

        #region CheckStates
        /// <summary>
        /// get the current check state of this node
        /// </summary>
        protected internal CheckState CheckState { get; protected set; }
        /// <summary>
        /// calculate the subsequent check state depending on the currently set state:
        /// no checkmark results in Checked and Checked results in No Checkmark, i.e. Indeterminate results in No Checkmark
        /// </summary>
        /// <returns>subsequent check state after a click on the checkbox</returns>
        internal CheckState HandleCheckBoxClick()
        {
            // Only Checked maps to Unchecked. Unchecked and Indeterminate both give Checked.
            if (CheckState == CheckState.Checked)
            {
                return CheckState.Unchecked;
            }
            return CheckState.Checked;
        }
        #endregion

        #region Colors
        /// <summary>
        /// get the current color of this node
        /// </summary>
        protected internal Color Color { get; protected set; }
        #endregion

        #region static members
        /// <summary>
        /// a static utility function to determine whether a node is visible using the TreeTableNodeExtensions
        /// </summary>
        /// <param name="ttnNode">node</param>
        /// <returns>true iff the node is visible in the tree table</returns>
        internal static bool IsVisibleNode(AbstractSymbolConfigTreeTableNode node)
        {
            return node.IsVisible;
        }
        /// <summary>
        /// a static utility function to determine whether a node is checked using the TreeTableNodeExtensions
        /// </summary>
        /// <param name="node"></param>
        /// <returns>true iff the node is checked in the tree table</returns>
        internal static bool IsChecked(AbstractSymbolConfigTreeTableNode node)
        {
            return node.CheckState == CheckState.Checked;
        }
        /// <summary>
        /// a static utility function to determine whether a node is checked or indeterminate using the TreeTableNodeExtensions
        /// </summary>
        /// <param name="node"></param>
        /// <returns>true iff the node is checked or indeterminate in the tree table</returns>
        internal static bool IsCheckedOrIndeterminate(AbstractSymbolConfigTreeTableNode node)
        {
            return node.CheckState == CheckState.Checked || node.CheckState == CheckState.Indeterminate;
        }
        #endregion

        #region IComparable Interface
        /// <summary>
        /// Needed to sort nodes
        /// </summary>
        /// <param name="obj"> the object to compare to </param> 
        /// <returns> result of comparison </returns>
        public int CompareTo(AbstractSymbolConfigTreeTableNode other)
        {
            // With the overrides shown, POU nodes (priority 0) sort before namespace nodes
            // (priority 10). Ties fall back to String.CompareTo on Name, which is
            // culture-sensitive.
            int nRet = Priority.CompareTo(other.Priority);
            if (nRet == 0)
            {
                nRet = Name.CompareTo(other.Name);
            }
            return nRet;
        }
        #endregion

        #region update code
        internal virtual void RaiseNodeChanged()
        {
            // Index is -1 when this node is not in the parent's visible list.
            int nIndex = InternalParent.GetIndex(this);
            Model.RaiseChanged(new TreeTableModelEventArgs(Parent, nIndex, ThisAsVisibleNode));
        }
        #endregion

        internal virtual int Priority { get { return 0; } }

        public bool HasHiddenExistingChildren { get; protected set; }
    }

    /// <summary>
    /// An AbstractSymbolConfigTreeTableNode whose Parent is a AbstractSymbolConfigContainerTreeTableNode
    /// </summary>
    internal abstract class AbstractSymbolConfigLeafTreeTableNode : AbstractSymbolConfigTreeTableNode
    {

        #region constructors
        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="parent"> the parent node </param> 
        /// <param name="name"> the name of this node </param>
        internal AbstractSymbolConfigLeafTreeTableNode(AbstractSymbolConfigContainerTreeTableNode parent, String stName) :
            base(parent, stName)
        {
        }
        #endregion

        #region TreeTable Interface
        /// <summary>
        /// leaf nodes don't have children
        /// </summary>
        public override bool HasChildren { get { return false; } }

        /// <summary>
        /// leaf nodes don't have children
        /// </summary>
        public override int ChildCount { get { return 0; } }

        /// <summary>
        /// leaf nodes don't have children
        /// </summary>
        public override ITreeTableNode GetChild(int nIndex) { return null; }

        /// <summary>
        /// leaf nodes don't have children
        /// </summary>
        public override int GetIndex(ITreeTableNode node) { return -1; }

        /// <summary>
        /// leaf nodes don't have children
        /// </summary>
        public override void SwapChildren(int nIndex1, int nIndex2) { }
        #endregion
    }

    /// <summary>
    /// An AbstractSymbolConfigTreeTableNode whose Parent is a AbstractSymbolConfigContainerTreeTableNode
    /// </summary>
    internal abstract class AbstractSymbolConfigContainerTreeTableNode : AbstractSymbolConfigTreeTableNode
    {
        #region members
        /// <summary>
        /// Always rebuilt from a list sorted by CompareTo. The merge in SynchronizeNodeByNode reads
        /// the old contents as sorted, and it lines nodes up by Priority and Name.
        /// </summary>
        private readonly LList<AbstractSymbolConfigTreeTableNode> _visibleChildren = new LList<AbstractSymbolConfigTreeTableNode>();
        internal bool HasCheckableChildren { get; private set; }
        internal abstract IEnumerable<AbstractSymbolConfigTreeTableNode> AllChildren { get; }
        #endregion

        #region constructors
        /// <summary>
        /// Root directory constructor
        /// </summary>
        /// <param name="ostrName"> the name of this node </param>
        /// <param name="model"> the handler of this node </param>
        /// <param name="image"> the image of this node </param>
        internal AbstractSymbolConfigContainerTreeTableNode(SymbolConfigEditorBaseModel model, String stName) :
            base(model, stName)
        {
        }

        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="ostrName"> the name of this node </param>
        /// <param name="parent"> the parenting node</param>
        internal AbstractSymbolConfigContainerTreeTableNode(AbstractSymbolConfigContainerTreeTableNode parent, String stName) :
            base(parent, stName)
        {
        }
        #endregion

        #region TreeTable Interface
        /// <summary>
        /// returns the value for the given index:
        /// The SymbolConfigSymbolData for column 0 and an empty string for all other columns
        /// </summary>
        public override Object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    // A new wrapper is created on every call.
                    return new SymbolConfigSymbolData(this);
                default: return "";
            }
        }

        internal void ClearVisibleChildren()
        {
            _visibleChildren.Clear();
        }

        /// <summary>
        /// exchange two children given by their index
        /// in the _visibleChildren list
        /// </summary>
        /// <param name="nIndex1">first index in the _visibleChildren list</param>
        /// <param name="nIndex2">second index in the _visibleChildren list</param>
        public override void SwapChildren(int nIndex1, int nIndex2)
        {
            // Swaps only the visible list. The merge relies on this list being in CompareTo order.
            AbstractSymbolConfigTreeTableNode swap = this._visibleChildren[nIndex1];
            this._visibleChildren[nIndex1] = this._visibleChildren[nIndex2];
            this._visibleChildren[nIndex2] = swap;
        }

        /// <summary>
        /// returns true iff the node has any children
        /// </summary>
        public override bool HasChildren { get { return _visibleChildren.Count > 0; } }

        /// <summary>
        /// returns the number of children of this node
        /// </summary>
        public override int ChildCount { get { return _visibleChildren.Count; } }

        /// <summary>
        /// returns the i-th child of this node
        /// </summary>
        /// <param name="i">the child's index</param>
        public override ITreeTableNode GetChild(int nIndex)
        {
            return _visibleChildren[nIndex];
        }

        /// <summary>
        /// returns the index of the given child node
        /// </summary>
        /// <param name="node">the child node</param>
        public override int GetIndex(ITreeTableNode node)
        {
            for (int i = 0; i < _visibleChildren.Count; i++)
            {
                // Linear search, so cost grows with the number of visible children.
                if (_visibleChildren[i].Equals(node)) return i;
            }
            return -1;
        }
        #endregion

        #region CheckStates
        /// <summary>
        /// check or uncheck this node and its children
        /// </summary>
        /// <param name="bNewState"> the new state to which this node should be set </param>
        /// <param name="oldStateBackup">If non-null, the number of incremented preselects are written here</param>
        /// <returns> whether any node's checkstate has really been set </returns>
        internal override bool SetCheckStateRecursively(CheckState newState, ChildFirstUpdateSet notifiedParents, LList<SetCheckBoxBackup> oldStateBackup)
        {
            // Returns true only when this node was resynchronized after a child really changed.
            if (!HasCheckableChildren)
            {
                return false; // for unchecked containers with only red children we may save this one useless operation
            }
            bool bResult = false;
            // A snapshot is iterated, so a rebuild of _visibleChildren during a child's update
            // cannot break the enumeration.
            foreach (AbstractSymbolConfigTreeTableNode child in _visibleChildren.ToArray())
            {
                bResult |= child.SetCheckStateRecursively(newState, notifiedParents, oldStateBackup);
            }
            // The node is resynchronized only when some descendant actually changed. This keeps
            // its roll-up state and colour current.
            if (bResult)
            {
                if (SynchronizeVisibleChildren())
                {
                    RaiseNodeChanged();
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region update code
        /// <summary>
        /// Iterate through all children (_visibleChildren and IEnumerable childrenSequence, both sorted)
        /// and fire TreeTableModelEvents accordingly
        /// </summary>
        internal bool SynchronizeVisibleChildren()
        {
            List<AbstractSymbolConfigTreeTableNode> oldChildList = _visibleChildren.ToList();
            // never store the lazy-delayed Where, since it will then work on a different set of variables!
            List<AbstractSymbolConfigTreeTableNode> newChildList = AllChildren.Where(AbstractSymbolConfigTreeTableNode.IsVisibleNode).ToList();

            bool bHasCheckableChildren, bHasCheckedChildren, bHasUncheckedChildren, bHasRedChildren, bHasHiddenExistingChildren;
            // Both-empty also takes this path and still raises a structure event.
            if (oldChildList.Count == 0 || newChildList.Count == 0) // the only really common case.. we don't want any nasty code for this one
            {
                SynchronizeBunch(oldChildList, newChildList, out bHasCheckableChildren, out bHasCheckedChildren, out bHasUncheckedChildren, out bHasRedChildren, out bHasHiddenExistingChildren);
            }
            else if (oldChildList.Count > 100 || newChildList.Count > 100)
            { // we don't want to perform a very complex decision when 2 small lists are compared.. and the bunch update is not so much overhead for very small lists
                LHashSet<AbstractSymbolConfigTreeTableNode> oldChildSet = new LHashSet<AbstractSymbolConfigTreeTableNode>(oldChildList, IdentityComparer<AbstractSymbolConfigTreeTableNode>.Instance);
                // Counts new children that were already visible, compared by reference. Example:
                // old 150, new 160, 140 shared. Then 150-140=10 removals and 160-140=20
                // insertions, so the node-by-node merge is used.
                int nOldInNewCount = newChildList.Where(oldChildSet.Contains).Count();
                // Example: old 300, new 50, all 50 shared. Then |50-300|=250 is over 100, so one
                // structure event replaces 250 removal events.
                if (Math.Abs(nOldInNewCount - oldChildList.Count) > 100 || Math.Abs(nOldInNewCount - newChildList.Count) > 100)
                { // use bunch update when more than 100 old nodes go away or more than 100 new nodes are added
                    SynchronizeBunch(oldChildList, newChildList, out bHasCheckableChildren, out bHasCheckedChildren, out bHasUncheckedChildren, out bHasRedChildren, out bHasHiddenExistingChildren);
                }
                else
                { // this mode of operation is nice for just fewer than 100 deleted and fewer than 100 added nodes,
                  // since it allows the Viewer to reuse old_node creation information as far as possible
                    SynchronizeNodeByNode(oldChildList, newChildList, out bHasCheckableChildren, out bHasCheckedChildren, out bHasUncheckedChildren, out bHasRedChildren, out bHasHiddenExistingChildren);
                }
            }
            else
            {   // this mode of operation is nice for just fewer than 100 deleted and fewer than 100 added nodes,
                // since it allows the Viewer to reuse old_node creation information as far as possible
                SynchronizeNodeByNode(oldChildList, newChildList, out bHasCheckableChildren, out bHasCheckedChildren, out bHasUncheckedChildren, out bHasRedChildren, out bHasHiddenExistingChildren);
            }
            // Roll-up rule. No checked child gives Unchecked, including when there are no
            // children. Checked children plus any unchecked child, or a child with hidden existing
            // children, give Indeterminate. Otherwise the result is Checked.
            CheckState cs;
            if (bHasCheckedChildren)
            {
                if (bHasUncheckedChildren || bHasHiddenExistingChildren)
                {
                    cs = CheckState.Indeterminate;
                }
                else
                {
                    cs = CheckState.Checked;
                }
            }
            else
            {
                cs = CheckState.Unchecked;
            }

            // Both sync paths must leave _visibleChildren equal to the sorted new list.
            Debug.Assert(newChildList.SequenceEqual(_visibleChildren), "Child list synchronization broken");

            // A change event is raised only when a shown attribute differs, or when the node gains
            // its first child or loses its last.
            bool bChanged = false;
            if (HasHiddenExistingChildren != bHasHiddenExistingChildren)
            {
                HasHiddenExistingChildren = bHasHiddenExistingChildren;
                bChanged = true;
            }
            if (CheckState != cs)
            {
                CheckState = cs;
                bChanged = true;
            }
            if (HasCheckableChildren != bHasCheckableChildren)
            {
                HasCheckableChildren = bHasCheckableChildren;
                bChanged = true;
            }
            // Containers are only ever Red or Black. A red child makes this node red.
            if (bHasRedChildren != (Color == Color.Red))
            {
                Color = bHasRedChildren ? Color.Red : Color.Black;
                bChanged = true;
            }
            // the node also changes when it switches between having children and having none
            if ((oldChildList.Count == 0) != (newChildList.Count == 0))
            {
                bChanged = true;
            }
            if (bChanged)
            {
                RaiseNodeChanged();
            }
            // Returns true in every case. Whether an event was raised is decided above.
            return true;
        }

        private void SynchronizeBunch(List<AbstractSymbolConfigTreeTableNode> oldChildList, List<AbstractSymbolConfigTreeTableNode> newChildList,
            out bool bHasCheckableChildren, out bool bHasCheckedChildren, out bool bHasUncheckedChildren, out bool bHasRedChildren, out bool bHasHiddenExistingChildren)
        {
            // AllChildren comes from dictionaries and has no defined order, so the list is sorted
            // before it is stored.
            newChildList.Sort();
            _visibleChildren.Clear();
            _visibleChildren.AddRange(newChildList);
            bHasCheckableChildren = false; bHasCheckedChildren = false; bHasUncheckedChildren = false;
            bHasRedChildren = false;
            foreach (AbstractSymbolConfigTreeTableNode child in newChildList)
            {
                bHasCheckableChildren |= child.CheckBoxEnabled;
                bHasCheckedChildren |= child.CheckState != CheckState.Unchecked;
                // An Indeterminate child counts as both checked and unchecked, so one
                // Indeterminate child makes this node Indeterminate. Children {Checked,
                // Indeterminate} give checked=true and unchecked=true, so the result is
                // Indeterminate.
                bHasUncheckedChildren |= child.CheckState != CheckState.Checked;
                bHasRedChildren |= child.Color == Color.Red;
                if (bHasCheckableChildren && bHasCheckedChildren && bHasUncheckedChildren && bHasRedChildren)
                {
                    break;
                }
            }
            bHasHiddenExistingChildren = false;
            // In this path the hidden-children flag is taken from the old children only.
            foreach (AbstractSymbolConfigTreeTableNode a in oldChildList)
            {
                if (a.HasHiddenExistingChildren)
                {
                    bHasHiddenExistingChildren = true;
                    break;
                }
            }
            // A single structure event with index -1 tells the viewer to reload all rows under
            // this node.
            Model.RaiseStructureChanged(new TreeTableModelEventArgs(ThisAsVisibleNode, -1, null));
        }

        private void SynchronizeNodeByNode(List<AbstractSymbolConfigTreeTableNode> oldChildList, List<AbstractSymbolConfigTreeTableNode> newChildList,
            out bool bHasCheckableChildren, out bool bHasCheckedChildren, out bool bHasUncheckedChildren, out bool bHasRedChildren, out bool bHasHiddenExistingChildren)
        {
            var oldChildrenEnumerator = oldChildList.GetEnumerator();
            bool bOldHasMoreElements = oldChildrenEnumerator.MoveNext();
            newChildList.Sort();
            var newChildrenEnumerator = newChildList.GetEnumerator();
            bool bNewHasMoreElements = newChildrenEnumerator.MoveNext();
            _visibleChildren.Clear();

            bHasCheckableChildren = false; bHasCheckedChildren = false; bHasUncheckedChildren = false;
            bHasRedChildren = false;
            bHasHiddenExistingChildren = false;
            while (bOldHasMoreElements || bNewHasMoreElements)
            { // sorted lists that may contain same objects
                // use merge sort kind of merge
                int compareResult;
                if (bOldHasMoreElements && bNewHasMoreElements)
                {
                    // Name is readonly and Priority is fixed per class, so a node keeps its sort
                    // position while it stays in the list. A result of 0 means the same child is
                    // in both lists.
                    compareResult = oldChildrenEnumerator.Current.CompareTo(newChildrenEnumerator.Current);
                }
                else if (bOldHasMoreElements)
                {
                    // Old list only: the rest of the old children are removed.
                    compareResult = -1;
                }
                else if (bNewHasMoreElements)
                {
                    // New list only: the rest of the new children are inserted.
                    compareResult = 1;
                }
                else
                {
                    throw new InvalidOperationException("Two invalid sequences!");
                }
                if (compareResult < 0)
                {
                    // old child not in new => remove
                    int nIndex = _visibleChildren.Count;

                    Model.RaiseRemoved(new TreeTableModelEventArgs(ThisAsVisibleNode, nIndex, oldChildrenEnumerator.Current));
                    // The hidden-children flag is accumulated from the old children, removed and kept.
                    bHasHiddenExistingChildren |= oldChildrenEnumerator.Current.HasHiddenExistingChildren;
                    bOldHasMoreElements = oldChildrenEnumerator.MoveNext();
                    continue;
                }
                Debug.Assert(compareResult >= 0);
                // either equal to both or new child not in old
                AbstractSymbolConfigTreeTableNode currentNewChild = newChildrenEnumerator.Current;
                bHasCheckableChildren |= currentNewChild.CheckBoxEnabled;
                bHasCheckedChildren |= currentNewChild.CheckState != CheckState.Unchecked;
                bHasUncheckedChildren |= currentNewChild.CheckState != CheckState.Checked;
                bHasRedChildren |= currentNewChild.Color == Color.Red;
                if (compareResult > 0)
                {
                    // Insert position is the number of children placed so far, so event indices
                    // rise in step with the merge.
                    int nIndex = _visibleChildren.Count;
                    _visibleChildren.Add(currentNewChild);
                    Model.RaiseInserted(new TreeTableModelEventArgs(this.ThisAsVisibleNode, nIndex, currentNewChild));
                    bNewHasMoreElements = newChildrenEnumerator.MoveNext();
                    continue;
                }
                // A kept child raises no event, because the viewer already shows it at this
                // position.
                _visibleChildren.Add(currentNewChild);
                bHasHiddenExistingChildren |= currentNewChild.HasHiddenExistingChildren;

                bOldHasMoreElements = oldChildrenEnumerator.MoveNext();
                bNewHasMoreElements= newChildrenEnumerator.MoveNext();

            }
        }
        #endregion

        #region Icon Interface

        /// <summary>
        /// does this node change its Image to the checked attribute of the item?
        /// </summary>
        internal override bool CheckBoxPresent { get { return true; } }
        /// <summary>
        /// can the checkbox of this node be clicked?
        /// </summary>
        internal override bool CheckBoxEnabled { get { return HasCheckableChildren; } }
        
        #endregion

        #region check and color state
        /// <summary>
        /// When resynchronized, this node notifies the viewer and queues its parent for its own
        /// re-evaluation.
        /// </summary>
        internal virtual void EvaluateChangedChildren(ChildFirstUpdateSet notifiedParents)
        {
            if (SynchronizeVisibleChildren())
            {
                RaiseNodeChanged();
                notifiedParents.Add(InternalParent);
            }
        }
        #endregion
    }

    internal abstract class AbstractSymbolConfigPouContainerTreeTableNode : AbstractSymbolConfigContainerTreeTableNode
    {
        #region members
        internal readonly Dictionary<string, SymbolConfigPouTreeTableNode> POUChildren = new Dictionary<string, SymbolConfigPouTreeTableNode>(Common.CommonStringComparer);
        internal readonly Dictionary<string, SymbolConfigNamespaceTreeTableNode> NameSpaceChildren = new Dictionary<string, SymbolConfigNamespaceTreeTableNode>(Common.CommonStringComparer);
        #endregion

        #region constructors

        /// <summary>
        /// Root directory constructor
        /// </summary>
        /// <param name="ostrName"> the name of this node </param>
        /// <param name="model"> the handler of this node </param>
        /// <param name="image"> the image of this node </param>
        internal AbstractSymbolConfigPouContainerTreeTableNode(SymbolConfigEditorBaseModel model, String stName) :
            base(model, stName)
        {
        }

        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="ostrName"> the name of this node </param>
        /// <param name="parent"> the parenting node</param>
        internal AbstractSymbolConfigPouContainerTreeTableNode(AbstractSymbolConfigContainerTreeTableNode parent, String stName) :
            base(parent, stName)
        {
        }
        #endregion

        internal virtual void PrepareForUpdate(SignatureType sigType)
        {
            foreach (SymbolConfigPouTreeTableNode child in POUChildren.Values)
            {
                child.PrepareForUpdate(sigType);
            }
            foreach (SymbolConfigNamespaceTreeTableNode childNS in NameSpaceChildren.Values)
            {
                childNS.PrepareForUpdate(sigType);
            }
        }

        internal virtual void AfterUpdateSignature()
        {
            foreach (SymbolConfigPouTreeTableNode child in POUChildren.Values)
            {
                child.AfterUpdateSignature();
            }
            foreach (SymbolConfigNamespaceTreeTableNode childNS in NameSpaceChildren.Values)
            {
                childNS.AfterUpdateSignature();
            }
        }

        /// <summary>
        /// Children are updated first. This node's filter calls IsVisible on them, and that depends
        /// on their own freshly synchronized visible lists.
        /// </summary>
        internal virtual void UpdateVisibility()
        {
            foreach (SymbolConfigPouTreeTableNode child in POUChildren.Values)
            {
                child.UpdateVisibility();
            }
            foreach (SymbolConfigNamespaceTreeTableNode childNS in NameSpaceChildren.Values)
            {
                childNS.UpdateVisibility();
            }
            SynchronizeVisibleChildren();
        }


        internal void WriteTo(IList<ISymbolConfigSignature> destList, ISymbolConfigObject factory)
        {
            foreach (SymbolConfigPouTreeTableNode pou in POUChildren.Values)
            {
                pou.WriteTo(destList, factory);
            }
            foreach (SymbolConfigNamespaceTreeTableNode childNS in NameSpaceChildren.Values)
            {
                childNS.WriteTo(destList, factory);
            }
        }

        internal override IEnumerable<AbstractSymbolConfigTreeTableNode> AllChildren
        {
            get
            {
                // POUs come first, but order is irrelevant because the result is sorted before
                // use.
                return POUChildren.Values.Concat<AbstractSymbolConfigTreeTableNode>(NameSpaceChildren.Values);
            }
        }

        internal void RefreshSignaturesHierarchically(SignatureType sigtype, IEnumerable<ISymbolConfigSignature> signs, 
            LDictionary<string, LibrarySymbolInfo> libInfos)
        {
            foreach (ISymbolConfigSignature sign in signs)
            {
                LibrarySymbolInfo info;
                // A signature whose LibraryId is null or not in libInfos is treated as a project
                // POU. It goes directly under this node with the model's project handle.
                if (sign.LibraryId != null && libInfos.TryGetValue(sign.LibraryId, out info))
                {
                    // Walk starts at the outermost namespace. Example: Namespace {"A","B"} places
                    // the POU under A, then B, with the library's project handle. An empty array
                    // places it directly here.
                    TraverseNamespacesForUpdate(sigtype, sign, info, 0);
                }
                else
                {
                    UpdateSignature(sigtype, sign, Model.MetaObject.ProjectHandle);
                }
            }
        }

        private void TraverseNamespacesForUpdate(SignatureType sigtype, ISymbolConfigSignature sign, LibrarySymbolInfo info, int level)
        {
            // Each level reuses the namespace node of that name or creates one. Namespace nodes
            // are never removed here.
            if (level < info.Namespace.Length)
            {
                SymbolConfigNamespaceTreeTableNode childNode;
                if (!this.NameSpaceChildren.TryGetValue(info.Namespace[level], out childNode))
                {
                    childNode = new SymbolConfigNamespaceTreeTableNode(this, info.Namespace[level]);
                    this.NameSpaceChildren.Add(info.Namespace[level], childNode);
                }
                childNode.TraverseNamespacesForUpdate(sigtype, sign, info, level + 1);
            }
            else
            {
                UpdateSignature(sigtype, sign, info.ProjectHandle);
            }
        }

        private void UpdateSignature(SignatureType sigtype, ISymbolConfigSignature sign, int nProjectHandle)
        {
            SymbolConfigPouTreeTableNode childNode;
            string stName = sign.Name;
            // POUs are keyed by signature name. Later signatures with the same name, from either
            // source, update the existing node instead of adding one.
            if (!this.POUChildren.TryGetValue(stName, out childNode))
            {
                // The constructor already applies this signature once.
                childNode = new SymbolConfigPouTreeTableNode(sigtype, sign, nProjectHandle, this);
                this.POUChildren.Add(stName, childNode);
            }
            childNode.UpdateSignature(sigtype, sign);
        }

    }

    internal class SymbolConfigRootTreeTableNode : AbstractSymbolConfigPouContainerTreeTableNode
    {
        internal SymbolConfigRootTreeTableNode(SymbolConfigEditorBaseModel model) :
            base(model, "<<root>>")
        { }

        public override bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        public override object GetValue(int nColumnIndex)
        {
            return null;
        }
        public override void SetValue(int nColumnIndex, object value)
        {
        }
        /// <summary>
        /// Dictionaries and the visible list are emptied without raising viewer events.
        /// </summary>
        internal void Clear()
        {
            NameSpaceChildren.Clear();
            POUChildren.Clear();
            ClearVisibleChildren();
        }
        public override bool IsVisible
        {
            get { return true; }
        }
        internal override bool CheckBoxPresent
        {
            get { return false; }
        }
        internal override bool CheckBoxEnabled
        {
            get { return false; }
        }
        internal override Icon Icon
        {
            get { return CommonIcons.SmallSymbolConfigIcon; }
        }
        /// <summary>
        /// Null makes events on root children refer to the invisible root.
        /// </summary>
        public override ITreeTableNode ThisAsVisibleNode { get { return null; } }
        /// <summary>
        /// The root has no InternalParent, so the base implementation cannot look up an index for
        /// it.
        /// </summary>
        internal override void RaiseNodeChanged()
        {
            // the root node is not displayed in this tree table
        }
        /// <summary>
        /// Only resynchronizes, since the root has no parent to queue and raises no change of its
        /// own.
        /// </summary>
        internal override void EvaluateChangedChildren(ChildFirstUpdateSet notifiedParents)
        {
            SynchronizeVisibleChildren();
        }
   }

    /// <summary>
    /// Namespace lists path segments from outermost to innermost. The array is stored as given.
    /// </summary>
    internal struct LibrarySymbolInfo
    {
        internal readonly string[] Namespace;
        internal readonly int ProjectHandle;
        internal LibrarySymbolInfo(string[] nameSpace, int nProjectHandle)
        {
            Namespace = nameSpace;
            ProjectHandle = nProjectHandle;
        }
    }

    internal class SymbolConfigNamespaceTreeTableNode : AbstractSymbolConfigPouContainerTreeTableNode
    {
        internal SymbolConfigNamespaceTreeTableNode(AbstractSymbolConfigPouContainerTreeTableNode parent, String stName) :
            base(parent, stName)
        {
        }

        public override bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        internal override Icon Icon
        {
            get { return CommonIcons.SmallNamespaceIcon; }
        }
        public override void SetValue(int nColumnIndex, object value)
        {
        }
        public override bool IsVisible
        {
            // A namespace shows only while it has visible children. Namespace nodes created during
            // traversal but left without visible POUs stay hidden.
            get { return ChildCount > 0; }
        }
        internal override int Priority { get { return 10; } }
    }

    internal class SymbolConfigPouTreeTableNode : AbstractSymbolConfigContainerTreeTableNode
    {
        #region members
        private readonly string _stLibraryId;
        internal readonly ISymbolConfigSignature Signature;
        #endregion

        internal ISymbolConfigSignature SignatureFromCompiler;
        internal ISymbolConfigSignature SignatureFromObject;


        bool _bChangedDuringLastUpdate;

        Dictionary<String, SymbolConfigVariableTreeTableNode> _variables =
            new Dictionary<String, SymbolConfigVariableTreeTableNode>(Common.CommonStringComparer);

        #region constructors
        internal SymbolConfigPouTreeTableNode(SignatureType type, ISymbolConfigSignature sign,
            int nProjectHandle, AbstractSymbolConfigPouContainerTreeTableNode parent) :
            base(parent, sign.Name)
        {
            this.nProjectHandle = nProjectHandle;
            _stLibraryId = sign.LibraryId;
            Signature = sign;
            UpdateSignature(type, sign);
        }
        #endregion

        #region Generic Properties
        /// <summary>
        /// Resets only the slot for the given signature type, and keeps the other source's
        /// signature. Also clears the change flag that UpdateSignature and AfterUpdateSignature
        /// accumulate.
        /// </summary>
        internal void PrepareForUpdate(SignatureType sigType)
        {
            foreach (SymbolConfigVariableTreeTableNode var in _variables.Values)
            {
                var.PrepareForUpdate(sigType);
            }
            if (sigType == SignatureType.FromObject)
            {
                SignatureFromObject = null;
            }
            else
            {
                SignatureFromCompiler = null;
            }
            _bChangedDuringLastUpdate = false;
        }

        internal bool UpdateSignature(SignatureType sigType, ISymbolConfigSignature sign)
        {
            if (sigType == SignatureType.FromObject)
            {
                SignatureFromObject = sign;
            }
            else
            {
                SignatureFromCompiler = sign;
            }

            // Starts from the flag, so several updates between PrepareForUpdate and
            // AfterUpdateSignature add up to one change result.
            bool bChanged = _bChangedDuringLastUpdate;
            bool bObserved=false;
            SymbolConfigVariableTreeTableNode node;
            foreach (ISymbolConfigVariable var in sign.Variables)
            {
                node = GetOrCreateVarNode(var.Name, ref bObserved);
                bChanged |= node.UpdateSig(sigType, var);
            }
            return _bChangedDuringLastUpdate = bChanged;
        }

        /// <summary>
        /// Resynchronizes and raises a change event only if this update round, or any variable's
        /// post-update step, changed something.
        /// </summary>
        internal bool AfterUpdateSignature()
        {
            bool bChanged = _bChangedDuringLastUpdate;
            foreach (var kvp in _variables)
            {
                SymbolConfigVariableTreeTableNode var = kvp.Value;
                bChanged |= var.AfterSigUpdate();
            }
            if (bChanged)
            {
                SynchronizeVisibleChildren();
                RaiseNodeChanged();
            }
            return _bChangedDuringLastUpdate = bChanged;
        }

        #endregion


        #region SetupHandling
        internal void WriteTo(IList<ISymbolConfigSignature> destList, ISymbolConfigObject factory)
        {
            // Unchecked POUs are skipped. Indeterminate ones are still written, and each variable
            // decides whether it is included.
            if (CheckState == CheckState.Unchecked)
            {
                return;
            }
            // Library id and GUID come from the signature the node was constructed with, not from
            // the latest update.
            ISymbolConfigSignature newMetaObj = factory.CreateSignature(this.Name, this.Signature.LibraryId, this.Signature.SignatureGuid);
            IList<ISymbolConfigVariable> vars = newMetaObj.Variables;
            WriteConfiguredChildrenToList(newMetaObj, vars);
            // A signature is added only when at least one variable was configured.
            if (vars.Count > 0)
            {
                destList.Add(newMetaObj);
            }
        }

        internal void WriteConfiguredChildrenToList(ISymbolConfigSignature sig, IList<ISymbolConfigVariable> sigVariables)
        {
            foreach (var kvp in _variables)
            {
                kvp.Value.WriteToIfConfigured(sigVariables, sig);
            }
        }
        #endregion

        #region AbstractTreeTableNode Interface
        public override bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        internal override Icon Icon
        {
            get { return CommonIcons.SmallSignatureIcon; }
        }
        public override void SetValue(int nColumnIndex, object value)
        {
        }
        #endregion

        #region Private member function

        private SymbolConfigVariableTreeTableNode GetOrCreateVarNode(string stName, ref bool bCreated)
        {
            SymbolConfigVariableTreeTableNode var;
            if (!_variables.TryGetValue(stName, out var))
            {
                bCreated = true;
                var = new SymbolConfigVariableTreeTableNode(this, stName);
                _variables[stName] = var;
            }
            return var;
        }

        #endregion

        public override bool IsVisible
        {
            get
            {
                // Order matters. A POU with no visible variables is hidden even when it is checked
                // or red. Checked, Indeterminate and red POUs are always shown. Unused ones follow
                // the model's filter for project or library.
                if (!HasChildren)
                {
                    return false;
                }
                if (CheckState != CheckState.Unchecked)
                {
                    return true;
                }
                if (Color == Color.Red)
                {
                    return true;
                }
                // A null library id marks a POU from the project itself.
                if (_stLibraryId == null)
                {
                    return Model.ShowUnusedFromProject;
                }
                return Model.ShowUnusedFromLibs;
            }
        }

        #region Name Space handling
        private static bool IsKnownToCompiler(SymbolConfigVariableTreeTableNode node)
        {
            return node.IsFromCompiler;
        }

        #endregion

        internal void UpdateVisibility()
        {
            SynchronizeVisibleChildren();
        }

        internal override IEnumerable<AbstractSymbolConfigTreeTableNode> AllChildren
        {
            get 
            {
                return _variables.Values;
            }
        }
        #region members
        private int nProjectHandle;
        #endregion
    }
}
