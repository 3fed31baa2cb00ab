/*
 * Lets the user choose where a search runs and turns that choice into an ISearchFilter. The caller
 * sets Filter before showing the dialog. OnLoad fills the type list from the registered object
 * factories and the scheme list from the saved user-defined filters, then copies the filter into
 * the controls. Pressing OK rebuilds Filter from the controls. Two flags stop scheme selection and
 * manual edits from feeding back into each other: loading a saved scheme must not reset the scheme
 * box, and a selection made by the code must not reload a scheme.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.FindReplace
{  
    #region SearchFilterItem

    // A wrapper class for ISearchFilter to be used in the picklist
    internal class SearchFilterItem
    {
        #region Fields

        /// <summary>
        /// The wrapped filter. Its DisplayName supplies both the text shown in a list and the basis
        /// for equality.
        /// </summary>
        private ISearchFilter _filter;
        #endregion

        #region Constructors

        public SearchFilterItem(ISearchFilter filter)
        {
            _filter = filter;
        }

        #endregion

        #region Properties

        public ISearchFilter Filter
        {
            get
            {
                return _filter;
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return _filter.DisplayName;
        }

        /// <summary>
        /// Two items are equal when their filters' display names match, even if the filter objects
        /// are different instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null &&
                (obj is SearchFilterItem) &&
                ((SearchFilterItem) obj).Filter.DisplayName == _filter.DisplayName;
        }

        public override int GetHashCode()
        {
            // A null display name hashes to 0, which stays consistent with Equals, where two null
            // names compare equal.
            return _filter.DisplayName == null ? 0 : _filter.DisplayName.GetHashCode ();
        }

        #endregion
    }

    #endregion

    #region SearchDialog

    /// <summary>
    /// Represents the dialog that allows to specify the search filter.
    /// </summary>
    /// <remarks>
    /// Note: you must create a new instance of this class each time you execute the search dialog.
    /// </remarks>
    public class SearchDialog : Form
    {
        #region Fields

        /// <summary>
        /// Serves as input before Load and as output after OK. If the dialog is cancelled, it keeps
        /// the value the caller set.
        /// </summary>
        private ISearchFilter _filter;
        /// <summary>
        /// Set while the code itself changes the scheme selection. While it is set, the selection
        /// handler does not load a saved scheme over the controls.
        /// </summary>
        private bool _bDuringImplicitSchemeSelection;
        /// <summary>
        /// Set while a saved scheme is being copied into the controls. While it is set, the
        /// resulting check and text changes do not reset the scheme box to the empty entry.
        /// </summary>
        private bool _bDuringUserSchemeSelection;
        private RadioButton _entireProjectRadioButton;
        private RadioButton _withinTheFollowingObjectsRadioButton;
        private Label _objectTypesLabel;
        private CheckedListBox _objectTypesCheckedListBox;
        private TextBox _nameFilterTextBox;
        private Label _nameFilterLabel;
        private Label _schemeLabel;
        private ComboBox _schemeComboBox;
        private Button _saveAsButton;
        private Button _removeButton;
        private RadioButton _activeEditorRadioButton;
        private Button _okButton;
        private Button _cancelButton;
        private RadioButton _allOpenEditorsRadioButton;
        private Label _captionLabel;
        private Label _divider1;
        private Label _divider2;
        private RadioButton _selectionOnlyRadioButton;
        private System.ComponentModel.Container components = null;
        #endregion

        #region Constructors

        public SearchDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public ISearchFilter Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }
        #endregion

        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // The check happens before base.OnLoad, so Load handlers never run without a filter.
            if (_filter == null)
                throw new InvalidOperationException("The filter has not been initialized yet.");
            
            base.OnLoad(e);

            IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.Factories;
            System.Diagnostics.Debug.Assert(factories != null);

            // Adds one entry per registered factory, keyed by the GUID from the factory's TypeGuid
            // attribute. The list box is sorted, so item positions need not follow the factory
            // order.
            foreach (IObjectFactory factory in factories)
            {
				Guid guid = TypeGuidAttribute.FromObject(factory).Guid;
                string caption = factory.Name;
                ObjectTypeItem item = new ObjectTypeItem(guid, caption);
                this._objectTypesCheckedListBox.Items.Add(item);
            }

            // populate the schemes list box
            string[] schemeNames = OptionsHelper.UserDefinedSearchFilterNames;
            System.Diagnostics.Debug.Assert(schemeNames != null);

            foreach (string schemeName in schemeNames)
                _schemeComboBox.Items.Add(schemeName);

            // add an empty entry
            _schemeComboBox.SelectedIndex = _schemeComboBox.Items.Add(string.Empty);

            // This runs last so that the type entries and scheme names already exist when the
            // filter's checks and scheme name are applied to them.
            SearchFilterToUserInput(_filter);
        }

        /// <summary>
        /// Only the "within the following objects" choice enables the scheme and type controls.
        /// Remove also needs a non-empty scheme selected, so the empty entry can never be removed.
        /// </summary>
        private void UpdateControlStates()
        {
            bool bWithinTheFollowingObjects = _withinTheFollowingObjectsRadioButton.Checked;
            bool bHasItem = _schemeComboBox.SelectedItem != null && _schemeComboBox.SelectedItem.ToString().Length > 0;
            _schemeLabel.Enabled = bWithinTheFollowingObjects;
            _schemeComboBox.Enabled = bWithinTheFollowingObjects;
            _saveAsButton.Enabled = bWithinTheFollowingObjects;
            _removeButton.Enabled = bWithinTheFollowingObjects && bHasItem;
            _objectTypesLabel.Enabled = bWithinTheFollowingObjects;
            _objectTypesCheckedListBox.Enabled = bWithinTheFollowingObjects;
            _nameFilterLabel.Enabled = bWithinTheFollowingObjects;
            _nameFilterTextBox.Enabled = bWithinTheFollowingObjects;
        }

        private ISearchFilter UserInputToSearchFilter()
        {
            // The radio buttons are tested in order, and the first checked one decides the filter
            // type. When none of these four is checked, the checked types and the name filter are
            // combined into a user-defined filter.
            if (_entireProjectRadioButton.Checked)
                return new EntireProjectSearchFilter();
            else if (_allOpenEditorsRadioButton.Checked)
                return new AllOpenEditorsSearchFilter();
            else if (_activeEditorRadioButton.Checked)
                return new ActiveEditorSearchFilter();
            else if (_selectionOnlyRadioButton.Checked)
                return new SelectionOnlySearchFilter();
            else
            {
                // CheckedItems follows list order. For example, with three types where the first
                // and third are checked, objectTypes holds those two GUIDs in that order. With
                // none checked, the array is empty rather than null.
                Guid[] objectTypes = new Guid[_objectTypesCheckedListBox.CheckedItems.Count];
                for (int i = 0; i < objectTypes.Length; ++i)
                {
                    objectTypes[i] = ((ObjectTypeItem)_objectTypesCheckedListBox.CheckedItems[i]).Guid;
                }
                UserDefinedSearchFilter filter = new UserDefinedSearchFilter();
                filter.ObjectTypes = objectTypes;
                filter.NameFilter = _nameFilterTextBox.Text;
                return filter;
            }
        }

        private void SearchFilterToUserInput(ISearchFilter searchFilter)
        {
            // Checking one radio button unchecks the others on the form. CheckedChanged then fires
            // on the button being unchecked too, which updates the enabled states.
            if (searchFilter is EntireProjectSearchFilter)
                _entireProjectRadioButton.Checked = true;
            else if (searchFilter is AllOpenEditorsSearchFilter)
                _allOpenEditorsRadioButton.Checked = true;
            else if (searchFilter is ActiveEditorSearchFilter)
                _activeEditorRadioButton.Checked = true;
            else if (searchFilter is SelectionOnlySearchFilter)
                _selectionOnlyRadioButton.Checked = true;
            else if (searchFilter is UserDefinedSearchFilter)
            {
                _withinTheFollowingObjectsRadioButton.Checked = true;

                int index;
                // A scheme name that is not yet in the list is added, so it can be shown as
                // selected.
                if (searchFilter.PersistentName != null)
                {
                    index = _schemeComboBox.Items.IndexOf(searchFilter.PersistentName);

                    if (index < 0)
                        index = _schemeComboBox.Items.Add(searchFilter.PersistentName);

                    _schemeComboBox.SelectedIndex = index;
                }
                else // the last item should be an empty entry
                    _schemeComboBox.SelectedItem = string.Empty;

                // Setting this text and the check states below raises TextChanged and ItemCheck.
                // Unless _bDuringUserSchemeSelection is set, those handlers switch the scheme box
                // back to the empty entry.
                _nameFilterTextBox.Text = ((UserDefinedSearchFilter)searchFilter).NameFilter;

                Guid[] objectTypes = ((UserDefinedSearchFilter)searchFilter).ObjectTypes;

                // Check appropriate boxes in the types list.
                for (int i = 0; i < _objectTypesCheckedListBox.Items.Count; ++i)
                {
                    ObjectTypeItem ot = (ObjectTypeItem) _objectTypesCheckedListBox.Items[i];
                    System.Diagnostics.Debug.Assert(ot != null);
                    // Every listed type is set checked or unchecked explicitly, so checks left
                    // over from an earlier scheme do not remain. GUIDs that match no listed type
                    // are ignored.
                    if (Array.IndexOf(objectTypes, ot.Guid) >= 0)
                        _objectTypesCheckedListBox.SetItemChecked(i, true);
                    else
                        _objectTypesCheckedListBox.SetItemChecked(i, false);
                }                
            }
            else
                System.Diagnostics.Debug.Fail("Unknown search filter type.");
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchDialog));
            this._captionLabel = new System.Windows.Forms.Label();
            this._entireProjectRadioButton = new System.Windows.Forms.RadioButton();
            this._withinTheFollowingObjectsRadioButton = new System.Windows.Forms.RadioButton();
            this._objectTypesLabel = new System.Windows.Forms.Label();
            this._objectTypesCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this._nameFilterTextBox = new System.Windows.Forms.TextBox();
            this._nameFilterLabel = new System.Windows.Forms.Label();
            this._schemeLabel = new System.Windows.Forms.Label();
            this._schemeComboBox = new System.Windows.Forms.ComboBox();
            this._saveAsButton = new System.Windows.Forms.Button();
            this._removeButton = new System.Windows.Forms.Button();
            this._allOpenEditorsRadioButton = new System.Windows.Forms.RadioButton();
            this._activeEditorRadioButton = new System.Windows.Forms.RadioButton();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._divider1 = new System.Windows.Forms.Label();
            this._divider2 = new System.Windows.Forms.Label();
            this._selectionOnlyRadioButton = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // _captionLabel
            // 
            this._captionLabel.AccessibleDescription = null;
            this._captionLabel.AccessibleName = null;
            resources.ApplyResources(this._captionLabel, "_captionLabel");
            this._captionLabel.Name = "_captionLabel";
            // 
            // _entireProjectRadioButton
            // 
            this._entireProjectRadioButton.AccessibleDescription = null;
            this._entireProjectRadioButton.AccessibleName = null;
            resources.ApplyResources(this._entireProjectRadioButton, "_entireProjectRadioButton");
            this._entireProjectRadioButton.BackgroundImage = null;
            this._entireProjectRadioButton.Checked = true;
            this._entireProjectRadioButton.Font = null;
            this._entireProjectRadioButton.Name = "_entireProjectRadioButton";
            this._entireProjectRadioButton.TabStop = true;
            this._entireProjectRadioButton.CheckedChanged += new System.EventHandler(this.OnEntireProjectRadioButtonCheckedChanged);
            // 
            // _withinTheFollowingObjectsRadioButton
            // 
            this._withinTheFollowingObjectsRadioButton.AccessibleDescription = null;
            this._withinTheFollowingObjectsRadioButton.AccessibleName = null;
            resources.ApplyResources(this._withinTheFollowingObjectsRadioButton, "_withinTheFollowingObjectsRadioButton");
            this._withinTheFollowingObjectsRadioButton.BackgroundImage = null;
            this._withinTheFollowingObjectsRadioButton.Font = null;
            this._withinTheFollowingObjectsRadioButton.Name = "_withinTheFollowingObjectsRadioButton";
            this._withinTheFollowingObjectsRadioButton.CheckedChanged += new System.EventHandler(this.OnWithinTheFollowingObjectsRadioButtonCheckedChanged);
            // 
            // _objectTypesLabel
            // 
            this._objectTypesLabel.AccessibleDescription = null;
            this._objectTypesLabel.AccessibleName = null;
            resources.ApplyResources(this._objectTypesLabel, "_objectTypesLabel");
            this._objectTypesLabel.Font = null;
            this._objectTypesLabel.Name = "_objectTypesLabel";
            // 
            // _objectTypesCheckedListBox
            // 
            this._objectTypesCheckedListBox.AccessibleDescription = null;
            this._objectTypesCheckedListBox.AccessibleName = null;
            resources.ApplyResources(this._objectTypesCheckedListBox, "_objectTypesCheckedListBox");
            this._objectTypesCheckedListBox.BackgroundImage = null;
            this._objectTypesCheckedListBox.CheckOnClick = true;
            this._objectTypesCheckedListBox.Font = null;
            this._objectTypesCheckedListBox.Name = "_objectTypesCheckedListBox";
            this._objectTypesCheckedListBox.Sorted = true;
            this._objectTypesCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnObjectTypesCheckedListBox);
            // 
            // _nameFilterTextBox
            // 
            this._nameFilterTextBox.AccessibleDescription = null;
            this._nameFilterTextBox.AccessibleName = null;
            resources.ApplyResources(this._nameFilterTextBox, "_nameFilterTextBox");
            this._nameFilterTextBox.BackgroundImage = null;
            this._nameFilterTextBox.Font = null;
            this._nameFilterTextBox.Name = "_nameFilterTextBox";
            this._nameFilterTextBox.TextChanged += new System.EventHandler(this.OnNameFilterTextBoxTextChanged);
            // 
            // _nameFilterLabel
            // 
            this._nameFilterLabel.AccessibleDescription = null;
            this._nameFilterLabel.AccessibleName = null;
            resources.ApplyResources(this._nameFilterLabel, "_nameFilterLabel");
            this._nameFilterLabel.Font = null;
            this._nameFilterLabel.Name = "_nameFilterLabel";
            // 
            // _schemeLabel
            // 
            this._schemeLabel.AccessibleDescription = null;
            this._schemeLabel.AccessibleName = null;
            resources.ApplyResources(this._schemeLabel, "_schemeLabel");
            this._schemeLabel.Font = null;
            this._schemeLabel.Name = "_schemeLabel";
            // 
            // _schemeComboBox
            // 
            this._schemeComboBox.AccessibleDescription = null;
            this._schemeComboBox.AccessibleName = null;
            resources.ApplyResources(this._schemeComboBox, "_schemeComboBox");
            this._schemeComboBox.BackgroundImage = null;
            this._schemeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._schemeComboBox.Font = null;
            this._schemeComboBox.Name = "_schemeComboBox";
            this._schemeComboBox.Sorted = true;
            this._schemeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSchemeComboBoxSelectedIndexChanged);
            // 
            // _saveAsButton
            // 
            this._saveAsButton.AccessibleDescription = null;
            this._saveAsButton.AccessibleName = null;
            resources.ApplyResources(this._saveAsButton, "_saveAsButton");
            this._saveAsButton.BackgroundImage = null;
            this._saveAsButton.Font = null;
            this._saveAsButton.Name = "_saveAsButton";
            this._saveAsButton.Click += new System.EventHandler(this.OnSaveAsButtonClick);
            // 
            // _removeButton
            // 
            this._removeButton.AccessibleDescription = null;
            this._removeButton.AccessibleName = null;
            resources.ApplyResources(this._removeButton, "_removeButton");
            this._removeButton.BackgroundImage = null;
            this._removeButton.Font = null;
            this._removeButton.Name = "_removeButton";
            this._removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
            // 
            // _allOpenEditorsRadioButton
            // 
            this._allOpenEditorsRadioButton.AccessibleDescription = null;
            this._allOpenEditorsRadioButton.AccessibleName = null;
            resources.ApplyResources(this._allOpenEditorsRadioButton, "_allOpenEditorsRadioButton");
            this._allOpenEditorsRadioButton.BackgroundImage = null;
            this._allOpenEditorsRadioButton.Font = null;
            this._allOpenEditorsRadioButton.Name = "_allOpenEditorsRadioButton";
            this._allOpenEditorsRadioButton.CheckedChanged += new System.EventHandler(this.OnAllOpenEditorsRadioButtonCheckedChanged);
            // 
            // _activeEditorRadioButton
            // 
            this._activeEditorRadioButton.AccessibleDescription = null;
            this._activeEditorRadioButton.AccessibleName = null;
            resources.ApplyResources(this._activeEditorRadioButton, "_activeEditorRadioButton");
            this._activeEditorRadioButton.BackgroundImage = null;
            this._activeEditorRadioButton.Font = null;
            this._activeEditorRadioButton.Name = "_activeEditorRadioButton";
            this._activeEditorRadioButton.CheckedChanged += new System.EventHandler(this.OnActiveEditorRadioButtonCheckedChanged);
            // 
            // _okButton
            // 
            this._okButton.AccessibleDescription = null;
            this._okButton.AccessibleName = null;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.BackgroundImage = null;
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Font = null;
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            this._cancelButton.AccessibleDescription = null;
            this._cancelButton.AccessibleName = null;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.BackgroundImage = null;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Font = null;
            this._cancelButton.Name = "_cancelButton";
            // 
            // _divider1
            // 
            this._divider1.AccessibleDescription = null;
            this._divider1.AccessibleName = null;
            resources.ApplyResources(this._divider1, "_divider1");
            this._divider1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider1.Font = null;
            this._divider1.Name = "_divider1";
            // 
            // _divider2
            // 
            this._divider2.AccessibleDescription = null;
            this._divider2.AccessibleName = null;
            resources.ApplyResources(this._divider2, "_divider2");
            this._divider2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider2.Font = null;
            this._divider2.Name = "_divider2";
            // 
            // _selectionOnlyRadioButton
            // 
            this._selectionOnlyRadioButton.AccessibleDescription = null;
            this._selectionOnlyRadioButton.AccessibleName = null;
            resources.ApplyResources(this._selectionOnlyRadioButton, "_selectionOnlyRadioButton");
            this._selectionOnlyRadioButton.BackgroundImage = null;
            this._selectionOnlyRadioButton.Font = null;
            this._selectionOnlyRadioButton.Name = "_selectionOnlyRadioButton";
            // 
            // SearchDialog
            // 
            this.AcceptButton = this._okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._selectionOnlyRadioButton);
            this.Controls.Add(this._divider2);
            this.Controls.Add(this._divider1);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._activeEditorRadioButton);
            this.Controls.Add(this._allOpenEditorsRadioButton);
            this.Controls.Add(this._removeButton);
            this.Controls.Add(this._saveAsButton);
            this.Controls.Add(this._schemeComboBox);
            this.Controls.Add(this._schemeLabel);
            this.Controls.Add(this._nameFilterLabel);
            this.Controls.Add(this._nameFilterTextBox);
            this.Controls.Add(this._objectTypesLabel);
            this.Controls.Add(this._objectTypesCheckedListBox);
            this.Controls.Add(this._withinTheFollowingObjectsRadioButton);
            this.Controls.Add(this._entireProjectRadioButton);
            this.Controls.Add(this._captionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region UI events
        /// <summary>
        /// Each radio handler only refreshes the enabled states. It runs for both the button being
        /// checked and the one being unchecked.
        /// </summary>
        private void OnEntireProjectRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnWithinTheFollowingObjectsRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnAllOpenEditorsRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnActiveEditorRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnSchemeComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The enabled states are refreshed first. Then, unless the code itself changed the
            // selection, the saved scheme with the chosen name is loaded into the controls.
            UpdateControlStates();

            if (!_bDuringImplicitSchemeSelection)
            {
                UserDefinedSearchFilter schemeFilter = OptionsHelper.GetUserDefinedSearchFilter(_schemeComboBox.SelectedItem.ToString());
                // If no saved filter is returned for the selected name, the controls are left as
                // they are.
                if (schemeFilter != null)
                {
                    try
                    {
                        // Without this flag, the text and check changes made while loading would
                        // reset the selection that was just made.
                        _bDuringUserSchemeSelection = true;
                        SearchFilterToUserInput(schemeFilter);
                    }
                    finally
                    {
                        // The finally block clears the flag even if loading throws, so later
                        // manual edits still reset the scheme box.
                        _bDuringUserSchemeSelection = false;
                    }
                }
            }
        }

        private void OnSaveAsButtonClick(object sender, System.EventArgs e)
        {
            using (SaveSchemeDialog dialog = new SaveSchemeDialog())
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The name is used exactly as typed, since the save dialog only ensures it is not
                // all whitespace.
                string schemeName = dialog.SchemeName;

                // check for existing scheme
                if (OptionsHelper.GetUserDefinedSearchFilter(schemeName) != null)
                {
                    string msg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SchemeIsAlreadyExisting");
                    // For an existing name, Yes deletes the old scheme so the new one can take its
                    // name. Any other answer returns without saving anything.
                    if (SystemInstances.Engine.MessageService.Prompt(msg, PromptChoice.YesNo, PromptResult.No) == PromptResult.Yes)
                        OptionsHelper.RemoveUserDefinedSearchFilter(schemeName);
                    else
                        return;
                }

                // save the scheme
                UserDefinedSearchFilter filterToAdd = UserInputToSearchFilter() as UserDefinedSearchFilter;
                // UserInputToSearchFilter returns a user-defined filter only when none of the four
                // scope radio buttons is checked. That holds while Save As is enabled.
                System.Diagnostics.Debug.Assert(filterToAdd != null);
                filterToAdd.PersistentName = schemeName;
                OptionsHelper.AddUserDefinedSearchFilter(filterToAdd as UserDefinedSearchFilter);

                try
                {
                    // A new name is not yet in the combo box, so SearchFilterToUserInput adds and
                    // selects it. The flag keeps that selection from reloading the same scheme
                    // from the options.
                    _bDuringImplicitSchemeSelection = true;
                    SearchFilterToUserInput(filterToAdd as UserDefinedSearchFilter);
                }
                finally
                {
                    _bDuringImplicitSchemeSelection = false;
                }
            }
        }

        private void OnObjectTypesCheckedListBox(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // A manual change to the type checks means the controls no longer match a saved
            // scheme, so the selection drops to the empty entry. The implicit flag keeps that
            // change from loading anything.
            if (!_bDuringUserSchemeSelection)
            {
                try
                {
                    _bDuringImplicitSchemeSelection = true;
                    _schemeComboBox.SelectedItem = string.Empty;
                }
                finally
                {
                    _bDuringImplicitSchemeSelection = false;
                }
            }
        }

        private void OnNameFilterTextBoxTextChanged(object sender, System.EventArgs e)
        {
            // Follows the same rule as the type checks: editing the name filter by hand moves the
            // scheme box to the empty entry.
            if (!_bDuringUserSchemeSelection)
            {
                try
                {
                    _bDuringImplicitSchemeSelection = true;
                    _schemeComboBox.SelectedItem = string.Empty;
                }
                finally
                {
                    _bDuringImplicitSchemeSelection = false;
                }
            }
        }

        private void OnRemoveButtonClick(object sender, System.EventArgs e)
        {
            // Removes the selected scheme from the options and from the list, then selects the
            // empty entry. The button is enabled only while a non-empty name is selected.
            if (_schemeComboBox.SelectedItem != null)
            {
                OptionsHelper.RemoveUserDefinedSearchFilter(_schemeComboBox.SelectedItem.ToString());

                _schemeComboBox.Items.Remove(_schemeComboBox.SelectedItem);
                // Select the new and empty item.
                _schemeComboBox.SelectedItem = string.Empty;
            }
        }

        private void OnOkButtonClick(object sender, System.EventArgs e)
        {
            // Filter is rebuilt here before ShowDialog returns OK, so the caller reads the new
            // filter afterwards.
            _filter = UserInputToSearchFilter();
        }
        #endregion 
        #endregion
    }   
    #endregion
}
