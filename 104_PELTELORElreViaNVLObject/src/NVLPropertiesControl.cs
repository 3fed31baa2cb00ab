/*
 * Property page that lets the user choose the task and the sender of a network variable list,
 * either a sender GVL on another device or an import file. The owner calls Initialize with the
 * hosting editor, through which every read and modification of the object goes, and Reload fills
 * the controls from the object. User changes in the combo boxes and the file text box write
 * straight into the object and then run Check, which marks invalid fields with error icons. The
 * _bDuringReload flag keeps the handlers from writing back while Reload itself is setting the
 * controls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.NVLObject
{
    #region class NVLPropertiesControl
    public class NVLPropertiesControl : System.Windows.Forms.UserControl, IPropertiesEditorView, IEditor
    {
        /// <summary>
        /// The caller supplies the task names and the sender GVL table, which maps full name to GVL
        /// guid. They are only read here and fix which entries the combo boxes can offer.
        /// </summary>
        public NVLPropertiesControl(ArrayList alTaskNames, Hashtable htSenderGVLs)
        {
            InitializeComponent();

            // Initialize
            _htGVLs = htSenderGVLs;
            _alTaskNames = alTaskNames;
        }

        #region IPropertiesEditorView Members
        public Control Control
        {
            get { return this; }
        }

        public void Reload()
        {
            try
            {
                // Setting the file text and the combo boxes below raises their change events. This
                // flag makes those handlers return, and the finally block clears it even on the
                // early return.
                _bDuringReload = true;

                INVLObject3 nvl = GetNVLToRead();

                if (nvl == null)
                    return;

                bool bFromFile;
                string stFileName = nvl.GetImportFromFile(out bFromFile);

                _textBoxFileName.Text = stFileName;

                InitializeSenderComboBox();
                InitailizeTaskComboBox();
                Check();
            }
            finally
            {
                _bDuringReload = false;
            }
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
        }

        /// <summary>
        /// Delegates to the editor, so Initialize must have been called first.
        /// </summary>
        public int ProjectHandle
        {
            get { return _editor.ProjectHandle; }
        }

        public void Save(bool bCommit)
        {
        }

        #endregion IPropertiesEditorView Members

        #region IEditor Members
        /// <summary>
        /// Stores the hosting editor; every object access on this page goes through it.
        /// </summary>
        public void Initialize(IEditor editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor");
            }

            this._editor = editor;
        }

        public IMetaObject GetObjectToRead()
        {
            return _editor.GetObjectToRead();
        }

        public IMetaObject GetObjectToModify()
        {
            return _editor.GetObjectToModify();
        }

        public Guid ObjectGuid
        {
            get { return _editor.ObjectGuid; }
        }
		#endregion IEditor Members

        #region Helper Methods
        /// <summary>
        /// The cast throws InvalidCastException when the object is not an INVLObject3; a null
        /// object simply yields null.
        /// </summary>
        INVLObject3 GetNVLToModify()
        {
            IMetaObject mo = GetObjectToModify();
            if (mo == null)
                return null;

            INVLObject3 nvl = (INVLObject3)mo.Object;
            if (nvl == null)
                return null;

            return nvl;
        }

        INVLObject3 GetNVLToRead()
        {
            IMetaObject mo = GetObjectToRead();
            if (mo == null)
                return null;

            INVLObject3 nvl = (INVLObject3)mo.Object;
            if (nvl == null)
                return null;

            return nvl;
        }

        /// <summary>
        /// Puts the import-from-file entry first, then every GVL full name in the table's
        /// enumeration order, and picks the entry to show.
        /// </summary>
        private void InitializeSenderComboBox()
        {
            _comboBoxNVLSender.Items.Clear();

            INVLObject3 nvl = GetNVLToRead();
            
            if (nvl == null)
                return;

            _comboBoxNVLSender.Items.Add(ImportFromFileItem.Singleton());

            string stSelectedGVL = string.Empty;

            foreach (string stFullName in _htGVLs.Keys)
            {
                _comboBoxNVLSender.Items.Add(stFullName);

                Guid guid = (Guid)_htGVLs[stFullName];
                // The GVL whose guid equals the object's stored sender guid becomes the selection.
                if (guid == nvl.SenderGVLGuid)
                    stSelectedGVL = stFullName;
            }

            // Select item in Combobox
            bool bFromFile;
            nvl.GetImportFromFile(out bFromFile);

            // In GVL mode the matching entry is chosen by text, falling back to the stored sender
            // name when the guid is not in the table. If nothing ends up selected, Check reports
            // the sender as missing. The file controls are enabled only in file mode.
            if (bFromFile == false)
            {
                if (stSelectedGVL != string.Empty)
                    _comboBoxNVLSender.Text = stSelectedGVL;
                else
                    _comboBoxNVLSender.Text = nvl.SenderGVLName;

                _textBoxFileName.Enabled = false;
                _buttonBrowse.Enabled = false;
            }
            else
            {
                _comboBoxNVLSender.SelectedItem = ImportFromFileItem.Singleton();
                _textBoxFileName.Enabled = true;
                _buttonBrowse.Enabled = true;
            }
        }
        /// <summary>
        /// Lists every cached task name and selects the object's task by its text.
        /// </summary>
        private void InitailizeTaskComboBox()
		{
			_comboBoxTasks.Items.Clear();

		    INVLObject nvl = GetNVLToRead();

            if (nvl == null)
                return;

            // Fill the list with all task names
            foreach (string stTaskName in _alTaskNames)
                _comboBoxTasks.Items.Add(stTaskName);

            _comboBoxTasks.Text = nvl.TaskName;
		}

        /// <summary>
        /// Choosing the file entry switches the object to file import with the current file name
        /// and clears the sender guid. Choosing a GVL turns file import off, keeps the file name,
        /// and looks up the GVL guid by its full name. The object's interface is then updated and
        /// the inputs rechecked.
        /// </summary>
        private void _comboBoxNVLSender_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bDuringReload)
                return;

            NVLObject nvl = GetNVLToModify() as NVLObject;

            if (nvl == null)
                return;

            if (_comboBoxNVLSender.SelectedItem is ImportFromFileItem)
            {
                // SelectedItem is "Import from File..."
                nvl.SetImportFromFile(_textBoxFileName.Text.Trim(), true);
                nvl.SenderGVLGuid = Guid.Empty;
                _textBoxFileName.Enabled = true;
                _buttonBrowse.Enabled = true;
            }
            else
            {
                nvl.SetImportFromFile(_textBoxFileName.Text.Trim(), false);

                string stFullName = _comboBoxNVLSender.Text;
                // An empty text leaves the stored sender guid unchanged.
                if (stFullName != string.Empty)
                    nvl.SenderGVLGuid = (Guid)_htGVLs[stFullName];


                _textBoxFileName.Enabled = false;
                _buttonBrowse.Enabled = false;
            }

            nvl.UpdateInterface();

            Check();
        }

		private void _comboBoxTasks_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if (_bDuringReload)
                return;

            INVLObject nvl = GetNVLToModify();

            if (nvl == null)
                return;

			// The task is stored by name; Check then flags the combo if no task is selected.
			nvl.TaskName = _comboBoxTasks.Text;
			Check();
		}

        /// <summary>
        /// Any edit outside Reload stores the trimmed name and marks the object as importing from
        /// file.
        /// </summary>
        private void _textBoxFileName_TextChanged(object sender, EventArgs e)
        {
            if (_bDuringReload)
                return;

            NVLObject nvl = GetNVLToModify() as NVLObject;

            if (nvl == null)
                return;

            nvl.SetImportFromFile(_textBoxFileName.Text.Trim(), true);
            nvl.UpdateInterface();

            Check();
        }

        /// <summary>
        /// CheckFileExists is off so that a file which does not exist yet can be named, while its
        /// folder must exist. Putting the chosen name into the text box fires its TextChanged
        /// handler, which stores the name.
        /// </summary>
        private void _buttonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.DefaultExt = "gvl";
            dlg.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileLinkFilter");
            dlg.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectImportFile");
            dlg.FileName = _textBoxFileName.Text.Trim();
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;

            if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
            {
                _textBoxFileName.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Changes only the error icons, never the object. A missing task selection flags the task
        /// combo. In file mode a file that does not exist flags the file box; in GVL mode a missing
        /// selection flags the sender combo. Errors on controls that do not apply to the current
        /// mode are cleared, so stale icons do not remain.
        /// </summary>
        private void Check()
        {
            string stErrorText;

            if (_comboBoxTasks.SelectedIndex < 0)
            {
                stErrorText = I18N("TaskNotFound");
                _errorProvider.SetError(_comboBoxTasks, stErrorText);
                _errorProvider.SetIconAlignment(_comboBoxTasks, ErrorIconAlignment.MiddleLeft);
            }
            else
            {
                _errorProvider.SetError(_comboBoxTasks, "");
            }

            if (_comboBoxNVLSender.SelectedItem is ImportFromFileItem)
            {
                // SelectedItem is "Import from File..."
                if (System.IO.File.Exists(_textBoxFileName.Text.Trim()) == false)
                {
                    stErrorText = I18N("FileNotFound");
                    _errorProvider.SetError(_textBoxFileName, stErrorText);
                    _errorProvider.SetIconAlignment(_textBoxFileName, ErrorIconAlignment.MiddleLeft);
                }
                else
                {
                    _errorProvider.SetError( _textBoxFileName, "" );
                }

                _errorProvider.SetError( _comboBoxNVLSender, "" );
            }
            else
            {
                _errorProvider.SetError( _textBoxFileName, "" );

                if (_comboBoxNVLSender.SelectedIndex < 0)
                {
                    stErrorText = I18N("GVLNotFound");
                    _errorProvider.SetError(_comboBoxNVLSender, stErrorText);
                    _errorProvider.SetIconAlignment(_comboBoxNVLSender, ErrorIconAlignment.MiddleLeft);
                }
                else
                {
                    _errorProvider.SetError(_comboBoxNVLSender, "");
                }
            }
        }

        /// <summary>
        /// Looks up a localized message by key in the Strings resources.
        /// </summary>
        private string I18N(string st)
        {
            return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
        }
        #endregion Helper Methods

        #region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components such as the error provider are disposed only on explicit disposal,
			// not from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Windows.Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NVLPropertiesControl));
            this._comboBoxTasks = new System.Windows.Forms.ComboBox();
            this._labelTask = new System.Windows.Forms.Label();
            this._labelSender = new System.Windows.Forms.Label();
            this._comboBoxNVLSender = new System.Windows.Forms.ComboBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._buttonBrowse = new System.Windows.Forms.Button();
            this._labelFilename = new System.Windows.Forms.Label();
            this._textBoxFileName = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _comboBoxTasks
            // 
            this._comboBoxTasks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxTasks.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoxTasks, "_comboBoxTasks");
            this._comboBoxTasks.Name = "_comboBoxTasks";
            this._comboBoxTasks.SelectedIndexChanged += new System.EventHandler(this._comboBoxTasks_SelectedIndexChanged);
            // 
            // _labelTask
            // 
            resources.ApplyResources(this._labelTask, "_labelTask");
            this._labelTask.Name = "_labelTask";
            // 
            // _labelSender
            // 
            resources.ApplyResources(this._labelSender, "_labelSender");
            this._labelSender.Name = "_labelSender";
            // 
            // _comboBoxNVLSender
            // 
            this._comboBoxNVLSender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxNVLSender.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoxNVLSender, "_comboBoxNVLSender");
            this._comboBoxNVLSender.Name = "_comboBoxNVLSender";
            this._comboBoxNVLSender.SelectedIndexChanged += new System.EventHandler(this._comboBoxNVLSender_SelectedIndexChanged);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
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
            this._textBoxFileName.TextChanged += new System.EventHandler(this._textBoxFileName_TextChanged);
            // 
            // NVLPropertiesControl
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
            this.Name = "NVLPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion Windows.Forms Designer generated code
		#endregion Dispose

		#region Private

		private IEditor		_editor = null;
        /// <summary>
        /// Maps each selectable sender GVL's full name to its guid, as given to the constructor.
        /// </summary>
        private Hashtable   _htGVLs;
        private ArrayList   _alTaskNames;
        /// <summary>
        /// True only while Reload is running; the event handlers check it to avoid writing into the
        /// object.
        /// </summary>
        private bool        _bDuringReload;
		private System.ComponentModel.IContainer components = null;

        // User Interface
        private System.Windows.Forms.ComboBox _comboBoxTasks;
        private System.Windows.Forms.Label _labelTask;
        private System.Windows.Forms.Label _labelSender;
        private System.Windows.Forms.ComboBox _comboBoxNVLSender;
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.Button _buttonBrowse;
        private System.Windows.Forms.Label _labelFilename;
        private System.Windows.Forms.TextBox _textBoxFileName;
        #endregion Private
    }
    #endregion class NVLPropertiesControl
}
