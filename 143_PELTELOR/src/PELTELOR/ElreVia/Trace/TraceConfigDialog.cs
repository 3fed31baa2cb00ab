/*
 * Edits a trace record's signal list as a tree: a RecordSetModel bound to a TreeTableView holds
 * record nodes with variable nodes beneath them. When the selection changes, the data of the node
 * shown so far is saved first. The right-hand panel then shows either the record settings control
 * or the variable settings control, filled from the new node. Add, delete, cut, copy and paste all
 * go through the two link handlers, with a private clipboard node between them. OK writes the
 * first record node's variables back into the record in tree order. Device traces turn every
 * editing path off; TraceTreeData is a read-only holder of a color, a text and a show-color flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using TD.SandBar;

namespace PELTELOR.ElreVia.Trace
{
	// ================================================================================================
	#region TraceConfigDialog
	// ================================================================================================

	/// <summary>
	/// TraceConfigDialog
	/// </summary>
	public class TraceConfigDialog : Form, IHasAssociatedOnlineHelpTopic
	{
		#region constants
		public const int POSITION_DECLARE= 0;
		public const int POSITION_RECORDCONDITION= 1;
		public const int POSITION_VARNAME= 2;
		public const int POSITION_VALUES= 3;
		public const int POSITION_TASK= 4;
		public const int POSITION_BUFFERSIZE= 5;
		public const int POSITION_VALUESAFTERT= 6;
		public const int POSITION_TIMESTAMPS= 7;
		public const int POSITION_TRIGGER= 8;
		public const int POSITION_CYCLETOLEAVE= 9;
		#endregion

		#region members
		private TraceRec			_trRecord					= null;
		private ITraceEditor		_trace						= null;
		private IMetaObject			_moTrace					= null;
		private RecordSetModel		_model						= null;
		/// <summary>
		/// Node whose data is shown in the settings panel; its SaveData runs before the selection
		/// moves away and again on OK, so edits in the panel are not lost.
		/// </summary>
		private ITraceNode			_currSelection				= null;
		/// <summary>
		/// Entry and control indices of an error to highlight, -1 when there is none; they are used
		/// only when _bShowError is set, which only the manager constructor does.
		/// </summary>
		private int					_nErrorEntry				= -1;
		private int					_nErrorControl				= -1;
		/// <summary>
		/// Duplicate of the last cut or copied variable node, null until the first cut or copy;
		/// paste duplicates it again, so one entry can be pasted many times.
		/// </summary>
		private ITraceNode			_clipboardEntry				= null;
		private RecordSettings		_recordSettingsDialog;
		private VariableSettings	_variableSettingsDialog;
		private bool				_bShowError;
		/// <summary>
		/// Variable nodes in the current selection, rebuilt on every selection change; record nodes
		/// are left out.
		/// </summary>
		private List<VariableNode> _selectedVariables = new List<VariableNode>();
		#endregion

		#region ctors
		/// <summary>
		/// ctor from TraceDevice
		/// </summary>
		public TraceConfigDialog(TraceRec trRecord, ITraceEditor trace, EditAction ea)
		{
			_trace						= trace;
			// This constructor takes the meta object from the editor's MetaObject, while the
			// manager constructor reads GetObjectToRead instead.
			_moTrace					= _trace.MetaObject;
			_trRecord					= trRecord;

			InitializeComponent();
			_treeTableView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeTableView_KeyDown);

			_recordSettingsDialog		= new RecordSettings(_moTrace, _trace.Manager, _trace.IsDeviceTrace());
			_variableSettingsDialog		= new VariableSettings(this, _trace.Manager != null);
			// The model takes the tree view, so it can only be built after InitializeComponent has
			// created that view.
			_model						= new RecordSetModel(_treeTableView);
			
			_treeTableView.Model		= _model;
			_model.Refill(trRecord);

			// Preselects the signal that is selected in the trace editor, when there is one.
			TraceSignal ts = _trace.GetSelectedSignal();
			if(ts != null)
				_model.SelectVariable(ts.guid);

			_bShowError					= false;
			_nErrorEntry				= -1;
			_nErrorControl				= -1;

			InitControlState();

			// Passing the link label as sender makes the add handler create a fresh signal rather
			// than paste from the clipboard.
			if(ea == EditAction.AddVariable)
				this.OnLinkAddVariable_LinkClicked(this._linkAddVariable, null);
		}

		/// <summary>
		/// ctor from TraceManager
		/// </summary>
		public TraceConfigDialog(TraceRec trRecord, ITraceEditor trace, int nErrorEntry, int nErrorControl)
		{
			_trace = trace;
			_moTrace = (_trace as IEditor).GetObjectToRead();
			_trRecord = trRecord;

			InitializeComponent();
			_treeTableView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeTableView_KeyDown);

			_recordSettingsDialog = new RecordSettings(_moTrace, _trace.Manager, _trace.IsDeviceTrace());
			_variableSettingsDialog = new VariableSettings(this, (_trace.Manager != null));
			_model = new RecordSetModel(_treeTableView);

			_treeTableView.Model = _model;
			_model.Refill(_trRecord);

			// The error selection is made in OnLoad rather than here.
			_bShowError = true;
			_nErrorEntry = nErrorEntry;
			_nErrorControl = nErrorControl;

			InitControlState();
		}
		#endregion

		#region ui stuff
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The two settings controls are disposed explicitly because they are swapped in and
			// out of the panel and Controls.Clear does not dispose them, so the one not on screen
			// is owned by no container.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(_recordSettingsDialog != null)
					_recordSettingsDialog.Dispose();
				if(_variableSettingsDialog != null)
					_variableSettingsDialog.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region properties
		/// <summary>
		/// Manager	vs ObjectOnline
		/// </summary>
		public TraceManager Manager
		{
			get
			{
				return _trace.Manager;
			}
		}

		public bool IsDeviceTrace()
		{
			return _trace.IsDeviceTrace();
		}

		/// <summary>
		/// Record
		/// </summary>
		private TraceRec Record
		{
			get
			{
				return _trRecord;
			}
		}

		/// <summary>
		/// MetaObject
		/// </summary>
		public IMetaObject MetaObject
		{
			get
			{
				return _moTrace;
			}
		}

		/// <summary>
		/// GetModel
		/// </summary>
		public RecordSetModel GetModel()
		{
			return _model;
		}

		/// <summary>
		/// TreeView
		/// </summary>
		public TreeTableView TreeView
		{
			get
			{
				return _treeTableView;
			}
		}

		/// <summary>
		/// first selected node or null
		/// </summary>
		private ITraceNode GetSelectedNode()
		{
			// With multi-selection only the first selected node is returned.
			if (_treeTableView.SelectedNodes.Count == 0)
				return null;

			TreeTableViewNode trn = _treeTableView.SelectedNodes[0];
			return _treeTableView.GetModelNode(trn) as ITraceNode;
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Places the tree on the splitter's left and the settings panel on its right, attaches the
		/// context menu to the tree through the SandBar menu bar, and maps Finish to OK and Cancel
		/// to Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			// resources
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceConfigDialog));
			this.Cancel					= new System.Windows.Forms.Button();
			this.Finish					= new System.Windows.Forms.Button();
			this._divider				= new System.Windows.Forms.Label();
			this._treeTableView			= new TreeTableView();
			this._linkAddVariable		= new System.Windows.Forms.LinkLabel();
			this._linkDeleteVariable	= new System.Windows.Forms.LinkLabel();
			this._panelSettings			= new System.Windows.Forms.Panel();
			this._menuBar				= new TD.SandBar.MenuBar();
			this._contextMenu			= new TD.SandBar.MenuBarItem();
			this._menuButtonItemAddVariable = new TD.SandBar.MenuButtonItem();
			this._menuButtonItemCut		= new TD.SandBar.MenuButtonItem();
			this._menuButtonItemCopy	= new TD.SandBar.MenuButtonItem();
			this._menuButtonItemPaste	= new TD.SandBar.MenuButtonItem();
			this._menuButtonItemDeleteVariable = new TD.SandBar.MenuButtonItem();  
			this._splitter				= new System.Windows.Forms.SplitContainer();

			((System.ComponentModel.ISupportInitialize)(this._splitter)).BeginInit();
			this._splitter.Panel1.SuspendLayout();
			this._splitter.Panel2.SuspendLayout();
			this._splitter.SuspendLayout();
			this.SuspendLayout();

			// Cancel
			resources.ApplyResources(this.Cancel, "Cancel");
			this.Cancel.DialogResult			= DialogResult.Cancel;
			this.Cancel.Name					= "Cancel";
			this.Cancel.Click					+= new System.EventHandler(OnCancelClick);

			// Finish
			resources.ApplyResources(this.Finish, "Finish");
			this.Finish.DialogResult			= DialogResult.OK;
			this.Finish.Name					= "Finish";
			this.Finish.Click					+= new System.EventHandler(OnOKClick);

			// _divider
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BorderStyle			= BorderStyle.Fixed3D;
			this._divider.Name					= "_divider";

			// _treeTableView
			this._treeTableView.BackColor				= System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle				= System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick		= false;
			this._treeTableView.GridLines				= false;
			this._treeTableView.HeaderStyle				= System.Windows.Forms.ColumnHeaderStyle.None;
			this._treeTableView.HideSelection			= false;
			this._treeTableView.ImmediateEdit			= false;
			this._treeTableView.Indent					= 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model					= null;
			this._treeTableView.MultiSelect				= true;
			this._treeTableView.Name					= "_treeTableView";
			this._treeTableView.OpenEditOnDblClk		= false;
			this._treeTableView.ReadOnly				= false;
			this._menuBar.SetSandBarMenu(this._treeTableView, this._contextMenu);
			this._treeTableView.Scrollable				= true;
			this._treeTableView.ShowLines				= true;
			this._treeTableView.ShowPlusMinus			= true;
			this._treeTableView.ShowRootLines			= true;
			this._treeTableView.SelectionChanged		+= new System.EventHandler(this.OnTableViewSelectionChanged);
		
			// _linkAddVariable
			resources.ApplyResources(this._linkAddVariable, "_linkAddVariable");
			this._linkAddVariable.Name								= "_linkAddVariable";
			this._linkAddVariable.TabStop							= true;
			this._linkAddVariable.UseCompatibleTextRendering		= true;
			this._linkAddVariable.LinkClicked						+= new System.Windows.Forms.LinkLabelLinkClickedEventHandler(OnLinkAddVariable_LinkClicked);

			// _linkDeleteVariable
			resources.ApplyResources(this._linkDeleteVariable, "_linkDeleteVariable");
			this._linkDeleteVariable.Name								= "_linkDeleteVariable";
			this._linkDeleteVariable.TabStop							= true;
			this._linkDeleteVariable.LinkClicked						+= new LinkLabelLinkClickedEventHandler(OnLinkDeleteVariable_LinkClicked);
			
			// _panelSettings
			resources.ApplyResources(this._panelSettings, "_panelSettings");
			this._panelSettings.Name				= "_panelSettings";

			// _menuBar
			this._menuBar.Guid							= new System.Guid("079112fd-b55e-44ed-b74d-1406c4df02fb");
			this._menuBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {	this._contextMenu});
			resources.ApplyResources(this._menuBar, "_menuBar");
			this._menuBar.MdiButtonDisplay				= TD.SandBar.MenuBar.MdiButtonDisplayMode.Mixed;
			this._menuBar.Name							= "_menuBar";
			this._menuBar.OwnerForm						= this;
			this._menuBar.SetSandBarMenu(this._menuBar, this._contextMenu);
			this._menuBar.ShowMdiSystemMenu				= false;

			// _contextMenu
			this._contextMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[]	{this._menuButtonItemAddVariable,
																				 this._menuButtonItemCut,
																				 this._menuButtonItemCopy,																		  
																				 this._menuButtonItemPaste,
																				 this._menuButtonItemDeleteVariable 
																				});
			resources.ApplyResources(this._contextMenu, "_contextMenu");
			this._contextMenu.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this._contextMenu_BeforePopup);

			// _menuButtonItemAddVariable
			resources.ApplyResources(this._menuButtonItemAddVariable, "_menuButtonItemAddVariable");
			this._menuButtonItemAddVariable.Activate += new System.EventHandler(this._menuButtonItemNewVariable_Activate);
			// _menuButtonItemCut
			this._menuButtonItemCut.BeginGroup = true;
			resources.ApplyResources(this._menuButtonItemCut, "_menuButtonItemCut");
			this._menuButtonItemCut.Activate += new System.EventHandler(this._menuButtonItemCut_Activate);
			// _menuButtonItemCopy
			resources.ApplyResources(this._menuButtonItemCopy, "_menuButtonItemCopy");
			this._menuButtonItemCopy.Activate += new System.EventHandler(this._menuButtonItemCopy_Activate);
			// _menuButtonItemPaste
			resources.ApplyResources(this._menuButtonItemPaste, "_menuButtonItemPaste");
			this._menuButtonItemPaste.Activate += new System.EventHandler(this._menuButtonItemPaste_Activate);
			// _menuButtonItemDeleteVariable
			resources.ApplyResources(this._menuButtonItemDeleteVariable, "_menuButtonItemDeleteVariable");
			this._menuButtonItemDeleteVariable.Activate += new System.EventHandler(this._menuButtonItemDeleteVariable_Activate);


			// _splitter
			resources.ApplyResources(this._splitter, "_splitter");
			this._splitter.MinimumSize = new System.Drawing.Size(565, 370);
			this._splitter.Name = "_splitter";
			this._splitter.Panel1.Controls.Add(this._treeTableView);
			this._splitter.Panel2.Controls.Add(this._panelSettings);


			// $this
			this.AcceptButton			= this.Finish;
			resources.ApplyResources(this, "$this");
			this.CancelButton			= this.Cancel;
			this.Controls.Add(this._splitter);
			this.Controls.Add(this._linkDeleteVariable);
			this.Controls.Add(this._linkAddVariable);
			this.Controls.Add(this._divider);
			this.Controls.Add(this.Finish);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this._menuBar);
			this.MaximizeBox			= false;			
			this.MinimizeBox			= false;
			this.Name					= "TraceConfigDialog";
			this.ShowInTaskbar			= false;
			this.SizeGripStyle			= SizeGripStyle.Show;

			this._splitter.Panel1.ResumeLayout(false);
			this._splitter.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._splitter)).EndInit();
			this._splitter.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region OnLinkAddVariable_LinkClicked

		/// <summary>
		/// OnLinkAddVariable_LinkClicked
		/// </summary>
		private void OnLinkAddVariable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (IsDeviceTrace())
				return;

			ITraceNode tn = GetSelectedNode();
			if (tn == null)
				return;

			int nIndex			= -1;
			RecordNode rn		= null;
			// A selected variable gives its own index in the parent record as the insert position,
			// so selecting the third variable gives nIndex 2; a selected record gives -1.
			if(tn.IsRecord() == false)
			{
				nIndex = tn.Parent.GetIndex(tn);
				rn = tn.Parent as RecordNode;
			}
			else
			{
				nIndex = -1;
				rn = tn as RecordNode;
			}

			VariableNode v			= null;
			// Only a LinkLabel sender creates a new signal; any other sender, including the null
			// passed by paste, takes the clipboard branch.
			if (sender is LinkLabel)
			{
				ITraceObject5 to	= _moTrace.Object as ITraceObject5;
				ITraceVariable tv	= to.CreateTraceVariable();
				TraceSignal ts		= new TraceSignal(tv,
													  Record.Settings.uiBufferPerVariable,
													  Record.MicroSeconds);
				// The graph color is chosen by ConfH for the target record node.
				ts.nGraphColor		= ConfH.GetUniqueColor(rn).ToArgb();
				v					= new VariableNode(ts, rn, _model);
			}
			else
			{
				// copy out of _treeView's clipboard
				v					= _clipboardEntry as VariableNode;
				// The clipboard node is duplicated once more and given a new guid, so the pasted
				// signal does not share an identity with the clipboard entry or with earlier
				// pastes.
				v					= v.Duplicate(true) as VariableNode;
				v.Parent			= rn;
				v.Signal.guid		= Guid.NewGuid();
			}

			_model.AddVariableNode(rn, v, nIndex);

			TreeTableViewNode trn = _treeTableView.GetViewNode(rn);
			trn.Expand();
			// Multi-select is switched off only while the new node is selected; the finally block
			// turns it back on even if the view lookup throws.
			_treeTableView.MultiSelect = false;
			try
			{
				TreeTableViewNode vn = _treeTableView.GetViewNode(v);
				vn.Selected = true;
			}
			finally
			{
				_treeTableView.MultiSelect = true;
			}
		}
		#endregion

		#region OnLinkDeleteVariable_LinkClicked

		/// <summary>
		/// OnLinkDeleteVariable_LinkClicked
		/// </summary>
		private void OnLinkDeleteVariable_LinkClicked(object sender,
			LinkLabelLinkClickedEventArgs e)
		{
			if (IsDeviceTrace())
				return;

			ITraceNode tn = GetSelectedNode();
			if (tn == null) 
				return;

			// SelectedRow
			if(tn.IsRecord()) 
				return;

			// The node to select after the removal is found before the removal: the next sibling,
			// otherwise the previous one, otherwise the parent record.
			TreeTableViewNode trn = _treeTableView.GetViewNode(tn);
			TreeTableViewNode trnNext = trn.NextNode;
			if (trnNext == null)
			{
				trnNext = trn.PrevNode;
				if(trnNext == null && tn.Parent != null)
                {
					trnNext = _treeTableView.GetViewNode(tn.Parent);
                }
			}
			_model.RemoveNode(tn);
			if (trnNext != null)
				trnNext.Selected = true;
		}
		#endregion

		#region OnTableViewSelectionChanged
		/// <summary>
		/// OnTableViewSelectionChanged. user selects new entry
		/// </summary>
		private void OnTableViewSelectionChanged(object sender, EventArgs e)
		{
			this.SuspendLayout();									// to avoid flickering

			try
			{
				// The outgoing node is saved before the settings control is refilled for another
				// node, because both nodes of the same kind share one control.
				if (_currSelection != null)
					_currSelection.SaveData();
				ITraceNode tn = GetSelectedNode();

				if (tn != null)
				{
					UserControl uc	= null;
					if (tn is RecordNode)
					{
						// With more than one node selected both links are off; a single record
						// allows only add, and a single variable allows add and delete.
						if (_treeTableView.SelectedNodes.Count != 1)
						{
							_linkAddVariable.Enabled = false;
							_linkDeleteVariable.Enabled = false;
						}
						else
						{
							if (IsDeviceTrace() == false)
								_linkAddVariable.Enabled = true;
							_linkDeleteVariable.Enabled = false;
						}
						uc = _recordSettingsDialog;
					}
					else
					{
						if (_treeTableView.SelectedNodes.Count != 1)
						{
							_linkAddVariable.Enabled = false;
							_linkDeleteVariable.Enabled = false;
						}
						else if (IsDeviceTrace() == false)
						{
							_linkAddVariable.Enabled = true;
							_linkDeleteVariable.Enabled = true;
						}
						uc = _variableSettingsDialog;
					}

					// Dialog not in this._panelSettings
					if (_panelSettings.Controls.IndexOf(uc) < 0)
					{
						_panelSettings.Controls.Clear();
						Rectangle pr = _panelSettings.Bounds;
						Rectangle r = new Rectangle(pr.X, _panelSettings.Bounds.Y, Bounds.Width - _treeTableView.Bounds.Width - 40, _treeTableView.Bounds.Height);
						_panelSettings.Bounds = r;
						uc.Dock = DockStyle.Fill;
						_panelSettings.Controls.Add(uc);
					}
					// FillData runs on every selection change, even when the control was already
					// in the panel.
					tn.FillData(uc);

					// new focus
					uc.Focus();
				}
				else
				{
					_panelSettings.Controls.Clear();
					_linkAddVariable.Enabled = false;
					_linkDeleteVariable.Enabled = false;

					if (_currSelection != null)
					{
						// With nothing selected, any edit still open in column 1 of the last
						// node's row is ended.
						TreeTableViewNode trn = _treeTableView.GetViewNode(_currSelection);
						if (trn != null)
							trn.EndEdit(1, false);
					}
				}
				_currSelection = tn;

				// fill variable list
                _selectedVariables.Clear();
                foreach(TreeTableViewNode selVarNode in _treeTableView.SelectedNodes)
                {

                    ITraceNode tnVar = _treeTableView.GetModelNode(selVarNode) as ITraceNode;
                    if (!tnVar.IsRecord())
                        _selectedVariables.Add(tnVar as VariableNode);
                }
			}
			finally
			{
				// InitControlState runs last so that, for device traces, it switches back off
				// anything the branches above turned on.
				InitControlState();
				this.ResumeLayout();
			}
		}

        public List<VariableNode> SelectedVariables { get { return _selectedVariables; } }

		#endregion

		#region OnLoad

		/// <summary>
		/// OnLoad
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// may only be called, when handle is already created
			if (_bShowError)
				SelectError(_nErrorEntry, _nErrorControl);

            // Restores the size and splitter position saved by OnClosed; an empty size or a
            // position of -1 keeps the designer values.
            System.Drawing.Size size = UserProjectOptions.GetConfigSize();
            if (!size.IsEmpty)
                this.Size = size;
            int sp = UserProjectOptions.GetConfigSplitterPosition();
            if (sp != -1)
                this._splitter.SplitterDistance = sp;
		}
		#endregion

		#region OnClosed
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			UserProjectOptions.SetConfigSize(this.Size);
            UserProjectOptions.SetConfigSplitterPosition(this._splitter.SplitterDistance);
		}
		#endregion

		#region OnCancelClick	
		/// <summary>
		/// OnCancelClick
		/// </summary>
		private void OnCancelClick(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

		#region OnOKClick
		private void OnOKClick(object sender, EventArgs e)
		{
			if(_currSelection != null)
				_currSelection.SaveData();

			// transform from model to record
			RecordNode rn			= _model.Sentinel.GetChild(0) as RecordNode;
			// The Record property returns _trRecord, so after this line the signals are rebuilt in
			// the record node's own Record. Three variable children become signals 0, 1 and 2 in
			// display order.
			_trRecord				= rn.Record;
			Record.Signals.Clear();
			for (int i = 0; i < rn.ChildCount; i++)
			{
				VariableNode vn		= rn.GetChild(i) as VariableNode;
				TraceSignal ts		= vn.Signal;
				_trRecord.Signals.Add(ts);
			}

			// Finish already carries DialogResult.OK; setting it here also covers any other path
			// into this handler.
			DialogResult			= DialogResult.OK;
			Close();
		}
		#endregion

		#region _contextMenu_BeforePopup
		/// <summary>
		/// _contextMenu_BeforePopup
		/// </summary>
		private void _contextMenu_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			ITraceNode tn			= GetSelectedNode();
			// A multi-selection, an empty selection and a device trace each disable every item.
			// Paste needs a non-record node on the clipboard.
			if (tn == null || IsDeviceTrace())
			{
				_menuButtonItemAddVariable.Enabled	= false;
				_menuButtonItemCut.Enabled			= false;
				_menuButtonItemCopy.Enabled			= false;
				_menuButtonItemPaste.Enabled		= false;
				_menuButtonItemDeleteVariable.Enabled	= false;
			}
			else if(_treeTableView.SelectedNodes.Count == 1)
			{
				if (tn.IsRecord())
				{
					_menuButtonItemAddVariable.Enabled	= true;
					_menuButtonItemCut.Enabled			= false;
					_menuButtonItemCopy.Enabled			= false;
					_menuButtonItemPaste.Enabled		= _clipboardEntry != null && _clipboardEntry.IsRecord() == false;
					_menuButtonItemDeleteVariable.Enabled	= false;
				}
				else
				{
					_menuButtonItemAddVariable.Enabled	= true;
					_menuButtonItemCut.Enabled			= true;
					_menuButtonItemCopy.Enabled			= true;
					_menuButtonItemPaste.Enabled		= _clipboardEntry != null && _clipboardEntry.IsRecord() == false;
					_menuButtonItemDeleteVariable.Enabled	= true; 
				}
			}
			else
			{
				_menuButtonItemAddVariable.Enabled	= false;
				_menuButtonItemCut.Enabled			= false;
				_menuButtonItemCopy.Enabled			= false;
				_menuButtonItemPaste.Enabled		= false;
				_menuButtonItemDeleteVariable.Enabled=false;
			}
			InitControlState();
		}
		#endregion

		#region OnTreeTableView_KeyDown
		/// <summary>
		/// OnTreeTableView_KeyDown
		/// </summary>
		private void OnTreeTableView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (IsDeviceTrace())
				return;

			// The menu enablement logic is reused so the shortcuts follow the same rules as the
			// menu items; the null arguments are not read.
			_contextMenu_BeforePopup(null, null);
			if(e.Control && e.KeyCode == Keys.X)
			{
				if(_menuButtonItemCut.Enabled)
					_menuButtonItemCut_Activate(null, null);
				return;
			}
			if(e.Control && e.KeyCode == Keys.C)
			{
				if(_menuButtonItemCopy.Enabled)
					_menuButtonItemCopy_Activate(null, null);
				return;
			}
			if(e.Control && e.KeyCode == Keys.V)
			{
				if(_menuButtonItemPaste.Enabled)
					_menuButtonItemPaste_Activate(null, null);
				return;
			}
			if(e.KeyCode == Keys.Delete)
			{
				if(_menuButtonItemDeleteVariable.Enabled)
					_menuButtonItemDeleteVariable_Activate(null, null);
				return;
			}
		}
		#endregion

		#region _menuButtonItemNewVariable_Activate
		/// <summary>
		/// _menuButtonItemNewVariable_Activate
		/// </summary>
		private void _menuButtonItemNewVariable_Activate(object sender, System.EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			OnLinkAddVariable_LinkClicked(_linkAddVariable, null);
		}
		#endregion

		#region _menuButtonItemCut_Activate
		/// <summary>
		/// _menuButtonItemCut_Activate
		/// </summary>
		void _menuButtonItemCut_Activate(object sender, System.EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			ITraceNode tn = GetSelectedNode();
			if (tn == null || tn.IsRecord())
				return;
			
			VariableNode vn			= tn as VariableNode;
			// Cut is a copy to the clipboard followed by the delete handler, which also moves the
			// selection to a neighbouring node.
			this._clipboardEntry		= vn.Duplicate(false);

			this.OnLinkDeleteVariable_LinkClicked(null, null);
		}
		#endregion

		#region _menuButtonItemCopy_Activate
		/// <summary>
		/// _menuButtonItemCopy_Activate
		/// </summary>
		void _menuButtonItemCopy_Activate(object sender, System.EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			ITraceNode tn		= GetSelectedNode();
			if (tn == null || tn.IsRecord())
				return;

			VariableNode vn		= tn as VariableNode;
			_clipboardEntry		= vn.Duplicate(false);
		}
		#endregion

		#region _menuButtonItemPaste_Activate
		/// <summary>
		/// _menuButtonItemPaste_Activate
		/// </summary>
		void _menuButtonItemPaste_Activate(object sender, System.EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			// Paste is reached only while its menu item is enabled, which requires a clipboard
			// entry. The null sender selects the clipboard branch of the add handler.
			if(_clipboardEntry.IsRecord() == false)
				OnLinkAddVariable_LinkClicked(null, null);
		}
		#endregion

		#region _menuButtonItemDeleteVariable_Activate
		/// <summary>
		/// _menuButtonItemDeleteVariable_Activate
		/// </summary>
		void _menuButtonItemDeleteVariable_Activate(object sender, System.EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			OnLinkDeleteVariable_LinkClicked(null, null);
		}
		#endregion

		#region SelectErr
		/// <summary>
		/// SelectError
		/// </summary>
		private void SelectError(int nListEntry, int nControl)
		{
			if (IsDeviceTrace())
				return;

			_model.SelectError(nListEntry, nControl);
		}
		#endregion

		#region InitControlState
		/// <summary>
		/// Only ever disables controls, and only for device traces; enabling is left to the
		/// selection and popup handlers.
		/// </summary>
		private void InitControlState()
		{
			if (IsDeviceTrace())
			{
				_linkAddVariable.Enabled			= false;
				_linkDeleteVariable.Enabled			= false ;
				_menuButtonItemAddVariable.Enabled		= false;
				_menuButtonItemCut.Enabled			= false;
				_menuButtonItemCopy.Enabled			= false;
				_menuButtonItemPaste.Enabled		= false;
				_menuButtonItemDeleteVariable.Enabled	= false;
			}
		}
		#endregion

		#region members variables
		// members columns
		private System.Windows.Forms.Button				Cancel;
		private System.Windows.Forms.Button				Finish;			
		private System.Windows.Forms.Label				_divider;
		private System.Windows.Forms.LinkLabel			_linkAddVariable;
		private System.Windows.Forms.Panel				_panelSettings;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView	_treeTableView;
		private MenuBar									_menuBar;
		private MenuBarItem								_contextMenu;
		private System.ComponentModel.IContainer		components;

		private System.Windows.Forms.LinkLabel			_linkDeleteVariable;
		private MenuButtonItem							_menuButtonItemAddVariable;
		private MenuButtonItem							_menuButtonItemCut;
		private MenuButtonItem							_menuButtonItemCopy;
		private MenuButtonItem							_menuButtonItemPaste;
		private MenuButtonItem							_menuButtonItemDeleteVariable;
		private SplitContainer							_splitter;
		#endregion

		#region OnlineHelp
		/// <summary>
		/// Implementation of IHasAssociatedOnlineHelpTopic - called when handling F1 help shortcut key.
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		/// <summary>
		/// Implementation of IHasAssociatedOnlineHelpTopic - called when handling F1 help shortcut key.
		/// </summary>
		public string GetOnlineHelpUrl()
		{
			// Picks the help page by the type of the first selected node; with no selection it
			// returns null.
			ITraceNode tn = GetSelectedNode();

			if (tn is VariableNode)
				return "core.TraceEditor.Editor.chm::/trace_configuration_variable_settings.htm";
			else if (tn is RecordNode)
				return "core.TraceEditor.Editor.chm::/trace_configuration_record_settings.htm";

			return null;
		}
		#endregion
	}
	#endregion

	// ================================================================================================
	#region TraceTreeData
	// ================================================================================================

	/// <summary>
	/// TraceTreeData
	/// </summary>
	public class TraceTreeData
	{
		/// <summary>
		/// Set once in the constructor and exposed read-only.
		/// </summary>
		private Color		_color;
		private string		_stText;
		private bool		_bShowColor;

		public TraceTreeData(Color color, string stText, bool bShowColor)
		{
			_color			= color;
			_stText			= stText;
			_bShowColor		= bShowColor;
		}

		public Color GetColor()
		{
			return _color;
		}

		public string Text
		{
			get
			{
				return _stText;
			}
		}

		public bool ShowColor
		{
			get
			{
				return _bShowColor;
			}
		}
	}
	#endregion
}
