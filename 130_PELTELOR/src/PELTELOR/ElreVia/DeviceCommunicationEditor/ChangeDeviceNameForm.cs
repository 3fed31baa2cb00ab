/*
 * Dialog for choosing a new device name. After Initialize runs, it shows the current name and
 * fills an editable combo box with that name, selected, followed by the names of top-level device
 * objects in the primary project. Clicking OK stores the trimmed combo text in NewName. When the
 * dialog was initialized from a node, OK also writes that text to the node's NewName. The OK and
 * Cancel buttons set the dialog result.
 */
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[Core.OnlineHelp.AssociatedOnlineHelpTopic("core.deviceeditor.editor.chm::/communication_settings.htm")]
	public class ChangeDeviceNameForm : Form
	{
		/// <summary>
		/// Set only by Initialize(NetworkNode). It stays null with the string overload, so OK then
		/// writes nothing back to a node.
		/// </summary>
		protected DeviceNetworkNode _deviceNode;

		protected ComboBox _deviceNameComboBox;

		protected Label label2;

		private System.ComponentModel.IContainer components;

		private GroupBox _grpBox;

		private Button _okButton;

		private Button _cancelButton;

		/// <summary>
		/// Stays empty until OK is clicked, so a cancelled dialog reports an empty NewName.
		/// </summary>
		private string _stNewName = String.Empty;

		protected Label _lbCurrentName;

		protected Label label1;

		public ChangeDeviceNameForm()
		{
			InitializeComponent();
		}

		public void Initialize(string stCurrentName)
		{
			_lbCurrentName.Text = stCurrentName;
			PopulateDeviceNameComboBox(stCurrentName);
		}

		public string NewName
		{
			get
			{
				return _stNewName;
			}
		}

		/// <summary>
		/// Throws ArgumentException for a null or gateway node. Any other node type is cast to
		/// DeviceNetworkNode, and the cast throws for any other subclass.
		/// </summary>
		public void Initialize(NetworkNode networkNode)
		{
			if (networkNode == null || networkNode is GatewayNetworkNode)
				throw new ArgumentException("networkNode");

			_deviceNode = (DeviceNetworkNode)networkNode;

			_lbCurrentName.Text = _deviceNode.Name;
			PopulateDeviceNameComboBox(_deviceNode.Name);
		}

		public DeviceNetworkNode NetworkNode
		{
			get
			{
				return _deviceNode;
			}
		}

		private void PopulateDeviceNameComboBox(string stCurrentName)
		{
			// With no primary project the combo box stays empty, and not even the current name is
			// added.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return;

			// Items.Add returns the new index, so the current name becomes the selected text.
			_deviceNameComboBox.SelectedIndex = _deviceNameComboBox.Items.Add(stCurrentName);

			int iHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(iHandle);
			foreach (Guid guid in guids)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iHandle, guid);
				// Stubs are filtered by type first, so only device-typed objects are loaded.
				if (!typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
					continue;

				try
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(iHandle, guid);
					// Walks up the parent chain until the object is an IDeviceObject or has no
					// parent. A null parent lookup stops the whole population, so any remaining
					// objects are left out.
					while (!(metaObj.Object is IDeviceObject))
					{
						if (metaObj.ParentObjectGuid == Guid.Empty)
							break;
						metaObj = SystemInstances.ObjectMgr.GetObjectToRead(iHandle, metaObj.ParentObjectGuid);
						if (metaObj == null)
							return;
					}

					// Only parentless objects are listed. Names longer than 64 characters are cut,
					// so a 70-character name shows its first 64. Duplicates are not filtered, so
					// the current name can appear twice.
					if (metaObj.ParentObjectGuid == Guid.Empty)
					{
						if (metaObj.Name.Length > 64)
							_deviceNameComboBox.Items.Add(metaObj.Name.Substring(0, 64));
						else
							_deviceNameComboBox.Items.Add(metaObj.Name);
					}
				}
				catch (Exception ex)
				{
					// A failure on one object is written to debug output, and the loop continues
					// with the next object.
					Debug.WriteLine(ex.Message);
				}
			}
		}

		private void _okButton_Click(object sender, System.EventArgs e)
		{
			// The text is trimmed, so "  Dev1 " becomes "Dev1". This handler runs before the form
			// closes with DialogResult.OK.
			_stNewName = _deviceNameComboBox.Text.Trim();
			if (_deviceNode != null)
				_deviceNode.NewName = _deviceNameComboBox.Text.Trim();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeDeviceNameForm));
			_deviceNameComboBox = new ComboBox();
			label2 = new Label();
			_grpBox = new GroupBox();
			_lbCurrentName = new Label();
			label1 = new Label();
			_okButton = new Button();
			_cancelButton = new Button();
			_grpBox.SuspendLayout();
			SuspendLayout();
			// 
			// _deviceNameComboBox
			// 
			_deviceNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(_deviceNameComboBox, "_deviceNameComboBox");
			_deviceNameComboBox.Name = "_deviceNameComboBox";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// _grpBox
			// 
			_grpBox.Controls.Add(_lbCurrentName);
			_grpBox.Controls.Add(label1);
			_grpBox.Controls.Add(_deviceNameComboBox);
			_grpBox.Controls.Add(label2);
			resources.ApplyResources(_grpBox, "_grpBox");
			_grpBox.Name = "_grpBox";
			_grpBox.TabStop = false;
			// 
			// _lbCurrentName
			// 
			resources.ApplyResources(_lbCurrentName, "_lbCurrentName");
			_lbCurrentName.Name = "_lbCurrentName";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _okButton
			// 
			_okButton.DialogResult = DialogResult.OK;
			resources.ApplyResources(_okButton, "_okButton");
			_okButton.Name = "_okButton";
			_okButton.UseVisualStyleBackColor = true;
			_okButton.Click += new EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			_cancelButton.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(_cancelButton, "_cancelButton");
			_cancelButton.Name = "_cancelButton";
			_cancelButton.UseVisualStyleBackColor = true;
			// 
			// ChangeDeviceNameForm
			// 
			AcceptButton = _okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = _cancelButton;
			Controls.Add(_okButton);
			Controls.Add(_cancelButton);
			Controls.Add(_grpBox);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ChangeDeviceNameForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			_grpBox.ResumeLayout(false);
			ResumeLayout(false);
		}

	}
}
