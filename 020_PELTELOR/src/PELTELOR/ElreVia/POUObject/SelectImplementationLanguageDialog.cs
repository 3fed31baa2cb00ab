using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Asks for the language of the methods and accessors that are added to a POU (Implement
	/// Interfaces, or interface members pasted into a POU). The language last chosen for methods is
	/// preselected.
	/// </summary>
	public class SelectImplementationLanguageDialog : Form
	{
		private Label _languageLabel;
		private ComboBox _languageComboBox;
		private Button _okButton;
		private Button _cancelButton;

		/// <summary>
		/// With bRemoveWithState, languages that keep a state between calls are not offered.
		/// </summary>
		public SelectImplementationLanguageDialog(bool bRemoveWithState)
		{
			InitializeComponent();
			POUWizardPage.FillLanguages(_languageComboBox, bRemoveWithState);
			POUWizardPage.SelectLanguage(_languageComboBox, MethodOptionsHelper.Language);
			_okButton.Enabled = _languageComboBox.SelectedItem != null;
		}

		/// <summary>
		/// The chosen language; null when none could be chosen.
		/// </summary>
		public IImplementationObjectFactory Factory
		{
			get
			{
				return _languageComboBox.SelectedItem != null
					? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).Factory
					: null;
			}
		}

		private void InitializeComponent()
		{
			_languageLabel = new Label();
			_languageComboBox = new ComboBox();
			_okButton = new Button();
			_cancelButton = new Button();
			SuspendLayout();

			_languageLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLanguageLabel");
			_languageLabel.Location = new Point(12, 12);
			_languageLabel.Size = new Size(300, 17);
			_languageLabel.Name = "_languageLabel";

			_languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_languageComboBox.Sorted = true;
			_languageComboBox.Location = new Point(12, 34);
			_languageComboBox.Size = new Size(300, 21);
			_languageComboBox.Name = "_languageComboBox";
			_languageComboBox.TabIndex = 0;

			_okButton.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OK");
			_okButton.DialogResult = DialogResult.OK;
			_okButton.Location = new Point(156, 70);
			_okButton.Size = new Size(75, 23);
			_okButton.Name = "_okButton";
			_okButton.TabIndex = 1;

			_cancelButton.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Cancel");
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.Location = new Point(237, 70);
			_cancelButton.Size = new Size(75, 23);
			_cancelButton.Name = "_cancelButton";
			_cancelButton.TabIndex = 2;

			Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLanguageTitle");
			ClientSize = new Size(324, 105);
			Controls.Add(_languageLabel);
			Controls.Add(_languageComboBox);
			Controls.Add(_okButton);
			Controls.Add(_cancelButton);
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "SelectImplementationLanguageDialog";
			ResumeLayout(false);
		}
	}
}
