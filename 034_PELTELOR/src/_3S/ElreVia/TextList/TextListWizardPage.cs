using System.Windows.Forms;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// The wizard page of the text list factory: the name of the new text list (the name is
	/// checked by the text list's CheckName).
	/// </summary>
	public class TextListWizardPage : UserControl
	{
		private TextBox _nameTextBox;
		private Label _nameLabel;

		public TextListWizardPage()
		{
			_nameLabel = new Label();
			_nameLabel.Text = Strings.TextListBase_Name;
			_nameLabel.Location = new System.Drawing.Point(8, 8);
			_nameLabel.AutoSize = true;
			_nameTextBox = new TextBox();
			_nameTextBox.Name = "_nameTextBox";
			_nameTextBox.Location = new System.Drawing.Point(8, 28);
			_nameTextBox.Width = 300;
			Controls.Add(_nameLabel);
			Controls.Add(_nameTextBox);
			Name = "TextListWizardPage";
		}

		/// <summary>
		/// Returns the name control.
		/// </summary>
		public Control ObjectNameControl
		{
			get { return _nameTextBox; }
		}
	}
}
