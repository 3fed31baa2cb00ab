/*
 * Modal dialog that asks for a directory name and exposes it through DirectoryName once the text
 * box passes validation. Validating rejects empty or whitespace-only text, and Validated clears
 * the error and stores the text. The cancel button skips validation, so the dialog can close
 * without a name.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopicAttribute("core.deviceeditor.editor.chm::/files.htm")]
	public class DirectoryForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button CancelDir;
		private System.Windows.Forms.Button _DirOK;
		private System.Windows.Forms.TextBox _directoryNameTxt;
		private System.Windows.Forms.Label InsertDirName;
		private System.Windows.Forms.ErrorProvider errorProvider;
		/// <summary>
		/// Stays empty until the text box passes validation, so callers reading it after a cancel
		/// get an empty string.
		/// </summary>
		private string _stDirectoryName = string.Empty;

		public DirectoryForm()
		{
			InitializeComponent();
		}

		public string DirectoryName
		{
			get
			{
				return _stDirectoryName;
			}
		}

		private void _directoryNameTxt_Validated(object sender, EventArgs e)
		{						
			errorProvider.SetError(_directoryNameTxt, "");
			_stDirectoryName = _directoryNameTxt.Text;	
		}

		/// <summary>
		/// Cancelling keeps focus in the text box, so OK cannot close the dialog while the name is
		/// blank. Selecting the whole text lets the user overwrite it directly.
		/// </summary>
		private void _directoryNameTxt_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (String.IsNullOrWhiteSpace(_directoryNameTxt.Text))
			{
				e.Cancel = true;
				errorProvider.SetError(_directoryNameTxt, Strings.InvalidDirectoryName);
				_directoryNameTxt.Select(0, _directoryNameTxt.Text.Length);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoryForm));
			this.CancelDir = new System.Windows.Forms.Button();
			this._DirOK = new System.Windows.Forms.Button();
			this._directoryNameTxt = new System.Windows.Forms.TextBox();
			this.InsertDirName = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// CancelDir
			// 
			this.CancelDir.CausesValidation = false;
			this.CancelDir.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.CancelDir, "CancelDir");
			this.CancelDir.Name = "CancelDir";
			this.CancelDir.UseVisualStyleBackColor = true;
			// 
			// _DirOK
			// 
			this._DirOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._DirOK, "_DirOK");
			this._DirOK.Name = "_DirOK";
			this._DirOK.UseVisualStyleBackColor = true;
			// 
			// _directoryNameTxt
			// 
			resources.ApplyResources(this._directoryNameTxt, "_directoryNameTxt");
			this._directoryNameTxt.Name = "_directoryNameTxt";
			this._directoryNameTxt.Validating += new System.ComponentModel.CancelEventHandler(this._directoryNameTxt_Validating);
			this._directoryNameTxt.Validated += new System.EventHandler(this._directoryNameTxt_Validated);
			// 
			// InsertDirName
			// 
			resources.ApplyResources(this.InsertDirName, "InsertDirName");
			this.InsertDirName.Name = "InsertDirName";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// DirectoryForm
			// 
			this.AcceptButton = this._DirOK;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelDir;
			this.Controls.Add(this.CancelDir);
			this.Controls.Add(this._DirOK);
			this.Controls.Add(this._directoryNameTxt);
			this.Controls.Add(this.InsertDirName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DirectoryForm";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
