/*
 * Edits a connector's EtherNet/IP address and link settings in a WinForms panel. LoadParameter
 * reads parameter 0 as a capability bit set, enables or disables the controls from it, and then
 * fills them from parameters 256, 257, 258, 273 and 2008. SaveParameter writes the controls back:
 * the three addresses as byte strings, plus one 32-bit configuration word built from the radio
 * buttons and the link combo. While LoadParameter runs, _bReloadActive is true, so the change
 * handlers skip the settings-changed notification. The radio buttons have AutoCheck off, and their
 * Click and CheckedChanged handlers keep them exclusive by hand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections;
using IPAddressControlLib;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceEditorCIP;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	/// <summary>
	/// Configuration control of EhternetIP configuration
	/// </summary>
	public class EthernetIPScannerAddressCtrl : ControlGroupBase, IControlGroup
	{
		#region Fields

		/// <summary>
		/// True only between the start and end of LoadParameter; every change handler checks it, so
		/// filling controls from stored values is not reported through InvokeOnSettingsChanged.
		/// </summary>
		private bool _bReloadActive = false;

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public EthernetIPScannerAddressCtrl()
		{
			this.InitializeComponent();
		}

		#endregion

		#region IControlGroup Members

		/// <summary>
		/// Saves the changed parameter on control respectively on deactivation
		/// </summary>
		/// <param name="con">current connector object</param>
		public void SaveParameter(IConnector con)
		{
			bool fixedIP = false;
			bool subnet = false;
			bool gateway = false;
			byte[] temp;
			//IP-Address
			if (con.HostParameterSet.Contains(256))
			{
				temp = _ipAddressCtrl.GetAddressBytes();
				foreach (byte b in temp)
				{
					if (b != 0)
					{
						fixedIP = true;
						break;
					}
				}
				((IDataElement)con.HostParameterSet.GetParameter(256)).Value = CIPHelper.ConvertArrayToString(temp);
			}

			//Subnetmask
			if (con.HostParameterSet.Contains(257))
			{
				temp = _ipSubnetCtrl.GetAddressBytes();
				foreach (byte b in temp)
				{
					if (b != 0)
					{
						subnet = true;
						break;
					}
				}
				((IDataElement)con.HostParameterSet.GetParameter(257)).Value = CIPHelper.ConvertArrayToString(temp);
			}

			//Gateway
			if (con.HostParameterSet.Contains(258))
			{
				temp = _ipGatewayCtrl.GetAddressBytes();
				foreach (byte b in temp)
				{
					if (b != 0)
					{
						gateway = true;
						break;
					}
				}
				((IDataElement)con.HostParameterSet.GetParameter(258)).Value = CIPHelper.ConvertArrayToString(temp);
			}

			//Configuration
			{
			{
				BitArray config;
				int[] configWords;
				if (con.HostParameterSet.Contains(273))
				{
					// Bits 10 to 12 come from the combo index. Index 1, and any index not listed
					// (such as -1 with no selection), falls to default and leaves all three clear.
					config = new BitArray(32);
					switch (_comboConfig.SelectedIndex)
					{
						case (0): //AutoNegotiation
							config.Set(10, true); //Auto-Detect
							break;
						case (2): //HalfDuplex, 100MBit
							config.Set(11, true);
							break;
						case (3): //FullDuplex, 10MBit
							config.Set(12, true);
							break;
						case (4): //FullDuplex, 100MBit
							config.Set(11, true);
							config.Set(12, true);
							break;
						default: //HalfDuplex, 10MBit
							break;
					}
					// Fixed mode sets bit 0, 1 or 2 only for nonzero addresses. Otherwise BootP
					// gives bit 3 and anything else gives bit 4, so bit 4 is written even if
					// neither BootP nor DHCP is checked.
					if (_rbFixedIP.Checked)
					{
						if (fixedIP == true)
						{
							config.Set(0, true);
						}
						if (subnet == true)
						{
							config.Set(1, true);
						}
						if (gateway == true)
						{
							config.Set(2, true);
						}
					}
					else
					{
						if (_rbBootP.Checked)
						{
							config.Set(3, true);
						}
						else
						{
							config.Set(4, true);
						}
					}
					// CopyTo packs BitArray bit 0 into the least significant bit of the int.
					// Example: DHCP with auto-negotiation sets bits 4 and 10, which gives 0x410
					// and is stored as "1040".
					configWords = new int[1];
					config.CopyTo(configWords, 0);
					((IDataElement)con.HostParameterSet.GetParameter(273)).Value = configWords[0].ToString();
				}
			}
			//Autoreestablish
			{
				IParameter paramAutoReestablish;
				if (con.HostParameterSet.Contains(2008))
				{
					// The flag is written as "True" or "False" into the first sub-element; a
					// parameter without sub-elements is left unchanged.
					paramAutoReestablish = con.HostParameterSet.GetParameter(2008);
					if (((IDataElement)paramAutoReestablish).SubElements.Count > 0)
					{
						((IDataElement)paramAutoReestablish).SubElements[0].Value = Convert.ToString(this._cbAutoReestablishConnections.Checked);
					}
				}
			}
			}
		}

		/// <summary>
		/// Fills values to control
		/// </summary>
		/// <param name="con"></param>
		public void LoadParameter(IConnector con)
		{
			_bReloadActive = true;
			if (con != null)
			{
				string value;
				byte[] values;
				// Without parameter 0, all 32 capability bits are set (uint.MaxValue cast to int
				// is -1), so every feature counts as supported.
				uint iCapabilities = uint.MaxValue;
				BitArray bitCapabilities;
				bool[] capabilityBits;
				uint configuration;
				BitArray bitConfiguration;
				if (con.HostParameterSet.Contains(0))
				{
					value = ((IDataElement)con.HostParameterSet.GetParameter(0)).Value;
					// Braces are swapped for brackets before the text goes to
					// CIPHelper.ConvertStringToArray. Indices 0 to 7 are read below, so a shorter
					// array makes the BitArray indexer throw ArgumentOutOfRangeException.
					capabilityBits = CIPHelper.ConvertStringToArray(value.Replace('{', '[').Replace('}', ']'));
					bitCapabilities = new BitArray(capabilityBits);
				}
				else
				{
					int[] arrCapabilities = new int[1];
					arrCapabilities[0] = (int)iCapabilities;
					bitCapabilities = new BitArray(arrCapabilities);
				}

				//IP-Configuration parameters
				if (bitCapabilities[2])
				{
					//IP-Address
					if (con.HostParameterSet.Contains(256))
					{
						// Capability bit 2 gates all fixed-IP fields, and bits 3 and 4 further
						// gate subnet and gateway. A null or empty value leaves the control
						// untouched, and a value that does not convert to exactly four bytes shows
						// 0.0.0.0.
						value = ((IDataElement)con.HostParameterSet.GetParameter(256)).Value;
						if (value != null && value != string.Empty)
						{
							values = CIPHelper.ConvertStringToArray(value, 4);
							if (values != null && values.Length == 4)
							{
								_ipAddressCtrl.SetAddressBytes(values);
							}
							else
							{
								values = new byte[4];
								_ipAddressCtrl.SetAddressBytes(values);
							}
						}
					}
					else
					{
						_lblIPAddress.Enabled = false;
						_ipAddressCtrl.Enabled = false;
					}
					//Subnetmask
					if (con.HostParameterSet.Contains(257) && bitCapabilities[3])
					{
						value = ((IDataElement)con.HostParameterSet.GetParameter(257)).Value;
						if (value != null && value != string.Empty)
						{
							values = CIPHelper.ConvertStringToArray(value, 4);
							if (values != null && values.Length == 4)
							{
								_ipSubnetCtrl.SetAddressBytes(values);
							}
							else
							{
								values = new byte[4];
								_ipSubnetCtrl.SetAddressBytes(values);
							}
						}
					}
					else
					{
						_lblSubnetMask.Enabled = false;
						_ipSubnetCtrl.Enabled = false;
					}
					//Gateway
					if (con.HostParameterSet.Contains(258) && bitCapabilities[4])
					{
						value = ((IDataElement)con.HostParameterSet.GetParameter(258)).Value;
						if (value != null && value != string.Empty)
						{
							values = CIPHelper.ConvertStringToArray(value, 4);
							if (values != null && values.Length == 4)
							{
								_ipGatewayCtrl.SetAddressBytes(values);
							}
							else
							{
								values = new byte[4];
								_ipGatewayCtrl.SetAddressBytes(values);
							}
						}
					}
					else
					{
						_lblGateway.Enabled = false;
						_ipGatewayCtrl.Enabled = false;
					}
				}
				else
				{
					// Setting automatic mode runs _rbAutomaticIP_CheckedChanged, which also checks
					// DHCP.
					_grpFixedIP.Enabled = false;
					_rbAutomaticIP.Checked = true;
				}
				//Parameters for interface
				if (con.HostParameterSet.Contains(273))
				{
					configuration = 0;
					// Unparsable text falls back to 0x410 (bits 4 and 10), the same word
					// SaveParameter writes for DHCP with auto-negotiation.
					if (!uint.TryParse(((IDataElement)con.HostParameterSet.GetParameter(273)).Value, out configuration))
					{
						configuration = 0x410;
					}
					int[] args = new int[1];
					args[0] = (int)configuration;
					bitConfiguration = new BitArray(args);

					if (bitCapabilities[1])
					{
						// Order matters here. Checking automatic mode makes its handler check
						// DHCP, then checking BootP makes the BootP handler clear DHCP again. The
						// OR keeps automatic mode if it was already forced above.
						_rbAutomaticIP.Checked = bitConfiguration[3] || _rbAutomaticIP.Checked;
						_rbBootP.Checked = bitConfiguration[3];
					}
					else
					{
						_rbBootP.Enabled = false;
					}

					if (bitCapabilities[0])
					{
						_rbAutomaticIP.Checked = bitConfiguration[4] || _rbAutomaticIP.Checked;
						_rbDHCP.Checked = bitConfiguration[4];
					}
					else
					{
						_rbDHCP.Enabled = false;
					}

					// Fixed IP is chosen only when neither automatic bit is set; its handler then
					// clears the automatic button.
					if (bitCapabilities[2] && !bitConfiguration[3] && !bitConfiguration[4])
					{
						_rbFixedIP.Checked = true;
					}

					if (!bitCapabilities[0] && !bitCapabilities[1])
					{
						_grpAutomaticIP.Enabled = false;
						_rbAutomaticIP.Enabled = false;
					}

					//Ethernetconfiguration
					if (bitCapabilities[6] && bitCapabilities[5])
					{
						// This mirrors the combo mapping in SaveParameter. Bit 10 gives index 0;
						// bit 12 gives 4 or 3 depending on bit 11; otherwise bit 11 gives 2 or 1.
						// Example: 0x1800 (bits 11 and 12) selects index 4.
						if (bitConfiguration[10])
						{
							_comboConfig.SelectedIndex = 0;
						}
						else if (bitConfiguration[12])
						{
							if (bitConfiguration[11])
							{
								_comboConfig.SelectedIndex = 4;
							}
							else
							{
								_comboConfig.SelectedIndex = 3;
							}
						}
						else //half duplex
						{
							if (bitConfiguration[11])
							{
								_comboConfig.SelectedIndex = 2;
							}
							else
							{
								_comboConfig.SelectedIndex = 1;
							}
						}
					}
					else
					{
						_grpEthSettings.Enabled = false;
					}
				}
				//Autoreestablish
				if (con.HostParameterSet.Contains(2008) && 
					bitCapabilities[7])
				{
					// The checkbox is enabled only with capability bit 7 and at least one
					// sub-element. Convert.ToBoolean expects "True" or "False" and throws
					// FormatException on other text.
					IParameter param = con.HostParameterSet.GetParameter(2008);
					if (((IDataElement)param).SubElements.Count > 0)
					{
						_cbAutoReestablishConnections.Enabled = true;
						value = ((IDataElement)con.HostParameterSet.GetParameter(2008)).SubElements[0].Value;
						_cbAutoReestablishConnections.Checked = Convert.ToBoolean(value);
					}
				}
				else
				{
					_cbAutoReestablishConnections.Enabled = false;
				}
			}
			// Reset only after every control is set, so the handlers that ran during loading did
			// not report changes.
			_bReloadActive = false;
		}

		#endregion
		
		#region Eventhandler

		/// <summary>
		/// The address fields and combo only forward the change, and only when not reloading.
		/// </summary>
		private void _ipSubnetCtrl_FieldChangedEvent(object sender, FieldChangedEventArgs e)
		{
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		private void _ipGatewayCtrl_FieldChangedEvent(object sender, FieldChangedEventArgs e)
		{
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		private void _ipAddressCtrl_FieldChangedEvent(object sender, FieldChangedEventArgs e)
		{
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		private void _comboConfig_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}	

		/// <summary>
		/// With AutoCheck off, a button changes only through code. Entering automatic mode enables
		/// its panel and always selects DHCP, replacing any earlier BootP choice. Leaving it
		/// disables the panel.
		/// </summary>
		private void _rbAutomaticIP_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbAutomaticIP.Checked)
			{
				_rbFixedIP.Checked = false;
				_pnAutomaticIP.Enabled = true;
				_rbDHCP.Checked = true;
			}
			else
			{
				_pnAutomaticIP.Enabled = false;
			}
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		/// <summary>
		/// Checking fixed mode clears automatic mode, whose handler then disables the automatic
		/// panel.
		/// </summary>
		private void _rbFixedIP_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbFixedIP.Checked)
			{
				_rbAutomaticIP.Checked = false;
				_pnFixedIP.Enabled = true;
			}
			else
			{
				_pnFixedIP.Enabled = false;
			}
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		/// <summary>
		/// AutoCheck is off for this button, so without this Click handler a click would not check
		/// it.
		/// </summary>
		private void _rbFixedIP_Click(object sender, EventArgs e)
		{
			_rbFixedIP.Checked = true;
		}

		private void _rbAutomaticIP_Click(object sender, EventArgs e)
		{
			_rbAutomaticIP.Checked = true;
		}

		private void _rbBootP_Click(object sender, EventArgs e)
		{
			_rbBootP.Checked = true;
		}

		private void _rbDHCP_Click(object sender, EventArgs e)
		{
			_rbDHCP.Checked = true;
		}

		/// <summary>
		/// BootP and DHCP clear each other in their CheckedChanged handlers, which keeps the pair
		/// exclusive.
		/// </summary>
		private void _rbBootP_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbBootP.Checked)
			{
				_rbDHCP.Checked = false;
			}
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		private void _rbDHCP_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbDHCP.Checked)
			{
				_rbBootP.Checked = false;
			}
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		/// <summary>
		/// The checkbox keeps AutoCheck, so it needs only the notification.
		/// </summary>
		private void _cbAutoReestablishConnections_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
				base.InvokeOnSettingsChanged(sender, e);
		}

		#endregion

		#region Generated code

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ComboBox _comboConfig;
		private System.Windows.Forms.Label _lblConfig;
		private System.Windows.Forms.Label _lblGateway;
		private IPAddressControl _ipGatewayCtrl;
		private System.Windows.Forms.Label _lblSubnetMask;
		private IPAddressControl _ipSubnetCtrl;
		private System.Windows.Forms.Label _lblIPAddress;
		private IPAddressControl _ipAddressCtrl;
		private System.Windows.Forms.RadioButton _rbFixedIP;
		private System.Windows.Forms.GroupBox _grpFixedIP;
		private System.Windows.Forms.RadioButton _rbAutomaticIP;
		private System.Windows.Forms.GroupBox _grpAutomaticIP;
		private System.Windows.Forms.RadioButton _rbBootP;
		private System.Windows.Forms.RadioButton _rbDHCP;
		private System.Windows.Forms.GroupBox _grpEthSettings;
		private System.Windows.Forms.GroupBox _grbGeneral;
		private System.Windows.Forms.Panel _pnAutomaticIP;
		private System.Windows.Forms.Panel _pnFixedIP;
		private System.Windows.Forms.GroupBox _grpOptions;
		private System.Windows.Forms.CheckBox _cbAutoReestablishConnections;
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components may be null; only designer-created components are disposed here before
			// the base cleanup.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Text, layout and the five combo entries come from the resource manager. The entry order
		/// must match the indices 0 to 4 that LoadParameter and SaveParameter map to bits 10 to 12.
		/// The designer starts with fixed IP and BootP both checked until LoadParameter runs.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetIPScannerAddressCtrl));
			this._grpAutomaticIP = new System.Windows.Forms.GroupBox();
			this._pnAutomaticIP = new System.Windows.Forms.Panel();
			this._rbBootP = new System.Windows.Forms.RadioButton();
			this._rbDHCP = new System.Windows.Forms.RadioButton();
			this._rbAutomaticIP = new System.Windows.Forms.RadioButton();
			this._grpFixedIP = new System.Windows.Forms.GroupBox();
			this._pnFixedIP = new System.Windows.Forms.Panel();
			this._ipAddressCtrl = new IPAddressControlLib.IPAddressControl();
			this._lblIPAddress = new System.Windows.Forms.Label();
			this._ipGatewayCtrl = new IPAddressControlLib.IPAddressControl();
			this._lblGateway = new System.Windows.Forms.Label();
			this._ipSubnetCtrl = new IPAddressControlLib.IPAddressControl();
			this._lblSubnetMask = new System.Windows.Forms.Label();
			this._rbFixedIP = new System.Windows.Forms.RadioButton();
			this._comboConfig = new System.Windows.Forms.ComboBox();
			this._lblConfig = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._grpEthSettings = new System.Windows.Forms.GroupBox();
			this._grbGeneral = new System.Windows.Forms.GroupBox();
			this._grpOptions = new System.Windows.Forms.GroupBox();
			this._cbAutoReestablishConnections = new System.Windows.Forms.CheckBox();
			this._grpAutomaticIP.SuspendLayout();
			this._pnAutomaticIP.SuspendLayout();
			this._grpFixedIP.SuspendLayout();
			this._pnFixedIP.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this._grpEthSettings.SuspendLayout();
			this._grbGeneral.SuspendLayout();
			this._grpOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// _grpAutomaticIP
			// 
			this._grpAutomaticIP.Controls.Add(this._pnAutomaticIP);
			this._grpAutomaticIP.Controls.Add(this._rbAutomaticIP);
			resources.ApplyResources(this._grpAutomaticIP, "_grpAutomaticIP");
			this._grpAutomaticIP.Name = "_grpAutomaticIP";
			this._grpAutomaticIP.TabStop = false;
			// 
			// _pnAutomaticIP
			// 
			this._pnAutomaticIP.Controls.Add(this._rbBootP);
			this._pnAutomaticIP.Controls.Add(this._rbDHCP);
			resources.ApplyResources(this._pnAutomaticIP, "_pnAutomaticIP");
			this._pnAutomaticIP.Name = "_pnAutomaticIP";
			// 
			// _rbBootP
			// 
			this._rbBootP.AutoCheck = false;
			resources.ApplyResources(this._rbBootP, "_rbBootP");
			this._rbBootP.Checked = true;
			this._rbBootP.Name = "_rbBootP";
			this._rbBootP.TabStop = true;
			this._rbBootP.UseVisualStyleBackColor = true;
			this._rbBootP.CheckedChanged += new System.EventHandler(this._rbBootP_CheckedChanged);
			this._rbBootP.Click += new System.EventHandler(this._rbBootP_Click);
			// 
			// _rbDHCP
			// 
			this._rbDHCP.AutoCheck = false;
			resources.ApplyResources(this._rbDHCP, "_rbDHCP");
			this._rbDHCP.Name = "_rbDHCP";
			this._rbDHCP.UseVisualStyleBackColor = true;
			this._rbDHCP.CheckedChanged += new System.EventHandler(this._rbDHCP_CheckedChanged);
			this._rbDHCP.Click += new System.EventHandler(this._rbDHCP_Click);
			// 
			// _rbAutomaticIP
			// 
			this._rbAutomaticIP.AutoCheck = false;
			resources.ApplyResources(this._rbAutomaticIP, "_rbAutomaticIP");
			this._rbAutomaticIP.Name = "_rbAutomaticIP";
			this._rbAutomaticIP.TabStop = true;
			this._rbAutomaticIP.UseVisualStyleBackColor = true;
			this._rbAutomaticIP.CheckedChanged += new System.EventHandler(this._rbAutomaticIP_CheckedChanged);
			this._rbAutomaticIP.Click += new System.EventHandler(this._rbAutomaticIP_Click);
			// 
			// _grpFixedIP
			// 
			resources.ApplyResources(this._grpFixedIP, "_grpFixedIP");
			this._grpFixedIP.Controls.Add(this._pnFixedIP);
			this._grpFixedIP.Controls.Add(this._rbFixedIP);
			this._grpFixedIP.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._grpFixedIP.Name = "_grpFixedIP";
			this._grpFixedIP.TabStop = false;
			// 
			// _pnFixedIP
			// 
			resources.ApplyResources(this._pnFixedIP, "_pnFixedIP");
			this._pnFixedIP.Controls.Add(this._ipAddressCtrl);
			this._pnFixedIP.Controls.Add(this._lblIPAddress);
			this._pnFixedIP.Controls.Add(this._ipGatewayCtrl);
			this._pnFixedIP.Controls.Add(this._lblGateway);
			this._pnFixedIP.Controls.Add(this._ipSubnetCtrl);
			this._pnFixedIP.Controls.Add(this._lblSubnetMask);
			this._pnFixedIP.Name = "_pnFixedIP";
			// 
			// _ipAddressCtrl
			// 
			this._ipAddressCtrl.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this._ipAddressCtrl, "_ipAddressCtrl");
			this._ipAddressCtrl.MinimumSize = new System.Drawing.Size(139, 21);
			this._ipAddressCtrl.Name = "_ipAddressCtrl";
			this._ipAddressCtrl.ReadOnly = false;
			this._ipAddressCtrl.FieldChangedEvent += new System.EventHandler<IPAddressControlLib.FieldChangedEventArgs>(this._ipAddressCtrl_FieldChangedEvent);
			// 
			// _lblIPAddress
			// 
			resources.ApplyResources(this._lblIPAddress, "_lblIPAddress");
			this._lblIPAddress.Name = "_lblIPAddress";
			// 
			// _ipGatewayCtrl
			// 
			this._ipGatewayCtrl.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this._ipGatewayCtrl, "_ipGatewayCtrl");
			this._ipGatewayCtrl.MinimumSize = new System.Drawing.Size(139, 21);
			this._ipGatewayCtrl.Name = "_ipGatewayCtrl";
			this._ipGatewayCtrl.ReadOnly = false;
			this._ipGatewayCtrl.FieldChangedEvent += new System.EventHandler<IPAddressControlLib.FieldChangedEventArgs>(this._ipGatewayCtrl_FieldChangedEvent);
			// 
			// _lblGateway
			// 
			resources.ApplyResources(this._lblGateway, "_lblGateway");
			this._lblGateway.Name = "_lblGateway";
			// 
			// _ipSubnetCtrl
			// 
			this._ipSubnetCtrl.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this._ipSubnetCtrl, "_ipSubnetCtrl");
			this._ipSubnetCtrl.MinimumSize = new System.Drawing.Size(139, 21);
			this._ipSubnetCtrl.Name = "_ipSubnetCtrl";
			this._ipSubnetCtrl.ReadOnly = false;
			this._ipSubnetCtrl.FieldChangedEvent += new System.EventHandler<IPAddressControlLib.FieldChangedEventArgs>(this._ipSubnetCtrl_FieldChangedEvent);
			// 
			// _lblSubnetMask
			// 
			resources.ApplyResources(this._lblSubnetMask, "_lblSubnetMask");
			this._lblSubnetMask.Name = "_lblSubnetMask";
			// 
			// _rbFixedIP
			// 
			this._rbFixedIP.AutoCheck = false;
			resources.ApplyResources(this._rbFixedIP, "_rbFixedIP");
			this._rbFixedIP.Checked = true;
			this._rbFixedIP.Name = "_rbFixedIP";
			this._rbFixedIP.TabStop = true;
			this._rbFixedIP.UseVisualStyleBackColor = true;
			this._rbFixedIP.CheckedChanged += new System.EventHandler(this._rbFixedIP_CheckedChanged);
			this._rbFixedIP.Click += new System.EventHandler(this._rbFixedIP_Click);
			// 
			// _comboConfig
			// 
			this._comboConfig.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboConfig.FormattingEnabled = true;
			this._comboConfig.Items.AddRange(new object[] {
            resources.GetString("_comboConfig.Items"),
            resources.GetString("_comboConfig.Items1"),
            resources.GetString("_comboConfig.Items2"),
            resources.GetString("_comboConfig.Items3"),
            resources.GetString("_comboConfig.Items4")});
			resources.ApplyResources(this._comboConfig, "_comboConfig");
			this._comboConfig.Name = "_comboConfig";
			this._comboConfig.SelectedIndexChanged += new System.EventHandler(this._comboConfig_SelectedIndexChanged);
			// 
			// _lblConfig
			// 
			resources.ApplyResources(this._lblConfig, "_lblConfig");
			this._lblConfig.Name = "_lblConfig";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Image = global::PELTELOR.ElreVia.DeviceEditorCIP.Strings.enetlogo;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// _grpEthSettings
			// 
			this._grpEthSettings.Controls.Add(this._lblConfig);
			this._grpEthSettings.Controls.Add(this._comboConfig);
			resources.ApplyResources(this._grpEthSettings, "_grpEthSettings");
			this._grpEthSettings.Name = "_grpEthSettings";
			this._grpEthSettings.TabStop = false;
			// 
			// _grbGeneral
			// 
			this._grbGeneral.Controls.Add(this._grpAutomaticIP);
			this._grbGeneral.Controls.Add(this._grpFixedIP);
			resources.ApplyResources(this._grbGeneral, "_grbGeneral");
			this._grbGeneral.Name = "_grbGeneral";
			this._grbGeneral.TabStop = false;
			// 
			// _grpOptions
			// 
			this._grpOptions.Controls.Add(this._cbAutoReestablishConnections);
			resources.ApplyResources(this._grpOptions, "_grpOptions");
			this._grpOptions.Name = "_grpOptions";
			this._grpOptions.TabStop = false;
			// 
			// _cbAutoReestablishConnections
			// 
			resources.ApplyResources(this._cbAutoReestablishConnections, "_cbAutoReestablishConnections");
			this._cbAutoReestablishConnections.Name = "_cbAutoReestablishConnections";
			this._cbAutoReestablishConnections.UseVisualStyleBackColor = true;
			this._cbAutoReestablishConnections.CheckedChanged += new System.EventHandler(this._cbAutoReestablishConnections_CheckedChanged);
			// 
			// EthernetIPScannerAddressCtrl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._grpOptions);
			this.Controls.Add(this._grpEthSettings);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this._grbGeneral);
			this.Name = "EthernetIPScannerAddressCtrl";
			this._grpAutomaticIP.ResumeLayout(false);
			this._grpAutomaticIP.PerformLayout();
			this._pnAutomaticIP.ResumeLayout(false);
			this._pnAutomaticIP.PerformLayout();
			this._grpFixedIP.ResumeLayout(false);
			this._grpFixedIP.PerformLayout();
			this._pnFixedIP.ResumeLayout(false);
			this._pnFixedIP.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this._grpEthSettings.ResumeLayout(false);
			this._grpEthSettings.PerformLayout();
			this._grbGeneral.ResumeLayout(false);
			this._grpOptions.ResumeLayout(false);
			this._grpOptions.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
