/*
 * Shows and edits an object's access settings as a properties editor page. It keeps the IEditor
 * given to Initialize and forwards the project handle, object Guid and object read/modify requests
 * to it. Reload gives the tree table a new ObjectAccessTreeTableModel built on this view. Save
 * with commit ends any cell edit still open. The factory offers the view for every object type
 * that does not implement IHiddenObject, provided Common.UserMgmt is set.
 */
namespace PELTELOR.ElreVia.UserManagementUI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.UserManagement;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	/// <summary>
	/// Summary for ObjectAccessPropertiesEditorView.
	/// </summary>
	public class ObjectAccessPropertiesEditorView : System.Windows.Forms.UserControl, IPropertiesEditorView, IEditor
	{
		/// <summary>
		/// Set by Initialize. OnLoad and every forwarding member dereference it, so Initialize must
		/// run before the control loads or any of them is used.
		/// </summary>
		private IEditor _editor;

		private System.Windows.Forms.Label _label;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		private Label _legendLabel;
		private Label _deniedLabel;
		private Label _grantedLabel;
		private PictureBox _deniedPictureBox;
		private PictureBox _grantedPictureBox;
		private Label _clearedDeniedLabel;
		private Label _clearedGrantedLabel;
		private PictureBox _clearedDeniedPictureBox;
		private PictureBox _clearedGrantedPictureBox;
		private Label _note2Label;
		private Label _note1Label;
		private System.ComponentModel.Container components;

		public ObjectAccessPropertiesEditorView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}		
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Takes the first group flagged as owner group. Its name is the first format argument
			// of the localized note text.
			IGroup ownerGroup = null;
			foreach (IGroup group in Common.UserMgmt.GetGroups(_editor.ProjectHandle))
			{
				if (group.IsOwnerGroup)
				{
					ownerGroup = group;
					break;
				}
			}
			Debug.Assert(ownerGroup != null);
			_note2Label.Text = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OwnerIsAllowedToDoEverything"), ownerGroup.Name);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectAccessPropertiesEditorView));
			this._label = new System.Windows.Forms.Label();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._legendLabel = new System.Windows.Forms.Label();
			this._deniedLabel = new System.Windows.Forms.Label();
			this._grantedLabel = new System.Windows.Forms.Label();
			this._deniedPictureBox = new System.Windows.Forms.PictureBox();
			this._grantedPictureBox = new System.Windows.Forms.PictureBox();
			this._clearedDeniedLabel = new System.Windows.Forms.Label();
			this._clearedGrantedLabel = new System.Windows.Forms.Label();
			this._clearedDeniedPictureBox = new System.Windows.Forms.PictureBox();
			this._clearedGrantedPictureBox = new System.Windows.Forms.PictureBox();
			this._note2Label = new System.Windows.Forms.Label();
			this._note1Label = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._deniedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._grantedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedDeniedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedGrantedPictureBox)).BeginInit();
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
			// _treeTableView
			// 
			this._treeTableView.AccessibleDescription = null;
			this._treeTableView.AccessibleName = null;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BackgroundImage = null;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.Font = null;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = true;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			// 
			// _legendLabel
			// 
			this._legendLabel.AccessibleDescription = null;
			this._legendLabel.AccessibleName = null;
			resources.ApplyResources(this._legendLabel, "_legendLabel");
			this._legendLabel.Font = null;
			this._legendLabel.Name = "_legendLabel";
			// 
			// _deniedLabel
			// 
			this._deniedLabel.AccessibleDescription = null;
			this._deniedLabel.AccessibleName = null;
			resources.ApplyResources(this._deniedLabel, "_deniedLabel");
			this._deniedLabel.Font = null;
			this._deniedLabel.Name = "_deniedLabel";
			// 
			// _grantedLabel
			// 
			this._grantedLabel.AccessibleDescription = null;
			this._grantedLabel.AccessibleName = null;
			resources.ApplyResources(this._grantedLabel, "_grantedLabel");
			this._grantedLabel.Font = null;
			this._grantedLabel.Name = "_grantedLabel";
			// 
			// _deniedPictureBox
			// 
			this._deniedPictureBox.AccessibleDescription = null;
			this._deniedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._deniedPictureBox, "_deniedPictureBox");
			this._deniedPictureBox.BackgroundImage = null;
			this._deniedPictureBox.Font = null;
			this._deniedPictureBox.ImageLocation = null;
			this._deniedPictureBox.Name = "_deniedPictureBox";
			this._deniedPictureBox.TabStop = false;
			// 
			// _grantedPictureBox
			// 
			this._grantedPictureBox.AccessibleDescription = null;
			this._grantedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._grantedPictureBox, "_grantedPictureBox");
			this._grantedPictureBox.BackgroundImage = null;
			this._grantedPictureBox.Font = null;
			this._grantedPictureBox.ImageLocation = null;
			this._grantedPictureBox.Name = "_grantedPictureBox";
			this._grantedPictureBox.TabStop = false;
			// 
			// _clearedDeniedLabel
			// 
			this._clearedDeniedLabel.AccessibleDescription = null;
			this._clearedDeniedLabel.AccessibleName = null;
			resources.ApplyResources(this._clearedDeniedLabel, "_clearedDeniedLabel");
			this._clearedDeniedLabel.Font = null;
			this._clearedDeniedLabel.Name = "_clearedDeniedLabel";
			// 
			// _clearedGrantedLabel
			// 
			this._clearedGrantedLabel.AccessibleDescription = null;
			this._clearedGrantedLabel.AccessibleName = null;
			resources.ApplyResources(this._clearedGrantedLabel, "_clearedGrantedLabel");
			this._clearedGrantedLabel.Font = null;
			this._clearedGrantedLabel.Name = "_clearedGrantedLabel";
			// 
			// _clearedDeniedPictureBox
			// 
			this._clearedDeniedPictureBox.AccessibleDescription = null;
			this._clearedDeniedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._clearedDeniedPictureBox, "_clearedDeniedPictureBox");
			this._clearedDeniedPictureBox.BackgroundImage = null;
			this._clearedDeniedPictureBox.Font = null;
			this._clearedDeniedPictureBox.ImageLocation = null;
			this._clearedDeniedPictureBox.Name = "_clearedDeniedPictureBox";
			this._clearedDeniedPictureBox.TabStop = false;
			// 
			// _clearedGrantedPictureBox
			// 
			this._clearedGrantedPictureBox.AccessibleDescription = null;
			this._clearedGrantedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._clearedGrantedPictureBox, "_clearedGrantedPictureBox");
			this._clearedGrantedPictureBox.BackgroundImage = null;
			this._clearedGrantedPictureBox.Font = null;
			this._clearedGrantedPictureBox.ImageLocation = null;
			this._clearedGrantedPictureBox.Name = "_clearedGrantedPictureBox";
			this._clearedGrantedPictureBox.TabStop = false;
			// 
			// _note2Label
			// 
			this._note2Label.AccessibleDescription = null;
			this._note2Label.AccessibleName = null;
			resources.ApplyResources(this._note2Label, "_note2Label");
			this._note2Label.Font = null;
			this._note2Label.Name = "_note2Label";
			// 
			// _note1Label
			// 
			this._note1Label.AccessibleDescription = null;
			this._note1Label.AccessibleName = null;
			resources.ApplyResources(this._note1Label, "_note1Label");
			this._note1Label.Name = "_note1Label";
			// 
			// ObjectAccessPropertiesEditorView
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._note2Label);
			this.Controls.Add(this._note1Label);
			this.Controls.Add(this._clearedDeniedLabel);
			this.Controls.Add(this._clearedGrantedLabel);
			this.Controls.Add(this._clearedDeniedPictureBox);
			this.Controls.Add(this._clearedGrantedPictureBox);
			this.Controls.Add(this._deniedLabel);
			this.Controls.Add(this._grantedLabel);
			this.Controls.Add(this._deniedPictureBox);
			this.Controls.Add(this._grantedPictureBox);
			this.Controls.Add(this._legendLabel);
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._label);
			this.Name = "ObjectAccessPropertiesEditorView";
			((System.ComponentModel.ISupportInitialize)(this._deniedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._grantedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedDeniedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedGrantedPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region IPropertiesEditorView Members
		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="editor"></param>
		public void Initialize(IEditor editor)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}

			_editor = editor;
		}

		public IMetaObject GetObjectToRead()
		{
			return _editor.GetObjectToRead();
		}

		public Guid ObjectGuid
		{
			get { return _editor.ObjectGuid; }
		}

		/// <summary>
		/// Each call replaces the tree table's model with a new one built on this view, discarding
		/// the previous model.
		/// </summary>
		public void Reload()
		{
			_treeTableView.Model = new ObjectAccessTreeTableModel(this);
		}

		/// <summary>
		/// Intentionally empty: the object and project come from the editor passed to Initialize,
		/// not from these arguments.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{}

		public int ProjectHandle
		{
			get { return _editor.ProjectHandle; }
		}

		/// <summary>
		/// Only a commit does anything here. It ends a cell edit still open on the focused node so
		/// its value is taken. With bCommit false, an open edit is left untouched.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (bCommit)
			{
				// Stop editing (accept changes)
				int nColumn = 0;
				// nColumn receives the focused column through the out parameter, replacing its
				// initial 0.
				TreeTableViewNode focusedNode = _treeTableView.GetFocusedNode(out nColumn);
				if ((focusedNode != null) && (focusedNode.IsEditing(nColumn)))
				{
					focusedNode.EndEdit(nColumn, false);
				}
			}
		}

		public IMetaObject GetObjectToModify()
		{
			return _editor.GetObjectToModify();
		}
		#endregion
	}

	[TypeGuid("{7F46F759-43D7-4a8a-8284-E0B8BCFB4E8A}")]
	public class ObjectAccessPropertiesEditorViewFactory : ElreVia.Core.Views.IPropertiesEditorViewFactory, ElreVia.Core.Views.IEditorViewFactory
	{
		#region IPropertiesEditorViewFactory Members
		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			return new ObjectAccessPropertiesEditorView();
		}

		/// <summary>
		/// Returns false when the user management service is absent or the type is hidden, and true
		/// otherwise. embeddedObjectTypes is not consulted.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			if ((Common.UserMgmt == null) ||
				(typeof(IHiddenObject).IsAssignableFrom(objectType)))
			{
				return false;
			}

			return true;
		}
		#endregion

		#region IEditorViewFactory Members
		/// <summary>
		/// The icons and strings are fetched from the engine's resource manager on every access,
		/// not cached.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LoginLarge.ico");
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectAccessPropertiesEditorViewFactory_Description");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectAccessPropertiesEditorViewFactory_Name");
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LoginSmall.ico");
			}
		}
		#endregion
	}
}
