/*
 * Implements the modal project settings dialog, which edits the user option root and stores the
 * result in the project's workspace object. On load it lists every option editor that does not
 * report itself hidden in a sorted category list, snapshots the current user options into a byte
 * array and selects a category. Picking a category shows that editor's control in the panel.
 * Cancel reloads the snapshot into the option storage, while Save serializes the live user options
 * into the workspace object through the object manager. SetObject supplies the project handle and
 * object GUID that the object getters use.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
	[TypeGuidAttribute("{0282A8A6-5D3E-40d4-A720-4182BB04C3D2}")]
	public partial class WorkspaceEditor : Form, IWorkspaceEditor, IEditor, IModalEditorView, IHasAssociatedOnlineHelpTopic
	{
	    /// <summary>
	    /// Maps each category list node to its option editor; AddEditor fills it and the selection
	    /// handler reads it.
	    /// </summary>
	    private Hashtable _editors = new Hashtable();
		/// <summary>
		/// Caches the control created for each editor so switching categories reuses it; a null
		/// result is cached too, so CreateControl runs at most once per editor.
		/// </summary>
		private Hashtable _editorControls = new Hashtable();
		/// <summary>
		/// Serialized user options taken on load and restored by Cancel.
		/// </summary>
		private byte[] _optionData;
	    private int _nProjectHandle;
        private Guid _objectGuid;
        private IMetaObject _metaObject;
        /// <summary>
        /// Type GUID of the editor to preselect; it stays Guid.Empty unless InitializeSelection
        /// ran.
        /// </summary>
        private Guid _optionEditorToSelect = Guid.Empty;

		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _categoryList;
		private Label _categoryLabel;
		private Panel _panel;
		private Label _divider;
		private Button _okButton;
		private Button _cancelButton;
		private System.ComponentModel.Container components = null;

		public WorkspaceEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Takes effect only if called before OnLoad, which is where the selection is applied.
		/// </summary>
		public void InitializeSelection(Guid optionEditorGuid)
		{
			_optionEditorToSelect = optionEditorGuid;
		}

		protected override void Dispose(bool disposing )
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Cached editor controls are detached from the panel without being disposed each
				// time the category changes, so the form disposes all of them here.
				foreach (Control ctrl in _editorControls.Values)
				{
					if (ctrl != null)
					{
						ctrl.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		#region IEditor
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			try
			{
				this.Cursor = Cursors.WaitCursor;
				_categoryList.Columns.Add(string.Empty, 60, HorizontalAlignment.Left);
				_categoryList.SetColumnRenderer(0, IconLabelTreeTableViewRenderer.NormalString);
				_categoryList.SetColumnEditable(0, false);
				_categoryList.SetColumnEditor(0, IconTextBoxTreeTableViewEditor.TextBox);

				// add category icons and sort by name
				IOptionEditor[] alphabeticallySortedEditors = SystemInstances.OptionStorage.GetEditors(OptionRoot.User);
				// Sorting happens before AddEditor, so nodes appear in name order; for example
				// "build" comes before "General" because case is ignored.
				Array.Sort(alphabeticallySortedEditors, new OptionEditorComparer());

				foreach(IOptionEditor editor in alphabeticallySortedEditors)
				{
				    IOptionEditor2 editor2 = editor as IOptionEditor2;
					// Editors that do not implement IOptionEditor2 cannot report visibility and
					// are always listed.
					if (editor2 == null || editor2.IsVisible())
					{
						AddEditor(editor);						
					}
				}
				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				// The snapshot is taken before any category is selected, and so before any editor
				// control exists, so it holds the options as they were when the dialog opened.
				SystemInstances.OptionStorage.Save(OptionRoot.User, stream);
				stream.Close();
				_optionData = stream.ToArray();

				// Select the requested one, otherwise the first one.
				{
					bool bSelected = false;
					// Hashtable order is unrelated to list order; the scan selects the first match
					// it meets and stops.
					foreach (DictionaryEntry entry in this._editors)
					{
						TreeTableViewNode node = (TreeTableViewNode) entry.Key;
						IOptionEditor editor = (IOptionEditor)entry.Value;
                        if (TypeGuidAttribute.FromObject(editor).Guid == this._optionEditorToSelect)
						{
							bSelected = true;
							node.Selected = true;
							node.Focus(0);
							break;
						}
					}
					// With no match, the first category in sorted order is selected; an empty list
					// leaves nothing selected.
					if (!bSelected && _categoryList.Nodes.Count > 0)
					{
						_categoryList.Nodes[0].Selected = true;
						_categoryList.Nodes[0].Focus(0);
					}
				}				
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}			
		}

		private void AddEditor(IOptionEditor editor)
		{
			if (editor == null) return;
			
			// Each node holds one cell with the editor's small icon converted to a bitmap and the
			// editor's name.
			TreeTableViewNode node = new TreeTableViewNode();

			node.CellValues.Add(
				new IconLabelTreeTableViewCellData(
				    Bitmap.FromHicon(editor.SmallIcon.Handle), editor.Name));
			_categoryList.Nodes.Add(node);
			_editors[node] = editor;
		}
		#endregion

		#region create editor control
		private void DisplayEditor(IOptionEditor editor)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				_categoryLabel.Text = editor.Name;
				this._categoryList.Focus();

				// Clear detaches the previous control without disposing it, so it stays in the
				// cache for reuse.
				this._panel.Controls.Clear();

				if (!this._editorControls.ContainsKey(editor))
				{
					this._editorControls[editor] = editor.CreateControl();
				}

				Control ctrl = (Control)this._editorControls[editor];
				if (ctrl != null)
				{
					this._panel.Controls.Add(ctrl);
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Windows Form Designer generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkspaceEditor));
            this._categoryList = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._categoryLabel = new System.Windows.Forms.Label();
            this._panel = new System.Windows.Forms.Panel();
            this._divider = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _categoryList
            // 
            this._categoryList.BackColor = System.Drawing.SystemColors.Window;
            this._categoryList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._categoryList.DoNotShrinkColumnsAutomatically = false;
            this._categoryList.GridLines = false;
            this._categoryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._categoryList.HideSelection = false;
            this._categoryList.ImmediateEdit = false;
            this._categoryList.Indent = 20;
            this._categoryList.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this._categoryList, "_categoryList");
            this._categoryList.Model = null;
            this._categoryList.MultiSelect = false;
            this._categoryList.Name = "_categoryList";
            this._categoryList.OpenEditOnDblClk = false;
            this._categoryList.Scrollable = true;
            this._categoryList.ShowLines = false;
            this._categoryList.ShowPlusMinus = false;
            this._categoryList.ShowRootLines = false;
            this._categoryList.SelectionChanged += new System.EventHandler(this.OnCategoryListSelectionChanged);
            // 
            // _categoryLabel
            // 
            this._categoryLabel.BackColor = System.Drawing.Color.DarkGray;
            resources.ApplyResources(this._categoryLabel, "_categoryLabel");
            this._categoryLabel.ForeColor = System.Drawing.Color.White;
            this._categoryLabel.Name = "_categoryLabel";
            this._categoryLabel.UseMnemonic = false;
            // 
            // _panel
            // 
            resources.ApplyResources(this._panel, "_panel");
            this._panel.Name = "_panel";
            // 
            // _divider
            // 
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._divider, "_divider");
            this._divider.Name = "_divider";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // $this
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._panel);
            this.Controls.Add(this._categoryLabel);
            this.Controls.Add(this._categoryList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WorkspaceEditor";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

		}
		#endregion

		private void OnCategoryListSelectionChanged(object sender, EventArgs e)
		{
			// Acts only on a single selected node; an empty selection leaves the panel unchanged.
			if (_categoryList.SelectedNodes.Count == 1)
			{
				TreeTableViewNode node = _categoryList.SelectedNodes[0];
				IOptionEditor editor = (IOptionEditor)_editors[node];
				if (editor != null) DisplayEditor(editor);
			}
		}

		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// reset values to last committed value
				MemoryStream stream = new MemoryStream(_optionData);
				// Loading the load-time snapshot undoes changes made to the user options since the
				// dialog opened; a failure is shown as an error message rather than thrown.
				SystemInstances.OptionStorage.Load(OptionRoot.User, stream);
				stream.Close();
			}
			catch(System.Exception exc)
			{
				SystemInstances.Engine.MessageService.Error(exc.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
        #region IWorkspaceEditor members
        /// <summary>
        /// Returns the held meta object and fetches a read copy only when none is held, for example
        /// after Save has cleared it.
        /// </summary>
        public IMetaObject GetObjectToRead()
        {
            // lazy initialization of meta object. If the active project is switched, the project handle given via constructor seems to be invalide
            if (this._metaObject == null)
            {
                this._metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this._nProjectHandle, this._objectGuid);
            }

            return this._metaObject;
            
        }

        public Guid ObjectGuid
        { 
            get 
            {
                return this._objectGuid;
            } 
        }

        public void Reload()
        {
            
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            this._nProjectHandle = nProjectHandle;
            this._objectGuid = objectGuid;
            this._metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
        }

        public int ProjectHandle 
        { 
            get 
            { 
                return this._nProjectHandle;
            } 
        }

        /// <summary>
        /// saves the editor content into the meta object
        /// </summary>
        public void Save(bool bCommit)
        {
            // Nothing is written unless the held meta object was obtained for modification; a
            // read-only or missing object makes Save do nothing.
            if (this._metaObject != null && this._metaObject.IsToModify)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                SystemInstances.OptionStorage.Save(OptionRoot.User, stream);
                stream.Close();
                IWorkspaceObject wsObject = this._metaObject.Object as IWorkspaceObject;
                Debug.Assert(wsObject != null);
                // The whole user option root is serialized into the workspace object, not just the
                // categories that were opened.
                wsObject.OptionData = stream.ToArray();

                SystemInstances.ObjectMgr.SetObject(this._metaObject, bCommit, this);
                // Cleared after the object is handed back, so the next getter fetches a fresh copy
                // from the object manager.
                this._metaObject = null;
            }
        }

        /// <summary>
        /// get the meta object that maybe modified by the editor
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            try
            {
                // lazy initialization of meta object. If the active project is switched, the project handle given via constructor seems to be invalide
                if (this._metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(this._metaObject))
                {
                    return this._metaObject;
                }



                this._metaObject = SystemInstances.ObjectMgr.GetObjectToModify(this._nProjectHandle, this._objectGuid);
                return this._metaObject;

            }
            catch 
            { 
                // Any exception from the object manager becomes a null result.
                return null; 
            }           
        }
        #endregion

        #region IModalEditorView members

        public IEditor Editor
        {
            get
            {
                return this;
            }
        }

        public Form Form
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region IHasAssociatedOnlineHelpTopic members

        private static readonly Guid GUID_ONLINEHELPSERVICE = new Guid("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}");
        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            IOnlineHelpService helpService = (IOnlineHelpService)ComponentManager.Singleton.CreateInstance(GUID_ONLINEHELPSERVICE);
            Debug.Assert(helpService != null);

            // Is Help Available? If no help available use the default help topic
            if (this._panel.Controls.Count > 0 &&
                helpService.HasContextSensitiveHelp(this._panel.Controls[0], true))
            {
                helpService.ShowContextSensitiveHelp(this._panel.Controls[0]);
                return null; // no global help 
            }
            else
            {
                return "core.FileCommands.File.chm::/Project_Settings.htm";
            }
           
        }

        #endregion
	}
}
