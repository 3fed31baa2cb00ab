/*
 * Wizard page where the user names a new NVL, picks either a sender GVL or the import-from-file
 * entry, chooses a task and, for import, a file. The constructor fills both combo boxes from a
 * name-to-guid table and a task-name list. Validate checks the inputs, and the public properties
 * expose the choices. The sender selection toggles the file box and browse button.
 * ImportFromFileItem is one shared marker object that separates the import entry from GVL names.
 */
#region using

using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.GVLObject;

using PELTELOR.ElreVia.Core.Views;

#endregion

namespace PELTELOR.ElreVia.NVLObject
{
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.nvleditor.editor.chm::/core_nvleditor_editor_home.htm")]
	public class NVLWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
#region fields

		/// <summary>
		/// Keys are the names shown in the sender combo box; values are the boxed guids that
		/// SelectedGVLGuid returns.
		/// </summary>
		private Hashtable _htGVLs;
		private ArrayList _alTaskNames;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.ComboBox _comboBoxNVLSender;
		private System.Windows.Forms.Label _labelSender;
		private System.Windows.Forms.Label _labelTask;
		private System.Windows.Forms.ComboBox _comboBoxTasks;
		private System.Windows.Forms.Button _buttonBrowse;
		private System.Windows.Forms.Label _labelFilename;
		private System.Windows.Forms.TextBox _textBoxFileName;

#endregion

#region properties

		/// <summary>
		/// InitializeComponent must run first because it creates the combo boxes filled below.
		/// </summary>
		public NVLWizardPage(Hashtable htGVLs, ArrayList alTaskNames)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this._htGVLs = htGVLs;
			this._alTaskNames = alTaskNames;
			
			this.InitializeSenderComboBox();
			this.InitailizeTaskComboBox();
		}

		public Control ObjectNameControl
		{
			get {return _nameTextBox;}
		}
		
		/// <summary>
		/// Outside the import entry, the combo text serves as the key into _htGVLs. This works
		/// because the DropDownList style shows exactly the item's string.
		/// </summary>
		public Guid SelectedGVLGuid
		{
			get
			{
				if (_comboBoxNVLSender.SelectedItem is ImportFromFileItem)
					return Guid.Empty;
				
				string stSelectedName = _comboBoxNVLSender.Text;
				if (stSelectedName != string.Empty)
				{
					return (Guid)_htGVLs[stSelectedName];
				}
				else
					return Guid.Empty;
			}
		}

		public bool ImportFromFile
		{
			get { return _comboBoxNVLSender.SelectedItem != null && _comboBoxNVLSender.SelectedItem is ImportFromFileItem; }
		}

		public string ImportFileName
		{
			get { return _textBoxFileName.Text.Trim(); }
		}

		public string TaskName
		{
			get { return _comboBoxTasks.Text.Trim(); }
		}

		#endregion
		
		#region Methods
		
		/// <summary>
		/// Checks run in order and stop at the first failure, setting the message and the control
		/// to focus. The name is trimmed before the identifier check, and the file must exist only
		/// when the import entry is selected.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string stName = _nameTextBox.Text.Trim();
			
			if(!Common.CheckIdentifier(stName))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			
			if (_comboBoxNVLSender.Items.Count == 0)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoSenderDefined");
				failedControl = _comboBoxNVLSender;
				return false;
			}
			
			if (_comboBoxTasks.Items.Count == 0)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoTaskDefined");
				failedControl = _comboBoxTasks;
				return false;
			}

			if (_comboBoxNVLSender.SelectedItem is ImportFromFileItem && !System.IO.File.Exists(_textBoxFileName.Text.Trim()))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotFound");
				stMessage = stMessage + ": " + _textBoxFileName.Text.Trim();
				failedControl = _textBoxFileName;
				return false;
			}

			return true;			
		}

