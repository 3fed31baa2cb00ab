using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Add object dialog which does not provide an object type selection list.
	/// </summary>
	public partial class AddObjectNoListDialog : Form, IHasAssociatedOnlineHelpTopic
	{
		private System.ComponentModel.IContainer components;
		private ISVNode _selectedSVNode;
		/// <summary>
		/// Guid.Empty when the selected node has no non-folder ancestor.
		/// </summary>
		private Guid _selectedNonFolderParentObjectGuid;
		private IObjectFactory _objectFactory;
		private Guid _objectGuid;
		private bool _bCompletelyInitialized = false;

		private System.Windows.Forms.Panel _wizardPanel;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _openButton;
		private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Label _descriptionLabel;
		private System.Windows.Forms.Label _divider;
		private System.Windows.Forms.Label label1;

		public AddObjectNoListDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Must be called before the dialog is shown; OnLoad throws InvalidOperationException while
		/// the factory is null. The node may be null.
		/// </summary>
		public void Initialize (
			ISVNode selectedSVNode,
			IObjectFactory objectFactory)
		{
			_selectedSVNode = selectedSVNode;
			_objectFactory = objectFactory;
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public bool CompletelyInitialized
		{
			get	{ return _bCompletelyInitialized; }
		}

		#region IHasAssociatedOnlineHelpTopic implementation

		/// <summary>
		/// Reimplemented method which provides a PLC-specific topic identifiers for dynamic on-line help using a Index.HHK index file.
		/// </summary>
		/// <returns>A topic identifier to be used as a dynamic on-line help search string, or <c>null</c> if either not applicable or directed to another URL.</returns>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		/// <summary>
		/// Reimplemented method which directs a HTML help window to open the dialog's associated help topic.
		/// </summary>
		/// <returns>A custom help file URL in the form of file.chm::/name.html, or <c>null</c> if the context-sensitive help of the wizard page has been shown.</returns>
		public string GetOnlineHelpUrl()
		{
			IOnlineHelpService onlineHelp = (IOnlineHelpService) ComponentManager.Singleton.CreateInstance (GUID_ONLINEHELPSERVICE);
			Debug.Assert (onlineHelp != null);

			if (this._wizardPanel.Controls.Count > 0
				&& onlineHelp.HasContextSensitiveHelp (this._wizardPanel.Controls[0], true))
			{
				onlineHelp.ShowContextSensitiveHelp (this._wizardPanel.Controls[0]);
				return null;
			}

			return "core.ObjectCommands.Objects.chm::/add_object.htm";
		}

		private static readonly Guid GUID_ONLINEHELPSERVICE = new Guid ("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}");

		#endregion

		/// <summary>
		/// <see cref="System.Windows.Forms.Form.OnLoad"/> override which updates the dialog's GUI controls according to the state passed in by member function <see cref="Initialize"/>.
		/// </summary>
		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
			if (_objectFactory == null)
			{
				throw new InvalidOperationException ("This control has not been initialized yet.");
			}

			this.Text = string.Format (
				SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "AddXXX"),
				_objectFactory.Name);
			_descriptionLabel.Text = _objectFactory.Description;
			// Prefers the large icon, then the small one, else no picture.
			_pictureBox.Image = _objectFactory.LargeIcon != null ? _objectFactory.LargeIcon.ToBitmap () : _objectFactory.SmallIcon != null ? _objectFactory.SmallIcon.ToBitmap () : null;

			// determine _selectedNonFolderParentObjectGuid
			DeriveParentObjectGuid();

			Control wizardPage = GetWizardPage();
			_wizardPanel.Controls.Add (wizardPage);

			// Need some more room ?
			int nAdditionalHeight = wizardPage.Height - _wizardPanel.Height;
			if (nAdditionalHeight > 0)
			{
				this.Height += nAdditionalHeight;
			}

			// Update default name
			string stBaseName = _objectFactory.ObjectBaseName != null ? _objectFactory.ObjectBaseName : _objectFactory.Name;
			Guid g;
			_objectFactory.ObjectNameControl.Text = SystemInstances.ObjectMgr.GetUniqueName(
				SystemInstances.Engine.Projects.PrimaryProject.Handle,
				_selectedNonFolderParentObjectGuid,
				_objectFactory.Namespace,
				stBaseName,
				out g);
		}

		private Control GetWizardPage()
		{
			IObjectFactory3 factory3 = _objectFactory as IObjectFactory3;
			if (factory3 != null)
			{
				return factory3.GetWizardPage (SystemInstances.Engine.Projects.PrimaryProject.Handle, _selectedNonFolderParentObjectGuid);
			}
			else
			{
				return _objectFactory.WizardPage;
			}
		}

		private void DeriveParentObjectGuid()
		{
			_selectedNonFolderParentObjectGuid = Guid.Empty;
			ISVNode nonFolderNode = _selectedSVNode;
			for (; nonFolderNode != null && nonFolderNode.IsFolder; nonFolderNode = nonFolderNode.Parent);
			if (nonFolderNode != null)
			{
				_selectedNonFolderParentObjectGuid = nonFolderNode.ObjectGuid;
			}
		}

		private void _openButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// Both buttons are disabled during creation and re-enabled in finally even if
				// DoAddObject throws. The dialog closes with OK once the object was added. (The Open
				// button carries no DialogResult: Mono closes a modal form as soon as a button sets
				// it, before this handler runs.)
				this._openButton.Enabled = this._cancelButton.Enabled = false;

				DoAddObject();
			}
			finally
			{
				this._openButton.Enabled = this._cancelButton.Enabled = true;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Creates the object with the factory below the selected node. On failure the error is shown
		/// and the dialog stays open.
		/// </summary>
		private void DoAddObject()
		{
			Control wizardPage = _wizardPanel.Controls.Count > 0 ? _wizardPanel.Controls[0] : null;
			try
			{
				_objectGuid = ObjectCommandHelper.AddObject (SystemInstances.Engine.Projects.PrimaryProject.Handle, _objectFactory, wizardPage, _selectedSVNode);
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				_objectGuid = Guid.Empty;
				this.DialogResult = DialogResult.None;
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (this._pictureBox != null && this._pictureBox.Image != null)
				{
					Image image = this._pictureBox.Image;
					this._pictureBox.Image = null;
					image.Dispose();
				}
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// The wizard page is its factory's, which shows it again next time: it is not disposed here.
				this._wizardPanel.Controls.Clear();
			}
			base.Dispose (disposing);
		}

		#region Designer generated code
	
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Panel panel1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddObjectNoListDialog));
			this._wizardPanel = new System.Windows.Forms.Panel();
			this._cancelButton = new System.Windows.Forms.Button();
			this._openButton = new System.Windows.Forms.Button();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._descriptionLabel = new System.Windows.Forms.Label();
			this._divider = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			// 
			// _wizardPanel
			// 
			resources.ApplyResources(this._wizardPanel, "_wizardPanel");
			this._wizardPanel.Name = "_wizardPanel";
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _openButton
			// 
			resources.ApplyResources(this._openButton, "_openButton");
			this._openButton.Name = "_openButton";
			this._openButton.UseVisualStyleBackColor = true;
			this._openButton.Click += new System.EventHandler(this._openButton_Click);
			// 
			// _pictureBox
			// 
			this._pictureBox.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// _descriptionLabel
			// 
			this._descriptionLabel.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
			this._descriptionLabel.Name = "_descriptionLabel";
			// 
			// _divider
			// 
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.Name = "_divider";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Name = "label1";
			// 
			// AddObjectNoListDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AcceptButton = this._openButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this.label1);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._descriptionLabel);
			this.Controls.Add(this._pictureBox);
			this.Controls.Add(this._openButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._wizardPanel);
			this.Controls.Add(panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddObjectNoListDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
