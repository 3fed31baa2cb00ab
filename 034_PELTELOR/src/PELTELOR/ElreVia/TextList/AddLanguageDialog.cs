/*
 * A dialog that asks for a language name in one text box. The OK and Cancel buttons return
 * DialogResult.OK and DialogResult.Cancel, and they are also the form's AcceptButton and
 * CancelButton, so Enter and Escape close the dialog the same way. The caller presets or reads the
 * name through LanguageName. The OK button follows the text box on every change and is enabled
 * only while the trimmed text is non-empty.
 */
#region

using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.OnlineHelp;

#endregion

namespace PELTELOR.ElreVia.TextList
{
	[AssociatedOnlineHelpTopicAttribute("core.Textlist.Textlistcommands.chm::/Add_language.htm")]
	public class AddLanguageDialog : Form
	{
		#region Construction

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AddLanguageDialog()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Ruft den Sprachennamen ab oder legt diesen fest.
		/// </summary>
		/// <value>Der Sprachenname.</value>
		public string LanguageName
		{
			// Returns the raw text, so leading and trailing blanks reach the caller untrimmed.
			get { return _textBox.Text; }
			// Assigning a different value raises TextChanged, which also updates the OK button's
			// enabled state.
			set { _textBox.Text = value; }
		}

		#endregion

		#region GUI portion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		private Label _label;
		private TextBox _textBox;
		private Button _okButton;
		private Button _cancelButton;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components!=null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.TextList.AddLanguageDialog));
			this._label = new global::System.Windows.Forms.Label();
			this._textBox = new global::System.Windows.Forms.TextBox();
			this._okButton = new global::System.Windows.Forms.Button();
			this._cancelButton = new global::System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _label
			// 
			this._label.AccessibleDescription = null;
			this._label.AccessibleName = null;
			resources.ApplyResources(this._label, "_label");
			this._label.Font = null;
			this._label.Name = "_label";
			// 
			// _textBox
			// 
			this._textBox.AccessibleDescription = null;
			this._textBox.AccessibleName = null;
			resources.ApplyResources(this._textBox, "_textBox");
			this._textBox.BackgroundImage = null;
			this._textBox.Font = null;
			this._textBox.Name = "_textBox";
			this._textBox.TextChanged += new global::System.EventHandler(this.OnTextBoxTextChanged);
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			// 
			// AddLanguageDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._textBox);
			this.Controls.Add(this._label);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddLanguageDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		#region Event handling

		/// <summary>
		/// Callbackmethode für den Text-Changed-Ereignis des Textfeldes.
		/// </summary>
		/// <param name="sender">Der Absender des Ereignisses.</param>
		/// <param name="e">Die Ereignisdaten.</param>
		private void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			// A text of "  " trims to length 0 and disables OK, while " de " trims to "de", length
			// 2, and enables it.
			_okButton.Enabled = _textBox.Text.Trim().Length > 0;
		}

		#endregion
	}
}
