/*
 * Edits one variable declaration held by an IAutoDeclare2 session, and provides the command that
 * starts a declaration from the front editor view. Initialize must store the session before the
 * form loads. OnLoad fills the scope and type lists and then calls UpdateControls, which copies
 * the session's values, item errors and OK state into the controls. Each change handler first
 * writes its value into the session and then calls UpdateControls, and the _bReentranceBreak flag
 * stops the resulting control events from recursing. AutoDeclareCommand.ExecuteBatch reads the
 * front view's selection and hands it to an IAutoDeclareService, either the view's own or a new
 * default one.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.AutoDeclare
{
	/// <summary>
	/// Declaration of variables
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.AutoDeclare.SmartCoding.chm::/autodeclare.htm")]
	public partial class AutoDeclareDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Initialize the dialog.
		/// </summary>
		/// <param name="autoDeclare">The session for the variable to be provided.</param>
		internal void Initialize(IAutoDeclare2 autoDeclare)
		{
			// Fails fast here, because every other member dereferences _autoDeclare and
			// UpdateControls only catches the missing call later, at load time.
			if (autoDeclare == null)
				throw new System.ArgumentNullException("autoDeclare");
												
			// The session is the only source of truth, and the controls just mirror it through
			// UpdateControls.
			this._autoDeclare = autoDeclare;
		}

		/// <seealso cref="System.Windows.Forms.Control.Dispose()"/>
		protected override void Dispose(bool disposing)
		{
			// components owns the error provider and the context menu created in
			// InitializeComponent, so disposing it releases them with the form.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <inheritdoc cref="System.Windows.Forms.Form.OnLoad"/>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Both lists must be filled before UpdateControls, because a DropDownList combo box
			// can only select an item that is already in its list.
			this.FillScopeComboBox();
			this.FillTypeComboBox();

			// Passes a null sender because no control started this refresh, and true so the object
			// list is built for the first display.
			this.UpdateControls(null, true);
		}

		/// <summary>
		/// Fill the scope drop down box with the enumeration values.
		/// </summary>
		private void FillScopeComboBox()
		{
			// The items are the enum member names. The scope handler turns them back with
			// Enum.Parse, and UpdateControls selects them with Enum.GetName, so the text and the
			// enum names must stay identical.
			string[] names = Enum.GetNames(typeof(VarDeclarationScope));
			foreach (string name in names)
			{
				this._scopeComboBox.Items.Add(name);
			}
		}

		/// <summary>
		/// Fill the type box with the all known types.
		/// </summary>
		private void FillTypeComboBox()
		{	
			// The scanner is created over an empty string and is used only to list the data types
			// and get the text of each one.
			IScanner scanner = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
			System.Diagnostics.Debug.Assert(scanner != null);
			PELTELOR.ElreVia.Core.LanguageModel.Operator[] types = scanner.GetDataTypes();
			System.Diagnostics.Debug.Assert(types != null);

			// Clearing first means a second call refills the list instead of appending duplicates.
			this._typeComboBox.Items.Clear();
			foreach (PELTELOR.ElreVia.Core.LanguageModel.Operator type in types)
			{
				// Types the session does not support are skipped. Since the combo box is Sorted,
				// the shown order follows the type text and not the scanner's order.
				if (_autoDeclare.IsSupportedType(type))			
				{
					string typeText = scanner.GetOperatorText(type);
					this._typeComboBox.Items.Add(typeText);				
				}
			}
		}

		/// <summary>
		/// Update the values inside of the controls with the logic data.
		/// </summary>
		private void UpdateControls(System.Windows.Forms.Control sender, bool bUpdateObjectList)
		{
			// This check runs before the reentrance guard, so a missing Initialize is reported
			// even from a nested call.
			if (this._autoDeclare == null)
				throw new System.InvalidOperationException("The Initialize() method has not been called yet.");

			// Setting Text, SelectedItem or Checked below raises the controls' change events.
			// Those handlers write the same value back to the session and call this method again,
			// and this flag makes those nested calls return at once.
			if (this._bReentranceBreak)
				return;

			try
			{		
				// The flag is set inside the try so that finally always clears it, even when a
				// session getter throws; a flag left true would block every later refresh.
				this._bReentranceBreak = true;
				
				// Enum.GetName returns null for a value with no named member, and a null
				// SelectedItem clears the scope selection.
				this._scopeComboBox.SelectedItem = Enum.GetName(typeof(VarDeclarationScope), this._autoDeclare.Scope);
				this._nameTextBox.Text		= this._autoDeclare.Name;
				this._typeComboBox.Text		= this._autoDeclare.Type;
				this._initializationTextBox.Text	= this._autoDeclare.InitValue;
				this._addressTextBox.Text	= this._autoDeclare.Address;
				this._commentTextBox.Text	= this._autoDeclare.Comment;
				this._constantCheckBox.Checked	= this._autoDeclare.Constant;
				this._retainCheckBox.Checked	= this._autoDeclare.Retain;
				this._persistentCheckBox.Checked	= this._autoDeclare.Persistent;
				// The list is rebuilt on load, on a scope or persistent change, and after a new
				// object is created. Text edits pass false, so the items and the current selection
				// stay as they are.
				if (bUpdateObjectList)
				{
					this._objectComboBox.Items.Clear();
					IAutoDeclareObject[] objects = this._autoDeclare.ObjectList;
					foreach (IAutoDeclareObject obj in objects)
					{
						this._objectComboBox.Items.Add(obj);
					}
					// If the session's object is not among the items, the DropDownList leaves
					// SelectedItem null, and the next lines clear the session's choice so both
					// agree.
					this._objectComboBox.SelectedItem = this._autoDeclare.SelectedObject;
					if (this._objectComboBox.SelectedItem == null && this._autoDeclare.SelectedObject != null)
					{
						// selected object is not available in drop down list box.
						this._autoDeclare.SelectedObject = null;
					}
					// With no objects and an IAutoDeclare3 session, two placeholders are offered.
					// The empty entry comes first and is selected, because this box is not sorted.
					// The second entry is handled by _objectComboBox_SelectedIndexChanged as a
					// request to create a new object.
					if (this._objectComboBox.Items.Count == 0 &&
						this._autoDeclare is IAutoDeclare3)
					{
						this._objectComboBox.Items.Add(EmptyAutoDeclareObject.Singleton);
						this._objectComboBox.Items.Add(CreateAutoDeclareObject.Singleton);
						this._objectComboBox.SelectedIndex = 0;
						this._autoDeclare.SelectedObject = null;
					}
				}

				// error display
				string scopeError = this._autoDeclare.GetItemError(AutoDeclareItems.Scope);
				string nameError = this._autoDeclare.GetItemError(AutoDeclareItems.Name);
				string typeError = this._autoDeclare.GetItemError(AutoDeclareItems.Type);
				string objectError = this._autoDeclare.GetItemError(AutoDeclareItems.Object);
				string initializationError = this._autoDeclare.GetItemError(AutoDeclareItems.InitValue);
				string addressError = this._autoDeclare.GetItemError(AutoDeclareItems.Address);
				string flagsError = this._autoDeclare.GetItemError(AutoDeclareItems.Flags);

				// A null error text clears the icon on that control, while any other text shows an
				// icon with that text. Flag errors go to the flags label because the three check
				// boxes share one error.
				this._errorProvider.SetError(this._scopeComboBox, scopeError);
				this._errorProvider.SetError(this._nameTextBox, nameError);
				this._errorProvider.SetError(this._typeComboBox, typeError);
				this._errorProvider.SetError(this._objectComboBox, objectError);
				this._errorProvider.SetError(this._initializationTextBox, initializationError);
				this._errorProvider.SetError(this._addressTextBox, addressError);
				this._errorProvider.SetError(this._flagsLabel, flagsError);

				// OK is enabled only when all seven item errors are null. Cancel is not affected.
				this._okButton.Enabled = scopeError == null && nameError == null && 
					typeError == null && objectError == null && 
					initializationError == null && addressError == null && flagsError == null;
			}
			finally 
			{
				this._bReentranceBreak = false;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		///  Initializes the controls of the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoDeclareDialog));
			this._scopeLabel = new System.Windows.Forms.Label();
			this._scopeComboBox = new System.Windows.Forms.ComboBox();
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._typeLabel = new System.Windows.Forms.Label();
			this._objectLabel = new System.Windows.Forms.Label();
			this._objectComboBox = new System.Windows.Forms.ComboBox();
			this._initializationLabel = new System.Windows.Forms.Label();
			this._initializationTextBox = new System.Windows.Forms.TextBox();
			this._initializationButton = new System.Windows.Forms.Button();
			this._addressLabel = new System.Windows.Forms.Label();
			this._addressTextBox = new System.Windows.Forms.TextBox();
			this._flagsLabel = new System.Windows.Forms.Label();
			this._constantCheckBox = new System.Windows.Forms.CheckBox();
			this._retainCheckBox = new System.Windows.Forms.CheckBox();
			this._persistentCheckBox = new System.Windows.Forms.CheckBox();
			this._commentLabel = new System.Windows.Forms.Label();
			this._commentTextBox = new System.Windows.Forms.TextBox();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._typeButton = new System.Windows.Forms.Button();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._typeComboBox = new PELTELOR.ElreVia.Controls.Controls.AutoCompleteComboBox();
			this._contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._inputAssistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._arrayWizardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this._contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _scopeLabel
			// 
			resources.ApplyResources(this._scopeLabel, "_scopeLabel");
			this._scopeLabel.Name = "_scopeLabel";
			// 
			// _scopeComboBox
			// 
			this._scopeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._errorProvider.SetIconPadding(this._scopeComboBox, ((int)(resources.GetObject("_scopeComboBox.IconPadding"))));
			resources.ApplyResources(this._scopeComboBox, "_scopeComboBox");
			this._scopeComboBox.Name = "_scopeComboBox";
			this._scopeComboBox.SelectedIndexChanged += new System.EventHandler(this._scopeComboBox_SelectedIndexChanged);
			// 
			// _nameLabel
			// 
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Name = "_nameLabel";
			// 
			// _nameTextBox
			// 
			this._errorProvider.SetIconPadding(this._nameTextBox, ((int)(resources.GetObject("_nameTextBox.IconPadding"))));
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.TextChanged += new System.EventHandler(this._nameTextBox_TextChanged);
			// 
			// _typeLabel
			// 
			resources.ApplyResources(this._typeLabel, "_typeLabel");
			this._typeLabel.Name = "_typeLabel";
			// 
			// _objectLabel
			// 
			resources.ApplyResources(this._objectLabel, "_objectLabel");
			this._objectLabel.Name = "_objectLabel";
			// 
			// _objectComboBox
			// 
			this._objectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._errorProvider.SetIconPadding(this._objectComboBox, ((int)(resources.GetObject("_objectComboBox.IconPadding"))));
			resources.ApplyResources(this._objectComboBox, "_objectComboBox");
			this._objectComboBox.Name = "_objectComboBox";
			this._objectComboBox.SelectedIndexChanged += new System.EventHandler(this._objectComboBox_SelectedIndexChanged);
			// 
			// _initializationLabel
			// 
			resources.ApplyResources(this._initializationLabel, "_initializationLabel");
			this._initializationLabel.Name = "_initializationLabel";
			// 
			// _initializationTextBox
			// 
			this._errorProvider.SetIconPadding(this._initializationTextBox, ((int)(resources.GetObject("_initializationTextBox.IconPadding"))));
			resources.ApplyResources(this._initializationTextBox, "_initializationTextBox");
			this._initializationTextBox.Name = "_initializationTextBox";
			this._initializationTextBox.TextChanged += new System.EventHandler(this._initializationTextBox_TextChanged);
			// 
			// _initializationButton
			// 
			resources.ApplyResources(this._initializationButton, "_initializationButton");
			this._initializationButton.Name = "_initializationButton";
			this._initializationButton.Click += new System.EventHandler(this._initializationButton_Click);
			// 
			// _addressLabel
			// 
			resources.ApplyResources(this._addressLabel, "_addressLabel");
			this._addressLabel.Name = "_addressLabel";
			// 
			// _addressTextBox
			// 
			this._errorProvider.SetIconPadding(this._addressTextBox, ((int)(resources.GetObject("_addressTextBox.IconPadding"))));
			resources.ApplyResources(this._addressTextBox, "_addressTextBox");
			this._addressTextBox.Name = "_addressTextBox";
			this._addressTextBox.TextChanged += new System.EventHandler(this._addressTextBox_TextChanged);
			// 
			// _flagsLabel
			// 
			resources.ApplyResources(this._flagsLabel, "_flagsLabel");
			this._flagsLabel.Name = "_flagsLabel";
			// 
			// _constantCheckBox
			// 
			resources.ApplyResources(this._constantCheckBox, "_constantCheckBox");
			this._constantCheckBox.Name = "_constantCheckBox";
			this._constantCheckBox.CheckedChanged += new System.EventHandler(this._constantCheckBox_CheckedChanged);
			// 
			// _retainCheckBox
			// 
			resources.ApplyResources(this._retainCheckBox, "_retainCheckBox");
			this._retainCheckBox.Name = "_retainCheckBox";
			this._retainCheckBox.CheckedChanged += new System.EventHandler(this._retainCheckBox_CheckedChanged);
			// 
			// _persistentCheckBox
			// 
			resources.ApplyResources(this._persistentCheckBox, "_persistentCheckBox");
			this._errorProvider.SetIconPadding(this._persistentCheckBox, ((int)(resources.GetObject("_persistentCheckBox.IconPadding"))));
			this._persistentCheckBox.Name = "_persistentCheckBox";
			this._persistentCheckBox.CheckedChanged += new System.EventHandler(this._persistentCheckBox_CheckedChanged);
			// 
			// _commentLabel
			// 
			resources.ApplyResources(this._commentLabel, "_commentLabel");
			this._commentLabel.Name = "_commentLabel";
			// 
			// _commentTextBox
			// 
			this._commentTextBox.AcceptsReturn = true;
			this._commentTextBox.AcceptsTab = true;
			resources.ApplyResources(this._commentTextBox, "_commentTextBox");
			this._commentTextBox.Name = "_commentTextBox";
			this._commentTextBox.TextChanged += new System.EventHandler(this._commentTextBox_TextChanged);
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _typeButton
			// 
			resources.ApplyResources(this._typeButton, "_typeButton");
			this._typeButton.Name = "_typeButton";
			this._typeButton.Click += new System.EventHandler(this.OnTypeButtonClick);
			// 
			// _errorProvider
			// 
			this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this._errorProvider.ContainerControl = this;
			resources.ApplyResources(this._errorProvider, "_errorProvider");
			// 
			// _typeComboBox
			// 
			this._errorProvider.SetIconPadding(this._typeComboBox, ((int)(resources.GetObject("_typeComboBox.IconPadding"))));
			resources.ApplyResources(this._typeComboBox, "_typeComboBox");
			this._typeComboBox.Name = "_typeComboBox";
			this._typeComboBox.Sorted = true;
			this._typeComboBox.TextChanged += new System.EventHandler(this._typeComboBox_TextChanged);
			// 
			// _contextMenuStrip
			// 
			this._contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._inputAssistantMenuItem,
            this._arrayWizardMenuItem});
			this._contextMenuStrip.Name = "_contextMenuStrip";
			this._contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			resources.ApplyResources(this._contextMenuStrip, "_contextMenuStrip");
			// 
			// _inputAssistantMenuItem
			// 
			this._inputAssistantMenuItem.Name = "_inputAssistantMenuItem";
			resources.ApplyResources(this._inputAssistantMenuItem, "_inputAssistantMenuItem");
			this._inputAssistantMenuItem.Click += new System.EventHandler(this._inputAssistantMenuItem_Click);
			// 
			// _arrayWizardMenuItem
			// 
			this._arrayWizardMenuItem.Name = "_arrayWizardMenuItem";
			resources.ApplyResources(this._arrayWizardMenuItem, "_arrayWizardMenuItem");
			this._arrayWizardMenuItem.Click += new System.EventHandler(this._arrayWizardMenuItem_Click);
			// 
			// AutoDeclareDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._typeComboBox);
			this.Controls.Add(this._typeButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._commentTextBox);
			this.Controls.Add(this._addressTextBox);
			this.Controls.Add(this._initializationTextBox);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._persistentCheckBox);
			this.Controls.Add(this._retainCheckBox);
			this.Controls.Add(this._constantCheckBox);
			this.Controls.Add(this._initializationButton);
			this.Controls.Add(this._objectComboBox);
			this.Controls.Add(this._scopeComboBox);
			this.Controls.Add(this._scopeLabel);
			this.Controls.Add(this._nameLabel);
			this.Controls.Add(this._typeLabel);
			this.Controls.Add(this._objectLabel);
			this.Controls.Add(this._initializationLabel);
			this.Controls.Add(this._addressLabel);
			this.Controls.Add(this._flagsLabel);
			this.Controls.Add(this._commentLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutoDeclareDialog";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this._contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Events
		/// <summary>
		/// Called when user selected a new scope.
		/// </summary>		
		private void _scopeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedItem is one of the names added by FillScopeComboBox. Passing true rebuilds
			// the object list from the session after the scope changes.
			this._autoDeclare.Scope = (VarDeclarationScope)System.Enum.Parse(typeof(VarDeclarationScope), (string)this._scopeComboBox.SelectedItem);
			this.UpdateControls(this._scopeComboBox, true);
		}

		/// <summary>
		/// Called when the user changes the variable name.
		/// </summary>
		private void _nameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// The session is written first and refreshed second, because UpdateControls reads the
			// value and its error back from the session. Passing false leaves the object list
			// untouched.
			this._autoDeclare.SetName(this._nameTextBox.Text);
			this.UpdateControls(this._nameTextBox, false);
		}

		/// <summary>
		/// Called when the user changes the variable type.
		/// </summary>
		private void _typeComboBox_TextChanged(object sender, System.EventArgs e)
		{
			// Typing, picking from the list and the array wizard all change the text, so each of
			// them reaches the session through this handler.
			this._autoDeclare.SetType(this._typeComboBox.Text);
			this.UpdateControls(this._typeComboBox, false);
		}

		/// <summary>
		/// Called when the user changes the selected variable list.
		/// </summary>        
		private void _objectComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The as cast yields null for any item that is not an IAutoDeclareObject. An existing
			// object is taken directly, empty or null clears the choice, and the create entry
			// opens an add-object dialog.
			IAutoDeclareObject autoDeclareObject = this._objectComboBox.SelectedItem as IAutoDeclareObject;
			if (autoDeclareObject is ExistingAutoDeclareObject)
			{
				this._autoDeclare.SelectedObject = autoDeclareObject;
			}
			else if (autoDeclareObject is EmptyAutoDeclareObject || autoDeclareObject == null)
			{
				this._autoDeclare.SelectedObject = null;
			}
			else if (autoDeclareObject is CreateAutoDeclareObject)
			{
				// This stays true unless a new object was added, so a cancel or any exception
				// falls back to the empty entry.
				bool unselectObjectInList = true;
				try
				{
					// The service is looked up by GUID. If it is not an IAddObjectService, the
					// cast gives null, no dialog opens, and the fallback below applies.
					IAddObjectService addCommand = ComponentManager.Singleton.CreateInstance(GUID_ADDOBJECTSERVICE) as IAddObjectService;
					// determine the host application
					Guid hostGuid = Guid.Empty;
					// Walks up from the invoking object until it reaches an object whose type
					// implements IApplicationObject. For example, invoked from object A under
					// application B: A is not an application, so hostGuid becomes B, and B breaks
					// the loop. If no such ancestor exists, the loop ends at the first guid that
					// names no existing object, and that guid is passed on.
					if (this._autoDeclare.InvokedBy != null)
					{
						hostGuid = this._autoDeclare.InvokedBy.ObjectGuid;
						while (PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ExistsObject(this._autoDeclare.InvokedBy.ProjectHandle, hostGuid))
						{
							IMetaObjectStub host = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(this._autoDeclare.InvokedBy.ProjectHandle, hostGuid);
							if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(host.ObjectType))
							{
								break;
							}
							else
							{
								hostGuid = host.ParentObjectGuid;
							}
						}
					}
					if (addCommand != null && this._autoDeclare is IAutoDeclare3)
					{
						// In the filter delegate, ?: binds looser than &&. With persistent
						// checked, only types implementing IPersistentGVLObject pass. Otherwise,
						// types must implement IGVLObject and not IPersistentGVLObject.
						if (((IAddObjectService)addCommand).Invoke(
							Strings.AddObject,
							hostGuid,
							"GVL",
                            delegate(Type type)
                            {
                            	return _persistentCheckBox.Checked ?
                            		typeof(PELTELOR.ElreVia.GVLObject.IPersistentGVLObject).IsAssignableFrom(type) :
                            		typeof(PELTELOR.ElreVia.GVLObject.IGVLObject).IsAssignableFrom(type) &&
                            		!typeof(PELTELOR.ElreVia.GVLObject.IPersistentGVLObject).IsAssignableFrom(type);
                            },
							false) == System.Windows.Forms.DialogResult.OK)
						{
							((IAutoDeclare3)this._autoDeclare).UpdateObjectList();
							((IAutoDeclare3)this._autoDeclare).UpdateSelectedObject();
							// Rebuilding the list re-selects the new object. The nested
							// SelectedIndexChanged then stores it in the session, and its own
							// refresh returns at once because of the reentrance flag.
							this.UpdateControls(this, true);
							unselectObjectInList = false;
						}						
					}
				}
				catch { }
				// The empty catch swallows any exception in the create path and leaves this flag
				// true, so those failures end here like a cancel.
				if (unselectObjectInList)
				{
					// The session is cleared explicitly so that it matches the placeholder
					// selection.
					this._objectComboBox.SelectedItem = EmptyAutoDeclareObject.Singleton;
					this._autoDeclare.SelectedObject = null;
				}
			}
			// This refresh runs in every case and updates the Object error and the OK state
			// without rebuilding the list.
			this.UpdateControls(this._objectComboBox, false);
		}

		/// <summary>
		/// Called when the user changes the initialization expression.
		/// </summary>
		private void _initializationTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this._autoDeclare.SetInitValue(this._initializationTextBox.Text);
			this.UpdateControls(this._initializationTextBox, false);
		}

		/// <summary>
		/// Called when the user changes the address.
		/// </summary>
		private void _addressTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this._autoDeclare.SetAddress(this._addressTextBox.Text);
			this.UpdateControls(this._addressTextBox, false);
		}

		/// <summary>
		/// Called when the user hits the OK button.
		/// </summary>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The button's DialogResult is OK, so a modal dialog still closes with OK after
				// this handler runs. A failure in Apply is only reported through the message
				// service.
				this._autoDeclare.Apply();
			}
			catch(Exception exc)
			{
				PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(exc.Message);
			}
		}

		/// <summary>
		/// Called when the user changes the comment text.
		/// </summary>
		private void _commentTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this._autoDeclare.SetComment(this._commentTextBox.Text);
			this.UpdateControls(this._commentTextBox, false);
		}

		/// <summary>
		/// Sets the flags from the corresponding check boxes.
		/// </summary>
		private void SetFlags()
		{
			// All three flags are always sent together, in the order persistent, retain, constant.
			// Any change to this call must keep that argument order.
			this._autoDeclare.SetFlags(this._persistentCheckBox.Checked, this._retainCheckBox.Checked, this._constantCheckBox.Checked);
		}

		/// <summary>
		/// Called when the user changes the constant state.
		/// </summary>
		private void _constantCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.SetFlags();
			this.UpdateControls(this._constantCheckBox, false);
		}

		/// <summary>
		/// Called when the user changes the retain state.
		/// </summary>		
		private void _retainCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.SetFlags();
			this.UpdateControls(this._retainCheckBox, false);
		}

		/// <summary>
		/// Called when the user changes the persistent state.
		/// </summary>
		private void _persistentCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.SetFlags();
			// Only the persistent box rebuilds the object list. The create-object filter in
			// _objectComboBox_SelectedIndexChanged also reads this box.
			this.UpdateControls(this._persistentCheckBox, true);	
		}

		/// <summary>
		/// Called when the user hits the Type button.
		/// </summary>
		private void OnTypeButtonClick(object sender, System.EventArgs e)
		{
			// The menu opens just below the button. For example, a 23-pixel-high button puts the
			// menu at y = 24, relative to the button's top.
			this._contextMenuStrip.Show(this._typeButton, new System.Drawing.Point(0, this._typeButton.Height + 1));
		}

		/// <summary>
		/// Called when the user hits the Array Wizard button.
		/// </summary>
		private void _arrayWizardMenuItem_Click(object sender, System.EventArgs e)
		{
			using (ArrayTypeDialog dlg = new ArrayTypeDialog())
			{
				// The wizard starts from the current type text. The result it returns raises
				// TextChanged, which passes it to the session.
				dlg.Initialize(this._typeComboBox.Text);
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					this._typeComboBox.Text = dlg.Result;
				}
			}
		}

		/// <summary>
		/// Called when the user hits the Init button.
		/// </summary>
		private void _initializationButton_Click(object sender, System.EventArgs e)
		{
			using (InitValueDialog dlg = new InitValueDialog())
			{
				// The dialog receives the name, type and initial value as currently typed, plus
				// the invoking object. The value it returns raises TextChanged, which sends it on
				// through SetInitValue.
				dlg.Initialize(this._nameTextBox.Text, this._typeComboBox.Text, this._initializationTextBox.Text, this._autoDeclare.InvokedBy);
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					this._initializationTextBox.Text = dlg.GetInitValue();
				}
			}
		}
		#endregion

		/// <summary>
		/// The backing for the Scope label.
		/// </summary>
		private System.Windows.Forms.Label _scopeLabel;
		/// <summary>
		/// The backing for the Scope combo box.
		/// </summary>
		private System.Windows.Forms.ComboBox _scopeComboBox;
		/// <summary>
		/// The label for the name of the variable.
		/// </summary>
		private System.Windows.Forms.Label _nameLabel;
		/// <summary>
		/// The input area for the name of the variable.
		/// </summary>
		private System.Windows.Forms.TextBox _nameTextBox;
		/// <summary>
		/// The label for the datatype.
		/// </summary>
		private System.Windows.Forms.Label _typeLabel;		
		/// <summary>
		/// The label for the initialization expression.
		/// </summary>
		private System.Windows.Forms.Label _initializationLabel;
		/// <summary>
		/// The button for the initialization expression.
		/// </summary>
		private System.Windows.Forms.Button _initializationButton;
		/// <summary>
		/// The input area for the initialization expression.
		/// </summary>
		private System.Windows.Forms.TextBox _initializationTextBox;
		/// <summary>
		/// The label for the address area.
		/// </summary>
		private System.Windows.Forms.Label _addressLabel;
		/// <summary>
		/// The input area for the address.
		/// </summary>
		private System.Windows.Forms.TextBox _addressTextBox;
		/// <summary>
		/// The label for the different flags like constant, retain, persistent.
		/// </summary>
		private System.Windows.Forms.Label _flagsLabel;
		/// <summary>
		/// The check box for the flag constant.
		/// </summary>
		private System.Windows.Forms.CheckBox _constantCheckBox;
		/// <summary>
		/// The check box for the flag retain.
		/// </summary>
		private System.Windows.Forms.CheckBox _retainCheckBox;
		/// <summary>
		/// The check box for the flag persistent.
		/// </summary>
		private System.Windows.Forms.CheckBox _persistentCheckBox;
		/// <summary>
		/// The label for the comment.
		/// </summary>
		private System.Windows.Forms.Label _commentLabel;
		/// <summary>
		/// The input area for the comment.
		/// </summary>
		private System.Windows.Forms.TextBox _commentTextBox;
		/// <summary>
		/// The OK button.
		/// </summary>
		private System.Windows.Forms.Button _okButton;
		/// <summary>
		/// The Cancel button.
		/// </summary>
		private System.Windows.Forms.Button _cancelButton;		
		/// <summary>
		/// The label to show which kind of objects are considered.
		/// </summary>
		private System.Windows.Forms.Label _objectLabel;
		/// <summary>
		/// A list of available objects.
		/// </summary>
		private System.Windows.Forms.ComboBox _objectComboBox;
		/// <summary>
		/// Contains validation error indication
		/// </summary>
		private System.Windows.Forms.ErrorProvider _errorProvider;
		/// <summary>
		/// A list of available data types.
		/// </summary>
		private PELTELOR.ElreVia.Controls.Controls.AutoCompleteComboBox _typeComboBox;
		/// <summary>
		/// Stores the instance of IAutoDeclare that works in background.
		/// </summary>
		private IAutoDeclare2 _autoDeclare;
		/// <summary>
		/// Prevent recursion when updating the controls.
		/// </summary>
		private bool _bReentranceBreak;
		/// <summary>
		/// Popup menu shown when clicking the Type button
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip _contextMenuStrip;
		/// <summary>
		/// Toggles the input assistant
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem _inputAssistantMenuItem;
		/// <summary>
		/// Starts the array wizard
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem _arrayWizardMenuItem;
		/// <summary>
		/// The Type button.
		/// </summary>
		private System.Windows.Forms.Button _typeButton;
		/// <summary>
		/// Object guid of the AddObjectService
		/// </summary>
		private static readonly Guid GUID_ADDOBJECTSERVICE = new Guid("{22C27AE6-4E33-497b-9097-1B46837E4290}");
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region constructor
		/// <summary>
		/// The standard constructor. 
		/// </summary>
		public AutoDeclareDialog()
		{
			// The constructor only builds the controls and wires their handlers, so Initialize
			// must still be called before the dialog is shown.
			InitializeComponent();
		}
		#endregion
	}

	/// <summary>
	/// command that invokes the autodeclare function
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.AutoDeclare.SmartCoding.chm::/autodeclare.htm")]
	[TypeGuidAttribute("{A0D49995-418D-4935-BF03-7803E7D1EC06}")]
	public class AutoDeclareCommand : PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{		
		#region IStandardCommand Members
		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.AddedToUI"/>
		public void AddedToUI()
		{
			// This only asserts that a frame exists; the command keeps no UI state.
			System.Diagnostics.Debug.Assert(PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null);
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.RemovedFromUI"/>
		public void RemovedFromUI()
		{
			System.Diagnostics.Debug.Assert(PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null);
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.CreateBatchArguments"/>
		public string[] CreateBatchArguments()
		{
			// The command takes no arguments, and ExecuteBatch rejects any that are given.
			return new string[0];
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.ToolTipText" />
		public string ToolTipText
		{
			get { return this.Name; }
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.LargeIcon" />
		public System.Drawing.Icon LargeIcon
		{
			// LargeIcon reuses SmallIcon, which returns null, so no icon is provided at either
			// size.
			get { return this.SmallIcon; }
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Description" />
		public string Description
		{
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AutoDeclareCommandDescription"); }
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.IsVisible" />
		public bool IsVisible(bool bContextMenu)
		{
			// The command is shown everywhere except in context menus.
			return bContextMenu == false;
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Name" />
		public string Name
		{
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AutoDeclareCommandName"); }
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Enabled" />
		public bool Enabled
		{
			// The command needs both a frame and a front editor view, which ExecuteBatch then
			// uses.
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null && PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront != null; }
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.ExecuteBatch" />
		public void ExecuteBatch(string[] arguments)
		{
			// The checks run in this order: null arguments, then any argument at all, then the
			// absence of a frame, meaning no interactive session.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			
			if (arguments.Length > 0)
			{
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			}
						
			if (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame == null)
			{
				throw new BatchInteractiveException(this.BatchCommand);
			}
			
			PELTELOR.ElreVia.Core.Views.IEditorView view = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
			System.Diagnostics.Debug.Assert(view != null);

			long start;
			int length;
			// The start and length of the current selection tell the service which text to
			// declare.
			view.GetSelection(out start, out length);
			IAutoDeclareService service = null;
			// customize IAutoDeclareService
			if (view is IHasCustomizedAutoDeclareService)
			{
				// A view-specific service takes precedence, and a null result falls back to a new
				// default AutoDeclareService.
				service = ((IHasCustomizedAutoDeclareService)view).GetCustomizedAutoDeclareService();
			}
			if (service == null)
			{
				service = new AutoDeclareService();
			}
			service.Invoke(view, start, length, true, null);
		}

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.SmallIcon" />
		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}
		#endregion

		#region ICommand members

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.ICommand.Category"/>
		public System.Guid Category
		{
			get { return GUID_SMARTCODINGCOMMANDCATEGORY; }
		}
		#endregion

		#region Command batch support

		/// <inheritdoc cref="PELTELOR.ElreVia.Core.Commands.ICommand.BatchCommand"/>
		public string[] BatchCommand
		{
			// Returns the shared static array itself, so every caller gets the same instance.
			get { return AutoDeclareCommand.BATCH_COMMAND; }
		}

		/// <summary>
		/// Contains the batch command text.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[]{"autodeclare"};
		#endregion

		/// <summary>
		/// The category of the command.
		/// </summary>
		private static readonly System.Guid GUID_SMARTCODINGCOMMANDCATEGORY = new System.Guid("{EF2C3A50-5BA7-4f7d-A0E1-E702DF97C610}");	
	}
}
