/*
 * Shows a trace configuration dialog: a tree of a record and its variables on the left, and a
 * panel on the right holding either the record or the variable settings control. Every user action
 * (buttons, links, context menu, keys, selection) goes to a TraceConfigDialogController. The
 * controller calls back through SetTableModel, TraceNodeSelected, SetEnabled and ShowErrorMessage.
 * While it does so, _bFromController stops the view's own selection events from being echoed back.
 * An Initialize overload must run before the dialog is shown, and ShowDialogAndStorePosition shows
 * nothing until SetDialogUsable(true) has been called.
 */
namespace PELTELOR.ElreVia.VisualElem.Trace
{
	#region using Directives

	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.VisualElem.Trace.Common;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Common;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.VisualElem.Trace.Variable;
	using PELTELOR.ElreVia.VisualElem.Trace.Record;
	using PELTELOR.ElreVia.VisualElem.Trace.TableModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core;
	using TD.SandBar;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.Online;
	using ITraceMgrPacket = PELTELOR.ElreVia.VisualElem.ITraceMgrPacket;

	#endregion Using Directives

	/// <summary>
	/// Dialog for configuration of a trace node in a Plc Logic Object.
	/// Uses the model view controller pattern.
	/// </summary>
	[TypeGuid("{1243F3EA-108C-458F-B426-2FD64958718D}")]
	public class TraceConfigDialog : Form, ITraceConfigDialogModelListener, IHasAssociatedOnlineHelpTopic, PELTELOR.ElreVia.VisualElem.Trace.ITraceConfigDialog3, ITraceConfigDialog2, ITraceConfigDialog, IDisposable
	{
		/// <summary>
		/// The dialog controller created in Initialize. Every event handler forwards to it, so
		/// handlers fail if Initialize has not run.
		/// </summary>
		private ITraceConfigDialogViewListener _traceConfigDialogViewListener;
		/// <summary>
		/// True while the controller is changing the tree selection, so that
		/// OnTableViewSelectionChanged does not report that change back to the controller.
		/// </summary>
		private bool _bFromController = false;
		/// <summary>
		/// Set only through SetDialogUsable; ShowDialogAndStorePosition checks it before showing.
		/// </summary>
		private bool _bUsable = false;
		private IMetaObject _moTrace;
		private Button _btCancel;
		private LayoutingPanel _panelLayouting;
		private System.ComponentModel.IContainer components;
		private Button _btOk;
		private Label _divider;
		private TreeTableView _treeTableView;
		private RecordSettingsControl _recordSettingsControl;
		private VariableSettingsControl _variableSettingsControl;
		private LinkLabel _linkAddVariable;
		private Panel _panelSettings;
		private LinkLabel _linkDeleteVariable;
		private MenuBar _menuBar;
		private MenuBarItem _contextMenu;
		private MenuButtonItem _menuButtonItemAddVariable;
		private MenuButtonItem _menuButtonItemCut;
		private MenuButtonItem _menuButtonItemCopy;
		private MenuButtonItem _menuButtonItemPaste;
		private MenuButtonItem _menuButtonItemDeleteVariable;

		/// <summary>
		/// Builds no controls; one of the Initialize overloads has to be called before the dialog
		/// is used.
		/// </summary>
		public TraceConfigDialog()
		{
		}

