/*
 * Shows a project's file details and object statistics in a modal Windows Forms dialog, and edits
 * the key/value entries of the project's info object on summary, free-form properties and
 * licensing tabs. A host calls SetObject with a project handle and object GUID, then Reload, which
 * fills the file and statistics tabs and, through the tab-change handler, whichever editable tab
 * is selected; each later tab switch refills that tab. Reads go through a cached meta object that
 * is fetched read-only and replaced by a modifiable one the first time an edit asks for it, and
 * Save hands that modifiable object back to the object manager. Edit handlers write straight into
 * the info object unless _bDuringReload is set, which keeps programmatic filling from writing
 * values back. Validation errors are held by an ErrorProvider, and the OK handler refuses to close
 * while a checked field still carries one. The DEBUG symbol defined here keeps this file's
 * Debug.Assert calls compiled in.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ProjectInfoObject;


namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// The form serves the host as its own editor and as its own modal window: both the Editor and
	/// the Form property return this instance.
	/// </summary>
	[TypeGuid("{A0F816BC-3AA4-43fe-91CA-9C89B553693F}")]
    [AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Information.htm")]
	public class ProjectInfoEditor : Form, IEditor, IModalEditorView, IPrintable
	{
		#region CONSTS

		/// <summary>
		/// Positions of the value types in _typeComboBox, which the designer fills with five
		/// resource strings in this order. StringToValue, GetTypeIndex and GetTypeString all rely
		/// on an entry's index matching its constant.
		/// </summary>
		private const int IDX_TEXT = 0;
		private const int IDX_DATE = 1;
		private const int IDX_NUMBER = 2;
		private const int IDX_BOOLEAN = 3;
        private const int IDX_VERSION = 4;

        #endregion

        #region MEMBERS

        /// <summary>
        /// Project handle given to SetObject; every object manager and project lookup in this class
        /// is keyed by it.
        /// </summary>
        private int _nProjectHandle;

		/// <summary>
		/// GUID of the info object being edited, set together with the handle by SetObject and
		/// returned by ObjectGuid.
		/// </summary>
		private Guid _objectGuid;

		/// <summary>
		/// Cached meta object. It stays null until first needed, then holds either a read-only copy
		/// or, once an edit asks for it, a modifiable one. Save and SetObject reset it to null so
		/// the next access fetches again.
		/// </summary>
		private IMetaObject _metaObject;

		/// <summary>
		/// Set while controls are filled from the info object, by Reload and by the tab-change
		/// handler. Change handlers check it so that filling a text box or checkbox neither writes
		/// the same value back nor fetches a modifiable object.
		/// </summary>
		private bool _bDuringReload;
		
		#region WINFORM

		private TabControl _tabControl;
		private TabPage _fileTabPage;
		private Label _nameLabel;
		private Label _locationLabel;
		private Label _sizeLabel;
		private Label _msdosNameLabel;
		private Label _createdLabel;
		private Label _changedLabel;
		private Label _lastAccessLabel;
		private Label _attributesLabel;
		private TextBox _nameTextBox;
		private TextBox _locationTextBox;
		private TextBox _sizeTextBox;
		private TextBox _msdosNameTextBox;
		private TextBox _createdTextBox;
		private TextBox _changedTextBox;
		private TextBox _lastAccessTextBox;
		private CheckBox _readOnlyCheckBox;
		private CheckBox _hiddenCheckBox;
		private CheckBox _archiveCheckBox;
		private CheckBox _systemCheckBox;
		private TabPage _summaryTabPage;
		private Label _titleLabel;
		private TextBox _titleTextBox;
		private TextBox _descriptionTextBox;
		private Label _descriptionLabel;
		private TabPage _propertiesTabPage;
		private Label _keyLabel;
		private TextBox _keyTextBox;
		private Label _typeLabel;
		private ComboBox _typeComboBox;
		private Label _valueLabel;
		private TextBox _valueTextBox;
		private Button _addButton;
		private Button _modifyButton;
		private Button _removeButton;
		private GroupBox _propertiesGroupBox;
		private ListView _propertiesListView;
		private ColumnHeader _keyHeader;
		private ColumnHeader _valueHeader;
		private ColumnHeader _typeHeader;
		private TabPage _statisticsTabPage;
		private Label _objectCountLabel;
		private Label _totalValueLabel;
		private Button _okButton;
		private Button _cancelButton;
		private ListView _objectCountListView;
		private ColumnHeader _objectTypeHeader;
		private ColumnHeader _countHeader;
		private Label _lastSavedWithLabel;
		private TextBox _lastSavedWithTextBox;
		private TextBox _versionTextBox;
		private Label _versionLabel;
		private TextBox _authorTextBox;
		private Label _authorLabel;
        private TextBox _companyTextBox;
        private Label _companyLabel;
        private ErrorProvider _errorProvider;
        private Label _defaultNamespaceLabel;
        private TextBox _defaultNamespaceTextBox;
        private CheckBox _generateAccessorsCheckBox;
        private Label _categoryLabel;
        private Label _explanationLabel;
        private TextBox _categoriesTextBox;
        private Button _categoriesButton;
        private CheckBox _releasedCheckBox;
        private TabPage _licensingTabPage;
        private CheckBox _activateDongleLicensingCheckBox;
        private Label _productCodeLabel;
        private TextBox _productCodeTextBox;
        private Label _firmCodeLabel;
        private TextBox _firmCodeTextBox;
        private TextBox _activationMailTextBox;
        private TextBox _activationUrlTextBox;
        private Label _activationMailLabel;
        private Label _activationUrlLabel;
        /// <summary>
        /// Designer container; the ErrorProvider is created with it, so disposing the container
        /// also releases the ErrorProvider.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #endregion

        #region STATIC

        /// <summary>
        /// Keys under which the summary and licensing tabs store their values in the info object.
        /// The two category keys are hidden from the free-form properties list and are changed only
        /// through the categories dialog.
        /// </summary>
        private static readonly string PROPERTY_TITLE = "Title";
        private static readonly string PROPERTY_VERSION = "Version";
        private static readonly string PROPERTY_AUTHOR = "Author";
        private static readonly string PROPERTY_COMPANY = "Company";
        private static readonly string PROPERTY_DESCRIPTION = "Description";
        private static readonly string PROPERTY_DEFAULTNAMESPACE = "DefaultNamespace";
        private static readonly string PROPERTY_LIBRARYCATEGORIES = "LibraryCategories";
        private static readonly string PROPERTY_LIBRARYCATEGORYIDS = "LibraryCategoryIds";
        private static readonly string PROPERTY_RELEASED = "Released";
        private static readonly string PROPERTY_ACTIVATEDONGLELICENSING = "ActivateDongleLicensing";
        private static readonly string PROPERTY_FIRMCODE = "FirmCode";
        private static readonly string PROPERTY_PRODUCTCODE = "ProductCode";
        private static readonly string PROPERTY_ACTIVATIONURL = "ActivationUrl";
        private static readonly string PROPERTY_ACTIVATIONMAIL = "ActivationMail";

        /// <summary>
        /// Key under which DialogHelper.StoreState saves this dialog's state when it closes.
        /// </summary>
        internal static readonly Guid STATE_GUID = new Guid("{652B5039-6522-4E9B-9DA7-956EB2982333}");
		#endregion

		#region CTOR / DTOR
		/// <summary>
		/// Builds the controls first, then replaces the caption with a customized name, but only
		/// when the engine is an IEngine3 whose OEM customization has a ProjectInfoName value in
		/// the ProjectInfoEditor section. Otherwise the caption from the resources stays.
		/// </summary>
		public ProjectInfoEditor()
		{
			InitializeComponent();
            if(SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("ProjectInfoEditor", "ProjectInfoName"))
                Text = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("ProjectInfoEditor", "ProjectInfoName");
		}

        /// <summary>
        /// Formats a byte count in the largest unit that fits, up to gigabytes, using one resource
        /// pattern per range. Apart from the bytes case, each pattern receives the scaled value as
        /// a float plus the raw count. For example, 1536 bytes fails the first test, passes the
        /// second and is formatted with 1.5 and 1536.
        /// </summary>
        private string GetFileSizeText(long nFileSize)
        {
            if (nFileSize < 1024)
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "B_Pattern"), nFileSize);

            if (nFileSize < 1024 * 1024)
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "KB_Pattern"), nFileSize / 1024f, nFileSize);

            // 1024 * 1024 * 1024 is 1073741824, which still fits in an int, so this comparison
            // does not overflow. Any size at or above it goes to the gigabyte pattern.
            if (nFileSize < 1024 * 1024 * 1024)
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MB_Pattern"), nFileSize / (1024f * 1024), nFileSize);

            return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GB_Pattern"), nFileSize / (1024f * 1024 * 1024), nFileSize);
         }

		/// <summary>
		/// Disposing the designer container also releases the ErrorProvider registered with it,
		/// before the base form cleanup runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region WINFORM

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.Windows.Forms.PictureBox pictureBox1;
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectInfoEditor));
            this._tabControl = new System.Windows.Forms.TabControl();
            this._fileTabPage = new System.Windows.Forms.TabPage();
            this._lastSavedWithTextBox = new System.Windows.Forms.TextBox();
            this._lastSavedWithLabel = new System.Windows.Forms.Label();
            this._systemCheckBox = new System.Windows.Forms.CheckBox();
            this._archiveCheckBox = new System.Windows.Forms.CheckBox();
            this._hiddenCheckBox = new System.Windows.Forms.CheckBox();
            this._readOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this._lastAccessTextBox = new System.Windows.Forms.TextBox();
            this._changedTextBox = new System.Windows.Forms.TextBox();
            this._createdTextBox = new System.Windows.Forms.TextBox();
            this._msdosNameTextBox = new System.Windows.Forms.TextBox();
            this._sizeTextBox = new System.Windows.Forms.TextBox();
            this._locationTextBox = new System.Windows.Forms.TextBox();
            this._attributesLabel = new System.Windows.Forms.Label();
            this._lastAccessLabel = new System.Windows.Forms.Label();
            this._changedLabel = new System.Windows.Forms.Label();
            this._createdLabel = new System.Windows.Forms.Label();
            this._msdosNameLabel = new System.Windows.Forms.Label();
            this._sizeLabel = new System.Windows.Forms.Label();
            this._locationLabel = new System.Windows.Forms.Label();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._nameLabel = new System.Windows.Forms.Label();
            this._summaryTabPage = new System.Windows.Forms.TabPage();
            this._releasedCheckBox = new System.Windows.Forms.CheckBox();
            this._categoriesButton = new System.Windows.Forms.Button();
            this._categoriesTextBox = new System.Windows.Forms.TextBox();
            this._categoryLabel = new System.Windows.Forms.Label();
            this._defaultNamespaceTextBox = new System.Windows.Forms.TextBox();
            this._defaultNamespaceLabel = new System.Windows.Forms.Label();
            this._explanationLabel = new System.Windows.Forms.Label();
            this._companyTextBox = new System.Windows.Forms.TextBox();
            this._companyLabel = new System.Windows.Forms.Label();
            this._authorTextBox = new System.Windows.Forms.TextBox();
            this._authorLabel = new System.Windows.Forms.Label();
            this._versionTextBox = new System.Windows.Forms.TextBox();
            this._versionLabel = new System.Windows.Forms.Label();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._titleTextBox = new System.Windows.Forms.TextBox();
            this._titleLabel = new System.Windows.Forms.Label();
            this._propertiesTabPage = new System.Windows.Forms.TabPage();
            this._propertiesGroupBox = new System.Windows.Forms.GroupBox();
            this._propertiesListView = new System.Windows.Forms.ListView();
            this._keyHeader = new System.Windows.Forms.ColumnHeader();
            this._valueHeader = new System.Windows.Forms.ColumnHeader();
            this._typeHeader = new System.Windows.Forms.ColumnHeader();
            this._removeButton = new System.Windows.Forms.Button();
            this._modifyButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._valueTextBox = new System.Windows.Forms.TextBox();
            this._valueLabel = new System.Windows.Forms.Label();
            this._typeComboBox = new System.Windows.Forms.ComboBox();
            this._typeLabel = new System.Windows.Forms.Label();
            this._keyTextBox = new System.Windows.Forms.TextBox();
            this._keyLabel = new System.Windows.Forms.Label();
            this._statisticsTabPage = new System.Windows.Forms.TabPage();
            this._objectCountListView = new System.Windows.Forms.ListView();
            this._objectTypeHeader = new System.Windows.Forms.ColumnHeader();
            this._countHeader = new System.Windows.Forms.ColumnHeader();
            this._totalValueLabel = new System.Windows.Forms.Label();
            this._objectCountLabel = new System.Windows.Forms.Label();
            this._licensingTabPage = new System.Windows.Forms.TabPage();
            this._activationMailLabel = new System.Windows.Forms.Label();
            this._activationUrlLabel = new System.Windows.Forms.Label();
            this._activationMailTextBox = new System.Windows.Forms.TextBox();
            this._activationUrlTextBox = new System.Windows.Forms.TextBox();
            this._productCodeLabel = new System.Windows.Forms.Label();
            this._productCodeTextBox = new System.Windows.Forms.TextBox();
            this._firmCodeLabel = new System.Windows.Forms.Label();
            this._firmCodeTextBox = new System.Windows.Forms.TextBox();
            this._activateDongleLicensingCheckBox = new System.Windows.Forms.CheckBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._generateAccessorsCheckBox = new System.Windows.Forms.CheckBox();
            label1 = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            this._tabControl.SuspendLayout();
            this._fileTabPage.SuspendLayout();
            this._summaryTabPage.SuspendLayout();
            this._propertiesTabPage.SuspendLayout();
            this._propertiesGroupBox.SuspendLayout();
            this._statisticsTabPage.SuspendLayout();
            this._licensingTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Controls.Add(this._fileTabPage);
            this._tabControl.Controls.Add(this._summaryTabPage);
            this._tabControl.Controls.Add(this._propertiesTabPage);
            this._tabControl.Controls.Add(this._statisticsTabPage);
            this._tabControl.Controls.Add(this._licensingTabPage);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 1;
            this._tabControl.SelectedIndexChanged += new System.EventHandler(this.OnTabControlSelectedIndexChanged);
            // 
            // _fileTabPage
            // 
            this._fileTabPage.Controls.Add(this._lastSavedWithTextBox);
            this._fileTabPage.Controls.Add(this._lastSavedWithLabel);
            this._fileTabPage.Controls.Add(this._systemCheckBox);
            this._fileTabPage.Controls.Add(this._archiveCheckBox);
            this._fileTabPage.Controls.Add(this._hiddenCheckBox);
            this._fileTabPage.Controls.Add(this._readOnlyCheckBox);
            this._fileTabPage.Controls.Add(this._lastAccessTextBox);
            this._fileTabPage.Controls.Add(this._changedTextBox);
            this._fileTabPage.Controls.Add(this._createdTextBox);
            this._fileTabPage.Controls.Add(this._msdosNameTextBox);
            this._fileTabPage.Controls.Add(this._sizeTextBox);
            this._fileTabPage.Controls.Add(this._locationTextBox);
            this._fileTabPage.Controls.Add(this._attributesLabel);
            this._fileTabPage.Controls.Add(this._lastAccessLabel);
            this._fileTabPage.Controls.Add(this._changedLabel);
            this._fileTabPage.Controls.Add(this._createdLabel);
            this._fileTabPage.Controls.Add(this._msdosNameLabel);
            this._fileTabPage.Controls.Add(this._sizeLabel);
            this._fileTabPage.Controls.Add(this._locationLabel);
            this._fileTabPage.Controls.Add(this._nameTextBox);
            this._fileTabPage.Controls.Add(this._nameLabel);
            resources.ApplyResources(this._fileTabPage, "_fileTabPage");
            this._fileTabPage.Name = "_fileTabPage";
            // 
            // _lastSavedWithTextBox
            // 
            resources.ApplyResources(this._lastSavedWithTextBox, "_lastSavedWithTextBox");
            this._lastSavedWithTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._lastSavedWithTextBox.Name = "_lastSavedWithTextBox";
            this._lastSavedWithTextBox.ReadOnly = true;
            // 
            // _lastSavedWithLabel
            // 
            resources.ApplyResources(this._lastSavedWithLabel, "_lastSavedWithLabel");
            this._lastSavedWithLabel.Name = "_lastSavedWithLabel";
            // 
            // _systemCheckBox
            // 
            resources.ApplyResources(this._systemCheckBox, "_systemCheckBox");
            this._systemCheckBox.Name = "_systemCheckBox";
            // 
            // _archiveCheckBox
            // 
            resources.ApplyResources(this._archiveCheckBox, "_archiveCheckBox");
            this._archiveCheckBox.Name = "_archiveCheckBox";
            // 
            // _hiddenCheckBox
            // 
            resources.ApplyResources(this._hiddenCheckBox, "_hiddenCheckBox");
            this._hiddenCheckBox.Name = "_hiddenCheckBox";
            // 
            // _readOnlyCheckBox
            // 
            resources.ApplyResources(this._readOnlyCheckBox, "_readOnlyCheckBox");
            this._readOnlyCheckBox.Name = "_readOnlyCheckBox";
            // 
            // _lastAccessTextBox
            // 
            resources.ApplyResources(this._lastAccessTextBox, "_lastAccessTextBox");
            this._lastAccessTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._lastAccessTextBox.Name = "_lastAccessTextBox";
            this._lastAccessTextBox.ReadOnly = true;
            // 
            // _changedTextBox
            // 
            resources.ApplyResources(this._changedTextBox, "_changedTextBox");
            this._changedTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._changedTextBox.Name = "_changedTextBox";
            this._changedTextBox.ReadOnly = true;
            // 
            // _createdTextBox
            // 
            resources.ApplyResources(this._createdTextBox, "_createdTextBox");
            this._createdTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._createdTextBox.Name = "_createdTextBox";
            this._createdTextBox.ReadOnly = true;
            // 
            // _msdosNameTextBox
            // 
            resources.ApplyResources(this._msdosNameTextBox, "_msdosNameTextBox");
            this._msdosNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._msdosNameTextBox.Name = "_msdosNameTextBox";
            this._msdosNameTextBox.ReadOnly = true;
            // 
            // _sizeTextBox
            // 
            resources.ApplyResources(this._sizeTextBox, "_sizeTextBox");
            this._sizeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._sizeTextBox.Name = "_sizeTextBox";
            this._sizeTextBox.ReadOnly = true;
            // 
            // _locationTextBox
            // 
            resources.ApplyResources(this._locationTextBox, "_locationTextBox");
            this._locationTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._locationTextBox.Name = "_locationTextBox";
            this._locationTextBox.ReadOnly = true;
            // 
            // _attributesLabel
            // 
            resources.ApplyResources(this._attributesLabel, "_attributesLabel");
            this._attributesLabel.Name = "_attributesLabel";
            // 
            // _lastAccessLabel
            // 
            resources.ApplyResources(this._lastAccessLabel, "_lastAccessLabel");
            this._lastAccessLabel.Name = "_lastAccessLabel";
            // 
            // _changedLabel
            // 
            resources.ApplyResources(this._changedLabel, "_changedLabel");
            this._changedLabel.Name = "_changedLabel";
            // 
            // _createdLabel
            // 
            resources.ApplyResources(this._createdLabel, "_createdLabel");
            this._createdLabel.Name = "_createdLabel";
            // 
            // _msdosNameLabel
            // 
            resources.ApplyResources(this._msdosNameLabel, "_msdosNameLabel");
            this._msdosNameLabel.Name = "_msdosNameLabel";
            // 
            // _sizeLabel
            // 
            resources.ApplyResources(this._sizeLabel, "_sizeLabel");
            this._sizeLabel.Name = "_sizeLabel";
            // 
            // _locationLabel
            // 
            resources.ApplyResources(this._locationLabel, "_locationLabel");
            this._locationLabel.Name = "_locationLabel";
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.ReadOnly = true;
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _summaryTabPage
            // 
            this._summaryTabPage.Controls.Add(this._releasedCheckBox);
            this._summaryTabPage.Controls.Add(this._categoriesButton);
            this._summaryTabPage.Controls.Add(this._categoriesTextBox);
            this._summaryTabPage.Controls.Add(this._categoryLabel);
            this._summaryTabPage.Controls.Add(this._defaultNamespaceTextBox);
            this._summaryTabPage.Controls.Add(this._defaultNamespaceLabel);
            this._summaryTabPage.Controls.Add(this._explanationLabel);
            this._summaryTabPage.Controls.Add(this._companyTextBox);
            this._summaryTabPage.Controls.Add(this._companyLabel);
            this._summaryTabPage.Controls.Add(this._authorTextBox);
            this._summaryTabPage.Controls.Add(this._authorLabel);
            this._summaryTabPage.Controls.Add(this._versionTextBox);
            this._summaryTabPage.Controls.Add(this._versionLabel);
            this._summaryTabPage.Controls.Add(this._descriptionTextBox);
            this._summaryTabPage.Controls.Add(this._descriptionLabel);
            this._summaryTabPage.Controls.Add(this._titleTextBox);
            this._summaryTabPage.Controls.Add(this._titleLabel);
            resources.ApplyResources(this._summaryTabPage, "_summaryTabPage");
            this._summaryTabPage.Name = "_summaryTabPage";
            this._summaryTabPage.UseVisualStyleBackColor = true;
            // 
            // _releasedCheckBox
            // 
            resources.ApplyResources(this._releasedCheckBox, "_releasedCheckBox");
            this._releasedCheckBox.Name = "_releasedCheckBox";
            this._releasedCheckBox.UseVisualStyleBackColor = true;
            this._releasedCheckBox.CheckedChanged += new System.EventHandler(this.OnReleasedCheckBoxCheckedChanged);
            // 
            // _categoriesButton
            // 
            resources.ApplyResources(this._categoriesButton, "_categoriesButton");
            this._categoriesButton.Name = "_categoriesButton";
            this._categoriesButton.UseVisualStyleBackColor = true;
            this._categoriesButton.Click += new System.EventHandler(this.OnCategoriesButtonClick);
            // 
            // _categoriesTextBox
            // 
            resources.ApplyResources(this._categoriesTextBox, "_categoriesTextBox");
            this._errorProvider.SetIconPadding(this._categoriesTextBox, ((int)(resources.GetObject("_categoriesTextBox.IconPadding"))));
            this._categoriesTextBox.Name = "_categoriesTextBox";
            this._categoriesTextBox.ReadOnly = true;
            // 
            // _categoryLabel
            // 
            resources.ApplyResources(this._categoryLabel, "_categoryLabel");
            this._categoryLabel.Name = "_categoryLabel";
            // 
            // _defaultNamespaceTextBox
            // 
            resources.ApplyResources(this._defaultNamespaceTextBox, "_defaultNamespaceTextBox");
            this._errorProvider.SetIconPadding(this._defaultNamespaceTextBox, ((int)(resources.GetObject("_defaultNamespaceTextBox.IconPadding"))));
            this._defaultNamespaceTextBox.Name = "_defaultNamespaceTextBox";
            this._defaultNamespaceTextBox.TextChanged += new System.EventHandler(this.OnDefaultNamespaceTextBoxTextChanged);
            // 
            // _defaultNamespaceLabel
            // 
            resources.ApplyResources(this._defaultNamespaceLabel, "_defaultNamespaceLabel");
            this._defaultNamespaceLabel.Name = "_defaultNamespaceLabel";
            // 
            // _explanationLabel
            // 
            resources.ApplyResources(this._explanationLabel, "_explanationLabel");
            this._explanationLabel.Name = "_explanationLabel";
            // 
            // _companyTextBox
            // 
            resources.ApplyResources(this._companyTextBox, "_companyTextBox");
            this._errorProvider.SetIconPadding(this._companyTextBox, ((int)(resources.GetObject("_companyTextBox.IconPadding"))));
            this._companyTextBox.Name = "_companyTextBox";
            this._companyTextBox.TextChanged += new System.EventHandler(this.OnCompanyTextBoxTextChanged);
            // 
            // _companyLabel
            // 
            resources.ApplyResources(this._companyLabel, "_companyLabel");
            this._companyLabel.Name = "_companyLabel";
            // 
            // _authorTextBox
            // 
            resources.ApplyResources(this._authorTextBox, "_authorTextBox");
            this._authorTextBox.Name = "_authorTextBox";
            this._authorTextBox.TextChanged += new System.EventHandler(this.OnAuthorTextBoxTextChanged);
            // 
            // _authorLabel
            // 
            resources.ApplyResources(this._authorLabel, "_authorLabel");
            this._authorLabel.Name = "_authorLabel";
            // 
            // _versionTextBox
            // 
            resources.ApplyResources(this._versionTextBox, "_versionTextBox");
            this._errorProvider.SetIconPadding(this._versionTextBox, ((int)(resources.GetObject("_versionTextBox.IconPadding"))));
            this._versionTextBox.Name = "_versionTextBox";
            this._versionTextBox.TextChanged += new System.EventHandler(this.OnVersionTextBoxTextChanged);
            // 
            // _versionLabel
            // 
            resources.ApplyResources(this._versionLabel, "_versionLabel");
            this._versionLabel.Name = "_versionLabel";
            // 
            // _descriptionTextBox
            // 
            this._descriptionTextBox.AcceptsReturn = true;
            this._descriptionTextBox.AcceptsTab = true;
            resources.ApplyResources(this._descriptionTextBox, "_descriptionTextBox");
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.TextChanged += new System.EventHandler(this.OnDescriptionTextBoxTextChanged);
            // 
            // _descriptionLabel
            // 
            resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
            this._descriptionLabel.Name = "_descriptionLabel";
            // 
            // _titleTextBox
            // 
            resources.ApplyResources(this._titleTextBox, "_titleTextBox");
            this._errorProvider.SetIconPadding(this._titleTextBox, ((int)(resources.GetObject("_titleTextBox.IconPadding"))));
            this._titleTextBox.Name = "_titleTextBox";
            this._titleTextBox.TextChanged += new System.EventHandler(this.OnTitleTextBoxTextChanged);
            // 
            // _titleLabel
            // 
            resources.ApplyResources(this._titleLabel, "_titleLabel");
            this._titleLabel.Name = "_titleLabel";
            // 
            // _propertiesTabPage
            // 
            this._propertiesTabPage.Controls.Add(this._propertiesGroupBox);
            this._propertiesTabPage.Controls.Add(this._removeButton);
            this._propertiesTabPage.Controls.Add(this._modifyButton);
            this._propertiesTabPage.Controls.Add(this._addButton);
            this._propertiesTabPage.Controls.Add(this._valueTextBox);
            this._propertiesTabPage.Controls.Add(this._valueLabel);
            this._propertiesTabPage.Controls.Add(this._typeComboBox);
            this._propertiesTabPage.Controls.Add(this._typeLabel);
            this._propertiesTabPage.Controls.Add(this._keyTextBox);
            this._propertiesTabPage.Controls.Add(this._keyLabel);
            resources.ApplyResources(this._propertiesTabPage, "_propertiesTabPage");
            this._propertiesTabPage.Name = "_propertiesTabPage";
            this._propertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // _propertiesGroupBox
            // 
            resources.ApplyResources(this._propertiesGroupBox, "_propertiesGroupBox");
            this._propertiesGroupBox.Controls.Add(this._propertiesListView);
            this._propertiesGroupBox.Name = "_propertiesGroupBox";
            this._propertiesGroupBox.TabStop = false;
            // 
            // _propertiesListView
            // 
            resources.ApplyResources(this._propertiesListView, "_propertiesListView");
            this._propertiesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._keyHeader,
            this._valueHeader,
            this._typeHeader});
            this._propertiesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._propertiesListView.HideSelection = false;
            this._propertiesListView.MultiSelect = false;
            this._propertiesListView.Name = "_propertiesListView";
            this._propertiesListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._propertiesListView.UseCompatibleStateImageBehavior = false;
            this._propertiesListView.View = System.Windows.Forms.View.Details;
            this._propertiesListView.SelectedIndexChanged += new System.EventHandler(this.OnPropertiesListViewSelectedIndexChanged);
            // 
            // _keyHeader
            // 
            resources.ApplyResources(this._keyHeader, "_keyHeader");
            // 
            // _valueHeader
            // 
            resources.ApplyResources(this._valueHeader, "_valueHeader");
            // 
            // _typeHeader
            // 
            resources.ApplyResources(this._typeHeader, "_typeHeader");
            // 
            // _removeButton
            // 
            resources.ApplyResources(this._removeButton, "_removeButton");
            this._removeButton.Name = "_removeButton";
            this._removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
            // 
            // _modifyButton
            // 
            resources.ApplyResources(this._modifyButton, "_modifyButton");
            this._modifyButton.Name = "_modifyButton";
            this._modifyButton.Click += new System.EventHandler(this.OnModifyButtonClick);
            // 
            // _addButton
            // 
            resources.ApplyResources(this._addButton, "_addButton");
            this._addButton.Name = "_addButton";
            this._addButton.Click += new System.EventHandler(this.OnAddButtonClick);
            // 
            // _valueTextBox
            // 
            resources.ApplyResources(this._valueTextBox, "_valueTextBox");
            this._valueTextBox.Name = "_valueTextBox";
            this._valueTextBox.TextChanged += new System.EventHandler(this.OnValueTextBoxTextChanged);
            // 
            // _valueLabel
            // 
            resources.ApplyResources(this._valueLabel, "_valueLabel");
            this._valueLabel.Name = "_valueLabel";
            // 
            // _typeComboBox
            // 
            resources.ApplyResources(this._typeComboBox, "_typeComboBox");
            this._typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._typeComboBox.Items.AddRange(new object[] {
            resources.GetString("_typeComboBox.Items"),
            resources.GetString("_typeComboBox.Items1"),
            resources.GetString("_typeComboBox.Items2"),
            resources.GetString("_typeComboBox.Items3"),
            resources.GetString("_typeComboBox.Items4")});
            this._typeComboBox.Name = "_typeComboBox";
            this._typeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnTypeComboBoxSelectedIndexChanged);
            // 
            // _typeLabel
            // 
            resources.ApplyResources(this._typeLabel, "_typeLabel");
            this._typeLabel.Name = "_typeLabel";
            // 
            // _keyTextBox
            // 
            resources.ApplyResources(this._keyTextBox, "_keyTextBox");
            this._keyTextBox.Name = "_keyTextBox";
            this._keyTextBox.TextChanged += new System.EventHandler(this.OnKeyTextBoxTextChanged);
            // 
            // _keyLabel
            // 
            resources.ApplyResources(this._keyLabel, "_keyLabel");
            this._keyLabel.Name = "_keyLabel";
            // 
            // _statisticsTabPage
            // 
            this._statisticsTabPage.Controls.Add(this._objectCountListView);
            this._statisticsTabPage.Controls.Add(this._totalValueLabel);
            this._statisticsTabPage.Controls.Add(this._objectCountLabel);
            resources.ApplyResources(this._statisticsTabPage, "_statisticsTabPage");
            this._statisticsTabPage.Name = "_statisticsTabPage";
            this._statisticsTabPage.UseVisualStyleBackColor = true;
            // 
            // _objectCountListView
            // 
            resources.ApplyResources(this._objectCountListView, "_objectCountListView");
            this._objectCountListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._objectTypeHeader,
            this._countHeader});
            this._objectCountListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._objectCountListView.MultiSelect = false;
            this._objectCountListView.Name = "_objectCountListView";
            this._objectCountListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._objectCountListView.UseCompatibleStateImageBehavior = false;
            this._objectCountListView.View = System.Windows.Forms.View.Details;
            // 
            // _objectTypeHeader
            // 
            resources.ApplyResources(this._objectTypeHeader, "_objectTypeHeader");
            // 
            // _countHeader
            // 
            resources.ApplyResources(this._countHeader, "_countHeader");
            // 
            // _totalValueLabel
            // 
            resources.ApplyResources(this._totalValueLabel, "_totalValueLabel");
            this._totalValueLabel.Name = "_totalValueLabel";
            // 
            // _objectCountLabel
            // 
            resources.ApplyResources(this._objectCountLabel, "_objectCountLabel");
            this._objectCountLabel.Name = "_objectCountLabel";
            // 
            // _licensingTabPage
            // 
            this._licensingTabPage.Controls.Add(this._activationMailLabel);
            this._licensingTabPage.Controls.Add(this._activationUrlLabel);
            this._licensingTabPage.Controls.Add(this._activationMailTextBox);
            this._licensingTabPage.Controls.Add(this._activationUrlTextBox);
            this._licensingTabPage.Controls.Add(this._productCodeLabel);
            this._licensingTabPage.Controls.Add(this._productCodeTextBox);
            this._licensingTabPage.Controls.Add(this._firmCodeLabel);
            this._licensingTabPage.Controls.Add(this._firmCodeTextBox);
            this._licensingTabPage.Controls.Add(label1);
            this._licensingTabPage.Controls.Add(this._activateDongleLicensingCheckBox);
            this._licensingTabPage.Controls.Add(pictureBox1);
            resources.ApplyResources(this._licensingTabPage, "_licensingTabPage");
            this._licensingTabPage.Name = "_licensingTabPage";
            this._licensingTabPage.UseVisualStyleBackColor = true;
            // 
            // _activationMailLabel
            // 
            resources.ApplyResources(this._activationMailLabel, "_activationMailLabel");
            this._activationMailLabel.Name = "_activationMailLabel";
            // 
            // _activationUrlLabel
            // 
            resources.ApplyResources(this._activationUrlLabel, "_activationUrlLabel");
            this._activationUrlLabel.Name = "_activationUrlLabel";
            // 
            // _activationMailTextBox
            // 
            resources.ApplyResources(this._activationMailTextBox, "_activationMailTextBox");
            this._activationMailTextBox.Name = "_activationMailTextBox";
            this._activationMailTextBox.TextChanged += new System.EventHandler(this.OnActivationMailTextBoxTextChanged);
            // 
            // _activationUrlTextBox
            // 
            resources.ApplyResources(this._activationUrlTextBox, "_activationUrlTextBox");
            this._activationUrlTextBox.Name = "_activationUrlTextBox";
            this._activationUrlTextBox.TextChanged += new System.EventHandler(this.OnActivationUrlTextBoxTextChanged);
            // 
            // _productCodeLabel
            // 
            resources.ApplyResources(this._productCodeLabel, "_productCodeLabel");
            this._productCodeLabel.Name = "_productCodeLabel";
            // 
            // _productCodeTextBox
            // 
            resources.ApplyResources(this._productCodeTextBox, "_productCodeTextBox");
            this._errorProvider.SetIconPadding(this._productCodeTextBox, ((int)(resources.GetObject("_productCodeTextBox.IconPadding"))));
            this._productCodeTextBox.Name = "_productCodeTextBox";
            this._productCodeTextBox.TextChanged += new System.EventHandler(this.OnProductCodeTextBoxTextChanged);
            // 
            // _firmCodeLabel
            // 
            resources.ApplyResources(this._firmCodeLabel, "_firmCodeLabel");
            this._firmCodeLabel.Name = "_firmCodeLabel";
            // 
            // _firmCodeTextBox
            // 
            resources.ApplyResources(this._firmCodeTextBox, "_firmCodeTextBox");
            this._errorProvider.SetIconPadding(this._firmCodeTextBox, ((int)(resources.GetObject("_firmCodeTextBox.IconPadding"))));
            this._firmCodeTextBox.Name = "_firmCodeTextBox";
            this._firmCodeTextBox.TextChanged += new System.EventHandler(this.OnFirmCodeTextBoxTextChanged);
            // 
            // _activateDongleLicensingCheckBox
            // 
            resources.ApplyResources(this._activateDongleLicensingCheckBox, "_activateDongleLicensingCheckBox");
            this._activateDongleLicensingCheckBox.Name = "_activateDongleLicensingCheckBox";
            this._activateDongleLicensingCheckBox.UseVisualStyleBackColor = true;
            this._activateDongleLicensingCheckBox.CheckedChanged += new System.EventHandler(this.OnActivateDongleLicensingCheckBoxCheckedChanged);
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            // 
            // _errorProvider
            // 
            this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this._errorProvider.ContainerControl = this;
            resources.ApplyResources(this._errorProvider, "_errorProvider");
            // 
            // _generateAccessorsCheckBox
            // 
            resources.ApplyResources(this._generateAccessorsCheckBox, "_generateAccessorsCheckBox");
            this._generateAccessorsCheckBox.Name = "_generateAccessorsCheckBox";
            this._generateAccessorsCheckBox.CheckedChanged += new System.EventHandler(this.OnGenerateAccessorsCheckBoxCheckedChanged);
            // 
            // ProjectInfoEditor
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._generateAccessorsCheckBox);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._tabControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectInfoEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            this._tabControl.ResumeLayout(false);
            this._fileTabPage.ResumeLayout(false);
            this._fileTabPage.PerformLayout();
            this._summaryTabPage.ResumeLayout(false);
            this._summaryTabPage.PerformLayout();
            this._propertiesTabPage.ResumeLayout(false);
            this._propertiesTabPage.PerformLayout();
            this._propertiesGroupBox.ResumeLayout(false);
            this._statisticsTabPage.ResumeLayout(false);
            this._statisticsTabPage.PerformLayout();
            this._licensingTabPage.ResumeLayout(false);
            this._licensingTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#region INTERFACE IEditor
		/// <summary>
		/// Returns the cached meta object, or fetches a read-only one if nothing is cached. A
		/// modifiable object already in the cache is returned as it is, so reads see the user's
		/// pending edits.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			
			return _metaObject;
		}

		/// <summary>
		/// Hands the object back to the object manager only when an edit fetched a modifiable one,
		/// passing bCommit through. The cache is cleared either way, so the next read fetches a
		/// fresh object.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (_metaObject != null && _metaObject.IsToModify)
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, Editor);

			_metaObject = null;
		}

		public IMetaObject GetObjectToModify()
		{
			try
			{
				// A cached read-only object is replaced here, while an already modifiable one is
				// reused so that repeated edits accumulate in one object. Any exception from the
				// object manager yields null, and the edit handlers answer null by calling Reload.
				if (_metaObject == null || !_metaObject.IsToModify)
					_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);

				return _metaObject;
			}
			catch
			{
				return null;
			}
		}
		#endregion

		#region INTERFACE IObjectManagerGUIComponent

		public Guid ObjectGuid
		{
			get{ return this._objectGuid; }
		}


		/// <summary>
		/// Informationen neu vom Ziel laden
		/// </summary>
		public void Reload()
		{
            try
            {
                // Raised first so that the checkbox and text assignments below, and the tab fill
                // at the end, do not write back into the info object. The finally clears it again
                // even when a lookup throws.
                _bDuringReload = true;

                Cursor = Cursors.WaitCursor;

                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_nProjectHandle);
                Debug.Assert(project != null);
                // Name and folder come from the project path alone, so they are shown even when
                // the file details below cannot be read.
                _nameTextBox.Text = Path.GetFileName(project.Path);
                _locationTextBox.Text = Path.GetDirectoryName(project.Path);
                // File details have their own try block. If the file cannot be read, each field in
                // this block falls back to "?" and each attribute box is cleared, while the
                // statistics below still load.
                try
                {
                    FileInfo fi = new FileInfo(project.Path);
                    _sizeTextBox.Text = GetFileSizeText(fi.Length);

                    // The builder holds 261 characters, and the same length is passed as the
                    // buffer size to GetShortPathName. Whatever the builder then contains is shown
                    // as the short name.
                    StringBuilder shortPathName = new StringBuilder(261);
                    Kernel32.GetShortPathName(project.Path, shortPathName, 261);
                    _msdosNameTextBox.Text = shortPathName.ToString();

                    // The F format is the current culture's full date with long time pattern.
                    _createdTextBox.Text = fi.CreationTime.ToString("F");
                    _changedTextBox.Text = fi.LastWriteTime.ToString("F");
                    _lastAccessTextBox.Text = fi.LastAccessTime.ToString("F");
                    // Each checkbox mirrors one bit of the file's attribute flags. No change
                    // handler is attached to these boxes, so they only display the attributes.
                    _readOnlyCheckBox.Checked = (fi.Attributes & FileAttributes.ReadOnly) != 0;
                    _hiddenCheckBox.Checked = (fi.Attributes & FileAttributes.Hidden) != 0;
                    _archiveCheckBox.Checked = (fi.Attributes & FileAttributes.Archive) != 0;
                    _systemCheckBox.Checked = (fi.Attributes & FileAttributes.System) != 0;

                    // version of ElreVia that saved the project
                    Core.Components.Profile profile = null;
                    string strDate = null;
                    // Shows the string returned through strDate when GetProfile succeeds and sets
                    // it; a failed call or a null string shows "?".
                    if(project.GetProfile(ref profile, ref strDate) && strDate != null)
                        _lastSavedWithTextBox.Text = strDate;
                    else
                        _lastSavedWithTextBox.Text = "?";
            
                   
                }
                catch
                {
                    _sizeTextBox.Text = "?";
                    _msdosNameTextBox.Text = "?";
                    _createdTextBox.Text = "?";
                    _changedTextBox.Text = "?";
                    _lastAccessTextBox.Text = "?";
                    _readOnlyCheckBox.Checked = false;
                    _hiddenCheckBox.Checked = false;
                    _archiveCheckBox.Checked = false;
                    _systemCheckBox.Checked = false;
                     _lastSavedWithTextBox.Text = "?";
                }
            
                // Counts objects per factory. The key is the first factory returned for an
                // object's type, so types served by the same factory object are summed into one
                // row.
                Hashtable ot = new Hashtable();
                Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(_nProjectHandle);
                Debug.Assert(objectGuids != null);
                // The total is the number of object GUIDs. It includes objects whose stub lookup
                // fails or whose type has no factory, even though those add nothing to the rows
                // below.
                _totalValueLabel.Text = objectGuids.Length.ToString();

                IProgressCallback pc = null;
                // A progress display starts only above 50 objects. It cannot be aborted and
                // advances one step per object, labelled with the stub's name.
                if (objectGuids.Length > 50)
                {
                    pc = SystemInstances.Engine.StartLengthyOperation();
                    pc.Abortable = false;
                    string stTask = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StatisticsTask");
                    string stUnit = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StatisticsUnit");
                    pc.NextTask(stTask, objectGuids.Length, stUnit);
                }
                    
                foreach (Guid guid in objectGuids)
                {
                    // Errors for a single object are swallowed so one bad stub does not stop the
                    // count. Such an object also skips its progress step.
                    try
                    {
                        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, guid);
                        Debug.Assert(stub != null);
                        IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(stub.ObjectType);
                        Debug.Assert(factories != null);
                        if (factories != null && factories.Length > 0)
                        {
                            IObjectFactory factory = factories[0];
                            if (ot.ContainsKey(factory))
                                ot[factory] = (int)ot[factory] + 1;
                            else
                                ot[factory] = 1;
                        }
                        if(pc != null)
                            pc.TaskProgress(stub.Name);
                    }
                    catch { }
                }
                // Closes the progress display opened above; with 50 or fewer objects pc stays null
                // and nothing was shown.
                if(pc != null)
                    pc.Finish();

                _objectCountListView.Items.Clear();
                // A fresh image list is created on every reload. An icon's index is its position
                // right after it is added, and -1 leaves a row without an image. Rows are added in
                // Hashtable order, and the list view then sorts them ascending.
                _objectCountListView.SmallImageList = new ImageList();
                foreach (DictionaryEntry entry in ot)
                {
                    IObjectFactory factory = (IObjectFactory)entry.Key;
                    int nCount = (int)entry.Value;
                    int nIndex = -1;
                    if (factory.SmallIcon != null)
                    {
                        _objectCountListView.SmallImageList.Images.Add((Icon)factory.SmallIcon);
                        nIndex = _objectCountListView.SmallImageList.Images.Count - 1;
                    }
                    ListViewItem item = _objectCountListView.Items.Add(factory.Name, nIndex);
                    item.SubItems.Add(nCount.ToString());
                }

                {
                    // The accessor flag is read from the stored info object, and only the OK
                    // handler writes it back. The tab handler is then called directly to fill
                    // whichever editable tab is selected.
                    IProjectInfoObject pio = GetProjectInfoObject(false);
                    Debug.Assert(pio != null);
                    _generateAccessorsCheckBox.Checked = pio.GeneratePropertyAccessorFunctions;
                    OnTabControlSelectedIndexChanged(this, EventArgs.Empty);
                }
            }
            finally
            {
                // Runs even when a step above throws, so the cursor and the reload flag are always
                // restored.
                Cursor = Cursors.Default;
                _bDuringReload = false;
            }
		}


		/// <summary>
		/// Editor für ein Objekt festlegen
		/// </summary>
		/// <param name="nProjectHandle">Projekt-Handle</param>
		/// <param name="objectGuid">Objekt-Guid</param>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// Only stores the target and drops any cached object; nothing is loaded until Reload
			// or an accessor runs.
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;
		}
		#endregion

		#region Properties

		public int ProjectHandle
		{
			get{ return _nProjectHandle; }
		}

		/// <summary>
		/// writes the title's value to the underlaying project info object
		/// </summary>
        private void OnTitleTextBoxTextChanged(object sender, EventArgs e)
		{
            // check for illegal characters in the title
            if (_titleTextBox.Text.IndexOfAny(new char[] { '(', ')', ',' }) >= 0)
            {
                // An illegal character sets the error and returns before any write, so the info
                // object keeps the last valid title and the OK handler blocks while the error
                // stands. For example, typing "Lib (A)" one key at a time stores "Lib " and then
                // stops at the '('.
                _errorProvider.SetError(_titleTextBox, Strings.IllegalTitleCharacters);
                return;
            }

            // Outside reload, each valid change fetches the modifiable object and stores the whole
            // text. If no object can be fetched, Reload refreshes the dialog from the stored
            // object instead.
            if (_bDuringReload == false)
            {
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_TITLE, _titleTextBox.Text);
                else
                    Reload();
                // Cleared only after a valid write outside reload, which lets the OK handler pass
                // the title check again.
                _errorProvider.SetError(_titleTextBox, null);
            }
		}


		/// <summary>
		/// writes the author's name to the underlaying project info object
		/// </summary>
        private void OnAuthorTextBoxTextChanged(object sender, EventArgs e)
		{
			// Follows the same write-through pattern as the title but has no character check, so
			// any text, parentheses included, is stored.
			if (_bDuringReload == false)
			{
				IProjectInfoObject io = GetProjectInfoObject(true);
				if (io != null)
					io.PutValue(PROPERTY_AUTHOR, _authorTextBox.Text);
				else
					Reload();
			}
		}


		/// <summary>
		/// writes the company's name to the underlaying project info object
		/// </summary>
        private void OnCompanyTextBoxTextChanged(object sender, EventArgs e)
		{
            // check for illegal characters in the company
            if (_companyTextBox.Text.IndexOfAny(new char[] { '(', ')', ',' }) >= 0)
            {
                // Same rule as for the title: '(' , ')' and ',' are rejected, and the last valid
                // text stays stored.
                _errorProvider.SetError(_companyTextBox, Strings.IllegalCompanyCharacters);
                return;
            }
            
            if (_bDuringReload == false)
            {
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_COMPANY, _companyTextBox.Text);
                else
                    Reload();
                _errorProvider.SetError(_companyTextBox, null);
            }
		}


		/// <summary>
		/// writes the description's value to the underlaying project info object
		/// </summary>
        private void OnDescriptionTextBoxTextChanged(object sender, EventArgs e)
		{
			// The description box accepts Return and Tab, so line breaks and tab characters are
			// stored as part of the text.
			if (_bDuringReload == false)
			{
				IProjectInfoObject io = GetProjectInfoObject(true);
				if (io != null)
					io.PutValue(PROPERTY_DESCRIPTION, _descriptionTextBox.Text);
				else
					Reload();
			}
		}


		/// <summary>
		/// writes the version's value to the underlaying project info object
		/// </summary>
        private void OnVersionTextBoxTextChanged(object sender, EventArgs e)
        {
            IVersion version = null;
            try
            {
                // Parsing also runs during reload, so a stored version that does not parse still
                // flags the box. The third argument makes StringToValue rethrow, and the
                // exception's message becomes the error text.
                version = StringToValue(_versionTextBox.Text, IDX_VERSION, true) as IVersion;
                _errorProvider.SetError(_versionTextBox, null);
            }
            catch (Exception ex)
            {
                _errorProvider.SetError(_versionTextBox, ex.Message);
            }
            // Only a parsed IVersion object is stored, never the raw text. While the text is
            // invalid nothing is written, and the OK handler blocks on the error.
            if (_bDuringReload == false && version != null)
            {
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_VERSION, version);
                else
                    Reload();
            }
		}

        /// <summary>
        /// writes the released flag to the underlaying project info object
        /// </summary>
        private void OnReleasedCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (_bDuringReload == false)
            {
                // Stores the checkbox state as a Boolean. FillSummaryTabPage reads it back only
                // when the stored value is a Boolean.
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_RELEASED, _releasedCheckBox.Checked);
                else
                    Reload();
            }
        }

        private void OnDefaultNamespaceTextBoxTextChanged(object sender, EventArgs e)
        {
            if (_bDuringReload == false)
            {
                // Stored as plain text with no validation.
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_DEFAULTNAMESPACE, _defaultNamespaceTextBox.Text);
                else
                    Reload();
            }
        }

        #endregion

        #region IEditor METHODS

        public IEditor Editor
        {
            get { return this; }
        }

        public Form Form
        {
            get { return this; }
        }
        #endregion

        #region HELPER METHODS

        /// <summary>
        /// extracts and returns the project info object from the underlaying GMO
        /// </summary>
        /// <returns>the underlaying project info object</returns>
        private IProjectInfoObject GetProjectInfoObject(bool bToModify)
        {
            try
            {
                IMetaObject metaObject = null;
                // Picks the read-only or the modifiable fetch, then casts the meta object's
                // payload. Any exception, including one from a null meta object, yields null, and
                // so does a payload that is not an IProjectInfoObject.
                if (bToModify)
                    metaObject = GetObjectToModify();
                else
                    metaObject = GetObjectToRead();
                return metaObject.Object as IProjectInfoObject;
            }
            catch
            {
                return null;
            }
		}
    

        #endregion

		#region STATIC HELPERS

        /// <summary>
        /// converts the given value to its string representation
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>the string representation</returns>
        private string ValueToString(object value)
        {
            // Dates use the full date and time pattern, matching the file tab. Any other value
            // uses its own ToString, which for an IVersion is whatever that object returns.
            if (value is DateTime)
                return ((DateTime)value).ToString("F");
            return value.ToString();
        }


        /// <summary>
        /// converts the given string representation of a value to its value
        /// </summary>
        /// <param name="stValue">the string representation of the value</param>
        /// <param name="nTypeIndex">the data type to use for converting</param>
        /// <returns>the value</returns>
        private object StringToValue(string stValue, int nTypeIndex, bool bThrowException)
        {
            object value;
            try
            {
                // The conversion follows the type index, and the parsers use the current culture.
                // For example, "42" with IDX_NUMBER yields the Int32 42, "true" or "TRUE" with
                // IDX_BOOLEAN yields true, and any other index leaves the string unchanged. That
                // includes IDX_TEXT and the -1 of an empty combo selection.
                switch (nTypeIndex)
                {
                    case IDX_DATE:
                        value = DateTime.Parse(stValue);
                        break;
                    case IDX_NUMBER:
                        value = Int32.Parse(stValue);
                        break;
                    case IDX_BOOLEAN:
                        value = Boolean.Parse(stValue);
                        break;
                    case IDX_VERSION:
                        // A new version object is created by the component manager under
                        // GUID_VERSION and parses the text itself. A failure in FromString takes
                        // the same catch path as the other parsers.
                        IVersion version = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSION);
                        Debug.Assert(version != null);

                        version.FromString(stValue);

                        value = version;
                        break;
                    default:
                        value = stValue;
                        break;
                }
            }
            catch
            {
                // With bThrowException the original exception is rethrown so callers can show its
                // message. Otherwise a failure yields null, which UpdateControlStates treats as
                // different from any stored value.
                if (bThrowException)
                    throw;
                value = null;
            }
            return value;
        }


        /// <summary>
        /// gets the string representation of the given value's type
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>the string representation of the type</returns>
        private string GetTypeString(object value)
        {
            // Turns a value's type into the combo's display text.
            // OnPropertiesListViewSelectedIndexChanged later finds the combo entry again by
            // exactly that text.
            int index = GetTypeIndex(value);
            return _typeComboBox.Items[index].ToString();
        }


        /// <summary>
        /// gets the combo index that represents the given value's type
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>the combo index</returns>
        private int GetTypeIndex(object value)
        {
            // A value of any type not tested here, such as a long or a double, maps to the text
            // index. Editing that entry and pressing Modify therefore stores it back as a string.
            if (value is DateTime) return IDX_DATE;
            if (value is Boolean) return IDX_BOOLEAN;
            if (value is Int32) return IDX_NUMBER;
            if (value is IVersion) return IDX_VERSION;
            return IDX_TEXT;
        }
        #endregion

        #region HELPER METHODS
  
        /// <summary>
        /// gets the library categories from the underlaying project info object as string
        /// </summary>
        /// <returns>a string representing the library categories</returns>
        private string GetLibraryCategoriesString()
        {
            // Both keys must hold arrays of the expected types. If either is missing or holds
            // another type, the box shows an empty string.
            IProjectInfoObject pio = GetProjectInfoObject(false);
            Debug.Assert(pio != null);

            LibraryCategory[] libraryCategories = pio.GetValue(PROPERTY_LIBRARYCATEGORIES) as LibraryCategory[];
            Guid[] libraryCategoryIds = pio.GetValue(PROPERTY_LIBRARYCATEGORYIDS) as Guid[];

            if (libraryCategories == null || libraryCategoryIds == null)
                return string.Empty;

            // Maps each category by its Id so every selected id can be given a name; when two
            // categories share an Id, the later one wins. Names are joined in the order of the
            // selected ids, so names A and B give "A; B".
            Dictionary<Guid, LibraryCategory> mapLibraryCategories = new Dictionary<Guid, LibraryCategory>();
            foreach (LibraryCategory libraryCategory in libraryCategories)
                mapLibraryCategories[libraryCategory.Id] = libraryCategory;

            string[] displayNames = new string[libraryCategoryIds.Length];
            for (int i = 0; i < displayNames.Length; i++)
                displayNames[i] = LibraryCategoryUtil.GetDisplayName(libraryCategoryIds[i], mapLibraryCategories);

            return string.Join("; ", displayNames);
        }
        #endregion
        #region OBSERVE CONTROLS

        /// <summary>
        /// disables/enables the add/modify/remove buttons
        /// </summary>
        private void OnKeyTextBoxTextChanged(object sender, System.EventArgs e)
        {
            // Key, type and value edits all recompute the button states, because each can change
            // whether the entry exists or whether the typed value differs from the stored one.
            UpdateControlStates();
        }


        /// <summary>
        /// disables/enables the add/modify/remove buttons
        /// </summary>
        private void OnTypeComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }


        /// <summary>
        /// disables/enables the add/modify/remove buttons
        /// </summary>
        private void OnValueTextBoxTextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }


        /// <summary>
        /// updates the state of the add/modify/remove buttons
        /// </summary>
        private void UpdateControlStates()
        {
            // The info object is needed to decide. If it cannot be read, the three buttons keep
            // their previous state, while the licensing controls below are still updated.
            IProjectInfoObject pio = GetProjectInfoObject(false);
            if (pio != null)
            {
                string stKey = _keyTextBox.Text.Trim();
                if (stKey.Length != 0)
                {
                    // The key is trimmed before the lookup, just as Add, Modify and Remove trim
                    // it. Modify needs the parsed value to differ: with a stored Int32 5, type
                    // Number and text "5", it stays disabled, and with "6" it is enabled. Text
                    // that fails to parse becomes null, which differs from any stored value, so
                    // Modify is enabled and the click then reports the parse error.
                    bool bExisting = pio.ContainsValue(stKey);
                    object value = StringToValue(_valueTextBox.Text, _typeComboBox.SelectedIndex, false);
                    bool bDifferent = bExisting && !object.Equals(value, pio.GetValue(stKey));
                    _addButton.Enabled = (stKey.Length != 0) && !bExisting;
                    _modifyButton.Enabled = (stKey.Length != 0) && bExisting && bDifferent;
                    _removeButton.Enabled = (stKey.Length != 0) && bExisting;
                }
                else
                {
                    _addButton.Enabled = false;
                    _modifyButton.Enabled = false;
                    _removeButton.Enabled = false;
                }
            }
            // The four licensing fields and their labels follow the dongle checkbox whether or not
            // an info object was found.
            _firmCodeLabel.Enabled = _activateDongleLicensingCheckBox.Checked;
            _firmCodeTextBox.Enabled = _activateDongleLicensingCheckBox.Checked;
            _productCodeLabel.Enabled = _activateDongleLicensingCheckBox.Checked;
            _productCodeTextBox.Enabled = _activateDongleLicensingCheckBox.Checked;
            _activationMailLabel.Enabled = _activateDongleLicensingCheckBox.Checked;
            _activationMailTextBox.Enabled = _activateDongleLicensingCheckBox.Checked;
            _activationUrlLabel.Enabled = _activateDongleLicensingCheckBox.Checked;
            _activationUrlTextBox.Enabled = _activateDongleLicensingCheckBox.Checked;
        }

        #endregion

        #region USER-INTERFACE HANDLERS

        /// <summary>
        /// reacts on a change of the tab control's selected index
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the arguments</param>
        private void OnTabControlSelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Set for the whole fill so that filling the text boxes does not trigger writes.
                // The finally clears it again, including when Reload is the caller.
                _bDuringReload = true;
                // Only the three editable tabs are refilled on selection; file and statistics
                // values come from Reload alone.
                if (_tabControl.SelectedTab == _summaryTabPage)
                {
                    FillSummaryTabPage();
                }
                else if (_tabControl.SelectedTab == _propertiesTabPage)
                {
                    FillPropertiesTabPage();
                }
                else if (_tabControl.SelectedTab == _licensingTabPage)
                {
                    FillLicensingTabPage();
                }
            }
            finally
            {
                _bDuringReload = false;
            }
        }


        /// <summary>
        /// fills the properties tab page with values of the underlaying project info object
        /// </summary>
        private void FillPropertiesTabPage()
        {
            // Rebuilds the list from the info object's keys, skipping the two category keys. Each
            // row holds key, display value and type text in that column order, and the selection
            // handler and printing read those columns by index.
            IProjectInfoObject pio = GetProjectInfoObject(false);
            if (pio != null)
            {
                _propertiesListView.Items.Clear();
                string[] keys = pio.Keys;
                if (keys != null)
                {
                    foreach (string stKey in keys)
                    {
                        // do not show out LibraryCategories
                        if (stKey == PROPERTY_LIBRARYCATEGORIES
                            || stKey == PROPERTY_LIBRARYCATEGORYIDS)
                        {
                            continue;
                        }
                        object value = pio.GetValue(stKey);
                        string stValue = ValueToString(value);
                        ListViewItem item = _propertiesListView.Items.Add(stKey);
                        item.SubItems.Add(stValue);
                        item.SubItems.Add(GetTypeString(value));
                    }
                }
            }

            // Makes sure a type is selected, so the value fields start with the first entry when
            // nothing was chosen yet.
            if (_typeComboBox.SelectedIndex < 0)
                _typeComboBox.SelectedIndex = 0;
        }


        /// <summary>
        /// fills the summary tab page with values of the underlaying project info object
        /// </summary>
        private void FillSummaryTabPage()
        {
            IProjectInfoObject pio = GetProjectInfoObject(false);
            if (pio != null)
            {
                // Each box gets the stored value's ToString, or an empty string when the key is
                // absent. The released flag is checked only when it is stored as a Boolean true.
                // When the tab handler is the caller, its reload flag keeps the change handlers
                // from writing these texts back.
                _titleTextBox.Text = pio.ContainsValue(PROPERTY_TITLE) ? pio.GetValue(PROPERTY_TITLE).ToString() : string.Empty;
                _authorTextBox.Text = pio.ContainsValue(PROPERTY_AUTHOR) ? pio.GetValue(PROPERTY_AUTHOR).ToString() : string.Empty;
                _companyTextBox.Text = pio.ContainsValue(PROPERTY_COMPANY) ? pio.GetValue(PROPERTY_COMPANY).ToString() : string.Empty;
                _descriptionTextBox.Text = pio.ContainsValue(PROPERTY_DESCRIPTION) ? pio.GetValue(PROPERTY_DESCRIPTION).ToString() : string.Empty;
                _versionTextBox.Text = pio.ContainsValue(PROPERTY_VERSION) ? pio.GetValue(PROPERTY_VERSION).ToString() : string.Empty;
                _releasedCheckBox.Checked = pio.ContainsValue(PROPERTY_RELEASED) && (pio.GetValue(PROPERTY_RELEASED) is Boolean) ? (Boolean)pio.GetValue(PROPERTY_RELEASED) : false;
                _defaultNamespaceTextBox.Text = pio.ContainsValue(PROPERTY_DEFAULTNAMESPACE) ? pio.GetValue(PROPERTY_DEFAULTNAMESPACE).ToString() : string.Empty;
                _categoriesTextBox.Text = GetLibraryCategoriesString();
            }
        }

        /// <summary>
        /// fills the licensing tab page with values of the underlaying project info object
        /// </summary>
        private void FillLicensingTabPage()
        {
            IProjectInfoObject pio = GetProjectInfoObject(false);
            if (pio != null)
            {
                // Uses the same pattern as the summary tab, with the codes shown through the
                // ToString of whatever was stored. UpdateControlStates then enables the fields to
                // match the loaded checkbox.
                _firmCodeTextBox.Text = pio.ContainsValue(PROPERTY_FIRMCODE) ? pio.GetValue(PROPERTY_FIRMCODE).ToString() : string.Empty;
                _productCodeTextBox.Text = pio.ContainsValue(PROPERTY_PRODUCTCODE) ? pio.GetValue(PROPERTY_PRODUCTCODE).ToString() : string.Empty;
                _activationUrlTextBox.Text = pio.ContainsValue(PROPERTY_ACTIVATIONURL) ? pio.GetValue(PROPERTY_ACTIVATIONURL).ToString() : string.Empty;
                _activationMailTextBox.Text = pio.ContainsValue(PROPERTY_ACTIVATIONMAIL) ? pio.GetValue(PROPERTY_ACTIVATIONMAIL).ToString() : string.Empty;
                _activateDongleLicensingCheckBox.Checked = pio.ContainsValue(PROPERTY_ACTIVATEDONGLELICENSING) && (pio.GetValue(PROPERTY_ACTIVATEDONGLELICENSING) is Boolean) ? (Boolean)pio.GetValue(PROPERTY_ACTIVATEDONGLELICENSING) : false;
                UpdateControlStates();
            }
        }


        /// <summary>
        /// reacts on a change of the properties list view's selected index
        /// </summary>
        private void OnPropertiesListViewSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Copies the single selected row into the edit fields. Setting the key already
            // triggers UpdateControlStates, and the type and value assignments trigger it again,
            // so the final state matches the whole row. With no selection, the fields reset to an
            // empty key and the first type.
            if (_propertiesListView.SelectedItems.Count == 1)
            {
                ListViewItem item = _propertiesListView.SelectedItems[0];
                _keyTextBox.Text = item.Text;
                // The type column holds the combo text written by GetTypeString, so the exact-text
                // search finds the matching entry.
                _typeComboBox.SelectedIndex = _typeComboBox.FindStringExact(item.SubItems[2].Text);
                _valueTextBox.Text = item.SubItems[1].Text;
            }
            else
            {
                _keyTextBox.Text = string.Empty;
                _typeComboBox.SelectedIndex = 0;
                _valueTextBox.Text = string.Empty;
            }
        }


        /// <summary>
        /// reacts on a click of the add button
        /// </summary>
        private void OnAddButtonClick(object sender, System.EventArgs e)
        {
            // The parsed value is stored first, and the row is added only if that succeeds; a
            // parse error is shown through the message service and nothing changes. The list
            // view's ascending sort places the new row, and selecting it refills the edit fields
            // through the selection handler.
            IProjectInfoObject pio = GetProjectInfoObject(true);
            if (pio != null)
            {
                try
                {
                    string stKey = _keyTextBox.Text.Trim();
                    object value = StringToValue(_valueTextBox.Text, _typeComboBox.SelectedIndex, true);
                    pio.PutValue(stKey, value);

                    string stValue = ValueToString(value);
                    ListViewItem item = _propertiesListView.Items.Add(stKey);
                    item.SubItems.Add(stValue);
                    item.SubItems.Add(GetTypeString(value));
                    item.Selected = true;
                    UpdateControlStates();
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }


        /// <summary>
        /// reacts on a click of the modify button
        /// </summary>
        private void OnModifyButtonClick(object sender, System.EventArgs e)
        {
            IProjectInfoObject pio = GetProjectInfoObject(true);
            if (pio != null)
            {
                try
                {
                    string stKey = _keyTextBox.Text.Trim();
                    object value = StringToValue(_valueTextBox.Text, _typeComboBox.SelectedIndex, true);
                    pio.PutValue(stKey, value);

                    string stValue = ValueToString(value);
                    ListViewItem item = null;
                    // Finds the row by an exact, case-sensitive match on the key text, which was
                    // trimmed the same way when the row was added.
                    foreach (ListViewItem i in _propertiesListView.Items)
                    {
                        if (i.Text == stKey)
                        {
                            item = i;
                            break;
                        }
                    }
                    Debug.Assert(item != null);
                    item.Text = stKey;
                    item.SubItems[1].Text = stValue;
                    item.SubItems[2].Text = GetTypeString(value);
                    item.Selected = true;
                    UpdateControlStates();
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }


        /// <summary>
        /// reacts on a click of the remove button
        /// </summary>
        private void OnRemoveButtonClick(object sender, System.EventArgs e)
        {
            // Removes the key from the info object, then its row. No parsing is involved, so this
            // handler has no try block.
            IProjectInfoObject pio = GetProjectInfoObject(true);
            if (pio != null)
            {
                string stKey = _keyTextBox.Text.Trim();
                pio.RemoveValue(stKey);

                ListViewItem item = null;
                foreach (ListViewItem i in _propertiesListView.Items)
                {
                    if (i.Text == stKey)
                    {
                        item = i;
                        break;
                    }
                }
                Debug.Assert(item != null);
                item.Remove();
                UpdateControlStates();
            }
        }
        #endregion
        #region INTERFACE IModalEditorView

        private void OnOkButtonClick(object sender, System.EventArgs e)
        {
            // check for error and return none, so dialog is not closed
            if (!string.IsNullOrEmpty(_errorProvider.GetError(_titleTextBox)))
            {
                _tabControl.SelectedTab = _summaryTabPage;
                SystemInstances.Engine.MessageService.Error(_errorProvider.GetError(_titleTextBox));
                _titleTextBox.Focus();
                // The form closes only when the handler sets OK at the end (the button carries no
                // DialogResult: Mono closes a modal form as soon as a button sets it, before this
                // handler runs). The checks run in order: title, company, version, firm code,
                // product code. The first error found selects its tab and stops.
                DialogResult = DialogResult.None;
                return;
            }

            if (!string.IsNullOrEmpty(_errorProvider.GetError(_companyTextBox)))
            {
                _tabControl.SelectedTab = _summaryTabPage;
                SystemInstances.Engine.MessageService.Error(_errorProvider.GetError(_companyTextBox));
                _companyTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            if (!string.IsNullOrEmpty(_errorProvider.GetError(_versionTextBox)))
            {
                _tabControl.SelectedTab = _summaryTabPage;
                SystemInstances.Engine.MessageService.Error(_errorProvider.GetError(_versionTextBox));
                _versionTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            if (!string.IsNullOrEmpty(_errorProvider.GetError(_firmCodeTextBox)))
            {
                _tabControl.SelectedTab = _licensingTabPage;
                SystemInstances.Engine.MessageService.Error(_errorProvider.GetError(_firmCodeTextBox));
                _firmCodeTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            if (!string.IsNullOrEmpty(_errorProvider.GetError(_productCodeTextBox)))
            {
                _tabControl.SelectedTab = _licensingTabPage;
                SystemInstances.Engine.MessageService.Error(_errorProvider.GetError(_productCodeTextBox));
                _productCodeTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            // The accessor flag is written only if a modifiable object was already fetched during
            // this session, which the accessor checkbox handler arranges by fetching one. If
            // nothing was edited, the dialog closes without writing it.
            if (_metaObject != null && _metaObject.IsToModify)
            {
                IProjectInfoObject pio = GetProjectInfoObject(true);
                if (pio != null)
                {
                    try
                    {
                        // The setter can throw. Its message is then shown through the resource
                        // pattern, and the dialog stays open with focus on the checkbox.
                        pio.GeneratePropertyAccessorFunctions = _generateAccessorsCheckBox.Checked;
                    }
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(string.Format(Strings.ERROR_ChangeSettingGeneratePropertyAccessPOUs, ex.Message));
                        _generateAccessorsCheckBox.Focus();
                        DialogResult = DialogResult.None;
                        return;
                    }
                }
            }
            DialogResult = DialogResult.OK;
        }
        #endregion

        #region ILIBRARYCATEGORIESDIALOG

        private void OnCategoriesButtonClick(object sender, EventArgs e)
        {
            // Reads through the read-only object and fetches the modifiable one only after the
            // dialog returns OK, so cancelling leaves the cache as it was. Missing arrays are
            // replaced by empty ones, so the dialog always receives arrays.
            IProjectInfoObject pio = GetProjectInfoObject(false);
            Debug.Assert(pio != null);

            LibraryCategory[] allCategories = pio.GetValue(PROPERTY_LIBRARYCATEGORIES) as LibraryCategory[];
            Guid[] selectedCategoryIds = pio.GetValue(PROPERTY_LIBRARYCATEGORYIDS) as Guid[];

            if (allCategories == null)
                allCategories = new LibraryCategory[0];

            if (selectedCategoryIds == null)
                selectedCategoryIds = new Guid[0];

            using (LibraryCategoriesDialog dlg = new LibraryCategoriesDialog())
            {
                dlg.Initialize(allCategories, selectedCategoryIds);
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                pio = GetProjectInfoObject(true);
                if (pio != null)
                {
                    // Both the full category list and the selection are taken from the dialog and
                    // stored, and the summary text is then rebuilt from the stored values.
                    pio.PutValue(PROPERTY_LIBRARYCATEGORIES, dlg.AllCategories);
                    pio.PutValue(PROPERTY_LIBRARYCATEGORYIDS, dlg.SelectedCategories);

                    _categoriesTextBox.Text = GetLibraryCategoriesString();
                }
            }
        }
        #endregion

        #region IPrintable METHODS

        public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
        {
            // Refills the editable tabs from the info object, so the printout shows stored values
            // even for tabs that were never opened. File and statistics rows use whatever the last
            // Reload put there.
            FillSummaryTabPage();
            FillPropertiesTabPage();
            FillLicensingTabPage();

            List<string> attributes = new List<string>();
            // Only the attribute flags that are set are listed, by their checkbox captions, joined
            // with commas.
            if (_readOnlyCheckBox.Checked) attributes.Add(_readOnlyCheckBox.Text);
            if (_hiddenCheckBox.Checked) attributes.Add(_hiddenCheckBox.Text);
            if (_archiveCheckBox.Checked) attributes.Add(_archiveCheckBox.Text);
            if (_systemCheckBox.Checked) attributes.Add(_systemCheckBox.Text);

            List<string[]> itemsFile = new List<string[]>();
            itemsFile.Add(new string[] { _nameLabel.Text, _nameTextBox.Text });
            itemsFile.Add(new string[] { _locationLabel.Text, _locationTextBox.Text });
            itemsFile.Add(new string[] { _sizeLabel.Text, _sizeTextBox.Text });
            itemsFile.Add(new string[] { _msdosNameLabel.Text, _msdosNameTextBox.Text });
            itemsFile.Add(new string[] { _createdLabel.Text, _createdTextBox.Text });
            itemsFile.Add(new string[] { _changedLabel.Text, _changedTextBox.Text });
            itemsFile.Add(new string[] { _lastAccessLabel.Text, _lastAccessTextBox.Text });
            itemsFile.Add(new string[] { _attributesLabel.Text, string.Join(", ", attributes.ToArray()) });
            itemsFile.Add(new string[] { _lastSavedWithLabel.Text, _lastSavedWithTextBox.Text });

            List<string[]> itemsSummary = new List<string[]>();
            itemsSummary.Add(new string[] { _companyLabel.Text, _companyTextBox.Text });
            itemsSummary.Add(new string[] { _titleLabel.Text, _titleTextBox.Text });
            // The released flag is printed as the checkbox caption in parentheses after the
            // version text.
            itemsSummary.Add(new string[] { _versionLabel.Text, _versionTextBox.Text + (_releasedCheckBox.Checked ? " (" + _releasedCheckBox.Text + ")" : string.Empty) });
            itemsSummary.Add(new string[] { _categoryLabel.Text, _categoriesTextBox.Text });
            itemsSummary.Add(new string[] { _defaultNamespaceLabel.Text, _defaultNamespaceTextBox.Text });
            itemsSummary.Add(new string[] { _authorLabel.Text, _authorTextBox.Text });
            itemsSummary.Add(new string[] { _descriptionLabel.Text, _descriptionTextBox.Text });

            List<string[]> itemsProperties = new List<string[]>();
            foreach (ListViewItem item in _propertiesListView.Items)
            {
                // Each property prints as its key plus "[type] value", read from the list view's
                // columns by index.
                itemsProperties.Add(new string[] { item.SubItems[0].Text, "[" + item.SubItems[2].Text + "] " + item.SubItems[1].Text });
            }

            List<string[]> itemsStatistics = new List<string[]>();
            foreach (ListViewItem item in _objectCountListView.Items)
            {
                itemsStatistics.Add(new string[] { item.SubItems[0].Text, item.SubItems[1].Text });
            }

            // Rows are label/value pairs. A tab caption paired with null starts each section, in
            // the order file, summary, properties, statistics.
            List<string[]> items = new List<string[]>();
            items.Add(new string[] { _fileTabPage.Text, null });
            items.AddRange(itemsFile);
            items.Add(new string[] { _summaryTabPage.Text, null });
            items.AddRange(itemsSummary);
            items.Add(new string[] { _propertiesTabPage.Text, null });
            items.AddRange(itemsProperties);
            items.Add(new string[] { _statisticsTabPage.Text, null });
            items.AddRange(itemsStatistics);

            return new ProjectInfoPrintPainter(items.ToArray());
        }
        #endregion

        #region GENERATE ACCESSORS

        private void OnGenerateAccessorsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // The change itself is not stored here. Fetching the modifiable object is what makes
            // the OK handler write the checkbox state, since that write happens only when the
            // cache holds a modifiable object.
            if (_bDuringReload == false)
            {
                GetProjectInfoObject(true);
            }
        }
        #endregion
        #region SAVE SETTINGS

        protected override void OnClosing(CancelEventArgs e)
        {
            // Saves the dialog state under STATE_GUID on every close attempt, before the base
            // closing logic runs.
            DialogHelper.StoreState(this, STATE_GUID);
            base.OnClosing(e);
        }
        #endregion

        #region DONGLE LICENSING

        /// <summary>
        /// Component id passed to the component manager to create the IVersion objects that
        /// StringToValue fills.
        /// </summary>
        private static readonly Guid GUID_VERSION = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

        /// <summary>
        /// writes dongle licensing activation value
        /// </summary>
        private void OnActivateDongleLicensingCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Writes the flag unless a reload is running. The enabled states are then always
            // refreshed and the codes re-validated, so errors appear or clear together with the
            // checkbox; the parsed codes themselves are discarded here.
            if (_bDuringReload == false)
            {
                IProjectInfoObject io = GetProjectInfoObject(true);
                if (io != null)
                    io.PutValue(PROPERTY_ACTIVATEDONGLELICENSING, _activateDongleLicensingCheckBox.Checked);
                else
                    Reload();
            }

            UpdateControlStates();

            int c1;
            int c2;
            CheckFirmCodeAndProductCode(out c1, out c2);
        }


        /// <summary>
        /// check firm code and product code
        /// </summary>
        /// <param name="firmCode">firm code</param>
        /// <param name="productCode">product code</param>
        /// <returns>bool, if codes are ok</returns>
        private bool CheckFirmCodeAndProductCode(out int firmCode, out int productCode)
        {
            // Starts with zero codes and no errors. When licensing is off it returns true at once,
            // so earlier code errors disappear and the OK handler no longer blocks on them.
            firmCode = 0;
            productCode = 0;
            _errorProvider.SetError(_firmCodeTextBox, null);
            _errorProvider.SetError(_productCodeTextBox, null);

            if (_activateDongleLicensingCheckBox.Checked)
            {
                try
                {
                    // Parsed as unsigned and then cast to int, which in the default unchecked
                    // context keeps the bits, so "4294967295" becomes -1. Empty text, a negative
                    // number or anything above 4294967295 fails, and the exception's message
                    // becomes the error.
                    firmCode = (int)uint.Parse(_firmCodeTextBox.Text);
                }
                catch (Exception ex)
                {
                    _errorProvider.SetError(_firmCodeTextBox, ex.Message);
                    // The firm code is checked first. While it is invalid, the product code is not
                    // checked and shows no error.
                    return false;
                }

                try
                {
                    productCode = (int)uint.Parse(_productCodeTextBox.Text);
                }
                catch (Exception ex)
                {
                    _errorProvider.SetError(_productCodeTextBox, ex.Message);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// load value and store it in properties
        /// </summary>
        private void OnFirmCodeTextBoxTextChanged(object sender, EventArgs e)
        {
            // Each of the four licensing fields triggers the same full update, which validates
            // both codes and rewrites all four values.
            UpdateLicensingProperties();
        }


        /// <summary>
        /// load value and store it in properties
        /// </summary>
        private void OnProductCodeTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateLicensingProperties();
        }


        /// <summary>
        /// load value and store it in properties
        /// </summary>
        private void OnActivationUrlTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateLicensingProperties();
        }


        /// <summary>
        /// load value and store it in properties
        /// </summary>
        private void OnActivationMailTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateLicensingProperties();
        }


        /// <summary>
        /// reacts on a update licensing request
        /// </summary>
        private void UpdateLicensingProperties()
        {
            if (_bDuringReload == false)
            {
                int firmCode;
                int productCode;
                // All four values are written together, and only when both codes parse. While a
                // code is invalid, edits to the URL or mail text are not stored either. When
                // licensing is off, both codes are stored as 0.
                if (CheckFirmCodeAndProductCode(out firmCode, out productCode))
                {
                    IProjectInfoObject io = GetProjectInfoObject(true);
                    if (io != null)
                    {
                        io.PutValue(PROPERTY_FIRMCODE, firmCode);
                        io.PutValue(PROPERTY_PRODUCTCODE, productCode);
                        io.PutValue(PROPERTY_ACTIVATIONURL, _activationUrlTextBox.Text);
                        io.PutValue(PROPERTY_ACTIVATIONMAIL, _activationMailTextBox.Text);
                    }
                    else
                        Reload();
                }
            }
        }
        #endregion
    }
}
