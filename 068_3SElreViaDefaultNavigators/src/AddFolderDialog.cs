/*
 * Modal form that collects a folder name, which AddFolderCommand reads through FolderName after
 * OK. InitializeComponent applies layout, text and error-provider settings from the form's
 * resources. Every text change runs validation: when the trimmed text is empty, a localized error
 * icon appears beside the box and OK is disabled.
 */
using System;
using System.Windows.Forms;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	#region Dialog: AddFolderDialog

	#region Class Doc

	/// <summary>
	/// Dialog for adding a new folder.
	/// </summary>
	/// <seealso cref="AddFolderCommand"/>
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Add_Folder.htm")]
	[AssociatedOnlineHelpTopicAttribute("core.NavigatorControl.Objects.chm::/Add_Folder....htm")]
	#endregion
	public class AddFolderDialog : Form
	{
		#region Fields

		private Label					_label;
		private TextBox					_textBox;
		private PictureBox				_pictureBox;
		private Button					_okButton;
		private Button					_cancelButton;
		/// <summary>
		/// Shows the invalid-name message next to _textBox. It is created on components, so it is
		/// released with them.
		/// </summary>
		private ErrorProvider			_errorProvider;
		private System.ComponentModel.IContainer components;

		#endregion

		#region	Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AddFolderDialog()
		{
			// Builds the controls and hooks TextChanged to the name validation.
			InitializeComponent();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name of the new folder.
		/// </summary>
		/// <value>String which represents the folder name.</value>
		public string FolderName
		{
			get
			{
				return _textBox.Text;
			}
			set
			{
				// Assigning a different value raises TextChanged, so setting a blank name here
				// also disables OK.
				_textBox.Text = value;
			}
		}

		#endregion

		/// <summary>
		/// Releases the resources used by the <see cref="System.Windows.Forms.Form"/>.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose( bool disposing )
		{
			// Components, including the error provider, are released only on explicit disposal,
			// not on the finalizer path.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddFolderDialog));
			this._label = new System.Windows.Forms.Label();
			this._textBox = new System.Windows.Forms.TextBox();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _label
			// 
			this._label.AccessibleDescription = null;
			this._label.AccessibleName = null;
			resources.ApplyResources(this._label, "_label");
			this._errorProvider.SetError(this._label, resources.GetString("_label.Error"));
			this._label.Font = null;
			this._errorProvider.SetIconAlignment(this._label, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_label.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._label, ((int)(resources.GetObject("_label.IconPadding"))));
			this._label.Name = "_label";
			// 
			// _textBox
			// 
			this._textBox.AccessibleDescription = null;
			this._textBox.AccessibleName = null;
			resources.ApplyResources(this._textBox, "_textBox");
			this._textBox.BackgroundImage = null;
			this._errorProvider.SetError(this._textBox, resources.GetString("_textBox.Error"));
			this._textBox.Font = null;
			this._errorProvider.SetIconAlignment(this._textBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBox.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._textBox, ((int)(resources.GetObject("_textBox.IconPadding"))));
			this._textBox.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
			// 
			// _pictureBox
			// 
			this._pictureBox.AccessibleDescription = null;
			this._pictureBox.AccessibleName = null;
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.BackgroundImage = null;
			this._errorProvider.SetError(this._pictureBox, resources.GetString("_pictureBox.Error"));
			this._pictureBox.Font = null;
			this._errorProvider.SetIconAlignment(this._pictureBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_pictureBox.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._pictureBox, ((int)(resources.GetObject("_pictureBox.IconPadding"))));
			this._pictureBox.ImageLocation = null;
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._errorProvider.SetError(this._okButton, resources.GetString("_okButton.Error"));
			this._okButton.Font = null;
			this._errorProvider.SetIconAlignment(this._okButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_okButton.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._okButton, ((int)(resources.GetObject("_okButton.IconPadding"))));
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._errorProvider.SetError(this._cancelButton, resources.GetString("_cancelButton.Error"));
			this._cancelButton.Font = null;
			this._errorProvider.SetIconAlignment(this._cancelButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_cancelButton.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._cancelButton, ((int)(resources.GetObject("_cancelButton.IconPadding"))));
			// 
			// _errorProvider
			// 
			resources.ApplyResources(this._errorProvider, "_errorProvider");
			this._errorProvider.ContainerControl = this;
			// 
			// AddFolderDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._pictureBox);
			this.Controls.Add(this._textBox);
			this.Controls.Add(this._label);
			this.Icon = null;
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// EventHandler for TextChanged.
		/// </summary>
		private void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			// A whitespace-only name such as "   " trims to length 0 and takes the error branch.
			if(_textBox.Text.Trim().Length > 0)
			{
				// Passing null clears the error icon.
				_errorProvider.SetError(_textBox, null);
				_okButton.Enabled		= true;
			}
			else
			{
				string	strError= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFolderName");
				_errorProvider.SetError(_textBox, strError);
				// With OK disabled, a blank name cannot be confirmed with that button.
				_okButton.Enabled		= false;
			}
		}

		#endregion
	}

	#endregion
}