#endregion

		/// <summary>
		/// The import entry is always item 0, so GVL names start at index 1, in the Hashtable's
		/// unsorted key order. With at least one GVL the first name is preselected, otherwise the
		/// import entry. Setting SelectedIndex raises SelectedIndexChanged, which sets the file
		/// controls' enabled state.
		/// </summary>
		private void InitializeSenderComboBox()
		{
			_comboBoxNVLSender.Items.Clear();
			
			_comboBoxNVLSender.Items.Add(ImportFromFileItem.Singleton());
			foreach(string stName in _htGVLs.Keys)
			{
				_comboBoxNVLSender.Items.Add(stName);
			}
			
			if (_htGVLs.Count > 0)
				_comboBoxNVLSender.SelectedIndex = 1;
			else
				_comboBoxNVLSender.SelectedIndex = 0;
		}
		
		private void InitailizeTaskComboBox()
		{
			_comboBoxTasks.Items.Clear();

			foreach (string stTaskName in _alTaskNames)
			{
				_comboBoxTasks.Items.Add(stTaskName);
			}
			
			// With no tasks nothing is selected, and TaskName then returns an empty string.
			if (_alTaskNames.Count > 0)
				_comboBoxTasks.SelectedIndex = 0;
		}

		private void _comboBoxNVLSender_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_comboBoxNVLSender.SelectedItem is ImportFromFileItem)
			{
				_textBoxFileName.Enabled = true;
				_buttonBrowse.Enabled = true;
			}
			else
			{
				_textBoxFileName.Enabled = false;
				_buttonBrowse.Enabled = false;
			}
		}

		/// <summary>
		/// CheckFileExists is off so any name can be picked; a missing file is caught in Validate.
		/// </summary>
		private void _buttonBrowse_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "gvl";
			dlg.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileLinkFilter");
			dlg.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectImportFile");
			dlg.FileName = this._textBoxFileName.Text.Trim();
			dlg.CheckFileExists = false;
			dlg.CheckPathExists = true;
						
			if( dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK )
			{
				this._textBoxFileName.Text = dlg.FileName;
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NVLWizardPage));
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._nameLabel = new System.Windows.Forms.Label();
            this._comboBoxNVLSender = new System.Windows.Forms.ComboBox();
            this._labelSender = new System.Windows.Forms.Label();
            this._labelTask = new System.Windows.Forms.Label();
            this._comboBoxTasks = new System.Windows.Forms.ComboBox();
            this._buttonBrowse = new System.Windows.Forms.Button();
            this._labelFilename = new System.Windows.Forms.Label();
            this._textBoxFileName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _comboBoxNVLSender
            // 
            this._comboBoxNVLSender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxNVLSender.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoxNVLSender, "_comboBoxNVLSender");
            this._comboBoxNVLSender.Name = "_comboBoxNVLSender";
            this._comboBoxNVLSender.SelectedIndexChanged += new System.EventHandler(this._comboBoxNVLSender_SelectedIndexChanged);
            // 
            // _labelSender
            // 
            resources.ApplyResources(this._labelSender, "_labelSender");
            this._labelSender.Name = "_labelSender";
            // 
            // _labelTask
            // 
            resources.ApplyResources(this._labelTask, "_labelTask");
            this._labelTask.Name = "_labelTask";
            // 
            // _comboBoxTasks
            // 
            this._comboBoxTasks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxTasks.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoxTasks, "_comboBoxTasks");
            this._comboBoxTasks.Name = "_comboBoxTasks";
            // 
            // _buttonBrowse
            // 
            resources.ApplyResources(this._buttonBrowse, "_buttonBrowse");
            this._buttonBrowse.Name = "_buttonBrowse";
            this._buttonBrowse.Click += new System.EventHandler(this._buttonBrowse_Click);
            // 
            // _labelFilename
            // 
            resources.ApplyResources(this._labelFilename, "_labelFilename");
            this._labelFilename.Name = "_labelFilename";
            // 
            // _textBoxFileName
            // 
            resources.ApplyResources(this._textBoxFileName, "_textBoxFileName");
            this._textBoxFileName.Name = "_textBoxFileName";
            // 
            // NVLWizardPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._buttonBrowse);
            this.Controls.Add(this._labelFilename);
            this.Controls.Add(this._textBoxFileName);
            this.Controls.Add(this._comboBoxTasks);
            this.Controls.Add(this._labelTask);
            this.Controls.Add(this._labelSender);
            this.Controls.Add(this._comboBoxNVLSender);
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            this.Name = "NVLWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}

	// Object used in the GVL-selection-combobox for special purpose
	class ImportFromFileItem
	{
		/// <summary>
		/// Created once in the static constructor, so the entry is always this same instance.
		/// </summary>
		static ImportFromFileItem s_ImportFromFileItem;

		private ImportFromFileItem()
		{
		}
		
		static ImportFromFileItem()
		{
			s_ImportFromFileItem = new ImportFromFileItem();			
		}
		
		public static ImportFromFileItem Singleton()
		{
			return s_ImportFromFileItem;
		}
		
		/// <summary>
		/// This localized text is what the combo box displays for the entry.
		/// </summary>
		public override string ToString()
		{
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportFromFile");
		}
	}
}
