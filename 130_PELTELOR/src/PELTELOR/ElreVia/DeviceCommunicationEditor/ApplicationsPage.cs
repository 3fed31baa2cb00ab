/*
 * Editor page that lists the applications on the edited device and offers buttons to refresh the
 * list, remove the selected or all applications, and show details or content for one application.
 * Each reset or refresh installs a new ApplicationsModel in the tree view, and the Model accessor
 * casts back to it. The remove buttons prompt and then run standard commands through the command
 * manager, while RemoveApplications and RemoveAllApplications pass the selected or all listed
 * names to the model. After every action UpdateControlStates recomputes the buttons from the
 * current rows and the target's runtime version and widens the single column to fit the text.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/Applications.htm")]
	public class ApplicationsPage : UserControl, IEditorPage, IEditorPageAppearance2
	{
		/// <summary>
		/// Set by Initialize; the other methods read it without a null check, so Initialize must
		/// run before the page is used.
		/// </summary>
		private DeviceCommunicationEditor _comEditor;
		private Label _label;
		private TreeTableView _applicationsListView;
		private Button _removeButton;
		private Button _removeAllButton;
		private Button _refreshListButton;
		private Button _detailsButton;
		private Button _contentButton;

		/// <summary>
		/// Command identifiers passed to ExecuteStandardCommand by the remove-all and remove
		/// buttons.
		/// </summary>
		private static readonly Guid GUID_REMOVEAPPLICATIONS_CMD = new Guid("{F6818F3A-4BB9-43E5-98B9-F122EE191717}");
		private static readonly Guid GUID_REMOVEAPPLICATION_CMD = new Guid("{03178CC9-C563-4066-9D26-3F374ADBBAE4}");

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		#region Construction

		public ApplicationsPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		/// <summary>
		/// Subscribes to path changes on the classic communication page so that a new path resets
		/// the list to the hint row.
		/// </summary>
		public void Initialize(DeviceCommunicationEditor comEditor)
		{
			_comEditor = comEditor;

			if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.ActivePathChanged += new ActivePathChangedEventHandler(OnActivePathChanged);
			}
		}

		/// <summary>
		/// A new delegate for the same instance and method removes the handler that Initialize
		/// added.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.ActivePathChanged -= new ActivePathChangedEventHandler(OnActivePathChanged);
			}

			base.OnHandleDestroyed(e);
		}


		void OnActivePathChanged(object sender, EventArgs e)
		{
			Reset();
		}


		public void Reset()
		{
			// Replacing the model drops all rows and the selection, so the state update below sees
			// no selection.
			this._applicationsListView.Model = new ApplicationsModel();
			Model.Reset();

			UpdateControlStates(false);
		}


		/// <summary>
		/// Buttons are disabled during the read and the finally block restores them and the cursor
		/// even if Refresh throws.
		/// </summary>
		protected void RefreshList()
		{
			try
			{
				this.UpdateControlStates(true);
				this.Cursor = Cursors.WaitCursor;

                // The model is replaced before the device object is fetched; Model below returns
                // this new instance.
                this._applicationsListView.Model = new ApplicationsModel();

				IDeviceObject devObj = this._comEditor.GetDeviceObject(false);
				Debug.Assert(devObj != null);

				Model.Refresh(devObj);
			}
			finally
			{
				UpdateControlStates(false);
				this.Cursor = Cursors.Default;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Loading shows only the hint row; the device is read when the refresh button is used.
			Reset();
		}

		#endregion

		#region Accessors

		/// <summary>
		/// The cast depends on the view's model having been set by Reset or RefreshList; the
		/// designer leaves it null.
		/// </summary>
		private ApplicationsModel Model
		{
			get
			{
				return (ApplicationsModel)this._applicationsListView.Model;
			}
		}

		/// <summary>
		/// Collects the names of selected application rows; exception and message rows are skipped,
		/// so the array can be empty while rows are selected.
		/// </summary>
		private string[] SelectedApplications
		{
			get
			{
				ArrayList selectedApplications = new ArrayList();

				foreach (TreeTableViewNode node in this._applicationsListView.SelectedNodes)
				{
					ApplicationNode applicationModelNode = this._applicationsListView.GetModelNode(node) as ApplicationNode;

					if (applicationModelNode != null)
					{
						selectedApplications.Add(applicationModelNode.GetValue(0).ToString());
					}
				}

				string[] result = new string[selectedApplications.Count];
				selectedApplications.CopyTo(result);
				return result;
			}
		}
		/// <summary>
		/// Same as SelectedApplications but over every row in the view's Nodes collection; used for
		/// remove-all.
		/// </summary>
		private string[] ExistingApplications
		{
			get
			{
				ArrayList existingApplications = new ArrayList();

				foreach (TreeTableViewNode node in this._applicationsListView.Nodes)
				{
					ApplicationNode applicationModelNode = this._applicationsListView.GetModelNode(node) as ApplicationNode;

					if (applicationModelNode != null)
					{
						existingApplications.Add(applicationModelNode.GetValue(0).ToString());
					}
				}

				string[] result = new string[existingApplications.Count];
				existingApplications.CopyTo(result);
				return result;
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// With bDisableAll true every button is disabled and nothing else happens; otherwise the
		/// buttons follow the selection, the content button depends on the runtime version, and the
		/// column is resized.
		/// </summary>
		private void UpdateControlStates(bool bDisableAll)
		{
			if (bDisableAll)
			{
				_refreshListButton.Enabled = false;

				_removeButton.Enabled = false;
				_removeAllButton.Enabled = false;
				_detailsButton.Enabled = false;
				_contentButton.Enabled = false;

				return;
			}

			_refreshListButton.Enabled = true;

			// Remove needs at least one selected application; details and content need exactly
			// one.
			_removeButton.Enabled = SelectedApplications.Length > 0;
			_removeAllButton.Enabled = ExistingApplications.Length > 0;
			_detailsButton.Enabled = SelectedApplications.Length == 1;
			_contentButton.Visible = false;

			// Each early return below leaves the content button hidden and skips the column
			// sizing.
			IDeviceObject devObj = this._comEditor.GetDeviceObject(false);
            if (devObj == null)
                return;
            // get target settings
            ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devObj.DeviceIdentification);
            if (targetSettings == null)
                return;
            // read target version
            string sRuntimeVersion = targetSettings.GetStringValue("runtime_identification\\version", string.Empty);
            if (sRuntimeVersion == string.Empty)
                return;
            try
            {
                Version runtimeVersion = new System.Version(sRuntimeVersion);
                Version minVersion = new System.Version("3.5.0.0");

                if (runtimeVersion >= minVersion)
                {
                    _contentButton.Visible = true;
                    _contentButton.Enabled = SelectedApplications.Length == 1;
                }
            }
            catch
            {
            }

            if ((_applicationsListView != null) &&
                (_applicationsListView.Columns.Count == 1))
            {
                try
                {
                    using (Graphics g = _applicationsListView.CreateGraphics())
                    {
                        // Starts at 100 pixels, and each visible row's text width plus 6 pixels
                        // can widen it; a 140-pixel name gives 146.
                        int maxWidth = 100;
                        for (int nRow = 0; nRow < _applicationsListView.VisibleRowCount; nRow++)
                        {
                            TreeTableViewNode row = _applicationsListView.GetNodeAtRow(nRow);

                            int nTextWidth = g.MeasureString(row.CellValues[0].ToString(), _applicationsListView.Font).ToSize().Width + 6;
                            if (nTextWidth > maxWidth)
                                maxWidth = nTextWidth; 
                        }
                        _applicationsListView.Columns[0].Width = maxWidth;
                    }
                }
                catch
                {
                    // If measuring fails for any reason, the column falls back to 1000 pixels.
                    _applicationsListView.Columns[0].Width = 1000;
                }
            }
        }

		#endregion

		#region Windows.Forms Designer Generated Code

		/// <summary>
		/// This method is required for Windows.Forms Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ApplicationsPage));
			this._label = new Label();
			this._applicationsListView = new TreeTableView();
			this._removeButton = new System.Windows.Forms.Button();
			this._removeAllButton = new System.Windows.Forms.Button();
			this._refreshListButton = new System.Windows.Forms.Button();
			this._detailsButton = new System.Windows.Forms.Button();
			this._contentButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _label
			// 
			resources.ApplyResources(this._label, "_label");
			this._label.Name = "_label";
			// 
			// _applicationsListView
			// 
			resources.ApplyResources(this._applicationsListView, "_applicationsListView");
			this._applicationsListView.BackColor = SystemColors.Window;
			this._applicationsListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._applicationsListView.DoNotShrinkColumnsAutomatically = false;
			this._applicationsListView.GridLines = false;
			this._applicationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._applicationsListView.HideSelection = false;
			this._applicationsListView.ImmediateEdit = false;
			this._applicationsListView.Indent = 20;
			this._applicationsListView.KeepColumnWidthsAdjusted = true;
			this._applicationsListView.Model = null;
			this._applicationsListView.MultiSelect = true;
			this._applicationsListView.Name = "_applicationsListView";
			this._applicationsListView.OpenEditOnDblClk = false;
			this._applicationsListView.ReadOnly = false;
			this._applicationsListView.Scrollable = true;
			this._applicationsListView.ShowLines = false;
			this._applicationsListView.ShowPlusMinus = false;
			this._applicationsListView.ShowRootLines = false;
			this._applicationsListView.SelectionChanged += new EventHandler(this.OnApplicationsListViewSelectionChanged);
			// 
			// _removeButton
			// 
			resources.ApplyResources(this._removeButton, "_removeButton");
			this._removeButton.Name = "_removeButton";
			this._removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
			// 
			// _removeAllButton
			// 
			resources.ApplyResources(this._removeAllButton, "_removeAllButton");
			this._removeAllButton.Name = "_removeAllButton";
			this._removeAllButton.Click += new System.EventHandler(this.OnRemoveAllButtonClick);
			// 
			// _refreshListButton
			// 
			resources.ApplyResources(this._refreshListButton, "_refreshListButton");
			this._refreshListButton.Name = "_refreshListButton";
			this._refreshListButton.Click += new System.EventHandler(this.OnRefreshListButtonClick);
			// 
			// _detailsButton
			// 
			resources.ApplyResources(this._detailsButton, "_detailsButton");
			this._detailsButton.Name = "_detailsButton";
			this._detailsButton.Click += new System.EventHandler(this._detailsButton_Click);
			// 
			// _contentButton
			// 
			resources.ApplyResources(this._contentButton, "_contentButton");
			this._contentButton.Name = "_contentButton";
			this._contentButton.Click += new System.EventHandler(this._contentButton_Click);
			// 
			// ApplicationsPage
			// 
			this.Controls.Add(this._contentButton);
			this.Controls.Add(this._detailsButton);
			this.Controls.Add(this._refreshListButton);
			this.Controls.Add(this._removeAllButton);
			this.Controls.Add(this._removeButton);
			this.Controls.Add(this._applicationsListView);
			this.Controls.Add(this._label);
			this.Name = "ApplicationsPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region Event Handling

		/// <summary>
		/// A selection change re-evaluates which buttons apply.
		/// </summary>
		void OnApplicationsListViewSelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates(false);
		}

		private void OnRefreshListButtonClick(object sender, EventArgs e)
		{
			RefreshList();
		}

		/// <summary>
		/// Passes the selected application names to the model, which refreshes the list afterwards.
		/// </summary>
		public void RemoveApplications()
		{
			IDeviceObject devObj = this._comEditor.GetDeviceObject(false);
			Model.RemoveApplications(devObj, SelectedApplications);
		}

        /// <summary>
        /// Passes every listed application name, not only the selected ones.
        /// </summary>
        public void RemoveAllApplications()
        {
            IDeviceObject devObj = this._comEditor.GetDeviceObject(false);
            Model.RemoveApplications(devObj, ExistingApplications);            
        }

		private void OnRemoveButtonClick(object sender, EventArgs e)
		{
            // No is the default answer, and any answer other than Yes cancels.
            PromptResult pr = SystemInstances.Engine.MessageService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptRemoveApplication"), PromptChoice.YesNo, PromptResult.No);
			if (pr != PromptResult.Yes)
				return;
			try
			{
				// Buttons stay disabled and the wait cursor is shown while the standard remove
				// command runs.
				this.UpdateControlStates(true);
				this.Cursor = Cursors.WaitCursor;


				((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(GUID_REMOVEAPPLICATION_CMD, false);


			}
			finally
			{
				this.Cursor = Cursors.Default;
				UpdateControlStates(false);
			}
		}

		private void OnRemoveAllButtonClick(object sender, EventArgs e)
		{
			// Same prompt-then-command sequence as the remove button, using the remove-all command
			// identifier.
			PromptResult pr = SystemInstances.Engine.MessageService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptRemoveAllApplications"), PromptChoice.YesNo, PromptResult.No);
			if (pr != PromptResult.Yes)
				return;
			try
			{
				this.UpdateControlStates(true);
				this.Cursor = Cursors.WaitCursor;

				((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(GUID_REMOVEAPPLICATIONS_CMD, false);

			}
			finally
			{
				this.Cursor = Cursors.Default;
				UpdateControlStates(false);
			}
		}

		#endregion

		#region IEditorPage Members

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}

		public string PageName
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationsPageName");
			}
		}

		public string PageIdentifier
		{
			get
			{
				return "ApplicationsPage";
			}
		}

		#endregion
        
        #region IEditorPageAppearance2 Members

        public bool HasOnlineMode
        {
            get
            {
                return true;
            }
        }
        #endregion

		/// <summary>
		/// Every failure, including an exception, shows the same error message; the buttons are
		/// disabled for the duration and re-enabled in finally, also after the early returns.
		/// </summary>
		private void _detailsButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				UpdateControlStates(true);

				if (SelectedApplications.Length != 1)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				string stApp = SelectedApplications[0];

				// The device-side name is matched to a project application by its name only.
				Guid guUnderlyingApp = FindAppByName(stApp);

				if (guUnderlyingApp == Guid.Empty)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				IOnlineApplication10 online = SystemInstances.OnlineMgr.GetApplication(guUnderlyingApp) as IOnlineApplication10;

				if (online == null)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				IOnlineApplicationInfo info = online.ReadApplicationInfo();
				if (info == null)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				// If the application supports IOnlineApplication14, its content is read as well,
				// and the result is not used here.
				IOnlineApplication14 online14 = online as IOnlineApplication14;
				if (online14 != null)
				{
					online14.ReadApplicationContent();
				}

				using (ApplicationDetailsDialog detailsDialog = new ApplicationDetailsDialog())
				{
					// The modification time is shown as the long date followed by the short time.
					detailsDialog.Initialize(info.ProjectName, info.LastModification.ToLongDateString() + " " + info.LastModification.ToShortTimeString(),
						 info.Profile, info.Author, info.Version, info.Description);
					detailsDialog.ShowDialog(this);
				}
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
			}
			finally
			{
				UpdateControlStates(false);
			}
		}
		/// <summary>
		/// Starts from the object open in the device editor and returns Guid.Empty when there is no
		/// editor frame or editor.
		/// </summary>
		private Guid FindAppByName(string stName)
		{
			if (_comEditor.DeviceEditorFrame != null && _comEditor.DeviceEditorFrame.Editor != null)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_comEditor.DeviceEditorFrame.Editor.ProjectHandle, _comEditor.DeviceEditorFrame.Editor.ObjectGuid);

				Debug.Assert(mos != null);

				return FindAppByName(mos, stName);
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Depth-first search: a sub-object's descendants are searched before its later siblings,
		/// and the first application object whose name matches exactly is returned.
		/// </summary>
		private Guid FindAppByName(IMetaObjectStub mosParent, string stName)
		{
			foreach (Guid guSub in mosParent.SubObjectGuids)
			{
				IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(mosParent.ProjectHandle, guSub);

				Debug.Assert(mosSub != null);

				if (typeof(IApplicationObject).IsAssignableFrom(mosSub.ObjectType) && mosSub.Name == stName)
				{
					return guSub;
				}

				Guid guTemp = FindAppByName(mosSub, stName);
				if (guTemp != Guid.Empty)
				{
					return guTemp;
				}

			}
			return Guid.Empty;
		}

		/// <summary>
		/// Shows the content read from the device for one application, together with the project's
		/// compiled content as a reference, which may be null.
		/// </summary>
		private void _contentButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				UpdateControlStates(true);

				if (SelectedApplications.Length != 1)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				string stApp = SelectedApplications[0];

				Guid guUnderlyingApp = FindAppByName(stApp);

				if (guUnderlyingApp == Guid.Empty)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				IOnlineApplication14 online = SystemInstances.OnlineMgr.GetApplication(guUnderlyingApp) as IOnlineApplication14;

				if (online == null)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				IApplicationContent content = online.ReadApplicationContent();
				if (content == null)
				{
					SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
					return;
				}

				// also get the reference content:
				// remember that there can be multiple instances of the same device
				// so a guid can point to multiple applications
				ICompileContext9 compileContext = null;
				IApplicationContent referenceContent = null;

				// First asks the application's compile context for content and falls back to a
				// reference context if that yields none; without ILanguageModelManager2 the
				// reference stays null.
				if (SystemInstances.LanguageModelMgr is ILanguageModelManager2)
				{
					compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(guUnderlyingApp) as ICompileContext9;
					if (compileContext != null)
					{
						referenceContent = compileContext.GetApplicationContent();
					}
					if (referenceContent == null)
					{
						compileContext = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(guUnderlyingApp) as ICompileContext9;
						if (compileContext != null)
						{
							referenceContent = compileContext.GetApplicationContent();
						}
					}
				}
				
				using (ApplicationContentDialog contentDialog = new ApplicationContentDialog())
				{
					// The dialog receives the device content and a reference that may be null.
					contentDialog.Initialize(stApp, content, referenceContent);
					contentDialog.ShowDialog(this);
				}
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error(Strings.CannotReadApplicationInfoFromPLC);
			}
			finally
			{
				UpdateControlStates(false);
			}
		}
	}
}
