using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// The EditDeviceForm class implements the device dialog mode "Edit".
	/// </summary>
	public class EditDeviceForm : DeviceForm
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public EditDeviceForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initalizes the dialog.
		/// </summary>
		/// <param name="networkModel">The NetworkModel instance. Must not be null.</param>
		/// <param name="networkNode">A DeviceNetworkNode instance. Must not be null.</param>
		/// <exception cref="ArgumentNullException">If networkModel or networkNode is null.</exception>
		public void Initialize(NetworkModel networkModel, DeviceNetworkNode networkNode)
		{
			// Must be called before the form is shown; OnLoad throws if either argument was never
			// set.
			if (networkModel == null)
			{
				throw new ArgumentNullException("networkModel");
			}
			if (networkNode == null)
			{
				throw new ArgumentNullException("networkNode");
			}

			_networkModel = networkModel;
			_networkNode = networkNode;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditDeviceForm));
			this._cancelButton.Name = "_cancelButton";
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			this._gatewayLabel.Name = "_gatewayLabel";
			this._gatewayTextBox.Name = "_gatewayTextBox";
			this._subaddressLabel.Name = "_subaddressLabel";
			this._errorProvider.SetIconAlignment(this._subaddressTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_subaddressTextBox.IconAlignment"))));
			this._subaddressTextBox.Name = "_subaddressTextBox";
			// 
			// EditDeviceForm
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "EditDeviceForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
		}
		#endregion

		/// <summary>
		/// Handle the OK-Button Click Event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The EventsArgs.</param>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			// Writes the dialog's DeviceDescription back to the same node that OnLoad read from.
			System.Diagnostics.Debug.Assert(!(_networkModel == null));
			_networkModel.ChangeDeviceDescription(_networkNode, DeviceDescription);
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Called when the DeviceForm is loaded.
		/// </summary>
		/// <param name="e">An EventArgs object.</param>
		protected override void OnLoad(EventArgs e)
		{
			// variable declaration
			string subaddress;
			string gwName;

			base.OnLoad(e);

			// The designer hosts the form without calling Initialize, so the check below is
			// skipped there.
			if (DesignMode == true)
				return;

			if (_networkModel == null || _networkNode == null)
			{
				throw new System.ApplicationException("This form has not been initialized yet.");
			}
			// The gateway is looked up from the node's position in the network, not stored on the
			// form.
			gwName = NetworkModelHelper.GetGatewayNode(_networkNode).Name;

			subaddress = _networkNode.GetNodeAddress();

			_gatewayTextBox.Text = gwName;
			_subaddressTextBox.Text = subaddress;

			// Runs after both boxes are filled, so control states reflect the loaded values.
			UpdateControlStates();
		}
	}
}
