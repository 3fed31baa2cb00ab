/*
 * A WinForms control for moving items between two tree views: the left one shows the parent
 * editor's Provider tree and the right one its Selection tree, each through an ItemsModel rooted
 * at that tree's Sentinel. The buttons and double clicks change the Selection's item tree directly
 * and then mirror each change into the selection view's model nodes, so data and view stay in step
 * without a rebuild; only remove-all rebuilds. Where and how an item is added is decided by
 * Selection.GetUpdateTask, and missing ancestors are copied in first. Both views start with no
 * model until a refresh builds one. Selection changes in either view are republished through
 * SelectionChanged together with the location they came from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    /// <summary>
    /// Implementation of an ItemSelectionEditor.
    /// </summary>
    public partial class ItemSelectionEditor : UserControl, IItemSelectionEditorControl3
    {
        /// <summary>
        /// Owner of the Provider and Selection trees this control shows and edits; the remove paths
        /// and the insert cases of DoAddItem stop when its GetObjectToModify returns null.
        /// </summary>
        private IItemSelectionParentEditor _parentEd;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemSelectionEditor"/> class.
        /// </summary>
        /// <param name="parentEd">The parent editor.</param>
        public ItemSelectionEditor(IItemSelectionParentEditor parentEd)
        {
            // Rejected here because every refresh and edit dereferences _parentEd without further
            // checks.
            if (parentEd == null)
                throw new ArgumentNullException("parentEd");

            _parentEd = parentEd;

            InitializeComponent();

            // Releases the SelectionChanged subscriptions below when the window handle goes away;
            // the click and double-click handlers wired by the designer are not touched there.
            HandleDestroyed += OnHandleDestroyed;

            // Both views share one handler, which tells them apart by sender.
            _providerView.SelectionChanged += OnTTVSelectionChanged;
            _selectionView.SelectionChanged += OnTTVSelectionChanged;
        }

        private void OnHandleDestroyed(object sender, EventArgs e)
        {
            // Removes itself first, so the cleanup runs once per subscription.
            HandleDestroyed -= OnHandleDestroyed;

            _providerView.SelectionChanged -= OnTTVSelectionChanged;
            _selectionView.SelectionChanged -= OnTTVSelectionChanged;
        }

        /// <summary>
        /// Translates a view's SelectionChanged into this control's SelectionChanged: the sender
        /// fixes the ItemLocation, events from any other sender are dropped, and the selected view
        /// nodes are mapped back through the view's model to their IItem objects.
        /// </summary>
        private void OnTTVSelectionChanged(object sender, EventArgs e)
        {
            ItemLocation location;
            if (sender == _providerView)
                location = ItemLocation.Provider;
            else if (sender == _selectionView)
                location = ItemLocation.Selection;
            else
                return;

            TreeTableView ttv = (TreeTableView)sender;
            LList<IItem> itemsSelected = new LList<IItem>();
            foreach (TreeTableViewNode node in ttv.SelectedNodes)
            {
                // A null model node passes the cast and is skipped by the check below.
                ItemNode item = (ItemNode)ttv.GetModelNode(node);
                if (item != null)
                    itemsSelected.Add(item.Item);
            }

            // An empty array is raised when nothing is selected, unlike GetSelectedItems, which
            // returns null.
            RaiseSelectionChanged(location, itemsSelected.ToArray());
        }

        #region IItemSelectionEditorControl3 Members
        /// <summary>
        /// Gets or sets the title of the provider part.
        /// </summary>
        /// <value>The title of the provider part.</value>
        public string ProviderPartTitle
        {
            get { return _providerLabel.Text; }
            set { _providerLabel.Text = value; }
        }

        /// <summary>
        /// Gets or sets the title of the selection part.
        /// </summary>
        /// <value>The title of the selection part.</value>
        public string SelectionPartTitle
        {
            get { return _itemsLabel.Text; }
            set { _itemsLabel.Text = value; }
        }

        /// <summary>
        /// Gets the control, e.g. to add it to a form, container, etc...
        /// </summary>
        /// <value>The control.</value>
        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// Determines which way of representing the items shall be used.
        /// True: Structured view.
        /// False: Flat view.
        /// </summary>
        /// <value><c>true</c> if [structured]; otherwise, <c>false</c>.</value>
        public bool StructuredView
        {
            // Only the structured view exists: the getter is fixed at true, setting true does
            // nothing and setting false throws, so RefreshProvider always turns root lines on.
            get { return true; }
            set
            {
                if (!value)
                    throw new NotImplementedException("The flat view is not yet implemented");
            }
        }

        /// <summary>
        /// Shows or hides the link for refreshing the provider.
        /// </summary>
        /// <value><c>true</c> if [show refresh provider]; otherwise, <c>false</c>.</value>
		public bool ShowRefreshProvider
		{
			get { return _llRefresh.Visible; }
			set { _llRefresh.Visible = value; }
		}

        /// <summary>
        /// Refreshes the view at the given location.
        /// </summary>
        /// <param name="location">The location whose view should be refreshed.</param>
        public void DoRefresh(ItemLocation location)
        {
            // Values other than Provider and Selection are ignored. Each call discards that view's
            // model and builds a new one from the parent editor's current tree.
            switch (location)
            {
                case ItemLocation.Provider: RefreshProvider(); break;
                case ItemLocation.Selection: RefreshSelection();  break;
            }
        }

        /// <summary>
        /// Gets or sets the one selected item from the provider list.
        /// </summary>
        /// <value>The one selected item from the provider list.</value>
        public IItem SelectedProviderItem
        {
            // Null when the provider view has no selection; with several nodes selected, the first
            // in SelectedNodes wins.
            get { return GetSelectedItem(_providerView); }
            // Throws on null; otherwise selects the item's node after expanding its ancestors,
            // without deselecting other nodes, and does nothing if the view has no model or the
            // item is not in it.
            set { SelectItem(_providerView, value); }
        }

        /// <summary>
        /// Gets or sets the one selected item from the selection list.
        /// </summary>
        /// <value>The one selected item from the selectionlist.</value>
        public IItem SelectedSelectionItem
        {
            get { return GetSelectedItem(_selectionView); }
            set { SelectItem(_selectionView, value); }
        }

        /// <summary>
        /// Expands the given items at the given location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="items">The items.</param>
        public void ExpandItems(ItemLocation location, IItem[] items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Every location other than Provider falls to the selection view.
            TreeTableView ttv = (location == ItemLocation.Provider)
                ? _providerView
                : _selectionView;
            ExpandNodesByItems(ttv, items);
        }

        /// <summary>
        /// Undo operations are not supported yet, throws <see cref="NotImplementedException"/>
        /// </summary>
        public void Undo()
        {
            throw new NotImplementedException("The method or operation is not yet implemented.");
        }

        /// <summary>
        /// Redo operations are not supported yet, throws <see cref="NotImplementedException"/>
        /// </summary>
        public void Redo()
        {
            throw new NotImplementedException("The method or operation is not yet implemented.");
        }
        
        /// <summary>
        /// Backing store of SelectionChanged; it is null until the first handler is added, which
        /// RaiseSelectionChanged checks before invoking.
        /// </summary>
        private WeakMulticastDelegate _ehSelectionChanged;

        /// <summary>
        /// Occurs when the selection in the provider or selection list has changed.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { _ehSelectionChanged = WeakMulticastDelegate.CombineUnique(_ehSelectionChanged, value); }
            remove { _ehSelectionChanged = WeakMulticastDelegate.Remove(_ehSelectionChanged, value); }
        }

        /// <summary>
        /// Enables or disables the editing.
        /// </summary>
        /// <value>The editing.</value>
        public bool EnableEditing
        {
            // Reports only the Add button's state; after the single-button setters below, the
            // buttons can differ and this getter ignores the others.
            get { return _btnAdd.Enabled; }
            set
            {
                _btnAdd.Enabled = value;
                _btnAddAll.Enabled = value;
                _btnRemove.Enabled = value;
                _btnRemoveAll.Enabled = value;
                _llRefresh.Enabled = value;

                // Double clicks also add or remove items, so they are unhooked together with the
                // buttons; otherwise a disabled editor could still be changed by double clicking.
                if (value)
                    AttachToDoubleClicks();
                else
                    DetachFromDoubleClicks();
            }
        }

        /// <summary>
        /// Enables or disables the button for adding the selection.
        /// </summary>
        /// <value>The button for adding the selection.</value>
        public bool EnableButtonAdd
        {
            get { return _btnAdd.Enabled; }
            set { _btnAdd.Enabled = value; }
        }

        /// <summary>
        /// Enables or disables the button for adding all elements.
        /// </summary>
        /// <value>The button for adding all elements.</value>
        public bool EnableButtonAddAll
        {
            get { return _btnAddAll.Enabled; }
            set { _btnAddAll.Enabled = value; }
        }

        /// <summary>
        /// Enables or disables the button for removing the selection.
        /// </summary>
        /// <value>The button for removing the selection.</value>
        public bool EnableButtonRemove
        {
            get { return _btnRemove.Enabled; }
            set { _btnRemove.Enabled = value; }
        }

        /// <summary>
        /// Enables or disables the button for removing all elements.
        /// </summary>
        /// <value>The button for removing all elements.</value>
        public bool EnableButtonRemoveAll
        {
            get { return _btnRemoveAll.Enabled; }
            set { _btnRemoveAll.Enabled = value; }
        }

        #endregion

        private void AttachToDoubleClicks()
        {
            // Removing first keeps each handler subscribed once, since the designer already wires
            // both DoubleClick events and repeated enabling would otherwise add them again.
            DetachFromDoubleClicks();
            _selectionView.DoubleClick += OnSelectionViewDoubleClick;
            _providerView.DoubleClick += OnProviderViewDoubleClick;
        }

        private void DetachFromDoubleClicks()
        {
            // Removing a handler that is not subscribed has no effect on a .NET event, so this may
            // be called repeatedly.
            _selectionView.DoubleClick -= OnSelectionViewDoubleClick;
            _providerView.DoubleClick -= OnProviderViewDoubleClick;
        }

        private IItem GetSelectedItem(TreeTableView ttv)
        {
            TreeTableViewNode selectedNode;
            return GetSelectedItem(ttv, out selectedNode);
        }

        /// <summary>
        /// Returns the item of the first selected node and hands that node out; both are null when
        /// the view is null or nothing is selected. The cast assumes the view's model nodes are
        /// ItemNode instances.
        /// </summary>
        private IItem GetSelectedItem(TreeTableView ttv,
            out TreeTableViewNode selectedNode)
        {
            selectedNode = null;

            if (ttv == null)
                return null;

            if (ttv.SelectedNodes.Count < 1)
                return null;

            selectedNode = ttv.SelectedNodes[0];
            return ((ItemNode)ttv.GetModelNode(selectedNode)).Item;
        }

        private IItem[] GetSelectedItems(TreeTableView ttv)
        {
            TreeTableViewNodeCollection selectedNodes;
            return GetSelectedItems(ttv, out selectedNodes);
        }

        /// <summary>
        /// Returns null, not an empty array, when nothing is selected, so callers test for null.
        /// The selected nodes are copied into a separate collection in the same order as the
        /// returned items, so DoRemoveSelection can still reach them after removals change the
        /// view.
        /// </summary>
        private IItem[] GetSelectedItems(TreeTableView ttv,
            out TreeTableViewNodeCollection selectedNodes)
        {
            selectedNodes = null;

            if (ttv == null)
                return null;

            if (ttv.SelectedNodes.Count < 1)
                return null;

            selectedNodes = new TreeTableViewNodeCollection(); selectedNodes.AddRange(ttv.SelectedNodes);
            List<IItem> items = new List<IItem>();
            foreach (TreeTableViewNode node in selectedNodes)
                items.Add(((ItemNode)ttv.GetModelNode(node)).Item);
            
            return items.ToArray();
        }

        private void SelectItem(TreeTableView ttv, IItem itemToSelect)
        {
            Debug.Assert(ttv != null);
            if (itemToSelect == null)
                throw new ArgumentNullException("itemToSelect");

            ItemsModel itemsModel = (ItemsModel)ttv.Model;
            if (itemsModel != null)
            {
                #region select node in view with given item
                ItemNode nodeToSelect = itemsModel.FindItemNodeByItem(itemToSelect);
                if (nodeToSelect != null)
                {
                    TreeTableViewNode ttvnToSelect = ttv.GetViewNode(nodeToSelect);
                    Debug.Assert(ttvnToSelect != null);

                    ExpandNodeRec(ttvnToSelect);
                    ttvnToSelect.Selected = true;
                }
                #endregion
            }
        }

        /// <summary>
        /// Clears the current selection first, so only the given items end up selected; items
        /// without a node in the model are skipped, and each found node has its ancestors expanded
        /// so it is visible.
        /// </summary>
        private void SelectItems(TreeTableView ttv, IItem[] itemsToSelect)
        {
            Debug.Assert(ttv != null);
            if (itemsToSelect == null)
                throw new ArgumentNullException("itemsToSelect");

            ItemsModel itemsModel = (ItemsModel)ttv.Model;
            if (itemsModel != null)
            {
                ttv.DeselectAll();

                foreach (IItem item in itemsToSelect)
                {
                    #region select nodes in view with given item
                    ItemNode nodeToSelect = itemsModel.FindItemNodeByItem(item);
                    if (nodeToSelect != null)
                    {
                        TreeTableViewNode ttvnToSelect = ttv.GetViewNode(nodeToSelect);
                        Debug.Assert(ttvnToSelect != null);

                        ExpandNodeRec(ttvnToSelect);
                        ttvnToSelect.Selected = true;
                    }
                    #endregion
                }
            }
        }

        #region Selection changed event

        private void RaiseSelectionChanged(ItemLocation location, IItem[] itemsSelected)
        {
            // Handlers receive this control as sender, plus the location and the selected items.
            if (_ehSelectionChanged != null)
                _ehSelectionChanged.Invoke(this,
                    new SelectionChangedEventArgs(location, itemsSelected));

        }

        #endregion

        #region Provider and selection list refresh methods

        /// <summary>
        /// Rebuilds the provider view from scratch: a new ItemsModel over the parent editor's
        /// Provider, rooted at its Sentinel, replaces the old model. The finally block ends the
        /// update and restores the cursor even if building the model throws.
        /// </summary>
        private void RefreshProvider()
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                _providerView.BeginUpdate();
                // StructuredView always returns true, so root lines are always shown.
                _providerView.ShowRootLines = StructuredView;

                ItemsModel itemsModel = new ItemsModel(_parentEd.Provider);
                itemsModel.SetItems(_parentEd.Provider.Sentinel);

                _providerView.Model = itemsModel;
            }
            finally
            {
                _providerView.EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same rebuild as RefreshProvider for the Selection, plus a subscription that lets
        /// OnItemPropertyChanged undo edits made in the selection view. Each refresh creates a new
        /// model, which is why that handler compares its sender with the current model.
        /// </summary>
        private void RefreshSelection()
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                _selectionView.BeginUpdate();

                ItemsModel itemsModel = new ItemsModel(_parentEd.Selection);
                itemsModel.ItemPropertyChanged += OnItemPropertyChanged;
                itemsModel.SetItems(_parentEd.Selection.Sentinel);

                _selectionView.Model = itemsModel;
            }
            finally
            {
                _selectionView.EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        void OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {
            // Events from a model that is no longer shown are ignored.
            if (sender.Equals(_selectionView.Model))
            {
                IMetaObject moc = _parentEd.GetObjectToModify();
                // Without an object to modify, the edit is undone by writing the old value back
                // into the changed column of the node.
                if(moc == null)
                {
                    Debug.Assert(args.Child != null);
                    ((ItemNode)args.Child).ResetValue(
                        args.ChangedColumn, args.OldValue);
                }
            }
        }

        #endregion

        #region Button clicks

        /// <summary>
        /// Each button and double-click handler reports any exception as an error message through
        /// the engine's MessageService instead of letting it leave the event.
        /// </summary>
        private void OnAddAllClick(object sender, EventArgs e)
        {
            try
            {
                DoAddAll();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void OnAddSelectionClick(object sender, EventArgs e)
        {
            try
            {
                DoAddSelection();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void OnRemoveSelectionClick(object sender, EventArgs e)
        {
            try
            {
                DoRemoveSelection();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void OnRemoveAllClick(object sender, EventArgs e)
        {
            try
            {
                DoRemoveAll();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void OnRefreshProviderClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The Provider's own data is refreshed before the view is rebuilt, so the new
                // model is built over the refreshed tree.
                _parentEd.Provider.Refresh();
                RefreshProvider();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// A double click in the provider view does the same as the Add button.
        /// </summary>
        private void OnProviderViewDoubleClick(object sender, EventArgs e)
        {
            try
            {
                DoAddSelection();
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void OnSelectionViewDoubleClick(object sender, EventArgs e)
        {
            try
            {
                int pivotIndex;
                // GetFocusedNode yields the focused column index; only a double click in column 0
                // removes the selection, and double clicks in other columns of a row do nothing
                // here.
                if (_selectionView.GetFocusedNode(out pivotIndex) != null)
                {
                    if (pivotIndex == 0) //double click on Text string
                        DoRemoveSelection();
                }
            }
            catch (Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        #endregion

        #region Doing the selected action

        /// <summary>
        /// Copies each item selected in the provider view into the Selection through DoAddItem,
        /// then expands the selection view down to the inserted entry. Nothing happens without a
        /// provider selection. The bool from DoAddItem is not checked, so the loop goes on past an
        /// item that could not be added, unlike DoAddAll.
        /// </summary>
        private void DoAddSelection()
        {
            IItem[] selectedItems = GetSelectedItems(_providerView);
            if (selectedItems == null)
                return;

            try
            {
                _selectionView.BeginUpdate();

                IItem itemInserted;
                foreach (IItem selectedItem in selectedItems)
                {
                    DoAddItem(selectedItem, out itemInserted);
                    if (itemInserted != null)
                        ExpandNodeByItem(_selectionView, itemInserted);
                }
            }
            finally
            {
                _selectionView.EndUpdate();
            }
        }

        /// <summary>
        /// Removes each selected selection-view item that has a parent and that the Selection
        /// allows removing, and only while an object to modify exists; other items stay. Removal
        /// also drops ancestors left empty, and the snapshot of selected nodes lets a parent view
        /// node be expanded afterwards.
        /// </summary>
        private void DoRemoveSelection()
        {
            TreeTableViewNodeCollection selectedNodes;
            IItem[] selectedItems = GetSelectedItems(_selectionView, out selectedNodes);
            if (selectedItems == null)
                return;

            GetExpandedLeafNodes(_selectionView);

            try
            {
                _selectionView.BeginUpdate();

                int iSelectedItem = 0;
                foreach (IItem selectedItem in selectedItems)
                {
                    if (selectedItem.Parent != null &&
                        _parentEd.Selection.CanRemoveItem(selectedItem) &&
                        _parentEd.GetObjectToModify() != null)
                    {
                        RemoveItem(selectedItem);
                        
                        if (selectedNodes[iSelectedItem].Parent != null)
                            ExpandNode(_selectionView, selectedNodes[iSelectedItem].Parent);
                        
                        iSelectedItem++;
                    }
                }
            }
            finally
            {
                _selectionView.EndUpdate();
            }
        }

        /// <summary>
        /// Empties the Selection by clearing all children of its Sentinel, then rebuilds the
        /// selection view instead of removing nodes one by one. Does nothing without an object to
        /// modify.
        /// </summary>
        private void DoRemoveAll()
        {
            if (_parentEd.GetObjectToModify() == null)
                return;

            _parentEd.Selection.Sentinel.ClearChildren();
            RefreshSelection();
        }

        /// <summary>
        /// Adds every top-level item of the provider view in turn. The first DoAddItem that returns
        /// false, which happens when there is no object to modify, ends the whole operation, and
        /// the finally block still calls EndUpdate. The selection view is fully expanded only if at
        /// least one insertion happened.
        /// </summary>
        private void DoAddAll()
        {
            try
            {
                _selectionView.BeginUpdate();

                bool bInserted = false;
                IItem itemInserted;
                foreach (IItem currentRootProviderItem in
                    GetCurrentRootProviderItems())
                {
                    itemInserted = null;
                    if (!DoAddItem(currentRootProviderItem, out itemInserted))
                        return;

                    if (itemInserted != null)
                            bInserted = true;
                }

                if (bInserted)
                    ExpandAll(_selectionView);
            }
            finally
            {
                _selectionView.EndUpdate();
            }
        }

        private bool DoAddItem(IItem sourceItem)
        {
            IItem parentInserted;
            return DoAddItem(sourceItem, out parentInserted);
        }

        /// <summary>
        /// Core of every add: Selection.GetUpdateTask fills in, through its ref arguments, the
        /// parent to insert under, the index, the task and whether ancestors are missing. Missing
        /// ancestors are created first and become the parent, at index 0. UpdateTask.None means the
        /// item itself is not added and its children are processed recursively instead. Returns
        /// false when an insert finds no object to modify; parentInserted receives the new copy, or
        /// for None the parent GetUpdateTask reports for the first child.
        /// </summary>
        private bool DoAddItem(IItem sourceItem, out IItem parentInserted)
        {
            parentInserted = null;

            int insertIndex = 0;
            bool needParents = false;
            UpdateTask updateTask = default(UpdateTask);
            IItem parent = null;
            _parentEd.Selection.GetUpdateTask(sourceItem,
                ref parent, ref insertIndex, ref updateTask, ref needParents);

            if (needParents)
            {
                InsertParentsRecursively(sourceItem, out parent);
                insertIndex = 0;
            }

            switch (updateTask)
            {
                case UpdateTask.None:
                {
                    // Only the first child's GetUpdateTask result is kept, to report in
                    // parentInserted where the children go; the recursive call repeats the lookup
                    // for each child itself.
                    bool bFirst = true;
                    foreach (IItem subItem in sourceItem)
                    {
                        if (bFirst)
                        {
                            bFirst = false;
                            UpdateTask subUpdateTask = default(UpdateTask);
                            bool subNeedParents = false;
                            _parentEd.Selection.GetUpdateTask(subItem,
                                ref parentInserted, ref insertIndex, ref subUpdateTask, ref subNeedParents);
                        }

                        if (!DoAddItem(subItem))
                            return false;
                    }
                    break;
                }
                case UpdateTask.InsertBeforeWithChildren:
                case UpdateTask.InsertBefore:
                case UpdateTask.InsertAfter:
                case UpdateTask.InsertAfterWithChildren:
                {
                    // An insert task without a parent means GetUpdateTask gave an unusable
                    // position; the exception reaches the button handlers, which show it to the
                    // user.
                    if (parent == null)
                        throw new Exception("Invalid position for insertion returned");

                    if (_parentEd.GetObjectToModify() == null)
                        return false;

                    // The WithChildren tasks copy the item with its whole subtree; the other two
                    // copy the item alone.
                    bool bRecursive = (updateTask == UpdateTask.InsertAfterWithChildren ||
                        updateTask == UpdateTask.InsertBeforeWithChildren);

                    // The two After tasks insert the copy as a new child at insertIndex; the two
                    // Before tasks replace the existing child there through DoReplaceItem.
                    bool bInsert = (updateTask == UpdateTask.InsertAfter ||
                        updateTask == UpdateTask.InsertAfterWithChildren);

                    IItem childNew = sourceItem.Duplicate(bRecursive);
                    Debug.Assert(childNew != null);

                    parentInserted = childNew;

                    if (bInsert)
                        DoInsertItem(parent, childNew, insertIndex);
                    else
                        DoReplaceItem(parent, ref childNew, insertIndex, bRecursive);
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Puts childNew in place of the child at iIndex under parent and mirrors that in the
        /// selection model. For a non-recursive copy the new item takes over the children of the
        /// one it replaces, so the existing subtree survives; e.g. parent [A, B], index 1: B' gets
        /// B's children, B is removed and B' goes in at 1, giving [A, B']. ChildCount before and
        /// after RemoveAt shows whether the removal took place.
        /// </summary>
        private void DoReplaceItem(IItem parent, ref IItem childNew,
            int iIndex, bool bRecursive)
        {
            Debug.Assert(parent != null);
            Debug.Assert(childNew != null);

            IItem itemReplaced = parent.GetChildAt(iIndex);

            if (!bRecursive)
            {
                childNew.ClearChildren();
                foreach (IItem child in itemReplaced)
                    childNew.AddChild(child);
            }

            int iChildCountOld = parent.ChildCount;

            parent.RemoveAt(iIndex);
            // An unchanged count means the old item stayed; childNew is then redirected to it, so
            // the caller's reference and the model update below point to the item actually kept.
            if (parent.ChildCount == iChildCountOld)
            {
                /// Workaround: If the old item (itemReplaced) cannot be removed,
                /// the children of the new item (childNew) are copied to it.

                IItem newChildNewTemp = childNew;
                childNew = parent.GetChildAt(iIndex);
                foreach (IItem child in newChildNewTemp)
                    childNew.AddChild(child);
            }
            else
                parent.InsertChild(iIndex, childNew);

            // The model node of the replaced item is switched to the new item, through its parent
            // node when it has one, so the view changes without a rebuild.
            ItemNode oldNode = FindSelectionNodeByItem(itemReplaced);
            if(oldNode != null)
            {
                ItemNode oldParentNode = oldNode.Parent as ItemNode;
                if(oldParentNode != null)
                    oldParentNode.ReplaceChildByItem(childNew, itemReplaced);
                else
                    oldNode.ReplaceItem(childNew);
            }
        }

        /// <summary>
        /// Removes the item, then any ancestors left empty by it that the Selection allows
        /// removing.
        /// </summary>
        private void RemoveItem(IItem item)
        {
            Debug.Assert(item != null);

            DoRemoveItem(item);
            RemoveEmptyItemsRec(item);
        }

        private void DoRemoveItem(IItem item)
        {
            Debug.Assert(item != null);
            Debug.Assert(item.Parent != null);

            // The data tree is changed first; the matching model node, if the selection view has
            // one, is then removed through its parent node. A node without an ItemNode parent
            // stays in the model.
            item.Parent.RemoveChild(item);

            ItemNode node = FindSelectionNodeByItem(item);
            if(node != null)
            {
                ItemNode parentNode = node.Parent as ItemNode;
                if(parentNode != null)
                    parentNode.RemoveChildByItem(item);
            }
        }

        /// <summary>
        /// Inserts into the data tree, then into the model under the parent's node at the same
        /// index. The model is left alone when the parent has no node, or when a node for childNew
        /// already exists, so no second node is made for it.
        /// </summary>
        private void DoInsertItem(IItem parent, IItem childNew, int iIndex)
        {
            Debug.Assert(parent != null);
            Debug.Assert(childNew != null);

            parent.InsertChild(iIndex, childNew);

            ItemNode parentNode = FindSelectionNodeByItem(parent);
            if(parentNode != null)
            {
                if(FindSelectionNodeByItem(childNew) == null)
                    parentNode.InsertChild(iIndex, childNew);
            }
        }

        /// <summary>
        /// Creates the ancestors of item that the Selection lacks. Walking up the Parent chain,
        /// each ancestor is checked with GetUpdateTask and pushed with its index (-1 becomes 0)
        /// while needParents stays true; the walk ends at the first ancestor whose own parent
        /// exists, and insertItem then holds that existing parent. Popping copies ancestors
        /// top-down without children, each into the previous copy. E.g. X under P1 under P2: if X
        /// and P1 need parents and P2 does not, P2's copy goes into insertItem, then P1's copy into
        /// P2's copy, and P1's copy is returned.
        /// </summary>
        private void InsertParentsRecursively(IItem item, out IItem insertItem)
        {
            Debug.Assert(item != null);

            insertItem = null;
            int iIndex = 0;
            bool needParents = false;
            UpdateTask updateTask = default(UpdateTask);
            _parentEd.Selection.GetUpdateTask(item, ref insertItem,
                ref iIndex, ref updateTask, ref needParents);
            // Callers only come here after GetUpdateTask has reported missing parents for item.
            Debug.Assert(needParents);

            LStack<KeyValuePair<IItem, int>> itemStack =
                new LStack<KeyValuePair<IItem,int>>();

            IItem firstItem = item;
            while (needParents)
            {
                // The item itself is not pushed; DoAddItem inserts it after this returns, under
                // the last copy made here.
                if (item != firstItem)
                    itemStack.Push(new KeyValuePair<IItem, int>(
                        item, (iIndex != -1 ? iIndex : 0)));

                item = item.Parent;

                if (item == null)
                    break;

                _parentEd.Selection.GetUpdateTask(item, ref insertItem,
                    ref iIndex, ref updateTask, ref needParents);
            }

            // The ancestor that ended the walk is pushed last, so it is popped and inserted first,
            // directly under the existing parent.
            itemStack.Push(new KeyValuePair<IItem, int>(
                item, iIndex != -1 ? iIndex : 0));

            Debug.Assert(insertItem != null);

            // The insertItem holds the current existing parent of the original
            // requested item to insert. The iIndex of the last iteration holds
            // the position of the missing parent to be inserted.
            // That is why an explicite insertion for the first item in the stack
            // is done at first and all following items inside the stack will be
            // inserted into the previously inserted parent.
            while (itemStack.Count > 0)
            {
                KeyValuePair<IItem, int> missingParentKvp = itemStack.Pop();
                firstItem = missingParentKvp.Key.Duplicate(false);

                DoInsertItem(insertItem, firstItem, missingParentKvp.Value);
                insertItem = firstItem;
            }
        }

        /// <summary>
        /// Items behind the provider view's top-level nodes, gathered into a list before DoAddAll
        /// starts changing the Selection.
        /// </summary>
        private IEnumerable<IItem> GetCurrentRootProviderItems()
        {
            LList<IItem> itemsRoot = new LList<IItem>();
            foreach (TreeTableViewNode node in _providerView.Nodes)
                itemsRoot.Add(((ItemNode)_providerView.GetModelNode(node)).Item);

            return itemsRoot;
        }
        #endregion

        #region ExpandNode helper methods

        /// <summary>
        /// Fully expands every top-level node with its subtree; the cursor and the update state are
        /// restored in finally even if expanding throws.
        /// </summary>
        private void ExpandAll(TreeTableView ttv)
        {
            Debug.Assert(ttv != null);

            try
            {
                this.Cursor = Cursors.WaitCursor;
                ttv.BeginUpdate();
                foreach (TreeTableViewNode node in ttv.Nodes)
                    node.ExpandAll();
            }
            finally
            {
                ttv.EndUpdate();
                this.Cursor = Cursors.Default;
            }
        }

        private void ExpandNodesByItems(TreeTableView ttv, IEnumerable<IItem> items)
        {
            Debug.Assert(ttv != null);
            Debug.Assert(items != null);

            try
            {
                ttv.BeginUpdate();

                foreach (IItem item in items)
                    ExpandNodeByItem(ttv, item);
            }
            finally
            {
                ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Does nothing when the view has no model or the item has no node in it; otherwise expands
        /// the node and all its ancestors. When called from ExpandNodesByItems, this BeginUpdate
        /// and EndUpdate pair nests inside the outer one.
        /// </summary>
        private void ExpandNodeByItem(TreeTableView ttv, IItem item)
        {
            Debug.Assert(ttv != null);
            Debug.Assert(item != null);

            try
            {
                ttv.BeginUpdate();

                ItemsModel model = (ItemsModel)ttv.Model;
                if (model != null)
                {
                    ItemNode nodeToExpand = model.FindItemNodeByItem(item);
                    if (nodeToExpand != null)
                    {
                        TreeTableViewNode ttvnToExpand = ttv.GetViewNode(nodeToExpand);
                        Debug.Assert(ttvnToExpand != null);

                        ExpandNodeRec(ttvnToExpand);
                    }
                }
            }
            finally
            {
                ttv.EndUpdate();
            }
        }

        private void ExpandNodes(TreeTableView ttv,
            IEnumerable<TreeTableViewNode> nodes)
        {
            Debug.Assert(ttv != null);
            Debug.Assert(nodes != null);

            try
            {
                ttv.BeginUpdate();

                foreach (TreeTableViewNode node in nodes)
                    ExpandNodeRec(node);
            }
            finally
            {
                ttv.EndUpdate();
            }
        }

        private void ExpandNode(TreeTableView ttv, TreeTableViewNode node)
        {
            ExpandNodes(ttv, new TreeTableViewNode[] { node });
        }

        /// <summary>
        /// Expands node and then every ancestor up to the top level, so the node itself becomes
        /// visible.
        /// </summary>
        private void ExpandNodeRec(TreeTableViewNode node)
        {
            Debug.Assert(node != null);

            while (node != null)
            {
                node.Expand();
                node = node.Parent;
            }
        }

        private IEnumerable<TreeTableViewNode> GetExpandedLeafNodes(TreeTableView ttv)
        {
            Debug.Assert(ttv != null);

            LList<TreeTableViewNode> leafNodes = new LList<TreeTableViewNode>();
            FillExpandedNodesRec(ttv.Nodes, leafNodes);
            return leafNodes;
        }

        /// <summary>
        /// Depth-first collection of expanded nodes: a collapsed node is neither added nor
        /// descended into, and each expanded node is added before its expanded descendants.
        /// </summary>
        private void FillExpandedNodesRec(TreeTableViewNodeCollection coll,
            LList<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in coll)
            {
                if (node.Expanded)
                {
                    nodes.Add(node);
                    FillExpandedNodesRec(node.Nodes, nodes);
                }
            }
        }

        /// <summary>
        /// Walks up from a just removed item: while its former parent has no children left and the
        /// Selection allows removing it, that parent is removed too. The loop reads item.Parent
        /// after DoRemoveItem, so it continues only if the removed item still reports its former
        /// parent. E.g. removing the only child X of P1, whose parent P2 has other children: P1 is
        /// removed, P2 is not empty and the loop stops.
        /// </summary>
        private void RemoveEmptyItemsRec(IItem item)
        {
            Debug.Assert(item != null);

            while (item.Parent != null && item.Parent.ChildCount == 0)
            {
                if (!_parentEd.Selection.CanRemoveItem(item.Parent))
                    break;

                DoRemoveItem(item.Parent);
                item = item.Parent;
            }
        }

        /// <summary>
        /// Looks items up in the selection view's current model; null when no model is set or the
        /// item has no node.
        /// </summary>
        private ItemNode FindSelectionNodeByItem(IItem item)
        {
            ItemsModel model = _selectionView.Model as ItemsModel;
            if (model != null)
                return model.FindItemNodeByItem(item);

            return null;
        }

        #endregion

        #region IItemSelectionEditorControl2 Members
        
        /// <summary>
        /// Reads true if either view allows multiple selection; the setter sets both views alike.
        /// </summary>
        public bool EnableMultiSelect
        {
            get { return _providerView.MultiSelect || _selectionView.MultiSelect; }
            set
            {
                _selectionView.MultiSelect = value;
                _providerView.MultiSelect = value;
            }
        }

        /// <summary>
        /// Null rather than an empty array when nothing is selected in the provider view.
        /// </summary>
        public IItem[] SelectedProviderItems
        {
            get { return GetSelectedItems(_providerView); }
            // The setter replaces the current selection; a null array throws.
            set { SelectItems(_providerView, value); }
        }

        public IItem[] SelectedSelectionItems
        {
            get { return GetSelectedItems(_selectionView); }
            set { SelectItems(_selectionView, value); }
        }
        #endregion
    }
}
