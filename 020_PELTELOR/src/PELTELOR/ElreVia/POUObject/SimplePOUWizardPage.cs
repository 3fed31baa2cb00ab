/*
 * A reduced POU wizard page that implements IPOUWizardPage with SafePOU always false and Level
 * always None. OnLoad restores the kind and language chosen last from OptionsHelper. A successful
 * Validate writes both back, so only an accepted page changes those options. The language list
 * depends on the kind: whenever the function button is set or cleared, the list is refilled while
 * the current choice is kept by its TypeGuidString.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// The POU wizard page while the extended programming features are off: name, kind (program,
	/// function block, function with its return type) and language, without EXTENDS, IMPLEMENTS,
	/// access specifier and method language.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Object_POU.htm")]
	public class SimplePOUWizardPage : UserControl, IPOUWizardPage, IValidateableControl
	{
		private Label _nameLabel;
		private TextBox _nameTextBox;
		private GroupBox _typeGroupBox;
		private RadioButton _programRadioButton;
		private RadioButton _functionBlockRadioButton;
		private RadioButton _functionRadioButton;
		private Label _returnTypeLabel;
		private TextBox _returnTypeTextBox;
		private Label _languageLabel;
		private ComboBox _languageComboBox;

		public SimplePOUWizardPage()
		{
			InitializeComponent();
		}

		#region IPOUWizardPage

		public Control Control
		{
			// The page itself is what the factory shows.
			get { return this; }
		}

		public Control ObjectNameControl
		{
			get { return _nameTextBox; }
		}

		/// <summary>
		/// Always false; the setter ignores the value.
		/// </summary>
		public bool SafePOU
		{
			get { return false; }
			set { }
		}

		public POULevel Level
		{
			get { return POULevel.None; }
		}

		/// <summary>
		/// The same headers and sections as the full page gives without EXTENDS and IMPLEMENTS.
		/// </summary>
		public string InterfaceText
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// If no kind is checked, the result is an empty string. For example, with the name
				// Foo, a function and the return type INT, the result is "FUNCTION Foo :
				// INT\nVAR_INPUT\nEND_VAR\nVAR\nEND_VAR\n".
				if (_programRadioButton.Checked)
					sb.AppendFormat("PROGRAM {0}\nVAR\nEND_VAR\n", _nameTextBox.Text);
				else if (_functionBlockRadioButton.Checked)
					sb.AppendFormat("FUNCTION_BLOCK {0}\nVAR_INPUT\nEND_VAR\nVAR_OUTPUT\nEND_VAR\nVAR\nEND_VAR\n", _nameTextBox.Text);
				else if (_functionRadioButton.Checked)
					sb.AppendFormat("FUNCTION {0} : {1}\nVAR_INPUT\nEND_VAR\nVAR\nEND_VAR\n", _nameTextBox.Text, _returnTypeTextBox.Text);
				return sb.ToString();
			}
		}

		public IImplementationObjectFactory ImplementationObjectFactory
		{
			get
			{
				return _languageComboBox.SelectedItem != null
					? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).Factory
					: null;
			}
		}

		/// <summary>
		/// No interfaces are implemented here, so no method language is chosen.
		/// </summary>
		public IImplementationObjectFactory MethodImplementationObjectFactory
		{
			get { return null; }
		}

		public void SelectLanguage(string stLanguage)
		{
			POUWizardPage.SelectLanguage(_languageComboBox, stLanguage);
		}

		/// <summary>
		/// Takes the kind and a function's return type from the declaration; without a parser the
		/// page stays unchanged.
		/// </summary>
		public void FillFromInterfaceText(string stItf)
		{
			if (stItf == null)
				throw new ArgumentNullException("stItf");
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;
			if (parser == null)
				return;
			ISignature sig = parser.ParseInterface();
			if (sig == null)
				return;
			// Any other POU type leaves the buttons as they are. A function's return type is
			// replaced only when the signature has a first output with a type, so otherwise the
			// typed text stays.
			switch (sig.POUType)
			{
				case Operator.FunName:
					_functionRadioButton.Checked = true;
					if (sig.Outputs.Length > 0 && sig.Outputs[0].Type != null)
						_returnTypeTextBox.Text = sig.Outputs[0].Type.ToString();
					break;
				case Operator.ProName:
					_programRadioButton.Checked = true;
					break;
				case Operator.FbName:
					_functionBlockRadioButton.Checked = true;
					break;
			}
		}

		#endregion

		#region IValidateableControl

		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			// The checks run in the order name, return type, language. The first failure returns
			// with its own message and control.
			if (!POUObject.CheckIdentifier(_nameTextBox.Text.Trim()))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			if (_functionRadioButton.Checked && _returnTypeTextBox.Text.Trim().Length == 0)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EmptyReturnType");
				failedControl = _returnTypeTextBox;
				return false;
			}
			if (_languageComboBox.SelectedItem == null)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoLanguageSelected");
				failedControl = _languageComboBox;
				return false;
			}

			// This point is reached only after every check has passed, so a rejected page leaves
			// the stored kind and language unchanged.
			if (_programRadioButton.Checked)
				OptionsHelper.ObjectType = ObjectType.Program;
			else if (_functionBlockRadioButton.Checked)
				OptionsHelper.ObjectType = ObjectType.FunctionBlock;
			else if (_functionRadioButton.Checked)
				OptionsHelper.ObjectType = ObjectType.Function;
			OptionsHelper.Language = ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString;
			return true;
		}

		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The kind is restored before FillLanguages so that the list is filtered for that
			// kind. The default branch covers Program and any other stored value.
			switch (OptionsHelper.ObjectType)
			{
				case ObjectType.FunctionBlock:
					_functionBlockRadioButton.Checked = true;
					break;
				case ObjectType.Function:
					_functionRadioButton.Checked = true;
					break;
				default:
					_programRadioButton.Checked = true;
					break;
			}
			FillLanguages();
			SelectLanguage(OptionsHelper.Language);
			UpdateControlStates();
		}

		/// <summary>
		/// A function can't be written in a language that keeps a state.
		/// </summary>
		private void FillLanguages()
		{
			// The current choice is saved as its TypeGuidString before the refill, so it can be
			// handed back to SelectLanguage afterwards.
			string stLanguage = _languageComboBox.SelectedItem != null
				? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString
				: null;
			// The second argument is true only while Function is checked. Only then are languages
			// that keep a state between calls left out.
			POUWizardPage.FillLanguages(_languageComboBox, _functionRadioButton.Checked);
			SelectLanguage(stLanguage);
		}

		private void UpdateControlStates()
		{
			// Only a function has a return type, so the label and text box are enabled only for
			// that kind.
			_returnTypeLabel.Enabled = _functionRadioButton.Checked;
			_returnTypeTextBox.Enabled = _functionRadioButton.Checked;
		}

		private void OnKindCheckedChanged(object sender, EventArgs e)
		{
			// Only the function button changes the language filter. Its event fires both when it
			// is set and when it is cleared, so moving to or away from Function both refill the
			// list. Before the handle exists, OnLoad fills the list itself.
			if (sender == _functionRadioButton && IsHandleCreated)
				FillLanguages();
			UpdateControlStates();
		}

		private void InitializeComponent()
		{
			_nameLabel = new Label();
			_nameTextBox = new TextBox();
			_typeGroupBox = new GroupBox();
			_programRadioButton = new RadioButton();
			_functionBlockRadioButton = new RadioButton();
			_functionRadioButton = new RadioButton();
			_returnTypeLabel = new Label();
			_returnTypeTextBox = new TextBox();
			_languageLabel = new Label();
			_languageComboBox = new ComboBox();
			_typeGroupBox.SuspendLayout();
			SuspendLayout();

			IResourceManager rm = SystemInstances.Engine.ResourceManager;
			_nameLabel.Text = rm.GetString(typeof(Strings), "SimpleName");
			_nameLabel.Location = new Point(4, 7);
			_nameLabel.Size = new Size(60, 17);
			_nameLabel.Name = "_nameLabel";
			_nameLabel.TabIndex = 0;
			_nameTextBox.Location = new Point(70, 4);
			_nameTextBox.Size = new Size(246, 20);
			_nameTextBox.Name = "_nameTextBox";
			_nameTextBox.TabIndex = 1;

			_typeGroupBox.Text = rm.GetString(typeof(Strings), "SimpleType");
			_typeGroupBox.Location = new Point(4, 30);
			_typeGroupBox.Size = new Size(312, 124);
			_typeGroupBox.Name = "_typeGroupBox";
			_typeGroupBox.TabIndex = 2;
			_programRadioButton.Text = rm.GetString(typeof(Strings), "SimpleProgram");
			_programRadioButton.Location = new Point(8, 20);
			_programRadioButton.Size = new Size(200, 20);
			_programRadioButton.Name = "_programRadioButton";
			_programRadioButton.TabIndex = 0;
			_functionBlockRadioButton.Text = rm.GetString(typeof(Strings), "SimpleFunctionBlock");
			_functionBlockRadioButton.Location = new Point(8, 44);
			_functionBlockRadioButton.Size = new Size(200, 20);
			_functionBlockRadioButton.Name = "_functionBlockRadioButton";
			_functionBlockRadioButton.TabIndex = 1;
			_functionRadioButton.Text = rm.GetString(typeof(Strings), "SimpleFunction");
			_functionRadioButton.Location = new Point(8, 68);
			_functionRadioButton.Size = new Size(200, 20);
			_functionRadioButton.Name = "_functionRadioButton";
			_functionRadioButton.TabIndex = 2;
			_returnTypeLabel.Text = rm.GetString(typeof(Strings), "SimpleReturnType");
			_returnTypeLabel.Location = new Point(24, 95);
			_returnTypeLabel.Size = new Size(84, 17);
			_returnTypeLabel.Name = "_returnTypeLabel";
			_returnTypeLabel.TabIndex = 3;
			_returnTypeTextBox.Location = new Point(110, 92);
			_returnTypeTextBox.Size = new Size(194, 20);
			_returnTypeTextBox.Name = "_returnTypeTextBox";
			_returnTypeTextBox.TabIndex = 4;
			_programRadioButton.CheckedChanged += new EventHandler(OnKindCheckedChanged);
			_functionBlockRadioButton.CheckedChanged += new EventHandler(OnKindCheckedChanged);
			_functionRadioButton.CheckedChanged += new EventHandler(OnKindCheckedChanged);
			_typeGroupBox.Controls.Add(_programRadioButton);
			_typeGroupBox.Controls.Add(_functionBlockRadioButton);
			_typeGroupBox.Controls.Add(_functionRadioButton);
			_typeGroupBox.Controls.Add(_returnTypeLabel);
			_typeGroupBox.Controls.Add(_returnTypeTextBox);

			_languageLabel.Text = rm.GetString(typeof(Strings), "SimpleLanguage");
			_languageLabel.Location = new Point(4, 165);
			_languageLabel.Size = new Size(140, 17);
			_languageLabel.Name = "_languageLabel";
			_languageLabel.TabIndex = 3;
			_languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_languageComboBox.Sorted = true;
			_languageComboBox.Location = new Point(146, 162);
			_languageComboBox.Size = new Size(170, 21);
			_languageComboBox.Name = "_languageComboBox";
			_languageComboBox.TabIndex = 4;

			Controls.Add(_nameLabel);
			Controls.Add(_nameTextBox);
			Controls.Add(_typeGroupBox);
			Controls.Add(_languageLabel);
			Controls.Add(_languageComboBox);
			Name = "SimplePOUWizardPage";
			Size = new Size(320, 190);
			_typeGroupBox.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
