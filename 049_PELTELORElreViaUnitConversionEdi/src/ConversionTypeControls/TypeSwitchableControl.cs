/*
 * A WinForms user control that lists switchable conversion entries in a tree-table view backed by
 * a SwitchableConversionModel. Initialize builds a fresh model from an entry list and an excluded
 * conversion name, subscribes to three of the model's events and binds the model to the view.
 * Model events, deletes and clipboard pastes become undo actions run through the host editor when
 * the editor returns a conversion object; when it returns none, the control queues a full rebuild
 * on the primary thread instead. Selection changes drive the editor's condition settings panel,
 * and the public node helpers forward straight to the current model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
    public class TypeSwitchableControl : UserControl
    {
        ///<summary>The model which data shall be displayed</summary>
        private SwitchableConversionModel _model;

        private bool _bDuringLoad;

        /// <summary>
        /// The host as given; _editor holds the same object cast to UnitConversionEditor, and the
        /// handlers and Editor property rely on that cast succeeding.
        /// </summary>
        private IConversionTypeControlHost _Hosteditor;
        private UnitConversionEditor _editor;
        /// <summary>
        /// List of the Entries that already exist
        /// </summary>
        List<ISwitchableTypeEntry> _EntryList;
        /// <summary>
        /// Name of the Conversion that shall be excluded
        /// </summary>
        string _ExcludeConvName;

        private IContainer components;
        internal TreeTableView _ttvSwitchable;

        /// <summary>
        /// Signature used to pass SmartReload to Engine.InvokeInPrimaryThread.
        /// </summary>
        private delegate void VoidDelegate();

        public TypeSwitchableControl(IConversionTypeControlHost Hosteditor)
        {
            // The view is created here, before the host is stored, so _ttvSwitchable exists from
            // construction on, but it has no model until Initialize runs.
            InitializeComponent();
            _Hosteditor = Hosteditor;
            _editor = _Hosteditor as UnitConversionEditor;
        }

        /// <summary>
        /// This function initilaizes the model based on the existent Entries 
        /// </summary>
        internal void Initialize(List<ISwitchableTypeEntry> EntryList, String ExcludeConvName)
        {
            // Any failure while rebuilding is passed on to the caller, and the view can be left with
            // no model or a partly set up one.
            try
            {
                // Suspends view updates while the model is swapped; the matching EndUpdate is in
                // the finally block so it runs even when a step throws.
                _ttvSwitchable.BeginUpdate();
                _EntryList = EntryList;
                _ExcludeConvName = ExcludeConvName;

                if (_model != null)
                {
                    // Unsubscribes before the old model is dropped so its events no longer call
                    // into this control.
                    DetachFromModel();
                    _model = null;
                    _ttvSwitchable.Model = null;
                }
                // Each call builds a new model rather than reusing the old one, passing on the
                // excluded conversion name.
                _model = new SwitchableConversionModel(_Hosteditor as UnitConversionEditor, ExcludeConvName);
                _model.Initialize(EntryList);

                // Handlers are attached before the view gets the model, so the view is bound to a
                // model this control already listens to.
                AttachToModel();
                _ttvSwitchable.Model = _model;

                // A rebuilt view starts with no meaningful selection, so the condition settings
                // are hidden.
                Editor.HideAllConditionSettings();
            }
            catch { throw; }
            finally
            {
                // EndUpdate has its own try so a failure there does not escape the finally block
                // or hide the original failure.
                try
                {
                    _ttvSwitchable.EndUpdate();
                }
                catch { }
            }
        }
        /// <summary>
        /// This function deselects all Items and then selects the Item with the given Position in the Control
        /// </summary>
        internal void SetFocusToPosition(int iPos)
        {
            // Looks up the node whose entry index matches; when none matches, the model's empty
            // node is focused instead.
            SwitchableConversionNode nodeeee = _model.FindNodeByEntryIndex(iPos);

            if (nodeeee == null)
                nodeeee = _model.GetEmptyNode();
            if (nodeeee != null)
            {
                TreeTableViewNode node = _ttvSwitchable.GetViewNode(nodeeee);
                if (node != null)
                {
                    // The view takes focus first, then the selection is reset so only this node
                    // ends up selected.
                    _ttvSwitchable.Focus();
                    _ttvSwitchable.DeselectAll();
                    node.Selected = true;
                    // Focuses the node's first column.
                    node.Focus(0);
                }
            }
        }


        /// <summary>
        /// Returns the current index of the model node behind the selection, or -1 when zero or
        /// several rows are selected.
        /// </summary>
        internal int GetSelection()
        {
            if (_ttvSwitchable.SelectedNodes.Count == 1)
            {
                TreeTableViewNode node = _ttvSwitchable.SelectedNodes[0];
                SwitchableConversionNode switchNode = _ttvSwitchable.GetModelNode(node) as SwitchableConversionNode;
                return switchNode.GetCurrentIndex;
            }
            return -1;
        }

        public bool DuringLoad
        {
            // Only stored here; no read of _bDuringLoad appears in this class.
            set { _bDuringLoad = value; }
        }

        /// <summary>
        /// Gets or sets the entrylist
        /// </summary>
        public List<ISwitchableTypeEntry> RefConversionsInControl
        {
            // Rebuilds the list from the top-level view rows in display order, skipping empty
            // rows; each entry is a new SwitchableTypeBaseObject made from the node's name, the
            // column 1 value cast to string, and its current index. Returns null if the view does
            // not exist.
            get
            {
                if (_ttvSwitchable != null)
                {
                    List<ISwitchableTypeEntry> newlist = new List<ISwitchableTypeEntry>();

                    foreach (TreeTableViewNode node in _ttvSwitchable.Nodes)
                    {
                        TreeTableView view = node.View;
                        SwitchableConversionNode switchnode = view.GetModelNode(node) as SwitchableConversionNode;
                        if (!switchnode.IsEmpty)
                        {
                            ISwitchableTypeEntry typeEntry = new SwitchableTypeBaseObject(switchnode.GetCurrentName, (String)switchnode.GetValue(1), switchnode.GetCurrentIndex);
                            newlist.Add(typeEntry);
                        }
                    }
                    return newlist;
                }
                return null;
            }
            set
            {
                // Setting the list rebuilds the whole model, keeping the excluded conversion name
                // from the last Initialize.
                Initialize(value, _ExcludeConvName);
            }
        }

        public UnitConversionEditor Editor
        {
            get { return _editor; }
        }

        /// <summary>
        /// Only root-level rows are considered, and empty rows are left out, so the result can be
        /// shorter than the selection or empty.
        /// </summary>
        internal RefConversionNodeNameAndIndex[] SelectedRefConversions
        {
            get
            {
                TreeTableViewNode[] selectednodes = new TreeTableViewNode[_ttvSwitchable.SelectedNodes.Count];
                // Copies the selection into an array first, so the loop walks a fixed snapshot of
                // the selected nodes.
                _ttvSwitchable.SelectedNodes.CopyTo(selectednodes, 0);
                List<RefConversionNodeNameAndIndex> lstSelectedNodes = new List<RefConversionNodeNameAndIndex>();
                foreach (TreeTableViewNode node in selectednodes)
                {
                    if (node.Parent == null)
                    {
                        SwitchableConversionNode switchnode = (SwitchableConversionNode)_ttvSwitchable.GetModelNode(node);
                        if (!switchnode.IsEmpty)
                            lstSelectedNodes.Add(new RefConversionNodeNameAndIndex(switchnode));
                    }
                }
                return lstSelectedNodes.ToArray();
            }
        }

        /// <summary>
        /// With exactly one non-empty row selected, the condition control is loaded if needed and
        /// filled from that node's condition setting; an empty row, no selection or a
        /// multi-selection all hide the condition settings.
        /// </summary>
        private void _ttvSwitchable_SelectionChanged(object sender, EventArgs e)
        {
            TreeTableViewNode node = null;
            if (_ttvSwitchable.SelectedNodes.Count == 1)
            {
                node = _ttvSwitchable.SelectedNodes[0];
                SwitchableConversionNode switchNode = _ttvSwitchable.GetModelNode(node) as SwitchableConversionNode;
                if (switchNode.IsEmpty)
                {
                    Editor.HideAllConditionSettings();
                    return;
                }
                Editor.LoadConditionControlIfNeeded();
                Editor.ReloadConversionSettingValues(switchNode.GetCurrentCondSetting);
            }
            else
            {
                Editor.HideAllConditionSettings();
            }
        }


        internal void UpdateConditionValueControl()
        {
            // Reruns the selection handler to refresh the condition panel for the current
            // selection; the handler does not read its sender or arguments, so null is passed.
            _ttvSwitchable_SelectionChanged(null, null);
        }
        /// <summary>
        /// Reloads the whole Control
        /// </summary>
        private void SmartReload()
        {
            // Rebuilds from the list and excluded name kept by the last Initialize.
            Initialize(_EntryList, _ExcludeConvName);
        }


        private void AttachToModel()
        {
            _model.RefConversionAdded += new SwitchableTypeEventHandler(OnRefConversionAdded);
            _model.RefConversionChanged += new SwitchableTypeNameEventHandler(OnRefConversionChanged);
            _model.RefConversionEmptyChanged += new SwitchableTypeEventHandler(OnRefEmptyConversionChanged);
        }

        private void DetachFromModel()
        {
            // Removal with fresh delegate instances works because delegates with the same target
            // and method compare equal.
            _model.RefConversionAdded -= new SwitchableTypeEventHandler(OnRefConversionAdded);
            _model.RefConversionChanged -= new SwitchableTypeNameEventHandler(OnRefConversionChanged);
            _model.RefConversionEmptyChanged -= new SwitchableTypeEventHandler(OnRefEmptyConversionChanged);
        }

        /// <summary>
        /// Acts only when the editor has a selected table node, and uses the first one. With a
        /// conversion object, the removal runs as an undo action for the given entries; without
        /// one, a rebuild is queued. With no selected table node nothing happens.
        /// </summary>
        internal void OnRefConversionDeleted(RefConversionNodeNameAndIndex[] lstRefConversions)
        {
            ConversionTableNode floatconvtableNode = null;
            UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
            ConversionTableNode[] selectednodes = editor.SelectedNodes;
            if (selectednodes != null && selectednodes.Length > 0)
            {
                floatconvtableNode = selectednodes[0];
                if (floatconvtableNode != null)
                {
                    IUnitConversionObject unitConversion = _editor.GetConversionObject(true);
                    if (unitConversion != null)
                    {
                        _Hosteditor.ExecuteUndoAction(new RemoveRefConversionUndoAction(this, lstRefConversions, floatconvtableNode));
                    }
                    else
                    {
                        Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[0], true);
                    }
                }
            }
        }

        private void OnRefEmptyConversionChanged(SwitchableConversionNode node)
        {
            // Only the case with no conversion object is handled here; otherwise this event causes
            // no action.
            IUnitConversionObject iUnitConvObject = _editor.GetConversionObject(true);
            if (iUnitConvObject == null)
            {
                //reload converter
                Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[0], true);
            }
        }

        /// <summary>
        /// This function rewrites all Entries after data has been changed
        /// </summary>
        private void OnRefConversionChanged(SwitchableConversionNode node, int iOldIndex)
        {
            // Same pattern as deletion: first selected table node, then an undo action or a queued
            // rebuild.
            ConversionTableNode FloatConvtableNode = null;
            UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
            ConversionTableNode[] selectednodes = editor.SelectedNodes;
            if (selectednodes != null && selectednodes.Length > 0)
            {
                FloatConvtableNode = selectednodes[0];
                if (FloatConvtableNode != null)
                {
                    IUnitConversionObject unitConversion = _editor.GetConversionObject(true);
                    if (unitConversion != null)
                    {
                        // The old index goes to the undo action together with the changed node.
                        _Hosteditor.ExecuteUndoAction(new EditRefConversionUndoAction(this, node, FloatConvtableNode, iOldIndex));
                    }
                    else
                    {
                        Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[0], true);
                    }
                }
            }
        }

        /// <summary>
        /// This function adds a new Entry based on its new position to the Entrylist
        /// </summary>
        private void OnRefConversionAdded(SwitchableConversionNode node)
        {
            // Same pattern as deletion; with a conversion object, the added node becomes an
            // AddRefConversionUndoAction run by the host.
            ConversionTableNode FloatConvtableNode = null;
            UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
            ConversionTableNode[] selectednodes = editor.SelectedNodes;
            if (selectednodes != null && selectednodes.Length > 0)
            {
                FloatConvtableNode = selectednodes[0];
                if (FloatConvtableNode != null)
                {
                    IUnitConversionObject unitConversion = _editor.GetConversionObject(true);
                    if (unitConversion != null)
                    {
                        IUndoableAction undoAction;
                        undoAction = new AddRefConversionUndoAction(this, node, FloatConvtableNode);
                        _Hosteditor.ExecuteUndoAction(undoAction);
                    }
                    else
                    {
                        Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[0], true);
                    }
                }
            }
        }

        /// <summary>
        /// This method adds the Entries from clipboard into the control
        /// </summary>
        internal void OnClipboardDataAdded()
        {
            // Reads a byte array stored under the "SwitchableEntries" clipboard format; any other
            // clipboard content, or an empty clipboard, leaves the control unchanged.
            IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
            byte[] byteArray = data != null ? data.GetData("SwitchableEntries") as byte[] : null;
            if (byteArray != null)
            {
                ChunkedMemoryStream stream = new ChunkedMemoryStream(byteArray);
                
                // The bytes are read back through a binary archive reader obtained from the
                // component manager; anything other than ClipboardDataTypeSwitchable is ignored.
                IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
                reader.Initialize(stream);
                ClipboardDataTypeSwitchable typeData = reader.Load() as ClipboardDataTypeSwitchable;
                if (typeData != null)
                {
                    if (typeData.Entries != null)
                    {
                        try
                        {
                            _ttvSwitchable.BeginUpdate();
                            int iInsertIndex = -1;
                            int i;                            
                            // The paste position is the index of the focused row, or stays -1 when
                            // no row is focused.
                            TreeTableViewNode rootnode = _ttvSwitchable.GetFocusedNode(out i);
                            if (rootnode != null)
                                iInsertIndex = rootnode.Index;

                            ISwitchableTypeEntry[] entrys = typeData.Entries;
                            // Reverses the deserialized array in place. If every insert at the
                            // same index pushes earlier inserts down, the original order is
                            // restored: A,B,C reversed to C,B,A and each inserted at index 2 ends
                            // as A,B,C.
                            Array.Reverse(entrys);
                            ConversionTableNode FloatConvtableNode = null;
                            UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
                            ConversionTableNode[] selectednodes = editor.SelectedNodes;
                            if (selectednodes != null && selectednodes.Length > 0)
                            {
                                FloatConvtableNode = selectednodes[0];
                                if (FloatConvtableNode != null)
                                {
                                    // One add action per pasted entry, all aimed at the first
                                    // selected table node; with no selected table node nothing is
                                    // pasted.
                                    IUndoableAction[] undoactions = new IUndoableAction[entrys.Length];
                                    int z = 0;
                                    foreach (ISwitchableTypeEntry emptyEntry in entrys)
                                    {
                                        emptyEntry.EntryId = -1; //to create new ID
                                        undoactions[z] = new AddRefConversionUndoAction(this, emptyEntry, FloatConvtableNode,true,iInsertIndex);
                                        z++;
                                    }
                                    // All adds run as one compound undo action, so a single undo
                                    // takes back the whole paste.
                                    _Hosteditor.ExecuteCompoundUndoAction(undoactions);
                                }
                            }
                        }
                        finally
                        {
                            // Runs even when deserialized data makes an add throw, so the view is
                            // never left suspended.
                            _ttvSwitchable.EndUpdate();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This function adds the new Entry to the Model and to the Control
        /// </summary>
        public SwitchableConversionNode AddRefConversionNodeToView(ISwitchableTypeEntry newRefConversion, int iInsertIndex)
        {
            // Forwards to the model, which inserts the entry at the given index and returns the
            // node it created.
            return _model.AddRefConversion(newRefConversion, iInsertIndex);
        }
        /// <summary>
        /// This function removes the Entry from the Model and from the Control
        /// </summary>
        public void RemoveRefConversionNodeFromView(int EntryId)
        {
            // Removal is keyed by entry id, not by row position.
            _model.RemoveRefConversion(EntryId);
        }
        /// <summary>
        /// Refreshes the Nodes data to the new reference conversion
        /// </summary>
        public void RefreshNode(ISwitchableTypeEntry changedRefConversion)
        {
            _model.RefreshRefConversion(changedRefConversion);
        }
        /// <summary>
        /// refreshes the node name to  the new name
        /// </summary>
        public void RefreshNode(int StoredEntryIndex, string newName)
        {
            // Updates only the name of the node found by its stored entry index.
            _model.RefreshRefConversion(StoredEntryIndex, newName);
        }
        /// <summary>
        /// Sets Data in a Node
        /// </summary>
        public void SetIndexInNode(ISwitchableTypeEntry Refconversion, SwitchableConversionNode node)
        {
            // Passes the entry and node to the model's SetNodeEntryId.
            _model.SetNodeEntryId(Refconversion, node);
        }

        internal SwitchableConversionNode GetNodeByElemId(int Id)
        {
            // Same lookup SetFocusToPosition uses; returns whatever the model returns when no node
            // matches.
            return _model.FindNodeByEntryIndex(Id);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the base call disposes child controls,
            // including the view.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: resources are applied to the view and control first, the view
        /// allows multi-selection and immediate editing, and SelectionChanged is wired here so
        /// selection handling works from construction on.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TypeSwitchableControl));
            _ttvSwitchable = new TreeTableView();
            this.SuspendLayout();
            // 
            // _ttvSwitchable
            // 
            resources.ApplyResources(_ttvSwitchable, "_ttvSwitchable");
            _ttvSwitchable.BackColor = SystemColors.Window;
            _ttvSwitchable.BorderStyle = BorderStyle.Fixed3D;
            _ttvSwitchable.DoNotShrinkColumnsAutomatically = true;
            _ttvSwitchable.ForceFocusOnClick = true;
            _ttvSwitchable.GridLines = true;
            _ttvSwitchable.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _ttvSwitchable.HideSelection = false;
            _ttvSwitchable.ImmediateEdit = true;
            _ttvSwitchable.Indent = 20;
            _ttvSwitchable.KeepColumnWidthsAdjusted = true;
            _ttvSwitchable.Model = null;
            _ttvSwitchable.MultiSelect = true;
            _ttvSwitchable.Name = "_ttvSwitchable";
            _ttvSwitchable.OpenEditOnDblClk = true;
            _ttvSwitchable.ReadOnly = false;
            _ttvSwitchable.Scrollable = true;
            _ttvSwitchable.ShowLines = false;
            _ttvSwitchable.ShowPlusMinus = false;
            _ttvSwitchable.ShowRootLines = false;
            _ttvSwitchable.ToggleOnDblClk = false;
            _ttvSwitchable.SelectionChanged += new EventHandler(_ttvSwitchable_SelectionChanged);
            // 
            // TypeSwitchableControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(_ttvSwitchable);
            this.Name = "TypeSwitchableControl";
            this.ResumeLayout(false);
        }
    }
}
