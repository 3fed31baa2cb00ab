/*
 * Implements a WinForms wizard page that collects a new POU's name, its kind (program, function
 * block or function), the function block's EXTENDS and IMPLEMENTS targets, a function's return
 * type and the implementation languages. OnLoad restores the last choices from OptionsHelper and
 * MethodOptionsHelper, fills both language combo boxes from plug-in factories and builds the
 * access specifier list. The change handlers wired in InitializeComponent, and primary project
 * switches, all funnel into UpdateControlStates, which keeps dependent controls enabled or
 * disabled to match the current kind. InterfaceText turns the controls into declaration text, and
 * FillFromInterfaceText does the reverse from parsed text. Validate writes the choices back to the
 * option helpers only after every check has passed.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;


using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ImplementationObject;

using System.ComponentModel;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Summary description for POUWizardPage.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Object_POU.htm")]
	public partial class POUWizardPage : UserControl, IPOUWizardPage, IValidateableControl
	{
		/// <summary>
		/// Component ids passed to ComponentManager.CreateInstance by the two browse handlers: one
		/// for the input assistant service and one for the user-defined types category that is
		/// shown in it.
		/// </summary>
		private static readonly Guid GUID_INPUTASSISTANTSERVICE			= new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_CATEGORY_USERDEFTYPES			= new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");

		private static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.GroupBox _typeGroupBox;
		private System.Windows.Forms.RadioButton _programRadioButton;
		private System.Windows.Forms.RadioButton _functionBlockRadioButton;
		private System.Windows.Forms.CheckBox _implementsCheckBox;
		private System.Windows.Forms.TextBox _implementsTextBox;
		private System.Windows.Forms.Button _implementsBrowseButton;
		private System.Windows.Forms.RadioButton _functionRadioButton;
		private System.Windows.Forms.Label _returnTypeLabel;
		private System.Windows.Forms.TextBox _returnTypeTextBox;
		private System.Windows.Forms.Button _returnTypeBrowseButton;
		private System.Windows.Forms.ComboBox _languageComboBox;
		private System.Windows.Forms.Label _languageLabel;
		private System.Windows.Forms.Button _fbExtendsBrowseButton;
		private System.Windows.Forms.TextBox _fbExtendsTextBox;
		private System.Windows.Forms.CheckBox _fbExtendsCheckBox;
		private System.Windows.Forms.ComboBox _methodLanguageComboBox;
		private System.Windows.Forms.Label _methodLanguageLabel;

		private ComboBox _accessSpecifierComboBox;
		private Label _accessSpecifierLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public POUWizardPage()
		{
			//	Required to initialize variables
			InitializeComponent();

			// The engine's project collection is long-lived, so Dispose removes this handler
			// again. The handler is needed because the browse buttons' enabled state depends on
			// whether a primary project exists.
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(Projects_PrimaryProjectSwitched);
		}

		private void Projects_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			UpdateControlStates();
		}


		#region " Public Members - IPOUWizardPage interface implementation  "

		public Control ObjectNameControl { get { return _nameTextBox; } }

		public bool SafePOU
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public POULevel Level 
		{ 
			get
			{
				return POULevel.None;
			}
		}

		/// <summary>
		/// Builds a declaration skeleton from the raw control texts; nothing is trimmed here,
		/// unlike in Validate. If no kind radio button is checked, the result is an empty string.
		/// </summary>
		public string InterfaceText
		{
			get 
			{
				StringBuilder sb = new StringBuilder();


				if (_programRadioButton.Checked)
				{
					// The program form has only a VAR block; for example the name Main gives
					// "PROGRAM Main\nVAR\nEND_VAR\n".
					sb.AppendFormat("PROGRAM {0}\nVAR\nEND_VAR\n", _nameTextBox.Text);
				}
				else if (_functionBlockRadioButton.Checked)
				{
					// The access specifier entries added in OnLoad already end with a space, so no
					// separator is inserted here. The empty entry, or a null SelectedItem when the
					// list is empty, formats as nothing and leaves "FUNCTION_BLOCK Name".
					sb.AppendFormat("FUNCTION_BLOCK {0}{1}", _accessSpecifierComboBox.SelectedItem, _nameTextBox.Text);

					if (_fbExtendsCheckBox.Checked)
					{
						sb.AppendFormat(" EXTENDS {0}", _fbExtendsTextBox.Text);
					}
					if (_implementsCheckBox.Checked)
					{
						sb.AppendFormat(" IMPLEMENTS {0}", _implementsTextBox.Text);
					}
					sb.Append("\nVAR_INPUT\nEND_VAR\nVAR_OUTPUT\nEND_VAR\nVAR\nEND_VAR\n");
				}
				else if (_functionRadioButton.Checked)
				{
					// For example the name Add with return type INT gives "FUNCTION Add :
					// INT\nVAR_INPUT\nEND_VAR\nVAR\nEND_VAR\n".
					sb.AppendFormat("FUNCTION {0} : {1}\nVAR_INPUT\nEND_VAR\nVAR\nEND_VAR\n", _nameTextBox.Text, _returnTypeTextBox.Text);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Parses a declaration and sets the kind radio button plus the fields that belong to that
		/// kind. The name box is not touched, and if the created parser is not an IParser3 nothing
		/// changes. Checking a radio button fires its CheckedChanged handler, so control states
		/// and, for functions, the language list are refreshed as a side effect.
		/// </summary>
		public void FillFromInterfaceText(string stItf)
		{
			if (stItf == null)
				throw new ArgumentNullException("stItf");
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;
			if (parser != null)
			{
				ISignature sig = parser.ParseInterface();
				switch (sig.POUType)
				{
					case Operator.FunName:
						_functionRadioButton.Checked = true;
						// The return type comes from the first output's type; with no outputs or
						// no type, the box keeps its previous text.
						if (sig.Outputs.Length > 0 && sig.Outputs[0].Type != null)
							_returnTypeTextBox.Text = sig.Outputs[0].Type.ToString();
						break;

					case Operator.ProName:
						_programRadioButton.Checked = true;
						break;

					case Operator.FbName:
						_functionBlockRadioButton.Checked = true;
						// Only an ISignature2 carries base and interface expressions; for any
						// other signature both options are cleared.
						ISignature2 sig2 = sig as ISignature2;
						if (sig2 != null)
						{
							if (sig2.BaseExpression != null)
							{
								_fbExtendsCheckBox.Checked = true;
								_fbExtendsTextBox.Text = ((ISignature2)sig).BaseExpression.ToString();
							}
							else
							{
								_fbExtendsCheckBox.Checked = false;
								_fbExtendsTextBox.Text = "";
							}
							if (sig2.InterfaceExpressions != null && sig2.InterfaceExpressions.Length > 0)
							{
								// Joins the interfaces with ", ", the same separator the
								// implements browse button appends, so I1 and I2 become "I1, I2".
								StringBuilder sb = new StringBuilder();
								bool first = true;
								foreach (IExpression ie in sig2.InterfaceExpressions)
								{
									if (!first)
										sb.Append(", ");
									first = false;
									sb.Append(ie.ToString());
								}
								_implementsTextBox.Text = sb.ToString();
								_implementsCheckBox.Checked = true;
							}
							else
							{
								_implementsCheckBox.Checked = false;
								_implementsTextBox.Text = "";
							}
						}
						else
						{
							_fbExtendsCheckBox.Checked = _implementsCheckBox.Checked = false;
							_fbExtendsTextBox.Text = "";
							_implementsTextBox.Text = "";
							break;
						}
						break;
				}
			}
		}

		#endregion

		#region " Public Members - IPOUWizard2 interface implementation   " 

		/// <summary>
		/// Returns the factory wrapped by the selected language entry, or null when nothing is
		/// selected.
		/// </summary>
		public IImplementationObjectFactory ImplementationObjectFactory
		{ 
			get 
			{
				return _languageComboBox.SelectedItem != null
					? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).Factory
					: null;
			}
		}

		public IImplementationObjectFactory MethodImplementationObjectFactory 
		{
			get 
			{
				return _methodLanguageComboBox.SelectedItem != null
					? ((ImplObjectFactoryEntry)_methodLanguageComboBox.SelectedItem).Factory
					: null;
			}
		}

		#endregion

		#region " Public Members - IValidateableControl interface implementation "

		/// <summary>
		/// Runs the checks in a fixed order and stops at the first failure, returning a localized
		/// message and the control that should get focus. Settings are stored in the option helpers
		/// only when every check passes.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string name = _nameTextBox.Text.Trim();
			if (!POUObject.CheckIdentifier(name))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}

			// The base type is checked only for a function block with EXTENDS ticked, so stale
			// text in a disabled box never blocks the other kinds.
			if (_functionBlockRadioButton.Checked && _fbExtendsCheckBox.Checked)
			{
				string baseType = _fbExtendsTextBox.Text.Trim();
				if (!POUObject.CheckIdentifierPath(baseType))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FBExtendsMustBeIdentifier");
					failedControl = _fbExtendsTextBox;
					return false;
				}
			}

			if (_functionBlockRadioButton.Checked && _implementsCheckBox.Checked)
			{
				string types = _implementsTextBox.Text.Trim();
				if (!POUObject.CheckIdentifierPathList(types))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImplementsMustBeIdentifierList");
					failedControl = _implementsTextBox;
					return false;
				}
			}

			if (_functionRadioButton.Checked)
			{
				string type = _returnTypeTextBox.Text.Trim();
				// A return type is only required to be non-blank; it is not checked as an
				// identifier.
				if (type.Length == 0)
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EmptyReturnType");
					failedControl = _returnTypeTextBox;
					return false;
				}
			}

			if (_languageComboBox.SelectedItem == null)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoLanguageSelected");
				failedControl = _languageComboBox;
				return false;
			}

			if (_programRadioButton.Checked) 
			{
				OptionsHelper.ObjectType = ObjectType.Program;
			} 
			else if (_functionBlockRadioButton.Checked) 
			{
				OptionsHelper.ObjectType = ObjectType.FunctionBlock;
			}
			else if (_functionRadioButton.Checked)
			{
				OptionsHelper.ObjectType = ObjectType.Function;
			}

			// The EXTENDS and IMPLEMENTS settings are stored whatever kind is selected, so the
			// next OnLoad restores them even after a program or function was created.
			OptionsHelper.FBExtends = _fbExtendsCheckBox.Checked;
			OptionsHelper.FBExtendsType = _fbExtendsTextBox.Text;

			OptionsHelper.Implements = _implementsCheckBox.Checked;
			OptionsHelper.ImplementsTypes = _implementsTextBox.Text;

			OptionsHelper.Language = _languageComboBox.SelectedItem != null
				? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString
				: string.Empty;

			// The method language is enabled only for a function block with IMPLEMENTS ticked (see
			// UpdateControlStates); otherwise the previously stored method language is kept.
			if (_methodLanguageComboBox.Enabled)
			{
				MethodOptionsHelper.Language = _methodLanguageComboBox.SelectedItem != null
					? ((ImplObjectFactoryEntry)_methodLanguageComboBox.SelectedItem).TypeGuidString
					: string.Empty;
			}

			return true;
		}

		#endregion

		#region " Private Members                                         "

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Runs even when disposing is false. Removing with a fresh delegate works because
			// delegates compare equal by target and method.
			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(Projects_PrimaryProjectSwitched);

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Any stored value other than function block or function falls back to program.
			switch (OptionsHelper.ObjectType) 
			{
				case ObjectType.FunctionBlock:
					_functionBlockRadioButton.Checked = true;
					break;

				case ObjectType.Function:
					_functionRadioButton.Checked = true;
					break;

				default: // Program
					_programRadioButton.Checked = true;
					break;
			}

			_fbExtendsCheckBox.Visible = true;
			_fbExtendsTextBox.Visible = true;
			_fbExtendsBrowseButton.Visible = true;
			_implementsCheckBox.Visible = true;
			_implementsTextBox.Visible = true;
			_implementsBrowseButton.Visible = true;
			_functionRadioButton.Visible = true;
			_returnTypeTextBox.Visible = true;
			_returnTypeLabel.Visible = true;
			_returnTypeBrowseButton.Visible = true;
			_languageComboBox.Enabled = true;
			// Stretches the group box so that it ends 8 pixels above the language label.
			_typeGroupBox.Height = _languageLabel.Top - _typeGroupBox.Top - 8;

			_fbExtendsCheckBox.Checked = OptionsHelper.FBExtends;
			_fbExtendsTextBox.Text = OptionsHelper.FBExtendsType;
			_implementsCheckBox.Checked = OptionsHelper.Implements;
			_implementsTextBox.Text = OptionsHelper.ImplementsTypes;

			// The main list drops IRequiresState factories while a function is selected; the
			// method list always drops them.
			FillLanguages(_languageComboBox, _functionRadioButton.Visible && _functionRadioButton.Checked);
			FillLanguages(_methodLanguageComboBox, true);

			// Restores the stored language by its type guid string; SelectLanguage falls back to
			// the first entry when it is not found.
			SelectLanguage(_languageComboBox, OptionsHelper.Language);
			SelectLanguage(_methodLanguageComboBox, MethodOptionsHelper.Language);

			ICompilerVersionManager compilerManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName)
				as ICompilerVersionManager;
			Version v34 = new Version(3,4,4,0);

			// Access specifiers are offered only when the compiler version in use is at least
			// 3.4.4.0. Otherwise the list stays empty, UpdateControlStates disables the combo, and
			// InterfaceText emits no specifier.
			_accessSpecifierComboBox.Items.Clear();

			if ((Version)compilerManager.CompilerVersionToUse() >= v34)
			{
				// The scanner reads no input; it is used only to get the keyword texts for the
				// access operators.
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);

				// The combo box is Sorted, so the empty entry is placed first and index 0 selects
				// no specifier.
				_accessSpecifierComboBox.Items.Add("");
				_accessSpecifierComboBox.Items.Add(scanner.GetOperatorText(Operator.Public) + " ");
				_accessSpecifierComboBox.Items.Add(scanner.GetOperatorText(Operator.Internal) + " ");
				_accessSpecifierComboBox.Items.Add(scanner.GetOperatorText(Operator.Protected) + " ");

				_accessSpecifierComboBox.SelectedIndex = 0;
			}

			UpdateControlStates();
		}

		public void SelectLanguage(string stLanguage)
		{
			SelectLanguage(_languageComboBox, stLanguage);
		}

		/// <summary>
		/// Does nothing on an empty list. An unknown or null language selects index 0. Setting
		/// SelectedIndex on the main combo raises SelectedIndexChanged, which calls
		/// UpdateControlStates.
		/// </summary>
		public static void SelectLanguage(ComboBox languages, string stLanguage)
		{
			if (languages.Items.Count > 0)
			{
				int index = ImplObjectFactoryEntry.FindLanguage(languages, stLanguage);
				if (index < 0)
					index = 0;
				languages.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Creates one instance of each registered implementation factory type. Types whose
		/// creation throws or returns null are skipped silently. With bRemoveWithState, factories
		/// implementing IRequiresState are also left out. Clearing the items drops the current
		/// selection, so callers reselect afterwards.
		/// </summary>
		public static void FillLanguages(ComboBox languages, bool bRemoveWithState)
		{
			ArrayList alFactories = new ArrayList();
			object component;
			foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof (IImplementationObjectFactory).FullName, null))
			{
				try
				{
					component = ComponentManager.Singleton.CreateInstance(guid);
					if (component != null)
					{
						if (!bRemoveWithState || !typeof(IRequiresState).IsAssignableFrom(component.GetType()))
							alFactories.Add(component);
					}
				}
				catch 
				{
				}
			}
			try 
			{
				languages.BeginUpdate();
				languages.Items.Clear();
				foreach (IImplementationObjectFactory factory in alFactories)
				{
					// Plain factories are always listed; an IImplementationObjectFactory2 is
					// listed only when it reports IsAvailable.
					if (!(factory is IImplementationObjectFactory2) || ((factory as IImplementationObjectFactory2)).IsAvailable)
						languages.Items.Add(new ImplObjectFactoryEntry(factory));
				}
			} 
			finally 
			{
				languages.EndUpdate();
			}
		}

		/// <summary>
		/// Derives every dependent control's enabled state from the kind radio buttons, the two
		/// option check boxes, the access list and the selected language.
		/// </summary>
		void UpdateControlStates()
		{
			bool bPrimProject = SystemInstances.Engine.Projects.PrimaryProject != null;

			_fbExtendsCheckBox.Enabled = _functionBlockRadioButton.Checked;
			_fbExtendsTextBox.Enabled = _functionBlockRadioButton.Checked && _fbExtendsCheckBox.Checked;
			// The browse buttons also need a primary project, because their handlers use its
			// handle and its selected nodes.
			_fbExtendsBrowseButton.Enabled = (_functionBlockRadioButton.Checked && _fbExtendsCheckBox.Checked) && bPrimProject;

			_implementsCheckBox.Enabled = _functionBlockRadioButton.Checked;
			_implementsTextBox.Enabled = _functionBlockRadioButton.Checked && _implementsCheckBox.Checked;
			_implementsBrowseButton.Enabled = (_functionBlockRadioButton.Checked && _implementsCheckBox.Checked) && bPrimProject;

			_methodLanguageComboBox.Enabled = _functionBlockRadioButton.Checked && _implementsCheckBox.Checked;
			_methodLanguageLabel.Enabled = _functionBlockRadioButton.Checked && _implementsCheckBox.Checked;

			_accessSpecifierComboBox.Enabled = _functionBlockRadioButton.Checked && _accessSpecifierComboBox.Items.Count > 0;
			_accessSpecifierLabel.Enabled = _functionBlockRadioButton.Checked && _accessSpecifierComboBox.Items.Count > 0;

			_returnTypeLabel.Enabled = _functionRadioButton.Checked;
			_returnTypeTextBox.Enabled = _functionRadioButton.Checked;
			_returnTypeBrowseButton.Enabled = _functionRadioButton.Checked;

			if (_languageComboBox.SelectedItem != null)
			{
				// A language whose factory requires state cannot be used for a function. For
				// example, picking such a language while Function is checked disables Function and
				// switches to Program.
				_functionRadioButton.Enabled = !typeof(IRequiresState).IsAssignableFrom(((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).Factory.GetType());
				if (!_functionRadioButton.Enabled && _functionRadioButton.Checked)
				{
					// Unchecking Function fires OnFunctionRadioButtonCheckedChanged, which refills
					// the language list and calls this method again before this call returns.
					_functionRadioButton.Checked = false;
					_programRadioButton.Checked = true;
				}
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(POUWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._typeGroupBox = new System.Windows.Forms.GroupBox();
			this._accessSpecifierComboBox = new System.Windows.Forms.ComboBox();
			this._accessSpecifierLabel = new System.Windows.Forms.Label();
			this._methodLanguageComboBox = new System.Windows.Forms.ComboBox();
			this._methodLanguageLabel = new System.Windows.Forms.Label();
			this._fbExtendsBrowseButton = new System.Windows.Forms.Button();
			this._fbExtendsTextBox = new System.Windows.Forms.TextBox();
			this._fbExtendsCheckBox = new System.Windows.Forms.CheckBox();
			this._returnTypeBrowseButton = new System.Windows.Forms.Button();
			this._returnTypeTextBox = new System.Windows.Forms.TextBox();
			this._returnTypeLabel = new System.Windows.Forms.Label();
			this._functionRadioButton = new System.Windows.Forms.RadioButton();
			this._implementsBrowseButton = new System.Windows.Forms.Button();
			this._implementsTextBox = new System.Windows.Forms.TextBox();
			this._implementsCheckBox = new System.Windows.Forms.CheckBox();
			this._functionBlockRadioButton = new System.Windows.Forms.RadioButton();
			this._programRadioButton = new System.Windows.Forms.RadioButton();
			this._languageComboBox = new System.Windows.Forms.ComboBox();
			this._languageLabel = new System.Windows.Forms.Label();
			this._typeGroupBox.SuspendLayout();
			this.SuspendLayout();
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
			// _typeGroupBox
			// 
			this._typeGroupBox.Controls.Add(this._accessSpecifierComboBox);
			this._typeGroupBox.Controls.Add(this._accessSpecifierLabel);
			this._typeGroupBox.Controls.Add(this._methodLanguageComboBox);
			this._typeGroupBox.Controls.Add(this._methodLanguageLabel);
			this._typeGroupBox.Controls.Add(this._fbExtendsBrowseButton);
			this._typeGroupBox.Controls.Add(this._fbExtendsTextBox);
			this._typeGroupBox.Controls.Add(this._fbExtendsCheckBox);
			this._typeGroupBox.Controls.Add(this._returnTypeBrowseButton);
			this._typeGroupBox.Controls.Add(this._returnTypeTextBox);
			this._typeGroupBox.Controls.Add(this._returnTypeLabel);
			this._typeGroupBox.Controls.Add(this._functionRadioButton);
			this._typeGroupBox.Controls.Add(this._implementsBrowseButton);
			this._typeGroupBox.Controls.Add(this._implementsTextBox);
			this._typeGroupBox.Controls.Add(this._implementsCheckBox);
			this._typeGroupBox.Controls.Add(this._functionBlockRadioButton);
			this._typeGroupBox.Controls.Add(this._programRadioButton);
			resources.ApplyResources(this._typeGroupBox, "_typeGroupBox");
			this._typeGroupBox.Name = "_typeGroupBox";
			this._typeGroupBox.TabStop = false;
			// 
			// _accessSpecifierComboBox
			// 
			this._accessSpecifierComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._accessSpecifierComboBox, "_accessSpecifierComboBox");
			this._accessSpecifierComboBox.Name = "_accessSpecifierComboBox";
			this._accessSpecifierComboBox.Sorted = true;
			// 
			// _accessSpecifierLabel
			// 
			resources.ApplyResources(this._accessSpecifierLabel, "_accessSpecifierLabel");
			this._accessSpecifierLabel.Name = "_accessSpecifierLabel";
			// 
			// _methodLanguageComboBox
			// 
			this._methodLanguageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._methodLanguageComboBox, "_methodLanguageComboBox");
			this._methodLanguageComboBox.Name = "_methodLanguageComboBox";
			this._methodLanguageComboBox.Sorted = true;
			// 
			// _methodLanguageLabel
			// 
			resources.ApplyResources(this._methodLanguageLabel, "_methodLanguageLabel");
			this._methodLanguageLabel.Name = "_methodLanguageLabel";
			// 
			// _fbExtendsBrowseButton
			// 
			resources.ApplyResources(this._fbExtendsBrowseButton, "_fbExtendsBrowseButton");
			this._fbExtendsBrowseButton.Name = "_fbExtendsBrowseButton";
			this._fbExtendsBrowseButton.Click += new System.EventHandler(this.OnFBExtendsBrowseButtonClick);
			// 
			// _fbExtendsTextBox
			// 
			resources.ApplyResources(this._fbExtendsTextBox, "_fbExtendsTextBox");
			this._fbExtendsTextBox.Name = "_fbExtendsTextBox";
			// 
			// _fbExtendsCheckBox
			// 
			resources.ApplyResources(this._fbExtendsCheckBox, "_fbExtendsCheckBox");
			this._fbExtendsCheckBox.Name = "_fbExtendsCheckBox";
			this._fbExtendsCheckBox.CheckedChanged += new System.EventHandler(this.OnFBExtendsCheckBoxCheckedChanged);
			// 
			// _returnTypeBrowseButton
			// 
			resources.ApplyResources(this._returnTypeBrowseButton, "_returnTypeBrowseButton");
			this._returnTypeBrowseButton.Name = "_returnTypeBrowseButton";
			this._returnTypeBrowseButton.Click += new System.EventHandler(this.OnReturnTypeBrowseButtonClick);
			// 
			// _returnTypeTextBox
			// 
			resources.ApplyResources(this._returnTypeTextBox, "_returnTypeTextBox");
			this._returnTypeTextBox.Name = "_returnTypeTextBox";
			// 
			// _returnTypeLabel
			// 
			resources.ApplyResources(this._returnTypeLabel, "_returnTypeLabel");
			this._returnTypeLabel.Name = "_returnTypeLabel";
			// 
			// _functionRadioButton
			// 
			resources.ApplyResources(this._functionRadioButton, "_functionRadioButton");
			this._functionRadioButton.Name = "_functionRadioButton";
			this._functionRadioButton.CheckedChanged += new System.EventHandler(this.OnFunctionRadioButtonCheckedChanged);
			// 
			// _implementsBrowseButton
			// 
			resources.ApplyResources(this._implementsBrowseButton, "_implementsBrowseButton");
			this._implementsBrowseButton.Name = "_implementsBrowseButton";
			this._implementsBrowseButton.Click += new System.EventHandler(this.OnImplementsBrowseButtonClick);
			// 
			// _implementsTextBox
			// 
			resources.ApplyResources(this._implementsTextBox, "_implementsTextBox");
			this._implementsTextBox.Name = "_implementsTextBox";
			// 
			// _implementsCheckBox
			// 
			resources.ApplyResources(this._implementsCheckBox, "_implementsCheckBox");
			this._implementsCheckBox.Name = "_implementsCheckBox";
			this._implementsCheckBox.CheckedChanged += new System.EventHandler(this.OnImplementsCheckBoxCheckedChanged);
			// 
			// _functionBlockRadioButton
			// 
			resources.ApplyResources(this._functionBlockRadioButton, "_functionBlockRadioButton");
			this._functionBlockRadioButton.Name = "_functionBlockRadioButton";
			this._functionBlockRadioButton.CheckedChanged += new System.EventHandler(this.OnFunctionBlockRadioButtonCheckedChanged);
			// 
			// _programRadioButton
			// 
			resources.ApplyResources(this._programRadioButton, "_programRadioButton");
			this._programRadioButton.Name = "_programRadioButton";
			this._programRadioButton.CheckedChanged += new System.EventHandler(this.OnProgramRadioButtonCheckedChanged);
			// 
			// _languageComboBox
			// 
			this._languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._languageComboBox, "_languageComboBox");
			this._languageComboBox.Name = "_languageComboBox";
			this._languageComboBox.Sorted = true;
			this._languageComboBox.SelectedIndexChanged += new System.EventHandler(this._languageComboBox_SelectedIndexChanged);
			// 
			// _languageLabel
			// 
			resources.ApplyResources(this._languageLabel, "_languageLabel");
			this._languageLabel.Name = "_languageLabel";
			// 
			// POUWizardPage
			// 
			this.Controls.Add(this._languageComboBox);
			this.Controls.Add(this._languageLabel);
			this.Controls.Add(this._typeGroupBox);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "POUWizardPage";
			this._typeGroupBox.ResumeLayout(false);
			this._typeGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void OnProgramRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnFunctionBlockRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnImplementsCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// When Function is toggled, the language list is rebuilt with stateful factories removed
		/// while Function is checked, and the previous language is reselected by its guid string,
		/// or the first entry if it is gone.
		/// </summary>
		private void OnFunctionRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			if (sender == _functionRadioButton)
			{
				// The function entry must only be shown for languages that are not IEC languages.
				string stLanguage = null;
				if (_languageComboBox.SelectedItem != null)
					stLanguage = ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString;
				FillLanguages(_languageComboBox, _functionRadioButton.Checked);
				SelectLanguage(_languageComboBox, stLanguage);
			}
			UpdateControlStates();
		}

		private void OnInterfaceRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnFBExtendsCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnItfExtendsCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Walks from the single selected tree node up through its parents and returns the first
		/// object whose meta type is an application. It returns Guid.Empty when zero or several
		/// nodes are selected, or when no ancestor is an application. The assert only acts in debug
		/// builds.
		/// </summary>
		private Guid ApplicationGuid
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert(project != null);

				// search selected application
				ISVNode[] arNodes = project.SelectedSVNodes;
				if (arNodes != null && arNodes.Length == 1)
				{
					for (ISVNode node = arNodes[0]; node != null; node = node.Parent)
					{
						if (node.ObjectGuid != Guid.Empty)
						{
							IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, node.ObjectGuid);
							if (meta != null && typeof(IApplicationObject).IsAssignableFrom(meta.ObjectType))
								return meta.ObjectGuid;
						}
					}
				}
				return Guid.Empty;
			}
		}
		/// <summary>
		/// Opens the input assistant limited to function blocks, without compile results, and
		/// replaces the EXTENDS text with the chosen entry. Any exception is swallowed, so on
		/// failure the box is left unchanged.
		/// </summary>
		private void OnFBExtendsBrowseButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				IInputAssistantService svc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				Debug.Assert(svc != null);
				IInputAssistantCategory[] arr = new IInputAssistantCategory[1];
				IStructuredTypesInputAssistantCategory categ = (IStructuredTypesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				categ.POUTypes = new Operator[]{Operator.FbName};
				((IInputAssistantCategory2)categ).SetFlag(CategoryFlags.IncludeCompileRes, false);
				((IInputAssistantCategory)categ).Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Functionblocks");
				arr[0] = categ;
				Guid curr = ApplicationGuid;
				int projHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				string outstr = svc.Invoke(arr, null, null, null, null, null, projHandle, curr, this);
				// A null result, such as from a cancelled dialog, keeps the current text.
				if (outstr != null)
					_fbExtendsTextBox.Text = outstr;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Like the EXTENDS browse handler, but limited to interfaces, and it appends the choice
		/// instead of replacing the text.
		/// </summary>
		private void OnImplementsBrowseButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				IInputAssistantService svc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				Debug.Assert(svc != null);
				IInputAssistantCategory[] arr = new IInputAssistantCategory[1];
				IStructuredTypesInputAssistantCategory categ = (IStructuredTypesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				categ.POUTypes = new Operator[]{Operator.IfName};
				((IInputAssistantCategory2)categ).SetFlag(CategoryFlags.IncludeCompileRes, false);
				((IInputAssistantCategory)categ).Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Interfaces");
				arr[0] = categ;
				Guid curr = ApplicationGuid;
				int projHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				string outstr = svc.Invoke(arr, null, null, null, null, null, projHandle, curr, this);
				if (outstr != null)
				{
					// Appends with ", " so the box builds a list in the form that
					// CheckIdentifierPathList validates.
					if (_implementsTextBox.Text.Trim().Length > 0)
						_implementsTextBox.Text = _implementsTextBox.Text + ", " + outstr;
					else
						_implementsTextBox.Text = outstr;
				}
			}
			catch
			{
			}
		}

		private void _comboPOULevel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _languageComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		#endregion

		#region POUWizardPage Members

		/// <summary>
		/// Exposes the page itself as the control to host in the wizard.
		/// </summary>
		public Control Control
		{
			get { return this; }
		}
		#endregion
	}
}
