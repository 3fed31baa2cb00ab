using System;
using System.IO;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Windows-Form um ein neues Verzeichnis anzulegen
	/// </summary>
	[AssociatedOnlineHelpTopic("core.deviceeditor.editor.chm::/files.htm")]
	public class DirectoryHostForm : Form
	{
		#region designer generated code

		private System.ComponentModel.IContainer components;
		private Button CancelDir;
		private Button _DirOK;
		private TextBox _directoryNameTxt;
		private Label InsertDirName;
		#endregion

		#region data

		private string _stCurrentDirectory;
		private HostFSOModel _hostModel;
		#endregion

		/// <summary>
		/// Standard-Konstruktor, Bezeichnung des aktuellen Verzeichnisses
		/// </summary>
		/// <param name="hostModel">das aktuelle Verzeichnis</param>
		public DirectoryHostForm(HostFSOModel hostModel)
		{
			// The folder is captured once. Later changes to the model's current folder do not
			// affect where the new directory is created.
			_stCurrentDirectory = hostModel.CurrentFolder;
			_hostModel = hostModel;
			InitializeComponent();
		}

		/// <summary>
		/// Anlegen des Verzeichnisses beim Klick auf den OK-Button
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void OnOkButtonClick(object sender, EventArgs e)
		{
			CreateDirectory();
		}
		/// <summary>
		/// Schliessen beim Klick auf Cancel-Button
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void CancelDir_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// reagiert auf die KeyDown-Event
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void OnKeyPress(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The Return key creates the directory in the same way as the OK button.
			if(e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				CreateDirectory();
			}
		}

		/// <summary>
		/// Verzeichnis anlegeon und schliessen
		/// </summary>
		private void CreateDirectory()
		{
			try
			{
				// If the typed name is rooted, Path.Combine returns it alone and the folder is created
				// outside the current one. A name containing separators creates nested folders.
				DirectoryInfo newFolder = new DirectoryInfo(Path.Combine(_stCurrentDirectory, _directoryNameTxt.Text));
				// Does nothing if the folder already exists. On an invalid name or a denied access it
				// throws before Close: the error is shown and the form stays open.
				newFolder.Create();
				// The folder captured in the constructor is assigned back, whatever the model held in
				// the meantime.
				_hostModel.CurrentFolder = _stCurrentDirectory;
				this.Close();
			}
			catch (Exception e)
			{
				SystemInstances.Engine.MessageService.Error(e.Message);
			}
		}

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Il metodo necessario per il supporto di Progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoryHostForm));
			this.CancelDir = new System.Windows.Forms.Button();
			this._DirOK = new System.Windows.Forms.Button();
			this._directoryNameTxt = new System.Windows.Forms.TextBox();
			this.InsertDirName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// CancelDir
			// 
			this.CancelDir.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.CancelDir, "CancelDir");
			this.CancelDir.Name = "CancelDir";
			this.CancelDir.UseVisualStyleBackColor = true;
			// 
			// _DirOK
			// 
			resources.ApplyResources(this._DirOK, "_DirOK");
			this._DirOK.Name = "_DirOK";
			this._DirOK.UseVisualStyleBackColor = true;
			this._DirOK.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// _directoryNameTxt
			// 
			resources.ApplyResources(this._directoryNameTxt, "_directoryNameTxt");
			this._directoryNameTxt.Name = "_directoryNameTxt";
			// 
			// InsertDirName
			// 
			resources.ApplyResources(this.InsertDirName, "InsertDirName");
			this.InsertDirName.Name = "InsertDirName";
			// 
			// DirectoryHostForm
			// 
			this.AcceptButton = this._DirOK;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.CancelDir);
			this.Controls.Add(this._DirOK);
			this.Controls.Add(this._directoryNameTxt);
			this.Controls.Add(this.InsertDirName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DirectoryHostForm";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyPress);
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		private void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{

		}

		#endregion

	} // class DirectoryHostForm
} // namespace PELTELOR.ElreVia.DeviceCommunicationEditor
