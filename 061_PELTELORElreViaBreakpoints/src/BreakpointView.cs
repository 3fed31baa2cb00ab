/*
 * Shows the breakpoints of one application in the primary project as a dockable view, with a
 * toolbar to create, clear, enable, disable, edit and jump to them. An application combo box
 * drives everything: its selection is passed to a BreakpointModel that fills the tree table, and
 * after each selection or tree change the toolbar buttons are enabled or disabled again.
 * Object-manager, project and compiler events keep the combo box in step with the project, and the
 * handlers are attached in OnLoad and detached in OnHandleDestroyed. All breakpoint changes go
 * through Common.BPManager, and the tree updates are wrapped in BeginUpdate/EndUpdate.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using TD.SandBar;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// View for Breakpoints.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.Breakpoints.View.chm::/breakpoints_dialog.htm")]
	[TypeGuid("{5C32DB38-8BA4-4232-A6A2-1B3AA6090E96}")]
	public class BreakpointView : UserControl, IView
	{
		/// <summary>
		/// Command GUID compared in CanExecuteStandardCommand and ExecuteStandardCommand; it is the
		/// only standard command this view answers, and it routes to Clear.
		/// </summary>
		readonly static Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

		/// <summary>
		/// Created in OnLoad, not in the constructor, so it is null until the control loads; every
		/// handler that touches it runs only after that.
		/// </summary>
		BreakpointModel _model;
		TD.SandBar.ToolBar _toolBar;
		ButtonItem _newButtonItem;
		ButtonItem _clearButtonItem;
		ComboBoxItem _applicationComboBoxItem;
		LabelItem _applicationLabelItem;
		ButtonItem _clearAllButtonItem;
		ButtonItem _disableAllButtonItem;
		ButtonItem _enableAllButtonItem;
		ButtonItem _enableDisableButtonItem;
		ButtonItem _gotoSourcePositionButtonItem;
		ButtonItem _propertiesButtonItem;		
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		System.ComponentModel.Container components = null;


		public BreakpointView()
		{
			InitializeComponent();
		}


		#region Overrides

		/// <summary>
		/// The model must exist before the SelectedIndexChanged handler is hooked and
		/// RefillApplications runs, because selecting the active application during the refill
		/// calls _model.SetApplication. ActiveApplicationChanged is hooked here only if a primary
		/// project already exists; later projects are hooked in OnPrimaryProjectSwitched.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// initialize model
			_model = new BreakpointModel(_treeTableView);
			_treeTableView.Model = _model;

			// register event handlers
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				SystemInstances.Engine.Projects.PrimaryProject.ActiveApplicationChanged += new ProjectChangedEventHandler(OnActiveApplicationChanged);
			}
			SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
			SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
			SystemInstances.ObjectMgr.ObjectMoved += new ObjectMovedEventHandler(OnObjectMoved);
			SystemInstances.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(OnObjectRenamed);
			ILanguageModelManager6 lmMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager6;
			if (lmMgr != null)
			{
				lmMgr.CompiledPOUChanged += new CompiledPOUChangedEventHandler(OnCompiledPOUChanged);
			}
			_applicationComboBoxItem.ComboBox.SelectedIndexChanged += new EventHandler(OnApplicationComboBoxItemSelectedIndexChanged);
			RefillApplications();
		}

		/// <summary>
		/// Detaches the same handlers OnLoad attached; removing a newly built delegate works
		/// because delegates compare equal by target and method. The project handler is removed
		/// from the current primary project, which OnPrimaryProjectSwitched keeps as the one
		/// subscribed.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);

			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				SystemInstances.Engine.Projects.PrimaryProject.ActiveApplicationChanged -= new ProjectChangedEventHandler(OnActiveApplicationChanged);
			}
			SystemInstances.ObjectMgr.ObjectAdded -= new ObjectEventHandler(OnObjectAdded);
			SystemInstances.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(OnObjectRemoved);
			SystemInstances.ObjectMgr.ObjectMoved -= new ObjectMovedEventHandler(OnObjectMoved);
			SystemInstances.ObjectMgr.ObjectRenamed -= new ObjectRenamedEventHandler(OnObjectRenamed);
			ILanguageModelManager6 lmMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager6;
			if (lmMgr != null)
			{
				lmMgr.CompiledPOUChanged -= new CompiledPOUChangedEventHandler(OnCompiledPOUChanged);
			}
			_applicationComboBoxItem.ComboBox.SelectedIndexChanged -= new EventHandler(OnApplicationComboBoxItemSelectedIndexChanged);
		}

		#endregion Overrides


		#region Implementation

		/// <summary>
		/// Rebuilds the combo box from scratch: every object of the primary project whose type
		/// implements IApplicationObject is added, and the project's active application is
		/// remembered and selected. With no primary project the handle is -1 and the list stays
		/// empty. Selecting an entry raises SelectedIndexChanged, which reloads the model; the
		/// button states are refreshed at the end whether or not anything was selected.
		/// </summary>
		void RefillApplications()
		{
			ObjectId oid = null;
			_applicationComboBoxItem.Items.Clear();

			// get applications of primary project			
			int prjHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
			if (prjHandle >= 0)
			{
				try
				{
					// prevent flickering
					this.Cursor = Cursors.WaitCursor;
					_applicationComboBoxItem.ComboBox.BeginUpdate();

					Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(prjHandle);
					Debug.Assert(guids != null);
					foreach (Guid guid in guids)
					{
						IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(prjHandle, guid);
						Debug.Assert(stub != null);
						if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
						{
							ObjectId applicationId = new ObjectId(prjHandle, guid);
							_applicationComboBoxItem.Items.Add(applicationId);
							if (guid == SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication)
							{
								oid = applicationId;
							}
						}
					}
				}
				finally
				{
					// prevent flickering
					_applicationComboBoxItem.ComboBox.EndUpdate();
					this.Cursor = Cursors.Default;
				}
			}

			// select active application
			if (oid != null)
			{
				_applicationComboBoxItem.ComboBox.SelectedItem = oid;
			}

			UpdateControlStates();
		}

		/// <summary>
		/// Derives each toolbar button from the current selections. For example, with two
		/// breakpoints selected on a logged-in application, Clear and Enable/Disable are on, while
		/// Properties and Go To Source are off because they need exactly one. When the online
		/// manager is IOnlineManager6, New follows the BreakpointCreate feature check, and its
		/// state is left unchanged if no online application exists for the selection.
		/// </summary>
		void UpdateControlStates()
		{
			bool isApplicationSelected = SelectedApplication != null;
			bool isApplicationOnline = IsApplicationOnline(SelectedApplication);
			bool isBreakpointSelected = SelectedBreakpoints.Length > 0;
			bool isSingleBreakpointSelected = SelectedBreakpoints.Length == 1;
			bool areBreakpointsAvailable = AllBreakpoints.Length > 0;

			if (isApplicationSelected && SystemInstances.OnlineMgr is IOnlineManager6)
			{
				IOnlineApplication iApp = SystemInstances.OnlineMgr.GetApplication(SelectedApplication.ObjectGuid);
				if (iApp != null)
				{
					_newButtonItem.Enabled = ((IOnlineManager6)SystemInstances.OnlineMgr).CheckOnlineApplicationFeatureSupport(OnlineFeatureEnum.BreakpointCreate, iApp);
				}
			}
			else
			{
				_newButtonItem.Enabled = isApplicationSelected;
			}
			
			_clearButtonItem.Enabled = isBreakpointSelected;
			_enableDisableButtonItem.Enabled = isBreakpointSelected && isApplicationOnline;
			_propertiesButtonItem.Enabled = isSingleBreakpointSelected;
			_gotoSourcePositionButtonItem.Enabled = isSingleBreakpointSelected;
			_clearAllButtonItem.Enabled = areBreakpointsAvailable;
			_enableAllButtonItem.Enabled = areBreakpointsAvailable && isApplicationOnline;
			_disableAllButtonItem.Enabled = areBreakpointsAvailable && isApplicationOnline;
		}

		/// <summary>
		/// True only when the online manager returns an application for the GUID and that
		/// application reports IsLoggedIn; a null id gives false.
		/// </summary>
		bool IsApplicationOnline(ObjectId oid)
		{
			if (oid != null)
			{
				IOnlineApplication iApp = SystemInstances.OnlineMgr.GetApplication(oid.ObjectGuid);
				return (iApp != null && iApp.IsLoggedIn);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Null when the combo box has no selection. The setter clears the selection for null;
		/// otherwise it selects the matching entry through ObjectId's own equality, because
		/// RefillApplications builds new ObjectId instances.
		/// </summary>
		ObjectId SelectedApplication
		{
			get
			{
				return (ObjectId)_applicationComboBoxItem.ComboBox.SelectedItem;
			}
			set
			{
				if (value == null)
				{
					_applicationComboBoxItem.ComboBox.SelectedIndex = -1;
				}
				else
				{
					_applicationComboBoxItem.ComboBox.SelectedItem = value;
				}
			}
		}

		/// <summary>
		/// Maps each selected view node back to its model node, in the order of SelectedNodes;
		/// returns an empty array when nothing is selected.
		/// </summary>
		IBP[] SelectedBreakpoints
		{
			get
			{
				IBP[] bps = new IBP[_treeTableView.SelectedNodes.Count];
				for (int i = 0; i < _treeTableView.SelectedNodes.Count; ++i)
				{
					TreeTableViewNode vNode = _treeTableView.SelectedNodes[i];
					BreakpointNode bpNode = (BreakpointNode)_treeTableView.GetModelNode(vNode);
					bps[i] = bpNode.BP;
				}
				return bps;
			}
		}

		/// <summary>
		/// Clears the selection, then scans the model's top-level nodes. Matching uses == on an
		/// interface type, which is reference equality, so bp must be the very instance a node
		/// holds. Passing null only clears the selection.
		/// </summary>
		void SelectBreakpoint(IBP bp)
		{
			_treeTableView.DeselectAll();
			if (bp != null)
			{
				for (int i = 0; i < _model.Sentinel.ChildCount; ++i)
				{
					BreakpointNode bpNode = (BreakpointNode)_model.Sentinel.GetChild(i);
					if (bpNode.BP == bp)
					{
						TreeTableViewNode vNode = _treeTableView.GetViewNode(bpNode);
						Debug.Assert(vNode != null);
						vNode.Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// Collects the breakpoint of each top-level model node, so an empty model gives an empty
		/// array.
		/// </summary>
		IBP[] AllBreakpoints
		{
			get
			{
				IBP[] bps = new IBP[_model.Sentinel.ChildCount];      
				for (int i = 0; i < _model.Sentinel.ChildCount; ++i)
				{
					BreakpointNode bpNode = (BreakpointNode)_model.Sentinel.GetChild(i);
					bps[i] = bpNode.BP;
				}
				return bps;
			}
		}

		#endregion


		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the toolbar in its display order and connects each button's Activate event and
		/// the tree's SelectionChanged event to the handlers below.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakpointView));
			this._toolBar = new TD.SandBar.ToolBar();
			this._applicationLabelItem = new TD.SandBar.LabelItem();
			this._applicationComboBoxItem = new TD.SandBar.ComboBoxItem();
			this._newButtonItem = new TD.SandBar.ButtonItem();
			this._clearButtonItem = new TD.SandBar.ButtonItem();
			this._enableDisableButtonItem = new TD.SandBar.ButtonItem();
			this._propertiesButtonItem = new TD.SandBar.ButtonItem();
			this._gotoSourcePositionButtonItem = new TD.SandBar.ButtonItem();
			this._clearAllButtonItem = new TD.SandBar.ButtonItem();
			this._enableAllButtonItem = new TD.SandBar.ButtonItem();
			this._disableAllButtonItem = new TD.SandBar.ButtonItem();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _toolBar
			// 
			this._toolBar.AccessibleDescription = null;
			this._toolBar.AccessibleName = null;
			resources.ApplyResources(this._toolBar, "_toolBar");
			this._toolBar.BackgroundImage = null;
			this._toolBar.Font = null;
			this._toolBar.Guid = new System.Guid("be7b83de-f614-4900-aeda-4f13d308a31e");
			this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._applicationLabelItem,
            this._applicationComboBoxItem,
            this._newButtonItem,
            this._clearButtonItem,
            this._enableDisableButtonItem,
            this._propertiesButtonItem,
            this._gotoSourcePositionButtonItem,
            this._clearAllButtonItem,
            this._enableAllButtonItem,
            this._disableAllButtonItem});
			this._toolBar.Name = "_toolBar";
			this._toolBar.Overflow = TD.SandBar.ToolBarOverflow.Hide;
			this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
			// 
			// _applicationLabelItem
			// 
			resources.ApplyResources(this._applicationLabelItem, "_applicationLabelItem");
			// 
			// _applicationComboBoxItem
			// 
			this._applicationComboBoxItem.ControlHeight = 21;
			resources.ApplyResources(this._applicationComboBoxItem, "_applicationComboBoxItem");
			this._applicationComboBoxItem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._applicationComboBoxItem.MinimumControlWidth = 200;
			this._applicationComboBoxItem.Stretch = true;
			// 
			// _newButtonItem
			// 
			this._newButtonItem.BeginGroup = true;
			this._newButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_newButtonItem.Icon")));
			resources.ApplyResources(this._newButtonItem, "_newButtonItem");
			this._newButtonItem.Activate += new System.EventHandler(this.OnNewButtonItemActivate);
			// 
			// _clearButtonItem
			// 
			this._clearButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_clearButtonItem.Icon")));
			resources.ApplyResources(this._clearButtonItem, "_clearButtonItem");
			this._clearButtonItem.Activate += new System.EventHandler(this.OnClearButtonItemActivate);
			// 
			// _enableDisableButtonItem
			// 
			this._enableDisableButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_enableDisableButtonItem.Icon")));
			resources.ApplyResources(this._enableDisableButtonItem, "_enableDisableButtonItem");
			this._enableDisableButtonItem.Activate += new System.EventHandler(this.OnEnableDisableButtonItemActivate);
			// 
			// _propertiesButtonItem
			// 
			this._propertiesButtonItem.BeginGroup = true;
			this._propertiesButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_propertiesButtonItem.Icon")));
			resources.ApplyResources(this._propertiesButtonItem, "_propertiesButtonItem");
			this._propertiesButtonItem.Activate += new System.EventHandler(this.OnPropertiesButtonItemActivate);
			// 
			// _gotoSourcePositionButtonItem
			// 
			this._gotoSourcePositionButtonItem.BeginGroup = true;
			this._gotoSourcePositionButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_gotoSourcePositionButtonItem.Icon")));
			resources.ApplyResources(this._gotoSourcePositionButtonItem, "_gotoSourcePositionButtonItem");
			this._gotoSourcePositionButtonItem.Activate += new System.EventHandler(this.OnGotoSourcePositionButtonItemActivate);
			// 
			// _clearAllButtonItem
			// 
			this._clearAllButtonItem.BeginGroup = true;
			this._clearAllButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_clearAllButtonItem.Icon")));
			resources.ApplyResources(this._clearAllButtonItem, "_clearAllButtonItem");
			this._clearAllButtonItem.Activate += new System.EventHandler(this.OnClearAllButtonItemActivate);
			// 
			// _enableAllButtonItem
			// 
			this._enableAllButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_enableAllButtonItem.Icon")));
			resources.ApplyResources(this._enableAllButtonItem, "_enableAllButtonItem");
			this._enableAllButtonItem.Activate += new System.EventHandler(this.OnEnableAllButtonItemActivate);
			// 
			// _disableAllButtonItem
			// 
			this._disableAllButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_disableAllButtonItem.Icon")));
			resources.ApplyResources(this._disableAllButtonItem, "_disableAllButtonItem");
			this._disableAllButtonItem.Activate += new System.EventHandler(this.OnDisableAllButtonItemActivate);
			// 
			// _treeTableView
			// 
			this._treeTableView.AccessibleDescription = null;
			this._treeTableView.AccessibleName = null;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BackgroundImage = null;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.Font = null;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			// 
			// BreakpointView
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._toolBar);
			this.Name = "BreakpointView";
			this.ResumeLayout(false);

		}

		#endregion Component Designer generated code


		#region IView Implementation

		/// <summary>
		/// Only the delete command is offered, and only while at least one breakpoint is selected.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return (commandGuid == GUID_EDITDELETE) && (SelectedBreakpoints.Length > 0);
		}

		public Control[] Panes
		{
			get
			{
				return new Control[] { _treeTableView };
			}
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// The view has no separate large icon, so it reuses the small one.
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.Breakpoints.Strings), "BreakpointViewDescription");
			}
		}

		public string Caption
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.Breakpoints.Strings), "BreakpointViewCaption");
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Bottom;
			}
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_EDITDELETE)
			{
				Clear();
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.BreakpointViewSmall.ico");
			}
		}

		/// <summary>
		/// Top is the only edge left out; the view opens at the bottom by default.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Left | DockingPosition.Bottom | DockingPosition.Right;
			}
		}

		#endregion IView Implementation


		#region Commands

		/// <summary>
		/// The selection is copied into an array before any breakpoint is cleared, so changes to
		/// the model during the loop do not affect which ones are processed. If one call throws,
		/// the loop stops, breakpoints cleared so far stay cleared, and the message is shown to the
		/// user.
		/// </summary>
		void Clear()
		{
			try
			{
				_treeTableView.BeginUpdate();
				IBP[] bps = SelectedBreakpoints;
				foreach (IBP bp in bps)
				{
					Common.BPManager.ClearBreakpoint(bp);
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}
		#endregion Commands


		#region Event Handlers

		/// <summary>
		/// The list is refilled first; then the ActiveApplicationChanged subscription moves from
		/// the old project to the new one, and either side may be null.
		/// </summary>
		void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			RefillApplications();

			if (oldProject != null)
			{
				oldProject.ActiveApplicationChanged -= new ProjectChangedEventHandler(OnActiveApplicationChanged);
			}

			if (newProject != null)
			{
				newProject.ActiveApplicationChanged += new ProjectChangedEventHandler(OnActiveApplicationChanged);
			}
		}

		/// <summary>
		/// Only objects of the primary project matter. A new application is appended to the end of
		/// the list and the current selection is left as it is.
		/// </summary>
		void OnObjectAdded(object sender, ObjectEventArgs e)
		{
			if(e == null)
			{
				throw new ArgumentNullException("e");
			}

			if(SystemInstances.Engine.Projects.PrimaryProject != null && 
				SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
				Debug.Assert(stub != null);
				if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
				{
					_applicationComboBoxItem.Items.Add(new ObjectId(e.ProjectHandle, e.ObjectGuid));
				}
			}
		}

		/// <summary>
		/// After removing the selected entry, the one that moved into its place is selected, or the
		/// new last one. For example, removing index 2 of three gives Min(2, 1) = 1; removing the
		/// only entry gives Min(0, -1) = -1, which clears the selection.
		/// </summary>
		void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			if(e == null)
			{
				throw new ArgumentNullException("e");
			}

			if(SystemInstances.Engine.Projects.PrimaryProject != null && 
				SystemInstances.Engine.Projects.PrimaryProject.Handle == e.MetaObject.ProjectHandle)
			{
				int index = _applicationComboBoxItem.Items.IndexOf(new ObjectId(e.MetaObject.ProjectHandle, e.MetaObject.ObjectGuid));
				if(index >= 0)
				{
					bool removeSelectedItem = (index == _applicationComboBoxItem.ComboBox.SelectedIndex);
					_applicationComboBoxItem.Items.RemoveAt(index);
					if(removeSelectedItem)
					{
						_applicationComboBoxItem.ComboBox.SelectedIndex = System.Math.Min(index, _applicationComboBoxItem.Items.Count - 1);
					}
				}
			}
		}

		/// <summary>
		/// A move can change which applications exist in the project, so the list is rebuilt and
		/// the earlier selection is then restored over the active-application choice
		/// RefillApplications made. If nothing was selected before, the setter clears the selection
		/// again.
		/// </summary>
		void OnObjectMoved(object sender, ObjectMovedEventArgs e)
		{
			if(e == null)
			{
				throw new ArgumentNullException("e");
			}

			if(SystemInstances.Engine.Projects.PrimaryProject != null && 
				SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
			{
				ObjectId oid = SelectedApplication;
				RefillApplications();
				SelectedApplication = oid;
			}
		}

		/// <summary>
		/// Same refill-and-restore as OnObjectMoved, so the entries are rebuilt for the renamed
		/// object while the user's choice is kept.
		/// </summary>
		void OnObjectRenamed(object sender, ObjectRenamedEventArgs e)
		{
			if(e == null)
			{
				throw new ArgumentNullException("e");
			}

			if(SystemInstances.Engine.Projects.PrimaryProject != null && 
				SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
			{
				ObjectId oid = SelectedApplication;
				RefillApplications();
				SelectedApplication = oid;
			}
		}

		/// <summary>
		/// Unlike the object events, this does not check which project sent the change; any compile
		/// change refills the list while a primary project exists.
		/// </summary>
		void OnCompiledPOUChanged(object sender, CompiledPOUChangedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				ObjectId oid = SelectedApplication;
				RefillApplications();
				SelectedApplication = oid;
			}
		}

		/// <summary>
		/// Selecting the new active application raises SelectedIndexChanged, which reloads the
		/// model for it.
		/// </summary>
		void OnActiveApplicationChanged(IProject project)
		{
			if(project == null)
			{
				throw new ArgumentNullException("project");
			}

			SelectedApplication = new ObjectId(project.Handle, project.ActiveApplication);
		}


		/// <summary>
		/// The model is updated first so that AllBreakpoints reflects the new application when the
		/// button states are worked out.
		/// </summary>
		void OnApplicationComboBoxItemSelectedIndexChanged(object sender, EventArgs e)
		{
			_model.SetApplication(SelectedApplication);
			UpdateControlStates();
		}

		void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Null and false make the dialog start a new breakpoint for the selected application.
		/// After OK it is set, enabled only if the dialog asks for that, and then selected in the
		/// tree; any failure is shown to the user.
		/// </summary>
		void OnNewButtonItemActivate(object sender, EventArgs e)
		{
			BreakpointDialog dlg = new BreakpointDialog();
			dlg.Initialize(SelectedApplication, null, false);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					_treeTableView.BeginUpdate();
					Common.BPManager.SetBreakpoint(dlg.Breakpoint);
					if (dlg.EnableImmediately)
					{
						Common.BPManager.EnableBreakpoint(dlg.Breakpoint);
					}
					SelectBreakpoint(dlg.Breakpoint);
				}
				catch(Exception ex)
				{
					SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
				}
				finally
				{
					_treeTableView.EndUpdate();
				}
			}
		}

		void OnClearButtonItemActivate(object sender, EventArgs e)
		{
			Clear();
		}

		/// <summary>
		/// The first selected breakpoint decides the direction for all of them: if it is enabled,
		/// every selected breakpoint is disabled. For example, with an enabled one first and a
		/// disabled one second, both end up disabled.
		/// </summary>
		void OnEnableDisableButtonItemActivate(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate();
				IBP[] bps = SelectedBreakpoints;
				Debug.Assert(bps.Length > 0);
				bool doEnable = !bps[0].IsEnabled;
				foreach (IBP bp in bps)
				{
					if (doEnable)
					{
						Common.BPManager.EnableBreakpoint(bp);
					}
					else
					{
						Common.BPManager.DisableBreakpoint(bp);
					}
				}
			}			
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// The enabled state is read before the dialog opens. On OK the old breakpoint is cleared
		/// and the edited one is set in its place, then enabled or disabled explicitly to match the
		/// old state.
		/// </summary>
		void OnPropertiesButtonItemActivate(object sender, EventArgs e)
		{
			IBP[] bps = SelectedBreakpoints;
			Debug.Assert(bps.Length == 1);

			bool isEnabled = bps[0].IsEnabled;
			BreakpointDialog dlg = new BreakpointDialog();
			dlg.Initialize(SelectedApplication, bps[0], true);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					_treeTableView.BeginUpdate();
					Common.BPManager.ClearBreakpoint(bps[0]);
					Common.BPManager.SetBreakpoint(dlg.Breakpoint);
					if (isEnabled)
					{
						Common.BPManager.EnableBreakpoint(dlg.Breakpoint);
					}
					else
					{
						Common.BPManager.DisableBreakpoint(dlg.Breakpoint);
					}
					SelectBreakpoint(dlg.Breakpoint);
				}
				catch(Exception ex)
				{
					SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
				}
				finally
				{
					_treeTableView.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Opens the object that holds the breakpoint in its default editor and places the caret at
		/// the breakpoint position with a selection length of zero.
		/// </summary>
		void OnGotoSourcePositionButtonItemActivate(object sender, EventArgs e)
		{
			// process errors silently
			try
			{
				IBP[] bps = SelectedBreakpoints;
				Debug.Assert(bps.Length == 1);
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(bps[0].ProjectHandle, bps[0].ObjectGuid);
				Debug.Assert(stub != null);
				Guid viewGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(stub.ObjectType, stub.EmbeddedObjectTypes);
				IEditorView view = SystemInstances.Engine.Frame.OpenEditorView(stub, viewGuid, null);
				if (view != null)
				{
					view.Select(bps[0].Position, 0);
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Asks the manager for every breakpoint of the selected application by its GUID instead of
		/// reading the tree; nothing happens when no application is selected.
		/// </summary>
		void OnClearAllButtonItemActivate(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate();
				ObjectId oid = SelectedApplication;
				if(oid != null)
				{
					IBP[] bps = Common.BPManager.GetBreakpoints(oid.ObjectGuid);
					Debug.Assert(bps != null);
					foreach(IBP bp in bps)
					{
						Common.BPManager.ClearBreakpoint(bp);
					}
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Same lookup as Clear All, but each breakpoint of the selected application is enabled; an
		/// exception stops the loop and is shown to the user.
		/// </summary>
		void OnEnableAllButtonItemActivate(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate();
				ObjectId oid = SelectedApplication;
				if(oid != null)
				{
					IBP[] bps = Common.BPManager.GetBreakpoints(oid.ObjectGuid);
					Debug.Assert(bps != null);
					foreach(IBP bp in bps)
					{
						Common.BPManager.EnableBreakpoint(bp); 
					}
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Same lookup as Clear All, but each breakpoint of the selected application is disabled;
		/// the tree update is ended in every case.
		/// </summary>
		void OnDisableAllButtonItemActivate(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate();
				ObjectId oid = SelectedApplication;
				if(oid != null)
				{
					IBP[] bps = Common.BPManager.GetBreakpoints(oid.ObjectGuid);
					Debug.Assert(bps != null);
					foreach(IBP bp in bps)
					{
						Common.BPManager.DisableBreakpoint(bp);
					}
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Prompt(ex.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		#endregion Event Handlers
	}
}
