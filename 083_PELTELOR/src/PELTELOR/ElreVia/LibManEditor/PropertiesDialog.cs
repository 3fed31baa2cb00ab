namespace PELTELOR.ElreVia.LibManEditor
{
	using System;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.ComponentModel;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.Utilities;
	
	#region class PropertiesDialog
	
	/// <summary>
	/// This dialog allows users to edit properties of libraries.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.LibManEditor.LibraryManager.chm::/Properties_of_library.htm")]
	public class PropertiesDialog : Form
	{
		#region Constructor/Destructor
		
		/// <summary>
		/// Constructs a new dialog.
		/// </summary>
		public PropertiesDialog()
		{
			InitializeComponent();
		}
		
		#endregion
		
		#region Public Methods/Attributes
		
		/// <summary>
		/// Initializes the dialog with the given ILibManItems.
		/// </summary>
		/// <param name="lmo">The library manager object containing the given library manager items.</param>
		/// <param name="itemIds">The ids of the library manager items for which to show the properties.</param>
		public void Initialize(ILibManObject lmo, long[] itemIds)
		{
			if(lmo == null) {
				throw new ArgumentNullException("lmo");
			}
			if(itemIds == null) {
				throw new ArgumentNullException("itemIds");
			}
			
			_lmis = new ILibManItem[itemIds.Length];
			for(int i = 0; i < itemIds.Length; i++) {
				_lmis[i] = lmo.Find(itemIds[i]);
			}
			
			// Only a single library gets its name added to the caption.
			if(_lmis.Length == 1) {
				this.Text = string.Format("{0} - {1}", this.Text, _lmis[0].Name);
			}
		}
		
		/// <summary>
		/// Gets the namespace.
		/// </summary>
		public string Namespace
		{
			get
			{
				return _stNamespace;
			}
		}
		
		/// <summary>
		/// Gets the default library.
		/// </summary>
		public string DefaultLibrary
		{
			get
			{
				return _stDefaultLibrary;
			}
		}
		
		/// <summary>
		/// Gets the version.
		/// </summary>
		public string Version
		{
			get
			{
				return _stVersion;
			}
		}
		
		/// <summary>
		/// Gets the display setting.
		/// </summary>
		public CheckState HideWhenReferencedAsDependency
		{
			get
			{
				return _hideWhenReferencedAsDependency;
			}
		}
		
		/// <summary>
		/// Gets the display setting.
		/// </summary>
		public CheckState PublishSymbolsInContainer
		{
			get
			{
				return _publishSymbolsInContainer;
			}
		}
		
		/// <summary>
		/// Gets the qualified access flag.
		/// </summary>
		public CheckState QualifiedAccessOnly
		{
			get
			{
				return _qualifiedAccessOnly;
			}
		}
		
		#endregion
		
		#region Overrides: OnLoad, Dispose
		
		/// <summary>
		/// This function is called after the dialog has been created.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Initialize must be called before the dialog is shown. Otherwise loading fails here.
			if(_lmis == null) {
				throw new InvalidOperationException("This dialog has not been initialized yet.");
			}
			
			if(_lmis.Length < 1) {
				throw new InvalidOperationException("Must be initialized with at least one library.");
			}
			
			// namespace and default library settings
			if(_lmis.Length == 1) {
				_generalGroupBox.Enabled = true;
				_namespaceTextBox.Text = _lmis[0].Namespace;
				if(_lmis[0] is IPlaceholderLibManItem) {
					_defaultLibraryTextBox.Text = ((IPlaceholderLibManItem) _lmis[0]).DefaultResolution;
					_defaultLibraryLabel.Enabled = true;
					_defaultLibraryTextBox.Enabled = true;
					_defaultLibraryButton.Enabled = true;
				} else {
					// the default library option makes no sense for normal libraries or dependencies
					_defaultLibraryLabel.Enabled = false;
					_defaultLibraryTextBox.Enabled = false;
					_defaultLibraryButton.Enabled = false;
				}
			} else {
				// With several libraries the namespace and default library cannot be edited,
				// because no single value applies.
				_generalGroupBox.Enabled = false;
			}
			
			bool bIsAllManaged = false;
			
			// version settings
			bool bIsSpecific = true;
			// Both flags start true and are only ever cleared. A mix of exact and non-exact
			// versions clears both, so neither radio button is checked.
			bool bIsNewest = true;
			string stSpecificVersion = null;
			LList<Version> versions = new LList<Version>();
			// On the first item the candidate list is filled from every library whose title and
			// company match, ignoring case. Later items can only remove candidates.
			bool bFirstIteration = true;
			foreach(ILibManItem lmi in _lmis) {
				// only consider managed libraries for version handling
				if(lmi is IManagedLibManItem) {
					// This is set by any managed item and cleared only by a placeholder. Items
					// that are neither leave it untouched.
					bIsAllManaged = true;
					
					string stTitle;
					AbstractVersion version;
					string stCompany;
					bool bParsed = Common.ParseDisplayName(lmi.Name, out stTitle, out version, out stCompany);
					Debug.Assert(bParsed);
					
					if(version is ExactVersion) {
						bIsNewest = false;
						if(stSpecificVersion == null) {
							// first iteration
							stSpecificVersion = version.ToString();
						} else if(stSpecificVersion != version.ToString()) {
							// not all versions are equal
							stSpecificVersion = String.Empty;
						}
					} else {
						bIsSpecific = false;
					}
					
					// look which explicit versions make sense to offer
					if(bFirstIteration) {
						// first iteration: all managed libraries with the right name are good
						IManagedLibrary[] libs = Common.ManagedLibraryMgr.GetAllLibraries(true);
						Debug.Assert(libs != null);
						foreach(IManagedLibrary lib in libs) {
							if(String.Compare(lib.Title, stTitle, StringComparison.OrdinalIgnoreCase) == 0 &&
							   String.Compare(lib.Company, stCompany, StringComparison.OrdinalIgnoreCase) == 0) {
								versions.Add((Version) lib.Version);
							}
						}
					} else {
						// all other iterations: remove all versions for which no corresponding library is available
						for(int i = versions.Count - 1; i >= 0; i--) {
							string stLib = String.Format("{0}, {1} ({2})", stTitle, versions[i], stCompany);
							IManagedLibraryRepository repository;
							IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(stLib, out repository);
							if(lib == null) {
								// The walk runs backwards so that RemoveAt never shifts entries
								// that have not been checked yet.
								versions.RemoveAt(i);
							}
						}
					}
					
				} else if(lmi is IPlaceholderLibManItem) {
					// dummy libraries cannot be handled correctly, so disable anything version related
					bIsAllManaged = false;
					// Once a placeholder is seen, the loop stops and all version state is reset,
					// whatever managed items came before it. The version group ends up disabled.
					bIsNewest = false;
					bIsSpecific = false;
					stSpecificVersion = null;
					versions.Clear();
					break;
				}
				
				bFirstIteration = false;
			}
			
			// apply version settings to controls
			_versionGroupBox.Enabled = bIsAllManaged;
			// With mixed versions both radio buttons stay unchecked. OK then saves an empty
			// version.
			_specificVersionRadioButton.Checked = bIsSpecific;
			_newestVersionRadioButton.Checked = bIsNewest;
			_specificVersionComboBox.Text = String.IsNullOrEmpty(stSpecificVersion) ? String.Empty : stSpecificVersion;
			foreach(Version version in versions) {
				_specificVersionComboBox.Items.Add(version);
			}
			
			// visibility settings
			CheckState? cs1 = null;
			CheckState? cs2 = null;
			CheckState? cs3 = null;
			
			foreach(ILibManItem lmi in _lmis) {
				// handle publish symbols in container setting
				bool psic, hwrat;
				if(lmi is IExtendedLibManItemAttributes) {
					psic = ((IExtendedLibManItemAttributes) lmi).PublishSymbolsInContainer;
					hwrat = ((IExtendedLibManItemAttributes) lmi).HideWhenReferencedAsDependency;
				} else {
					// Items without the extended attributes count as publishing symbols and not
					// hidden.
					psic = true;
					hwrat = false;
				}
				
				// Each state stays null until the first item and then follows the first
				// disagreement. For example, publish values true, false, true give Checked, then
				// Indeterminate. Indeterminate has no case, so it never changes back.
				if(cs1.HasValue) {
					switch(cs1.Value) {
						case CheckState.Checked:
							if(psic == false) {
								cs1 = CheckState.Indeterminate;
							}
							break;
						case CheckState.Unchecked:
							if(psic == true) {
								cs1 = CheckState.Indeterminate;
							}
							break;
					}
				} else {
					cs1 = (psic ? CheckState.Checked : CheckState.Unchecked);
				}
				
				if(cs2.HasValue) {
					switch(cs2.Value) {
						case CheckState.Checked:
							if(hwrat == false) {
								cs2 = CheckState.Indeterminate;
							}
							break;
						case CheckState.Unchecked:
							if(hwrat == true) {
								cs2 = CheckState.Indeterminate;
							}
							break;
					}
				} else {
					cs2 = (hwrat ? CheckState.Checked : CheckState.Unchecked);
				}
				
				//check for qualified access setting
				bool bqao;
				if (lmi is IExtendedLibManItemAttributes4)
				{
					bqao = ((IExtendedLibManItemAttributes4) lmi).QualifiedOnly;
				}
				else
				{
					// Items without this interface count as not restricted to qualified access.
					bqao = false;
				}
					
				
				if(cs3.HasValue) {
					switch(cs3.Value) {
						case CheckState.Checked:
							if(bqao == false) {
								cs3 = CheckState.Indeterminate;
							}
							break;
						case CheckState.Unchecked:
							if(bqao == true) {
								cs3 = CheckState.Indeterminate;
							}
							break;
					}
				} else {
					cs3 = (bqao ? CheckState.Checked : CheckState.Unchecked);
				}
			}
			
			// apply visibility settings to controls
			_publishCheckBox.CheckState = (CheckState) cs1;
			// These casts cannot fail. OnLoad has already thrown for an empty list, so the loop
			// assigned every state at least once.
			_hideCheckBox.CheckState = (CheckState) cs2;
			_cbQualifiedOnly.CheckState = (CheckState) cs3;
			UpdateControlStates();
		}
		
		/// <summary>
		/// Releases the resources used by the dialog.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Updates the enable state of controls.
		/// </summary>
		private void UpdateControlStates()
		{
			// The combo box can be edited only while the specific-version option is selected. Both
			// radio handlers call this so the state follows either change.
			_specificVersionComboBox.Enabled = _specificVersionRadioButton.Checked;
		}
		
		#endregion
		
		#region Event-Handler
		private void _specificVersionRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}
		
		private void _newestVersionRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}
		
		private void _okButton_Click(object sender, EventArgs e)
		{
			// The namespace is validated only in single-library mode, matching the group box that
			// OnLoad enables.
			if(_lmis.Length == 1) {
				// namespace input may only be made in a single library mode
				if(CheckIdentifier(_namespaceTextBox.Text) == false) {
					SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNamespace"));
					_namespaceTextBox.Focus();
					_namespaceTextBox.SelectAll();
					// The dialog stays open after an invalid entry (the OK button carries no
					// DialogResult: Mono closes a modal form as soon as a button sets it).
					DialogResult = DialogResult.None;
					return;
				}
			}
			
			// Validation runs before anything is saved, so a rejected OK leaves the result
			// properties unchanged. An empty version is accepted only when several libraries are
			// edited.
			if(_specificVersionRadioButton.Checked) {
				// a version has to be selected
				if(CheckVersion(_specificVersionComboBox.Text, _lmis.Length > 1) == false) {
					SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidVersion"));
					_specificVersionComboBox.Focus();
					_specificVersionComboBox.SelectAll();
					DialogResult = DialogResult.None;
					return;
				}
			}
			
			// save settings
			_stNamespace = _namespaceTextBox.Text;
			_stDefaultLibrary = _defaultLibraryTextBox.Text;
			if(_specificVersionRadioButton.Checked) {
				_stVersion = _specificVersionComboBox.Text;
			} else if (_newestVersionRadioButton.Checked) {
				// "*" marks the newest version. A specific version is stored as its text, and
				// String.Empty is used when no radio button is checked.
				_stVersion = "*";
			} else {
				// for multiple libraries
				_stVersion = String.Empty;
			}
			_publishSymbolsInContainer = _publishCheckBox.CheckState;
			_hideWhenReferencedAsDependency = _hideCheckBox.CheckState;
			_qualifiedAccessOnly = _cbQualifiedOnly.CheckState;
			DialogResult = DialogResult.OK;
		}
		#endregion
		
		#region Private Functions
		
		/// <summary>
		/// Checks a given string for validity as a namespace name.
		/// </summary>
		/// <param name="stName">The string to check.</param>
		/// <returns>True if the string presents a valid namespace, false otherwise.</returns>
		private static bool CheckIdentifier(string stName)
		{
			// splitting in a global way does not work as the string could contain spaces which would invalidate the namespace
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stName, false, false, false, false);
			Debug.Assert(scanner != null);
			IToken token;
			// The whole string has to match as an identifier for the result to be positive.
			return (scanner.Match(TokenType.Identifier, true, out token) > 0);
		}
		
		/// <summary>
		/// Checks a given string for validity as a version.
		/// </summary>
		/// <param name="stName">The string to check.</param>
		/// <param name="bAllowEmpty">True if the string may be empty.</param>
		/// <returns>True if the string presents a valid version, false otherwise.</returns>
		private static bool CheckVersion(string stName, bool bAllowEmpty)
		{
			Debug.Assert(stName != null);
			
			// Whitespace-only input counts as empty. Any other text must be accepted by
			// System.Version, which needs two to four numeric parts: "3.5" passes, but "3" fails.
			if(stName.Trim().Length == 0) {
				// empty version
				return bAllowEmpty;
			}
			
			try {
				new Version(stName);
				return true;
			} catch {
				// invalid version
				return false;
			}
		}
		
		#endregion
		
		#region Members
		
		private ILibManItem[] _lmis;
		
		private string _stNamespace;
		private string _stDefaultLibrary;
		private string _stVersion;
		
		private CheckState _hideWhenReferencedAsDependency;
		private CheckState _publishSymbolsInContainer;
		private CheckState _qualifiedAccessOnly;
		
		#endregion

		private void _defaultLibraryButton_Click(object sender, EventArgs e)
		{
			LibraryUIServices uiServices = new LibraryUIServices();
			string stTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectDefaultLibrary");
			string stDescription = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectDefaultLibraryDescription");
			string stResult = uiServices.SelectLibrary(this, stTitle, stDescription);
			// A null result leaves the previous default library in place. The text box is
			// read-only, so this button is the only way to set it.
			if(stResult != null) {
				_defaultLibraryTextBox.Text = stResult;
			}			
		}
		
		#region Windows Form Designer generated code
		
		private IContainer components;
		private GroupBox _visibilityGroupBox;
		private Label _explanationLabel;
		private CheckBox _hideCheckBox;
		private CheckBox _publishCheckBox;
		private GroupBox _versionGroupBox;
		private RadioButton _newestVersionRadioButton;
		private ComboBox _specificVersionComboBox;
		private RadioButton _specificVersionRadioButton;
		private GroupBox _generalGroupBox;
		private TextBox _namespaceTextBox;
		private Label _namespaceLabel;
		private Button _cancelButton;
		private Button _okButton;
		private Label _defaultLibraryLabel;
		private TextBox _defaultLibraryTextBox;
		private Button _defaultLibraryButton;
		private CheckBox _cbQualifiedOnly;
		
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PropertiesDialog));
			this._visibilityGroupBox = new GroupBox();
			this._hideCheckBox = new CheckBox();
			this._publishCheckBox = new CheckBox();
			this._explanationLabel = new Label();
			this._versionGroupBox = new GroupBox();
			this._newestVersionRadioButton = new RadioButton();
			this._specificVersionComboBox = new ComboBox();
			this._specificVersionRadioButton = new RadioButton();
			this._generalGroupBox = new GroupBox();
			this._defaultLibraryButton = new Button();
			this._defaultLibraryLabel = new Label();
			this._defaultLibraryTextBox = new TextBox();
			this._namespaceLabel = new Label();
			this._namespaceTextBox = new TextBox();
			this._cancelButton = new Button();
			this._okButton = new Button();
			this._cbQualifiedOnly = new CheckBox();
			this._visibilityGroupBox.SuspendLayout();
			this._versionGroupBox.SuspendLayout();
			this._generalGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _visibilityGroupBox
			// 
			this._visibilityGroupBox.Controls.Add(this._cbQualifiedOnly);
			this._visibilityGroupBox.Controls.Add(this._hideCheckBox);
			this._visibilityGroupBox.Controls.Add(this._publishCheckBox);
			this._visibilityGroupBox.Controls.Add(this._explanationLabel);
			resources.ApplyResources(this._visibilityGroupBox, "_visibilityGroupBox");
			this._visibilityGroupBox.Name = "_visibilityGroupBox";
			this._visibilityGroupBox.TabStop = false;
			// 
			// _hideCheckBox
			// 
			resources.ApplyResources(this._hideCheckBox, "_hideCheckBox");
			this._hideCheckBox.Name = "_hideCheckBox";
			this._hideCheckBox.UseVisualStyleBackColor = true;
			// 
			// _publishCheckBox
			// 
			resources.ApplyResources(this._publishCheckBox, "_publishCheckBox");
			this._publishCheckBox.Name = "_publishCheckBox";
			this._publishCheckBox.UseVisualStyleBackColor = true;
			// 
			// _explanationLabel
			// 
			resources.ApplyResources(this._explanationLabel, "_explanationLabel");
			this._explanationLabel.Name = "_explanationLabel";
			// 
			// _versionGroupBox
			// 
			this._versionGroupBox.Controls.Add(this._newestVersionRadioButton);
			this._versionGroupBox.Controls.Add(this._specificVersionComboBox);
			this._versionGroupBox.Controls.Add(this._specificVersionRadioButton);
			resources.ApplyResources(this._versionGroupBox, "_versionGroupBox");
			this._versionGroupBox.Name = "_versionGroupBox";
			this._versionGroupBox.TabStop = false;
			// 
			// _newestVersionRadioButton
			// 
			resources.ApplyResources(this._newestVersionRadioButton, "_newestVersionRadioButton");
			this._newestVersionRadioButton.Name = "_newestVersionRadioButton";
			this._newestVersionRadioButton.TabStop = true;
			this._newestVersionRadioButton.UseVisualStyleBackColor = true;
			this._newestVersionRadioButton.CheckedChanged += new EventHandler(this._newestVersionRadioButton_CheckedChanged);
			// 
			// _specificVersionComboBox
			// 
			this._specificVersionComboBox.FormattingEnabled = true;
			resources.ApplyResources(this._specificVersionComboBox, "_specificVersionComboBox");
			this._specificVersionComboBox.Name = "_specificVersionComboBox";
			this._specificVersionComboBox.Sorted = true;
			// 
			// _specificVersionRadioButton
			// 
			resources.ApplyResources(this._specificVersionRadioButton, "_specificVersionRadioButton");
			this._specificVersionRadioButton.Name = "_specificVersionRadioButton";
			this._specificVersionRadioButton.TabStop = true;
			this._specificVersionRadioButton.UseVisualStyleBackColor = true;
			this._specificVersionRadioButton.CheckedChanged += new EventHandler(this._specificVersionRadioButton_CheckedChanged);
			// 
			// _generalGroupBox
			// 
			this._generalGroupBox.Controls.Add(this._defaultLibraryButton);
			this._generalGroupBox.Controls.Add(this._defaultLibraryLabel);
			this._generalGroupBox.Controls.Add(this._defaultLibraryTextBox);
			this._generalGroupBox.Controls.Add(this._namespaceLabel);
			this._generalGroupBox.Controls.Add(this._namespaceTextBox);
			resources.ApplyResources(this._generalGroupBox, "_generalGroupBox");
			this._generalGroupBox.Name = "_generalGroupBox";
			this._generalGroupBox.TabStop = false;
			// 
			// _defaultLibraryButton
			// 
			resources.ApplyResources(this._defaultLibraryButton, "_defaultLibraryButton");
			this._defaultLibraryButton.Name = "_defaultLibraryButton";
			this._defaultLibraryButton.UseVisualStyleBackColor = true;
			this._defaultLibraryButton.Click += new EventHandler(this._defaultLibraryButton_Click);
			// 
			// _defaultLibraryLabel
			// 
			resources.ApplyResources(this._defaultLibraryLabel, "_defaultLibraryLabel");
			this._defaultLibraryLabel.Name = "_defaultLibraryLabel";
			// 
			// _defaultLibraryTextBox
			// 
			resources.ApplyResources(this._defaultLibraryTextBox, "_defaultLibraryTextBox");
			this._defaultLibraryTextBox.Name = "_defaultLibraryTextBox";
			this._defaultLibraryTextBox.ReadOnly = true;
			// 
			// _namespaceLabel
			// 
			resources.ApplyResources(this._namespaceLabel, "_namespaceLabel");
			this._namespaceLabel.Name = "_namespaceLabel";
			// 
			// _namespaceTextBox
			// 
			resources.ApplyResources(this._namespaceTextBox, "_namespaceTextBox");
			this._namespaceTextBox.Name = "_namespaceTextBox";
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new EventHandler(this._okButton_Click);
			// 
			// _cbQualifiedOnly
			// 
			resources.ApplyResources(this._cbQualifiedOnly, "_cbQualifiedOnly");
			this._cbQualifiedOnly.Name = "_cbQualifiedOnly";
			this._cbQualifiedOnly.UseVisualStyleBackColor = true;
			// 
			// PropertiesDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._generalGroupBox);
			this.Controls.Add(this._versionGroupBox);
			this.Controls.Add(this._visibilityGroupBox);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertiesDialog";
			this.ShowInTaskbar = false;
			this._visibilityGroupBox.ResumeLayout(false);
			this._visibilityGroupBox.PerformLayout();
			this._versionGroupBox.ResumeLayout(false);
			this._versionGroupBox.PerformLayout();
			this._generalGroupBox.ResumeLayout(false);
			this._generalGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
		
		#endregion
	}
	
	#endregion
	
	/// <summary>
	/// This dialog allows users to edit properties of libraries.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.LibManEditor.LibraryManager.chm::/Properties_of_library.htm")]
	public class SimplePropertiesDialog : Form
	{
		#region Constructor/Destructor
		
		/// <summary>
		/// Constructs a new dialog.
		/// </summary>
		public SimplePropertiesDialog()
		{
			InitializeComponent();
		}
		
		#endregion
		
		#region Public Methods/Attributes
		
		/// <summary>
		/// Initializes the dialog with the given properties.
		/// </summary>
		/// <param name="stTitle">Title of the current library.</param>
		/// <param name="version">Version of the library.</param>
		/// <param name="stCompany">Company which this library belongs to.</param>
		/// <param name="stNamespace">The current namespace of the library.</param>
		public void Initialize(string stTitle, Version version, string stCompany, string stNamespace)
		{
			_namespaceTextBox.Text = stNamespace;
			// The version must not be null because it is converted with ToString.
			_versionTextBox.Text = version.ToString();
			this.Text = string.Format("{0} - {1} ({2})", this.Text, stTitle, stCompany);
		}
		
		/// <summary>
		/// Gets the namespace.
		/// </summary>
		internal string Namespace
		{
			get
			{
				// This reads the text box directly, so it returns the edited text even after
				// Cancel.
				return _namespaceTextBox.Text;
			}
		}
		
		#endregion
		
		#region Overrides: Dispose
		
		/// <summary>
		/// Releases the resources used by the dialog.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#endregion
		
		#region Event-Handler
		private void _okButton_Click(object sender, EventArgs e)
		{
			if(CheckIdentifier(_namespaceTextBox.Text) == false) {
				SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNamespace"));
				_namespaceTextBox.Focus();
				_namespaceTextBox.SelectAll();
				// The dialog stays open until the namespace is a valid identifier.
				DialogResult = DialogResult.None;
			}
			else
				DialogResult = DialogResult.OK;
		}
		#endregion
		
		#region Private Functions
		
		/// <summary>
		/// Checks a given string for validity as a namespace name.
		/// </summary>
		/// <param name="stName">The string to check.</param>
		/// <returns>True if the string presents a valid namespace, false otherwise.</returns>
		private static bool CheckIdentifier(string stName)
		{
			// splitting in a global way does not work as the string could contain spaces which would invalidate the namespace
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stName, false, false, false, false);
			Debug.Assert(scanner != null);
			IToken token;
			return (scanner.Match(TokenType.Identifier, true, out token) > 0);
		}
		
		#endregion
		
		#region Windows Form Designer generated code
		
		private IContainer components;
		private TextBox _namespaceTextBox;
		private TextBox _versionTextBox;
		private Button _cancelButton;
		private Button _okButton;
		
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SimplePropertiesDialog));
			this._namespaceTextBox = new TextBox();
			this._versionTextBox = new TextBox();
			this._cancelButton = new Button();
			this._okButton = new Button();
			Label label1 = new Label();
			Label label2 = new Label();
			this.SuspendLayout();
			// 
			// _namespaceTextBox
			// 
			resources.ApplyResources(this._namespaceTextBox, "_namespaceTextBox");
			this._namespaceTextBox.Name = "_namespaceTextBox";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _versionTextBox
			// 
			resources.ApplyResources(this._versionTextBox, "_versionTextBox");
			this._versionTextBox.Name = "_versionTextBox";
			this._versionTextBox.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new EventHandler(this._okButton_Click);
			// 
			// SimplePropertiesDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(label2);
			this.Controls.Add(this._versionTextBox);
			this.Controls.Add(label1);
			this.Controls.Add(this._namespaceTextBox);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SimplePropertiesDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		#endregion
	}
}
