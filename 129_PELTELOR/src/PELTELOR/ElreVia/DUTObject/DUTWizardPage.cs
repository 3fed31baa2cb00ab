/*
 * Wizard page where the user names a new data unit type and picks its kind: structure (optionally
 * extending other types), enumeration, alias of a base type, or union. InterfaceText turns the
 * current choices into a skeleton declaration. Validate checks the entered identifiers and types
 * and then saves the extends choice through OptionsHelper. FillFromInterfaceText parses an
 * existing declaration to set the extends fields. Every radio button and the extends check box
 * route their change events to UpdateControlStates, which enables only the inputs that belong to
 * the selected kind.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.DUTObject
{
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Object_Data_type_Unit.htm")]
	public partial class DUTWizardPage : UserControl, IDUTWizardPage, IValidateableControl
	{
		#region Constraints

		/// <summary>
		/// Component identifiers handed to ComponentManager.Singleton.CreateInstance to obtain
		/// services and input assistant categories.
		/// </summary>
		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_ARRAYTYPEDIALOGSERVICE = new Guid("{97E98211-CB1D-4607-9030-DF4499C7FB6B}");
		private static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");
		private static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

		#endregion

		#region Controls

		private Label _nameLabel;
		private TextBox _nameTextBox;
		private TextBox _extendsTextBox;
		private Button _extendsBrowseButton;
		private RadioButton _structureRadioButton;
		private Label _aliasBaseTypeLabel;
		private Button _aliasBaseTypeBrowseButton;
		private TextBox _aliasBaseTypeTextBox;
		private RadioButton _aliasRadioButton;
		private RadioButton _enumerationRadioButton;
		private CheckBox _extendsCheckBox;
		private RadioButton _unionRadioButton;
		private Container components = null;
		/// <summary>
		/// Context menu shown by the browse button.
		/// </summary>
		private ContextMenu _browseMenu = null;

		#endregion

		public DUTWizardPage()
		{
			InitializeComponent();
		}

		#region IDUTWizardPage Members

		public Control Control
		{
			get { return this; }
		}

		public Control ObjectNameControl
		{
			get { return _nameTextBox; }
		}

		/// <summary>
		/// Built from the box contents as typed. For example, name Foo with Structure and Extends
		/// checked and extends text Bar gives TYPE Foo EXTENDS Bar : followed by STRUCT, END_STRUCT
		/// and END_TYPE on separate lines. The extends text is used only for structures.
		/// </summary>
		public string InterfaceText
		{
			get
			{
				if (_structureRadioButton.Checked)
				{
					if (_extendsCheckBox.Checked)
						return String.Format("TYPE {0} EXTENDS {1} :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n",
							_nameTextBox.Text,
							_extendsTextBox.Text);
					else
						return String.Format("TYPE {0} :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n", _nameTextBox.Text);
				}
				else if (_enumerationRadioButton.Checked)
					return String.Format("TYPE {0} :\n(\n\tenum_member := 0\n);\nEND_TYPE\n", _nameTextBox.Text);
				else if (_aliasRadioButton.Checked)
					return String.Format("TYPE {0} : {1}; END_TYPE\n", _nameTextBox.Text, _aliasBaseTypeTextBox.Text);
				else if (_unionRadioButton.Checked)
					return String.Format("TYPE {0} :\nUNION\nEND_UNION\nEND_TYPE\n",
						_nameTextBox.Text);

				// Reached only when none of the four kind radio buttons is checked.
				return string.Empty;
			}
		}

		#endregion


		#region IValidateableControl Members

		/// <summary>
		/// Checks run in order: the name first, then either the extends list (only for a structure
		/// with Extends checked) or the alias base type. The first failure sets the localized
		/// message and the control to focus, and returns false. Text is trimmed only for checking.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string nameText = _nameTextBox.Text.Trim();
			if (!DUTObject.CheckIdentifier(nameText))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}

			if (_structureRadioButton.Checked)
			{
				if (_extendsCheckBox.Checked)
				{
					string extendsText = _extendsTextBox.Text.Trim();
					if (!DUTObject.CheckIdentifierList(extendsText))
					{
						stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
							"ExtendsMustBeIdentifierList");
						failedControl = _extendsTextBox;
						return false;
					}
				}
			}
			else if (_aliasRadioButton.Checked)
			{
				string baseTypeText = _aliasBaseTypeTextBox.Text.Trim();
				if (!DUTObject.CheckType(baseTypeText))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BaseTypeMustBeType");
					failedControl = _aliasBaseTypeTextBox;
					return false;
				}
			}


			// Saved only after every check passes, and also when a kind other than structure is
			// selected.
			OptionsHelper.Extends = _extendsCheckBox.Checked;
			OptionsHelper.ExtendsTypes = _extendsTextBox.Text;

			return true;
		}

		#endregion

		/// <summary>
		/// Also disposes the last context menu built by the alias browse button, then clears the
		/// field so a later call does not dispose it again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (_browseMenu != null)
				{
					_browseMenu.Dispose();
					_browseMenu = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the initial enabled states once the controls exist, matching the designer default
		/// of Structure checked.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			UpdateControlStates();
		}

		/// <summary>
		/// The extends check box needs Structure; the extends box and its button need both
		/// Structure and the check box. The alias inputs follow the Alias button. With Enumeration
		/// or Union selected, none of these inputs is enabled.
		/// </summary>
		private void UpdateControlStates()
		{
			_extendsCheckBox.Enabled = _structureRadioButton.Checked;
			_extendsTextBox.Enabled = (_structureRadioButton.Checked && _extendsCheckBox.Checked);
			_extendsBrowseButton.Enabled = (_structureRadioButton.Checked && _extendsCheckBox.Checked);

			_aliasBaseTypeLabel.Enabled = _aliasRadioButton.Checked;
			_aliasBaseTypeTextBox.Enabled = _aliasRadioButton.Checked;
			_aliasBaseTypeBrowseButton.Enabled = _aliasRadioButton.Checked;
		}

		#region Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.GroupBox hSpecificationGroupBox;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DUTWizardPage));
			this._unionRadioButton = new System.Windows.Forms.RadioButton();
			this._aliasBaseTypeLabel = new System.Windows.Forms.Label();
			this._aliasBaseTypeBrowseButton = new System.Windows.Forms.Button();
			this._aliasBaseTypeTextBox = new System.Windows.Forms.TextBox();
			this._aliasRadioButton = new System.Windows.Forms.RadioButton();
			this._enumerationRadioButton = new System.Windows.Forms.RadioButton();
			this._extendsCheckBox = new System.Windows.Forms.CheckBox();
			this._extendsBrowseButton = new System.Windows.Forms.Button();
			this._extendsTextBox = new System.Windows.Forms.TextBox();
			this._structureRadioButton = new System.Windows.Forms.RadioButton();
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			hSpecificationGroupBox = new System.Windows.Forms.GroupBox();
			hSpecificationGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// hSpecificationGroupBox
			// 
			hSpecificationGroupBox.Controls.Add(this._unionRadioButton);
			hSpecificationGroupBox.Controls.Add(this._aliasBaseTypeLabel);
			hSpecificationGroupBox.Controls.Add(this._aliasBaseTypeBrowseButton);
			hSpecificationGroupBox.Controls.Add(this._aliasBaseTypeTextBox);
			hSpecificationGroupBox.Controls.Add(this._aliasRadioButton);
			hSpecificationGroupBox.Controls.Add(this._enumerationRadioButton);
			hSpecificationGroupBox.Controls.Add(this._extendsCheckBox);
			hSpecificationGroupBox.Controls.Add(this._extendsBrowseButton);
			hSpecificationGroupBox.Controls.Add(this._extendsTextBox);
			hSpecificationGroupBox.Controls.Add(this._structureRadioButton);
			resources.ApplyResources(hSpecificationGroupBox, "groupBox1");
			hSpecificationGroupBox.Name = "groupBox1";
			hSpecificationGroupBox.TabStop = false;
			// 
			// _unionRadioButton
			// 
			resources.ApplyResources(this._unionRadioButton, "_unionRadioButton");
			this._unionRadioButton.Name = "_unionRadioButton";
			this._unionRadioButton.UseVisualStyleBackColor = true;
			this._unionRadioButton.CheckedChanged += new System.EventHandler(this._unionRadioButton_CheckedChanged);
			// 
			// _aliasBaseTypeLabel
			// 
			resources.ApplyResources(this._aliasBaseTypeLabel, "_aliasBaseTypeLabel");
			this._aliasBaseTypeLabel.Name = "_aliasBaseTypeLabel";
			// 
			// _aliasBaseTypeBrowseButton
			// 
			resources.ApplyResources(this._aliasBaseTypeBrowseButton, "_aliasBaseTypeBrowseButton");
			this._aliasBaseTypeBrowseButton.Name = "_aliasBaseTypeBrowseButton";
			this._aliasBaseTypeBrowseButton.Click += new System.EventHandler(this._aliasBaseTypeBrowseButton_Click);
			// 
			// _aliasBaseTypeTextBox
			// 
			resources.ApplyResources(this._aliasBaseTypeTextBox, "_aliasBaseTypeTextBox");
			this._aliasBaseTypeTextBox.Name = "_aliasBaseTypeTextBox";
			// 
			// _aliasRadioButton
			// 
			resources.ApplyResources(this._aliasRadioButton, "_aliasRadioButton");
			this._aliasRadioButton.Name = "_aliasRadioButton";
			this._aliasRadioButton.TabStop = true;
			this._aliasRadioButton.UseVisualStyleBackColor = true;
			this._aliasRadioButton.CheckedChanged += new System.EventHandler(this._aliasRadioButton_CheckedChanged);
			// 
			// _enumerationRadioButton
			// 
			resources.ApplyResources(this._enumerationRadioButton, "_enumerationRadioButton");
			this._enumerationRadioButton.Name = "_enumerationRadioButton";
			this._enumerationRadioButton.TabStop = true;
			this._enumerationRadioButton.UseVisualStyleBackColor = true;
			this._enumerationRadioButton.CheckedChanged += new System.EventHandler(this._enumerationRadioButton_CheckedChanged);
			// 
			// _extendsCheckBox
			// 
			resources.ApplyResources(this._extendsCheckBox, "_extendsCheckBox");
			this._extendsCheckBox.Name = "_extendsCheckBox";
			this._extendsCheckBox.UseVisualStyleBackColor = true;
			this._extendsCheckBox.CheckedChanged += new System.EventHandler(this._extendsCheckBox_CheckedChanged);
			// 
			// _extendsBrowseButton
			// 
			resources.ApplyResources(this._extendsBrowseButton, "_extendsBrowseButton");
			this._extendsBrowseButton.Name = "_extendsBrowseButton";
			this._extendsBrowseButton.Click += new System.EventHandler(this.OnExtendsBrowseButtonClick);
			// 
			// _extendsTextBox
			// 
			resources.ApplyResources(this._extendsTextBox, "_extendsTextBox");
			this._extendsTextBox.Name = "_extendsTextBox";
			// 
			// _structureRadioButton
			// 
			resources.ApplyResources(this._structureRadioButton, "_structureRadioButton");
			this._structureRadioButton.Checked = true;
			this._structureRadioButton.Name = "_structureRadioButton";
			this._structureRadioButton.TabStop = true;
			this._structureRadioButton.UseVisualStyleBackColor = true;
			this._structureRadioButton.CheckedChanged += new System.EventHandler(this._structureRadioButton_CheckedChanged);
			// 
			// _nameLabel
			// 
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Name = "_nameLabel";
			// 
			// _nameTextBox
			// 
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.Name = "_nameTextBox";
			// 
			// DUTWizardPage
			// 
			this.Controls.Add(hSpecificationGroupBox);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "DUTWizardPage";
			hSpecificationGroupBox.ResumeLayout(false);
			hSpecificationGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void _extendsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Walks from the single selected node up through its parents. Returns the object guid of
		/// the first node whose meta object stub has an application object type. Nodes with an
		/// empty guid or no stub are skipped. No selection, several selected nodes, or no matching
		/// node all give Guid.Empty.
		/// </summary>
		private Guid ApplicationGuid
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				System.Diagnostics.Debug.Assert(project != null);
				ISVNode[] svNodes = project.SelectedSVNodes;
				if (svNodes != null && svNodes.Length == 1)
				{
					for (ISVNode svNode = svNodes[0]; svNode != null; svNode = svNode.Parent)
					{
						if (svNode.ObjectGuid != Guid.Empty)
						{
							IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle,
								svNode.ObjectGuid);
							if (mos != null)
							{
								if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
									return mos.ObjectGuid;
							}
						}
					}
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Offers the input assistant with one category listing user-defined data unit types,
		/// scoped to the application found by ApplicationGuid. A non-null selection replaces the
		/// extends text. Any exception is caught, leaving the text unchanged.
		/// </summary>
		private void OnExtendsBrowseButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				IInputAssistantService ias
					= (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				System.Diagnostics.Debug.Assert(ias != null);

				IInputAssistantCategory[] categories = new IInputAssistantCategory[1];
				IStructuredTypesInputAssistantCategory uderUnitTypesCat = (IStructuredTypesInputAssistantCategory)
					ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				uderUnitTypesCat.POUTypes = new Operator[]{ Operator.DataUnit  };
				uderUnitTypesCat.SetFlag(CategoryFlags.PropagateFilterToChildren, false);
				//use string resource as category name instead of defined name in GUI designer
				uderUnitTypesCat.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataUnitTypes");

				categories[0] = uderUnitTypesCat;

				// When no application is found, -1 is passed as the project handle together with
				// Guid.Empty.
				int prjHandle = -1;
				Guid appGuid = ApplicationGuid;
				if (appGuid != Guid.Empty)
				{
					prjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				}

				string invokeResult = ias.Invoke(categories, null, null, null, null, null, prjHandle, appGuid, this);
				if (invokeResult != null)
				{
					_extendsTextBox.Text = invokeResult;
				}
			}
			catch
			{
			}
		}


		/// <summary>
		/// Replaces any earlier context menu with a new one offering the input assistant and the
		/// array wizard, shown just below the button. The menu is kept in _browseMenu so that the
		/// next click or Dispose releases it.
		/// </summary>
		private void _aliasBaseTypeBrowseButton_Click(object sender, System.EventArgs e)
		{
			if (_browseMenu != null)
				_browseMenu.Dispose();
			ContextMenu contextMenu = new ContextMenu();
			_browseMenu = contextMenu;
			contextMenu.MenuItems.AddRange(new MenuItem[] {
												  new MenuItem(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputAssistant"), new System.EventHandler(this.OnInputAssistant)),
												  new MenuItem(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ArrayWizard"), new System.EventHandler(this.OnArrayWizard))});
			contextMenu.Show(_aliasBaseTypeBrowseButton, new Point(0, (_aliasBaseTypeBrowseButton.Height + 1)));

		}

		/// <summary>
		/// Opens the array type dialog with the current base type text. A non-null result replaces
		/// that text; any exception leaves it as it was.
		/// </summary>
		private void OnArrayWizard(object sender, System.EventArgs e)
		{
			try
			{
				IArrayTypeDialogService atds
					= (IArrayTypeDialogService)ComponentManager.Singleton.CreateInstance(GUID_ARRAYTYPEDIALOGSERVICE);
				System.Diagnostics.Debug.Assert(atds != null);

				string dialogResult = atds.Invoke(this, _aliasBaseTypeTextBox.Text);
				if (dialogResult != null)
				{
					_aliasBaseTypeTextBox.Text = dialogResult;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only the extends check box and text are set, from the parsed signature's base
		/// expression; the name and kind controls are left alone. If the parser or the signature is
		/// not of the expected interface, nothing changes.
		/// </summary>
		public void FillFromInterfaceText(string stItf)
		{
			if (stItf == null) throw new ArgumentNullException("stItf");

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;

			if (parser != null)
			{
				ISignature2 signature = parser.ParseInterface() as ISignature2;
				if (signature != null)
				{
					if (signature.BaseExpression != null)
					{
						// A change in check state raises CheckedChanged, which refreshes the
						// enabled states.
						_extendsCheckBox.Checked = true;
						_extendsTextBox.Text = signature.BaseExpression.ToString();
					}
					else
						_extendsCheckBox.Checked = false;
				}
			}
		}


		/// <summary>
		/// RadioButton raises CheckedChanged both for the button being cleared and for the one
		/// being set, so the states are refreshed either way.
		/// </summary>
		private void _structureRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _enumerationRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _aliasRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _unionRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}
	}
}
