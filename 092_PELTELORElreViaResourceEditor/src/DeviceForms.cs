using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ResourceEditor
{
	// The gateway and device dialogs of the resource editor (written here: no part held them; their
	// members are what ResourceEditorForm and EditDeviceForm use). They lay out their controls in code.
	// OK carries no DialogResult (Mono closes a modal form as soon as a button sets it, before the
	// Click handlers run): each handler sets OK once its work is done.

	/// <summary>
	/// The base of the device dialogs: the gateway (read only), the device's address under it and OK,
	/// which stays disabled while the address is no address of the gateway's driver.
	/// </summary>
	public class DeviceForm : Form
	{
		protected NetworkModel _networkModel;
		protected GatewayNetworkNode _gatewayNode;
		protected DeviceNetworkNode _networkNode;
		protected Button _okButton = new Button();
		protected Button _cancelButton = new Button();
		protected Label _gatewayLabel = new Label();
		protected TextBox _gatewayTextBox = new TextBox();
		protected Label _subaddressLabel = new Label();
		protected TextBox _subaddressTextBox = new TextBox();
		protected ErrorProvider _errorProvider = new ErrorProvider();

		public DeviceForm()
		{
			Text = "Device";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 120);
			_gatewayLabel.Text = "Gateway:";
			_gatewayLabel.SetBounds(10, 14, 100, 20);
			_gatewayTextBox.ReadOnly = true;
			_gatewayTextBox.SetBounds(115, 10, 230, 20);
			_subaddressLabel.Text = "Address:";
			_subaddressLabel.SetBounds(10, 44, 100, 20);
			_subaddressTextBox.SetBounds(115, 40, 230, 20);
			_subaddressTextBox.TextChanged += (sender, e) => UpdateControlStates();
			_okButton.Text = "OK";
			_okButton.SetBounds(190, 85, 75, 25);
			_cancelButton.Text = "Cancel";
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.SetBounds(270, 85, 75, 25);
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			Controls.AddRange(new Control[] { _gatewayLabel, _gatewayTextBox, _subaddressLabel, _subaddressTextBox, _okButton, _cancelButton });
		}

		/// <summary>The gateway of the node (or the node itself), found by walking up the tree.</summary>
		protected GatewayNetworkNode GatewayNode
		{
			get { return _gatewayNode; }
		}

		/// <summary>The device's address under the gateway, null while the text is no address of its driver.</summary>
		protected IDeviceAddress DeviceAddress
		{
			get
			{
				GatewayNetworkNode gwNode = _gatewayNode;
				if (gwNode == null && _networkModel != null)
					gwNode = _networkModel.FindGateway(_gatewayTextBox.Text);
				if (gwNode == null || gwNode.Gateway == null || gwNode.Gateway.Driver == null)
					return null;
				return gwNode.Gateway.Driver.CreateDeviceAddress(_subaddressTextBox.Text.Trim());
			}
		}

		/// <summary>The description of the device that the dialog names (address under the gateway).</summary>
		protected ITargetDescription DeviceDescription
		{
			get
			{
				IDeviceAddress address = DeviceAddress;
				if (address == null)
					return null;
				IDeviceAddress parent = _gatewayNode != null ? _gatewayNode.Gateway.Driver.CreateDeviceAddress("") : null;
				return SystemInstances.OnlineMgr.CreateTargetDescription(address, parent, string.Empty);
			}
		}

		protected void UpdateControlStates()
		{
			bool bValid = DeviceAddress != null;
			_errorProvider.SetError(_subaddressTextBox, bValid ? string.Empty : "No valid address.");
			_okButton.Enabled = bValid;
		}
	}

	/// <summary>Adds a device under the gateway of the selected node.</summary>
	public class AddDeviceForm : DeviceForm
	{
		private DeviceNetworkNode _newNode;

		public AddDeviceForm()
		{
			Text = "Add Device";
			_okButton.Click += OnOkClick;
		}

		public void Initialize(NetworkModel networkModel, NetworkNode selectedNode)
		{
			if (networkModel == null)
				throw new ArgumentNullException("networkModel");
			_networkModel = networkModel;
			_gatewayNode = selectedNode != null ? NetworkModelHelper.GetGatewayNode(selectedNode) : null;
			if (_gatewayNode != null)
				_gatewayTextBox.Text = _gatewayNode.Name;
			UpdateControlStates();
		}

		/// <summary>The node of the added device, null until OK added it.</summary>
		public NetworkNode NetworkNode
		{
			get { return _newNode; }
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			try
			{
				_newNode = _networkModel.AddDevice(_gatewayNode, _subaddressTextBox.Text.Trim(), string.Empty);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				DialogResult = DialogResult.None;
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
	}

	/// <summary>
	/// Adds a gateway to the network model or edits one: its name, its driver and the driver's
	/// parameters (edited in the driver's configuration editor).
	/// </summary>
	public class GatewayForm : Form
	{
		private NetworkModel _networkModel;
		private GatewayNetworkNode _gatewayNode;
		private readonly TextBox _nameTextBox = new TextBox();
		private readonly ComboBox _driverComboBox = new ComboBox();
		private readonly Panel _paramsPanel = new Panel();
		private readonly Button _okButton = new Button();
		private readonly Button _cancelButton = new Button();
		private DefaultConfigEditor _configEditor;

		public GatewayForm()
		{
			Text = "Gateway";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 300);
			Label nameLabel = new Label { Text = "Name:" };
			nameLabel.SetBounds(10, 14, 90, 20);
			_nameTextBox.SetBounds(105, 10, 305, 20);
			_nameTextBox.TextChanged += (sender, e) => UpdateControlStates();
			Label driverLabel = new Label { Text = "Driver:" };
			driverLabel.SetBounds(10, 44, 90, 20);
			_driverComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_driverComboBox.SetBounds(105, 40, 305, 21);
			_driverComboBox.SelectedIndexChanged += (sender, e) => ShowDriverParams();
			_paramsPanel.SetBounds(10, 70, 400, 185);
			_okButton.Text = "OK";
			_okButton.SetBounds(250, 265, 75, 25);
			_okButton.Click += OnOkClick;
			_cancelButton.Text = "Cancel";
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.SetBounds(335, 265, 75, 25);
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			Controls.AddRange(new Control[] { nameLabel, _nameTextBox, driverLabel, _driverComboBox, _paramsPanel, _okButton, _cancelButton });

			foreach (IGatewayDriver driver in SystemInstances.OnlineMgr.GetGatewayDrivers())
			{
				GatewayDriverItem item = new GatewayDriverItem(driver);
				item.Params = driver.CreateParams();
				_driverComboBox.Items.Add(item);
			}
			if (_driverComboBox.Items.Count > 0)
				_driverComboBox.SelectedIndex = 0;
			UpdateControlStates();
		}

		/// <summary>The model to add the gateway to, and the gateway to edit (null: a new one).</summary>
		public void Initialize(NetworkModel networkModel, GatewayNetworkNode gatewayNode)
		{
			_networkModel = networkModel;
			_gatewayNode = gatewayNode;
			if (gatewayNode != null)
			{
				_nameTextBox.Text = gatewayNode.Gateway.Name;
				foreach (GatewayDriverItem item in _driverComboBox.Items)
				{
					if (item.Driver.DriverGuid == gatewayNode.Gateway.DriverGuid)
					{
						item.Params = gatewayNode.Gateway.DriverParameters;
						_driverComboBox.SelectedItem = item;
						ShowDriverParams();
					}
				}
			}
		}

		/// <summary>The added or edited gateway's node (after OK).</summary>
		public GatewayNetworkNode GatewayNetworkNode
		{
			get { return _gatewayNode; }
		}

		public string GatewayName
		{
			get { return _nameTextBox.Text.Trim(); }
		}

		internal GatewayDriverItem GatewayDriverItem
		{
			get { return _driverComboBox.SelectedItem as GatewayDriverItem; }
		}

		private void ShowDriverParams()
		{
			_paramsPanel.Controls.Clear();
			GatewayDriverItem item = GatewayDriverItem;
			if (item == null)
				return;
			_configEditor = new DefaultConfigEditor();
			_configEditor.Initialize(item.Driver);
			_configEditor.Params = item.Params;
			_configEditor.Control.Dock = DockStyle.Fill;
			_paramsPanel.Controls.Add(_configEditor.Control);
		}

		private void UpdateControlStates()
		{
			_okButton.Enabled = GatewayName.Length > 0 && GatewayDriverItem != null;
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			GatewayDriverItem item = GatewayDriverItem;
			if (_configEditor != null)
				item.Params = _configEditor.Params;
			if (_networkModel == null)
			{
				DialogResult = DialogResult.OK;
				return;
			}
			try
			{
				if (_gatewayNode == null)
					_gatewayNode = _networkModel.AddGateway(GatewayName, item.Driver.DriverGuid, item.Params);
				else
					_gatewayNode = _networkModel.ChangeGateway(_gatewayNode, GatewayName, item.Driver.DriverGuid, item.Params);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				DialogResult = DialogResult.None;
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
	}
}
