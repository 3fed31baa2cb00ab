/*
 * Shows a dialog where the user picks which project objects to export and which profile to use for
 * the XML export. On load it creates up to three navigator controls through the component manager.
 * The third navigator is optional, and its tab is removed if it cannot be created. Each navigator
 * is placed on its tab, gets a display filter that hides transient objects, and has every node
 * checked or selected. The profile combo box is filled with the active profile, the primary
 * project's profile and those other profiles that pass a storage-version check. The OK handler
 * copies the checked or selected nodes, the per-subtree flag and the chosen profile into fields
 * that the public properties read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Dialog to select the objects and the profile for the XML export.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/Export_as_XML....htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/Export_as_XML.htm")]
	public class ExportDialog : Form
	{
		/// <summary>
		/// Passed to ComponentManager.CreateInstance in OnLoad to get the factory for the navigator
		/// shown on the second tab.
		/// </summary>
		private static readonly Guid GUID_POUSNAVIGATORFACTORY = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}"); //interface IPOUsNavigatorControlFactory{} CoClass POUsNavigatorControlFactory{}
		/// <summary>
		/// Passed to ComponentManager.CreateInstance in OnLoad to get the factory for the navigator
		/// shown on the first tab.
		/// </summary>
		private static readonly Guid GUID_DEVICENAVIGATORFACTORY = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}"); //interface IDeviceNavigatorControlFactory2{} CoClass DeviceNavigatorControlFactory{}
		/// <summary>
		/// Creating this factory may fail; OnLoad then removes the module tab and leaves
		/// _moduleNavigator null.
		/// </summary>
		private static readonly Guid GUID_MODULENAVIGATORFACTORY = new Guid("{7CB2B41F-DF57-437C-BFEC-753F2B500FB9}"); //interface IModuleNavigatorControlFactory{} CoClass ModuleNavigatorControlFactory{}
		private static readonly Guid GUID_APPLICATIONCOMPOSERPLUGIN = new Guid("{EFCD1ED8-8EB7-4d92-851D-45FE1A455B79}"); //interface IApplicationComposerPlugin
		/// <summary>
		/// Key passed to Profile.GetVersionConstraint in SupportsNewStorageFormat to find the
		/// version constraint that decides whether a profile is offered.
		/// </summary>
		private static readonly Guid GUID_OBJECTMANAGERPLUGIN = new Guid("{56184F7C-712C-49ca-B23C-CB85F35E8C54}");
		/// Version which has been the first one with a new storage format for application bundles
		private static readonly Version V3_3_0_0 = new Version("3.3.0.0");

		/// <summary>
		/// Null until the OK button is clicked; then it holds the nodes gathered from all
		/// navigators.
		/// </summary>
		private ICollection<ISVNode> _selectedSVNodes;
		private bool _bOneFilePerSubtree;
		/// <summary>
		/// Only assigned by the OK handler, so Profile and ProfileName may only be read after OK
		/// has been clicked.
		/// </summary>
		private ProfileData _profileData;
		private INavigatorControl _pousNavigator;
		private INavigatorControl _deviceNavigator;
		/// <summary>
		/// Null when its factory could not be created; every use of it checks for null first.
		/// </summary>
		private INavigatorControl _moduleNavigator;
		private System.Windows.Forms.Label _label;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.GroupBox _divider;
		private System.Windows.Forms.CheckBox _oneFilePerSubtreeCheckBox;
		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _pousTabPage;
		private System.Windows.Forms.TabPage _deviceTabPage;
		private System.Windows.Forms.ComboBox _profileComboBox;
		private System.Windows.Forms.TabPage _moduleTabPage;
		/// <summary>
		/// Hidden together with the profile combo box when the OEM setting HideExportStorageVersion
		/// is true.
		/// </summary>
		private System.Windows.Forms.Label _storageVersionLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components=null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportDialog"/> class.
		/// </summary>
		public ExportDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Returns the selected nodes.
		/// </summary>
		public ICollection<ISVNode> SelectedSVNodes { get { return _selectedSVNodes; } }
		/// <summary>
		/// Returns, whether the export dialog had been set to create 
		/// one file per subtree or one file for the whole project.
		/// </summary>
		public bool OneFilePerSubtree { get { return _bOneFilePerSubtree; } }

		/// <summary>
		/// Returns the profile to be used for serialization
		/// </summary>
		public Profile Profile { get { return _profileData.Profile; } }
		/// <summary>
		/// The name of the profile to be used for serialization.
		/// </summary>
		public string ProfileName { get { return _profileData.ProfileName; } }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// components may stay null, because InitializeComponent never assigns it.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the navigator trees and the profile list when the form loads rather than in the
		/// constructor.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);
			try
			{
				// A wait cursor is shown while the navigators and profiles load; the finally block
				// restores it.
				Cursor = Cursors.WaitCursor;

				IViewFactory pousFactory = (IViewFactory)ComponentManager.Singleton.CreateInstance(GUID_POUSNAVIGATORFACTORY);
				IViewFactory deviceFactory = (IViewFactory)ComponentManager.Singleton.CreateInstance(GUID_DEVICENAVIGATORFACTORY);
				// The module navigator is optional: any exception while creating its factory
				// removes the module tab, and moduleFactory stays null.
				IViewFactory moduleFactory = null;
                try
                {
                    moduleFactory = (IViewFactory)ComponentManager.Singleton.CreateInstance(GUID_MODULENAVIGATORFACTORY);
                }
                catch
                {
                    _tabControl.TabPages.Remove(_moduleTabPage);
                }
				// These asserts only act in debug builds; a null factory in a release build fails
				// at the Create call below.
				Debug.Assert(pousFactory != null);
				Debug.Assert(deviceFactory != null);
				_pousNavigator = (INavigatorControl)pousFactory.Create().Control;
				_deviceNavigator = (INavigatorControl)deviceFactory.Create();
                _moduleNavigator = moduleFactory == null ? null : (INavigatorControl)moduleFactory.Create();
				Debug.Assert(_pousNavigator != null);
				Debug.Assert(_deviceNavigator != null);
				
                // All navigators are set up the same way: read-only, with multiple selection and
                // tools shown.
                _pousNavigator.ShowTools = true;
                _pousNavigator.ReadOnly = true;
                _pousNavigator.EnablePerformAction = false;
                _pousNavigator.MultiSelect = true;
                _pousNavigator.PersistenceGuid = Guid.Empty;
                // Only navigators implementing INavigatorControl6 expose UpdateGlobalSelection;
                // other navigators keep their own setting.
                if (_pousNavigator is INavigatorControl6)
                    ((INavigatorControl6)_pousNavigator).UpdateGlobalSelection = false;
                
                _deviceNavigator.ShowTools = true;
                _deviceNavigator.ReadOnly = true;
                _deviceNavigator.EnablePerformAction = false;
                _deviceNavigator.MultiSelect = true;
                _deviceNavigator.PersistenceGuid = Guid.Empty;
                if (_deviceNavigator is INavigatorControl6)
                    ((INavigatorControl6)_deviceNavigator).UpdateGlobalSelection = false;
                
                if (_moduleNavigator != null)
                {
                    _moduleNavigator.ShowTools = true;
                    _moduleNavigator.ReadOnly = true;
                    _moduleNavigator.EnablePerformAction = false;
                    _moduleNavigator.MultiSelect = true;
                    _moduleNavigator.PersistenceGuid = Guid.Empty;
                    if (_moduleNavigator is INavigatorControl6)
                        ((INavigatorControl6)_moduleNavigator).UpdateGlobalSelection = false;
                }

                // Checkboxes are only available through INavigatorControl2; navigators without it
                // fall back to selection, both in the change handlers and in the OK handler.
                if (_pousNavigator is INavigatorControl2)
				    ((INavigatorControl2)_pousNavigator).CheckableNodes = true;
                if (_deviceNavigator is INavigatorControl2)
    				((INavigatorControl2)_deviceNavigator).CheckableNodes = true;
                if (_moduleNavigator is INavigatorControl2)
    				((INavigatorControl2)_moduleNavigator).CheckableNodes = true;

				// Install display filter, inheriting from the current display filter.
				OldCallbackData oldCallbackPous = new OldCallbackData();
				// The navigator's current filter and its data are saved before SetContent replaces
				// them, so that MyCallback can still ask the previous filter first.
				oldCallbackPous.Callback = _pousNavigator.Callback;
				oldCallbackPous.CallbackData = _pousNavigator.CallbackData;
				_pousNavigator.SetContent(
					_pousNavigator.ProjectHandle,
					_pousNavigator.StructuredViewGuid,
					new NavigatorControlFilterCallback(MyCallback),
					oldCallbackPous);

				OldCallbackData oldCallbackDevice = new OldCallbackData();
				oldCallbackDevice.Callback = _deviceNavigator.Callback;
				oldCallbackDevice.CallbackData = _deviceNavigator.CallbackData;
				_deviceNavigator.SetContent(
					_deviceNavigator.ProjectHandle,
					_deviceNavigator.StructuredViewGuid,
					new NavigatorControlFilterCallback(MyCallback),
					oldCallbackDevice);

                if (_moduleNavigator != null)
                {
                    OldCallbackData oldCallbackModule = new OldCallbackData();
                    oldCallbackModule.Callback = _moduleNavigator.Callback;
                    oldCallbackModule.CallbackData = _moduleNavigator.CallbackData;
                    _moduleNavigator.SetContent(
                        _moduleNavigator.ProjectHandle,
                        _moduleNavigator.StructuredViewGuid,
                        new NavigatorControlFilterCallback(MyCallback),
                        oldCallbackModule);
                }

				// Fill navigator with tree.
				_pousNavigator.Refill();
				// Filling the tab page lets the navigator resize with the dialog.
				_pousNavigator.Control.Dock = DockStyle.Fill;
				_pousTabPage.Controls.Add(_pousNavigator.Control);

				// Select all nodes (= Expand all objects)
				_pousNavigator.SelectedSVNodes = _pousNavigator.AllSVNodes;

				// Set navigator as the active control, so key shortcuts work after
				// reopening the dialog.
				_pousNavigator.Focus();
				
				
                // Fill navigator with tree.
                _deviceNavigator.Refill();
				// Same steps as for the first navigator: fill the tree, dock it, select all nodes
				// and focus it.
				_deviceNavigator.Control.Dock = DockStyle.Fill;
				_deviceTabPage.Controls.Add(_deviceNavigator.Control);

				// Select all nodes (= Expand all objects)
				_deviceNavigator.SelectedSVNodes = _deviceNavigator.AllSVNodes;

				// Set navigator as the active control, so key shortcuts work after
				// reopening the dialog.
				_deviceNavigator.Focus();

                if (_moduleNavigator != null)
                {
                    _moduleNavigator.Refill();
                    // Same steps as above, but only when the module tab was kept.
                    _moduleNavigator.Control.Dock = DockStyle.Fill;
                    _moduleTabPage.Controls.Add(_moduleNavigator.Control);

                    _moduleNavigator.SelectedSVNodes = _moduleNavigator.AllSVNodes;
                    _moduleNavigator.Focus();
                }

				// Set check state of all nodes, so the nodes are exported by the
				// serializer.
                if (_pousNavigator is INavigatorControl2)
                {
                    ((INavigatorControl2)_pousNavigator).CheckedSVNodes = _pousNavigator.AllSVNodes;
                    ((INavigatorControl2)_pousNavigator).CheckChanged += new EventHandler(OnNavigatorCheckChanged);
                }
                else
                    _pousNavigator.SelectionChanged += new EventHandler(OnNavigatorSelectionChanged);

                // Starting with every node checked means the OK button is enabled at first; the
                // handler then keeps it in step with later checkbox changes.
                if (_deviceNavigator is INavigatorControl2)
                {
				    ((INavigatorControl2)_deviceNavigator).CheckedSVNodes = _deviceNavigator.AllSVNodes;
    				((INavigatorControl2)_deviceNavigator).CheckChanged += new EventHandler(OnNavigatorCheckChanged);
                }
                else
                    _deviceNavigator.SelectionChanged += new EventHandler(OnNavigatorSelectionChanged);
                
                // The else-if guard covers the case where the module navigator was never created,
                // since a null value fails the is test.
                if (_moduleNavigator is INavigatorControl2)
                {
                    ((INavigatorControl2)_moduleNavigator).CheckedSVNodes = _moduleNavigator.AllSVNodes;
                    ((INavigatorControl2)_moduleNavigator).CheckChanged += new EventHandler(OnNavigatorCheckChanged);
                }
                else if (_moduleNavigator != null)
                    _moduleNavigator.SelectionChanged += new EventHandler(OnNavigatorSelectionChanged);

                // The active profile from the component manager is always the first entry.
                ProfileData activeProfile = new ProfileData(ComponentManager.Singleton.ActiveProfile, ComponentManager.Singleton.ActiveProfileName);
                _profileComboBox.Items.Add(activeProfile);

                // When a primary project exists and the object manager supports IObjectManager7,
                // the project's profile becomes the preselected entry instead of the active one.
                // It is added only if no entry with the same name exists, because ProfileData
                // compares by name.
                if (SystemInstances.ObjectMgr is IObjectManager7 && SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    Profile projectProfile;
                    string stProfileName;
                    ((IObjectManager7) SystemInstances.ObjectMgr).GetProfile(SystemInstances.Engine.Projects.PrimaryProject.Handle, out projectProfile, out stProfileName);
                    activeProfile = new ProfileData(projectProfile, stProfileName);
                    if (!_profileComboBox.Items.Contains(activeProfile))
                        _profileComboBox.Items.Add(activeProfile);
                }

                // Regular profiles are added if their name is not already listed and
                // ConsiderCompatibilityProfile accepts them.
                foreach (string stProfileName in ComponentManager.Singleton.ProfileList.GetProfiles())
                {
                    ProfileData data = new ProfileData(ComponentManager.Singleton.ProfileList.GetProfile(stProfileName), stProfileName);
                    if (!_profileComboBox.Items.Contains(data) && ConsiderCompatibilityProfile(stProfileName, false))
                        _profileComboBox.Items.Add(data);
                }

                // Informational profiles go through the same name check and filter, but are looked
                // up in the informational list.
                foreach (string stProfileName in ComponentManager.Singleton.InformationalProfileList.GetProfiles())
                {
                    ProfileData data = new ProfileData(ComponentManager.Singleton.InformationalProfileList.GetProfile(stProfileName), stProfileName);
                    if (!_profileComboBox.Items.Contains(data) && ConsiderCompatibilityProfile(stProfileName, true))
                        _profileComboBox.Items.Add(data);
                }
                // The combo box finds this entry by name through ProfileData.Equals, so the
                // matching list entry is selected even if this is a different instance.
                _profileComboBox.SelectedItem = activeProfile;

                // The OEM customization can hide the profile selection. The combo box still holds
                // a selected item, which the OK handler reads.
                if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("OnlineCommands", "HideExportStorageVersion") && ((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue("OnlineCommands", "HideExportStorageVersion"))
                {
                    _profileComboBox.Visible = false;
                    _storageVersionLabel.Visible = false;
                }
            }
			finally
			{
				// Runs even if a factory or navigator call throws. The exception is not caught, so
				// it still propagates out of OnLoad.
				Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Returns false for the active profile name, because that profile is already the first
        /// entry. Returns false if looking up the profile throws. Otherwise the result comes from
        /// SupportsNewStorageFormat.
        /// </summary>
        static bool ConsiderCompatibilityProfile(string stProfileName, bool bInformationalProfile)
        {
            if (stProfileName == ComponentManager.Singleton.ActiveProfileName)
                return false;
            try
            {
                Profile profile = bInformationalProfile ? ComponentManager.Singleton.InformationalProfileList.GetProfile(stProfileName) : ComponentManager.Singleton.ProfileList.GetProfile(stProfileName);
                return SupportsNewStorageFormat(profile);
            }
            catch
            {
                return false;
            }
        }

        static bool SupportsNewStorageFormat(Profile profile)
        {
            VersionConstraint vcObjectManager = profile == null ? null : profile.GetVersionConstraint(GUID_OBJECTMANAGERPLUGIN);
            if (vcObjectManager == null)
                return false;

            ExactVersionConstraint evcObjectManager = vcObjectManager as ExactVersionConstraint;
            return evcObjectManager == null || (Version) evcObjectManager.Version >= V3_3_0_0;
        }

		/// <summary>
		/// Display filter callback.
		/// Never ask previous callback for transient objects.
		/// </summary>
		/// <param name="control">Calling navigator control.</param>
		/// <param name="mos">Stub of the object that should be displayed.</param>
		/// <param name="data">Data header containing callback and data forwarded to callback.</param>
		static bool MyCallback(
			INavigatorControl control,
			IMetaObjectStub mos,
			object data)
		{
			// data is the OldCallbackData that OnLoad passed to SetContent together with this
			// callback.
			OldCallbackData oldCallback = (OldCallbackData)data;
			
			// Ask old callback if the object should be displayed.
			if (!oldCallback.Callback(control, mos, oldCallback.CallbackData))
			{
				return false;
			}

			// After the previous filter accepts an object, it is still hidden if its type
			// implements ITransientObject.
			if (typeof(ITransientObject).IsAssignableFrom(mos.ObjectType))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDialog));
            this._storageVersionLabel = new System.Windows.Forms.Label();
            this._label = new System.Windows.Forms.Label();
            this._oneFilePerSubtreeCheckBox = new System.Windows.Forms.CheckBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._divider = new System.Windows.Forms.GroupBox();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._deviceTabPage = new System.Windows.Forms.TabPage();
            this._pousTabPage = new System.Windows.Forms.TabPage();
            this._moduleTabPage = new System.Windows.Forms.TabPage();
            this._profileComboBox = new System.Windows.Forms.ComboBox();
            this._tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // _storageVersionLabel
            // 
            resources.ApplyResources(this._storageVersionLabel, "_storageVersionLabel");
            this._storageVersionLabel.Name = "_storageVersionLabel";
            // 
            // _label
            // 
            resources.ApplyResources(this._label, "_label");
            this._label.Name = "_label";
            // 
            // _oneFilePerSubtreeCheckBox
            // 
            resources.ApplyResources(this._oneFilePerSubtreeCheckBox, "_oneFilePerSubtreeCheckBox");
            this._oneFilePerSubtreeCheckBox.Name = "_oneFilePerSubtreeCheckBox";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.Name = "_divider";
            this._divider.TabStop = false;
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Controls.Add(this._deviceTabPage);
            this._tabControl.Controls.Add(this._pousTabPage);
            this._tabControl.Controls.Add(this._moduleTabPage);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.SelectedIndexChanged += new System.EventHandler(this._tabControl_SelectedIndexChanged);
            // 
            // _deviceTabPage
            // 
            resources.ApplyResources(this._deviceTabPage, "_deviceTabPage");
            this._deviceTabPage.Name = "_deviceTabPage";
            this._deviceTabPage.UseVisualStyleBackColor = true;
            // 
            // _pousTabPage
            // 
            resources.ApplyResources(this._pousTabPage, "_pousTabPage");
            this._pousTabPage.Name = "_pousTabPage";
            this._pousTabPage.UseVisualStyleBackColor = true;
            // 
            // _moduleTabPage
            // 
            resources.ApplyResources(this._moduleTabPage, "_moduleTabPage");
            this._moduleTabPage.Name = "_moduleTabPage";
            this._moduleTabPage.UseVisualStyleBackColor = true;
            // 
            // _profileComboBox
            // 
            resources.ApplyResources(this._profileComboBox, "_profileComboBox");
            this._profileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._profileComboBox.FormattingEnabled = true;
            this._profileComboBox.Name = "_profileComboBox";
            // 
            // ExportDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._profileComboBox);
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this._label);
            this.Controls.Add(this._oneFilePerSubtreeCheckBox);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._storageVersionLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        /// <summary>
        /// Adds up the checked nodes of all navigators. The OK button is enabled only if the total
        /// is above zero, so 0 checked nodes on every tab disables it.
        /// </summary>
        private void OnNavigatorCheckChanged(object sender, EventArgs e)
        {
            int totalCheckedNodes = 0;
            totalCheckedNodes += ((INavigatorControl2)_pousNavigator).CheckedSVNodes.Length;
            totalCheckedNodes += ((INavigatorControl2)_deviceNavigator).CheckedSVNodes.Length;

            if (_moduleNavigator != null)
                totalCheckedNodes += ((INavigatorControl2)_moduleNavigator).CheckedSVNodes.Length;

            _okButton.Enabled = totalCheckedNodes > 0;
        }
        

        /// <summary>
        /// The selection-based version of the check above, used by navigators without checkboxes: 0
        /// selected nodes on every tab disables OK.
        /// </summary>
        private void OnNavigatorSelectionChanged(object sender, EventArgs e)
        {
            int totalSelectedNodes = 0;
            totalSelectedNodes += _pousNavigator.SelectedSVNodes.Length;
            totalSelectedNodes += _deviceNavigator.SelectedSVNodes.Length;

            if (_moduleNavigator != null)
                totalSelectedNodes += _moduleNavigator.SelectedSVNodes.Length;

            _okButton.Enabled = totalSelectedNodes > 0;
        }

        /// <summary>
        /// Runs before the dialog closes with DialogResult.OK, which the designer set on the
        /// button. It collects the chosen nodes from each navigator, using checked nodes where the
        /// navigator supports INavigatorControl2 and selected nodes otherwise.
        /// </summary>
        void _okButton_Click(object sender, EventArgs e)
        {
            LList<ISVNode> selectedSVNodes = new LList<ISVNode>();
            if (_pousNavigator is INavigatorControl2)
                selectedSVNodes.AddRange(((INavigatorControl2)_pousNavigator).CheckedSVNodes);
            else
                selectedSVNodes.AddRange(_pousNavigator.SelectedSVNodes);
            
            if (_deviceNavigator is INavigatorControl2)
                selectedSVNodes.AddRange(((INavigatorControl2)_deviceNavigator).CheckedSVNodes);
            else
                selectedSVNodes.AddRange(_deviceNavigator.SelectedSVNodes);
            
            if (_moduleNavigator is INavigatorControl2)
                selectedSVNodes.AddRange(((INavigatorControl2)_moduleNavigator).CheckedSVNodes);
            else if (_moduleNavigator != null)
                selectedSVNodes.AddRange(_moduleNavigator.SelectedSVNodes);
            
            // This replaces any earlier result, so only the last OK click counts.
            _selectedSVNodes = selectedSVNodes;

            _bOneFilePerSubtree = _oneFilePerSubtreeCheckBox.Checked;
            // The as cast leaves _profileData null if the combo box has no selected item.
            _profileData = _profileComboBox.SelectedItem as ProfileData;
        }

        /// <summary>
        /// Moves focus to the navigator on the chosen tab, so keyboard shortcuts act on the visible
        /// tree.
        /// </summary>
        void _tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch(_tabControl.SelectedIndex)
            {
                // The designer adds the tab pages in the order device, POUs, module, so index 0 is
                // the device tab.
                case 0:
                    _deviceNavigator.Focus();
                    break;
                case 1:
                    _pousNavigator.Focus();
                    break;
                // If the module tab was removed, only indexes 0 and 1 exist.
                case 2:
                    if (_moduleNavigator != null)
                        _moduleNavigator.Focus();
                    break;
            }
        }
	}
}