		/// <summary>
		/// Passes Guid.Empty as the visualization and hands the element to the full Initialize
		/// overload.
		/// </summary>
		public TraceConfigDialog(int iProjectHandle, Guid gdApplication, ITraceMgrPacket traceMgrPacket, IVisualElem element)
		{
			Initialize(iProjectHandle, gdApplication, System.Guid.Empty, traceMgrPacket, element);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are released, and only on an explicit Dispose.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Automatic code Component Designer 

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceConfigDialog));
			this._btCancel = new System.Windows.Forms.Button();
			this._btOk = new System.Windows.Forms.Button();
			this._divider = new System.Windows.Forms.Label();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._linkAddVariable = new System.Windows.Forms.LinkLabel();
			this._linkDeleteVariable = new System.Windows.Forms.LinkLabel();
			this._panelSettings = new System.Windows.Forms.Panel();
			this._menuBar = new TD.SandBar.MenuBar();
			this._contextMenu = new TD.SandBar.MenuBarItem();
			this._menuButtonItemAddVariable = new TD.SandBar.MenuButtonItem();
			this._menuButtonItemCut = new TD.SandBar.MenuButtonItem();
			this._menuButtonItemCopy = new TD.SandBar.MenuButtonItem();
			this._menuButtonItemPaste = new TD.SandBar.MenuButtonItem();
			this._menuButtonItemDeleteVariable = new TD.SandBar.MenuButtonItem();
			this._panelLayouting = new LayoutingPanel();
			this._panelLayouting.SuspendLayout();
			this.SuspendLayout();
			// 
			// _btCancel
			// 
			resources.ApplyResources(this._btCancel, "_btCancel");
			this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btCancel.Name = "_btCancel";
			// 
			// _btOk
			// 
			resources.ApplyResources(this._btOk, "_btOk");
			this._btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btOk.Name = "_btOk";
			this._btOk.Click += new System.EventHandler(this.OnbtOk_Click);
			// 
			// _divider
			// 
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._divider.Name = "_divider";
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._menuBar.SetSandBarMenu(this._treeTableView, this._contextMenu);
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTableViewSelectionChanged);
			// 
			// _linkAddVariable
			// 
			resources.ApplyResources(this._linkAddVariable, "_linkAddVariable");
			this._linkAddVariable.Name = "_linkAddVariable";
			this._linkAddVariable.TabStop = true;
			this._linkAddVariable.UseCompatibleTextRendering = true;
			this._linkAddVariable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkAddVariable_LinkClicked);
			// 
			// _linkDeleteVariable
			// 
			resources.ApplyResources(this._linkDeleteVariable, "_linkDeleteVariable");
			this._linkDeleteVariable.Name = "_linkDeleteVariable";
			this._linkDeleteVariable.TabStop = true;
			this._linkDeleteVariable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkDeleteVariable_LinkClicked);
			// 
			// _panelSettings
			// 
			resources.ApplyResources(this._panelSettings, "_panelSettings");
			this._panelSettings.Name = "_panelSettings";
			// 
			// _menuBar
			// 
			this._menuBar.Guid = new System.Guid("079112fd-b55e-44ed-b74d-1406c4df02fb");
			this._menuBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._contextMenu});
			resources.ApplyResources(this._menuBar, "_menuBar");
			this._menuBar.MdiButtonDisplay = TD.SandBar.MenuBar.MdiButtonDisplayMode.None;
			this._menuBar.Name = "_menuBar";
			this._menuBar.OwnerForm = this;
			this._menuBar.SetSandBarMenu(this._menuBar, this._contextMenu);
			this._menuBar.ShowMdiSystemMenu = false;
			// 
			// _contextMenu
			// 
			this._contextMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._menuButtonItemAddVariable,
            this._menuButtonItemCut,
            this._menuButtonItemCopy,
            this._menuButtonItemPaste,
            this._menuButtonItemDeleteVariable});
			resources.ApplyResources(this._contextMenu, "_contextMenu");
			this._contextMenu.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this._contextMenu_BeforePopup);
			// 
			// _menuButtonItemAddVariable
			// 
			resources.ApplyResources(this._menuButtonItemAddVariable, "_menuButtonItemAddVariable");
			this._menuButtonItemAddVariable.Activate += new System.EventHandler(this._menuButtonItemNewVariable_Activate);
			// 
			// _menuButtonItemCut
			// 
			this._menuButtonItemCut.BeginGroup = true;
			resources.ApplyResources(this._menuButtonItemCut, "_menuButtonItemCut");
			this._menuButtonItemCut.Activate += new System.EventHandler(this._menuButtonItemCut_Activate);
			// 
			// _menuButtonItemCopy
			// 
			resources.ApplyResources(this._menuButtonItemCopy, "_menuButtonItemCopy");
			this._menuButtonItemCopy.Activate += new System.EventHandler(this._menuButtonItemCopy_Activate);
			// 
			// _menuButtonItemPaste
			// 
			resources.ApplyResources(this._menuButtonItemPaste, "_menuButtonItemPaste");
			this._menuButtonItemPaste.Activate += new System.EventHandler(this._menuButtonItemPaste_Activate);
			// 
			// _menuButtonItemDeleteVariable
			// 
			resources.ApplyResources(this._menuButtonItemDeleteVariable, "_menuButtonItemDeleteVariable");
			this._menuButtonItemDeleteVariable.Activate += new System.EventHandler(this._menuButtonItemDeleteVariable_Activate);
			// 
			// _panelLayouting
			// 
			resources.ApplyResources(this._panelLayouting, "_panelClientRegion");
			this._panelLayouting.Controls.Add(this._panelSettings);
			this._panelLayouting.Controls.Add(this._treeTableView);
			this._panelLayouting.Name = "_panelClientRegion";
			// 
			// TraceConfigDialog
			// 
			this.AcceptButton = this._btOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btCancel;
			this.Controls.Add(this._panelLayouting);
			this.Controls.Add(this._menuBar);
			this.Controls.Add(this._linkDeleteVariable);
			this.Controls.Add(this._linkAddVariable);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._btOk);
			this.Controls.Add(this._btCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TraceConfigDialog";
			this.ShowInTaskbar = false;
			this._panelLayouting.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Automatic code Component Designer 

		/// <summary>
		/// Initialize the dialog for record and its variables.
		/// </summary>
		/// <param name="gdApplication">current application</param>
		/// <param name="traceMgrPacket">the packet to display and configure</param>
		/// <param name="iProjectHandle">current project handle</param>
		public void Initialize(int iProjectHandle, Guid gdApplication, ITraceMgrPacket traceMgrPacket)
		{
			// Forwards with no visualization (Guid.Empty) and, through the next overload, no
			// element.
			Initialize(iProjectHandle, gdApplication, System.Guid.Empty, traceMgrPacket);
		}

		/// <summary>
		/// Shows the dialog and if the result is "OK", the position will be stored.
		/// </summary>
		/// <returns></returns>
		public DialogResult ShowDialogAndStorePosition()
		{
			// Starts as Cancel so that an unusable dialog reports Cancel without ever being shown.
			DialogResult dlgResult = DialogResult.Cancel;

			if (_bUsable)
			{
				// The same fixed key is used both to restore and to store the window state, so
				// every instance shares one saved position.
				System.Guid gdKeyGUID = new System.Guid("{B76B0C95-74AF-4EA4-A99A-4F8F3DDC48C7}");
				DialogHelper.RestoreStateWithPosition(this, gdKeyGUID);

				dlgResult = this.ShowDialog();

				// The position is saved only on OK; closing with Cancel keeps the earlier stored
				// state.
				if (System.Windows.Forms.DialogResult.OK == dlgResult)
				{
					DialogHelper.StoreState(this, gdKeyGUID);
				}
			}
			return dlgResult;
		}

		/// <summary>
		/// Initialize for record, variables and visualization.
		/// </summary>
		/// <param name="gdApplication">current application</param>
		/// <param name="gdVisualization">current visualization, may not exist</param>
		/// <param name="traceMgrPacket">the packet to display and configure</param>
		/// <param name="iProjectHandle">current project handle</param>
		public void Initialize(int iProjectHandle, Guid gdApplication, Guid gdVisualization, ITraceMgrPacket traceMgrPacket)
		{
			// Forwards with a null element, so the title stays the resource default unless a trend
			// element is given.
			Initialize(iProjectHandle, gdApplication, gdVisualization, traceMgrPacket, null);
		}

		/// <summary>
		/// Initialize for record, variables and visualization.
		/// </summary>
		/// <param name="gdApplication">current application</param>
		/// <param name="gdVisualization">current visualization, may not exist</param>
		/// <param name="traceMgrPacket">the packet to display and configure</param>
		/// <param name="iProjectHandle">current project handle</param>
		/// <param name="element">If called during visuelem element configuration, the visuelem or null.</param>
		public void Initialize(int iProjectHandle, Guid gdApplication, Guid gdVisualization, ITraceMgrPacket traceMgrPacket, IVisualElem element)
		{
			// The designer controls are created here rather than in a constructor, so every field
			// below exists only after this call.
			InitializeComponent();

			// Hooked in code because the designer code does not connect KeyDown; the handler
			// passes copy, cut and paste keys to the controller.
			_treeTableView.KeyDown += new KeyEventHandler(OnTreeTableView_KeyDown);

			_recordSettingsControl = new RecordSettingsControl();
			_variableSettingsControl = new VariableSettingsControl();

			// Each settings control gets its own controller, and only the record controller
			// receives the element.
			IRecordSettingsControlViewListener recordSettingsListener = new RecordSettingsControlController(_recordSettingsControl, iProjectHandle, gdApplication, gdVisualization, element);
			_recordSettingsControl.Controller = recordSettingsListener;

			IVariableSettingsControlViewListener variableSettingsListener = new VariableSettingsControlController(_variableSettingsControl, iProjectHandle, gdApplication, gdVisualization);
			_variableSettingsControl.Controller = variableSettingsListener;

			// The dialog controller is built after both sub-controllers so that Initialize can
			// hand them over; its callbacks may already run during that call.
			_traceConfigDialogViewListener = new TraceConfigDialogController(this, iProjectHandle, gdApplication, gdVisualization, traceMgrPacket);
			_traceConfigDialogViewListener.Initialize(recordSettingsListener, variableSettingsListener);

			// For trend elements the resource title is replaced by the trend configuration title.
			if (Utils.IsTrendElement(element))
			{
				this.Text = Strings.TrendConfiguration_Title;
			}
		}

		/// <summary>
		/// Gets the KeyWord of the associated OnlineHelp-topic (not used).
		/// </summary>
		/// <returns>null</returns>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		/// <summary>
		/// Gets the associated OnlineHelp topic Url.
		/// </summary>
		/// <returns>The url of the topic or null if there is no topic.</returns>
		public string GetOnlineHelpUrl()
		{
			// The help URL comes from the controller, so this depends on Initialize having run.
			return _traceConfigDialogViewListener.GetOnlineHelpUrl();
		}

		private void OnbtOk_Click(object sender, System.EventArgs e)
		{
			// The button's DialogResult closes the form with OK after this handler, so the changes
			// are saved before ShowDialog returns.
			_traceConfigDialogViewListener.SaveChanges();
		}

		/// <summary>
		/// create 'new variable' in the tree and select it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLinkAddVariable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// A null argument asks the controller to add a new variable from no given source; the
			// context menu entry passes null in the same way.
			_traceConfigDialogViewListener.AddVariable(null);
		}

		/// <summary>
		/// remove selected node (variable or record)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLinkDeleteVariable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_traceConfigDialogViewListener.DeleteVariable();
		}

		private void OnTableViewSelectionChanged(object sender, System.EventArgs e)
		{
			// Only selections made by the user are reported. When the controller sets the
			// selection itself, the flag is set and the event is dropped.
			if (!_bFromController)
			{
				ITraceNode selectedNode = GetSelectedNode();
				// Passes the first selected node together with the total count, so the controller
				// can react to a selection of several nodes.
				_traceConfigDialogViewListener.TraceNodeSelected(selectedNode, _treeTableView.SelectedNodes.Count);
			}
		}

		private void _contextMenu_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			// Lets the controller enable or disable the menu entries through SetEnabled just
			// before the menu opens.
			_traceConfigDialogViewListener.EnablePopupMenuEntries();
		}

		/// <summary>
		/// Handle keyboard shortcuts for copy, cut and past.
		/// </summary>
		private void OnTreeTableView_KeyDown(object sender, KeyEventArgs e)
		{
			// Passes only the key code and the Ctrl state; the controller decides what the key
			// does.
			_traceConfigDialogViewListener.TreeTableViewKeyDown(e.KeyCode, e.Control);
		}

		#region contextmenu handling.
		
		private void _menuButtonItemNewVariable_Activate(object sender, EventArgs e)
		{
			_traceConfigDialogViewListener.AddVariable(null);
		}

		/// <summary>
		/// Cut, copy and paste are carried out entirely by the controller; the view only forwards
		/// the request.
		/// </summary>
		private void _menuButtonItemCut_Activate(object sender, EventArgs e)
		{
			_traceConfigDialogViewListener.CutVariable();
		}
		private void _menuButtonItemCopy_Activate(object sender, EventArgs e)
		{
			_traceConfigDialogViewListener.CopyVariable();
		}

		private void _menuButtonItemPaste_Activate(object sender, EventArgs e)
		{
			_traceConfigDialogViewListener.PasteVariable();
		}

		private void _menuButtonItemDeleteVariable_Activate(object sender, EventArgs e)
		{
			_traceConfigDialogViewListener.DeleteVariable();
		}
		
		#endregion contextmenu handling.

		#region ITraceConfigDialogModelListener Members

		public IMetaObject MetaObject
		{
			get { return _moTrace; }
		}

		public TreeTableView TreeView
		{
			get { return _treeTableView; }
		}

		private ITraceNode GetSelectedNode()
		{
			// No selection gives null, which TraceNodeSelected treats as "clear the settings
			// panel".
			if (_treeTableView.SelectedNodes.Count == 0)
			{
				return null;
			}
			// With several nodes selected, only the first one counts.
			TreeTableViewNode treeTableViewNode = _treeTableView.SelectedNodes[0];
			return _treeTableView.GetModelNode(treeTableViewNode) as ITraceNode;
		}

		public void SetEnabled(EditorPosition editorPosition, bool bEnable)
		{
			// Add and delete affect both the link and the menu entry, while cut, copy and paste
			// have only menu entries. Any other position is ignored.
			switch (editorPosition)
			{
				case EditorPosition.AddVariable:
					_linkAddVariable.Enabled = bEnable;
					_menuButtonItemAddVariable.Enabled = bEnable;
					break;
				case EditorPosition.DeleteVariable:
					_linkDeleteVariable.Enabled = bEnable;
					_menuButtonItemDeleteVariable.Enabled = bEnable;
					break;
				case EditorPosition.CutVariable:
					_menuButtonItemCut.Enabled = bEnable;
					break;
				case EditorPosition.CopyVariable:
					_menuButtonItemCopy.Enabled = bEnable;
					break;
				case EditorPosition.PasteVariable:
					_menuButtonItemPaste.Enabled = bEnable;
					break;
			}
		}

		public void ShowErrorMessage(string stErrorMessage)
		{
			PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(stErrorMessage);
		}

		public void SetTableModel(RecordSetTreeTableModel tableModel, ITraceNode traceNode)
		{
			// Setting a model and selecting a node raise selection events; the flag keeps them
			// from being sent back to the controller.
			_bFromController = true;
			try
			{
				_treeTableView.BeginUpdate();
				try
				{
					_treeTableView.Model = tableModel;
					// The tree is fully expanded before the selection is set, so that the node to
					// select is visible.
					_treeTableView.ExpandAll();
					TraceNodeSelected(traceNode);
				}
				finally
				{
					_treeTableView.EndUpdate();
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Selects the given node in the tree and shows the matching settings control. A null node
		/// clears the panel.
		/// </summary>
		public void TraceNodeSelected(PELTELOR.ElreVia.VisualElem.Trace.TableModel.ITraceNode selectedNode)
		{
			// After LoadTrace and also after AddVariable the selected node may be the root node.
			// You cannot multiselect if you programatically check selection in the _treeTableView.
			// So we set multiselect to false and switch it on again here.
			_bFromController = true;
			try
			{
				// A programmatic selection only takes effect in single-select mode, so multiselect
				// is switched off for the selection and always restored afterwards.
				_treeTableView.MultiSelect = false;
				try
				{
					TreeTableViewNode treeTableViewNode = _treeTableView.GetViewNode(selectedNode);
					// A node that has no view node is not selected, but its settings control is
					// still shown below.
					if (treeTableViewNode != null)
					{
						treeTableViewNode.Selected = true;
					}
				}
				finally
				{
					_treeTableView.MultiSelect = true;
				}

				this.SuspendLayout();
				try
				{
					if (selectedNode == null)
					{
						_panelSettings.Controls.Clear();
					}
					else
					{
						UserControl settingsControl = null;
						// Records get the record settings control; variable nodes, whose IsRecord
						// returns false, get the variable settings control.
						if (selectedNode.IsRecord())
						{
							settingsControl = _recordSettingsControl;
						}
						else
						{
							settingsControl = _variableSettingsControl;
						}

						// The panel is rebuilt only when the control is not already in it, so
						// moving between two variables keeps the same control in place.
						if (0 > _panelSettings.Controls.IndexOf(settingsControl))
						{
							_panelSettings.Controls.Clear();
							// The panel width is what the dialog leaves beside the tree, minus 40.
							// For example, a dialog 800 wide with a tree 300 wide gives 460, at
							// the tree's height.
							_panelSettings.Bounds = new Rectangle(_panelSettings.Bounds.X, _panelSettings.Bounds.Y, this.Bounds.Width - _treeTableView.Bounds.Width - 40, _treeTableView.Bounds.Height);

							settingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
							_panelSettings.Controls.Add(settingsControl);
						}

						// Focus moves to the settings control even when it was already shown.
						settingsControl.Focus();
					}
				}
				finally
				{
					this.ResumeLayout();
				}
			}
			finally
			{
				_bFromController = false;
			}
		}
				#endregion

		#region ITraceConfigDialog2 Members


		/// <summary>
		/// Set by the caller; while false, ShowDialogAndStorePosition returns Cancel without
		/// showing the dialog.
		/// </summary>
		public void SetDialogUsable(bool bUsable)
		{
			_bUsable = bUsable;
		}

		#endregion
	} // class TraceConfigDialog
} // namespace PELTELOR.ElreVia.VisualElem.Trace
