/*
 * Dialog that turns one line of text into a device location: a dotted hex system address, an IPv4
 * address with optional port, or a plain device name, depending on the mode chosen in the
 * drop-down. Every text change and mode change reruns the matching validator. The validator's side
 * effects fill the shared fields _stSystemAddress, _ipAddress and _usPort, and its verdict goes
 * into the error provider. UpdateControlStates then enables OK only when there is text and no
 * error. On OK, Automatic is resolved to ClassicMode or TcpIp, and UdpIp is converted through the
 * local network adapters into a system address reported as ClassicMode. Callers read TrackingMode
 * and the address properties after the dialog closes.
 */
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Net.NetworkInformation;
using System;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Form allowing determining the location of a device from address or from scan.
	/// </summary>
    [AssociatedOnlineHelpTopicAttribute("elrevia.chm::/device_communication_Add_Device.htm")]
    public class AddDeviceForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Automatic, <see cref="PELTELOR.ElreVia.DeviceObject.DeviceTrackingMode.Automatic"/>
		/// </summary>
		private DeviceTrackingMode _mode = DeviceTrackingMode.Automatic;
        /// <summary>
        /// These three address fields are written as side effects of validation while the user
        /// types, not only on OK, so they hold whatever the last successful check produced.
        /// </summary>
        private System.Net.IPAddress _ipAddress;
        private ushort _usPort = 0;
        private string _stName = string.Empty;         
        private string _stSystemAddress = string.Empty;
        private CommunicationPage _compage;
        protected NetworkModel _networkModel;
        protected DeviceNetworkNode _deviceNode;
        protected GatewayNetworkNode _gwNode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Label _noteLabel;
        private System.Windows.Forms.TextBox _tbAddress;
        /// <summary>
        /// The error text on the address box is the only flag UpdateControlStates reads to decide
        /// whether OK is enabled.
        /// </summary>
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.GroupBox groupBox1;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.ComboBox _boxAssignment;
        protected System.Windows.Forms.Label label2;

		/// <include file='AddDeviceForm.cs.doc.xml' path='doc/defaultConstructor/*' />
		public AddDeviceForm()
		{
            InitializeComponent();
            // SelectedIndex is set from the index Add returns (0), which raises
            // SelectedIndexChanged while only this item exists. The handler casts the index
            // straight to DeviceTrackingMode, so the order of these four Add calls is what ties
            // each entry to its mode.
            _boxAssignment.SelectedIndex = _boxAssignment.Items.Add(Strings.Mode_AddDevice_Automatic);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_NodeAddress);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_IP_UDP);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_IP_TCP);   
            _noteLabel.Text = Strings.Info_AddDevice_Auto;
            // OK starts disabled because the address box starts empty.
            _okButton.Enabled = false;
            this.Text = Strings.AddFavorite;
		}
		/// <summary>
		/// Constructor with additional CommPage set for validating name uniquity.
		/// </summary>
		/// <param name="page"><see cref="CommunicationPage"/></param>
        public AddDeviceForm(CommunicationPage page)
		{
            InitializeComponent();
            _boxAssignment.SelectedIndex = _boxAssignment.Items.Add(Strings.Mode_AddDevice_Automatic);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_NodeAddress);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_IP_UDP);
            _boxAssignment.Items.Add(Strings.Mode_AddDevice_IP_TCP);
            _noteLabel.Text = Strings.Info_AddDevice_Auto;
            _okButton.Enabled = false;
			// With a page set, IsValidName also asks it whether the name is unique under the
			// gateway node; the parameterless constructor leaves it null and skips that check.
			_compage = page;
		}
        /// <summary>
        /// Stores the model and works out the gateway node used for name uniqueness. A gateway node
        /// is taken as is; any other node must be a DeviceNetworkNode, or the cast throws, and its
        /// gateway is looked up through NetworkModelHelper.
        /// </summary>
        public void Initialize(NetworkModel networkModel, NetworkNode networkNode)
        {
            if (networkModel == null)
            {
                throw new System.ArgumentNullException("networkModel");
            }
            if (networkNode == null)
            {
                throw new System.ArgumentNullException("networkNode");
            }

            _networkModel = networkModel;

            if (networkNode is GatewayNetworkNode)
            {
                _gwNode = (GatewayNetworkNode)networkNode;
            }
            else
            {
                _deviceNode = (DeviceNetworkNode)networkNode;
                _gwNode = NetworkModelHelper.GetGatewayNode(networkNode);
            }
        }
		/// <summary>
		/// Get the choosen tracking mode
		/// </summary>
		public DeviceTrackingMode TrackingMode
		{
			get
			{
				// Follows the drop-down until OK is pressed. At that point Automatic may become
				// ClassicMode or TcpIp, and UdpIp becomes ClassicMode.
				return this._mode;
			}
		}

		#region public properties

		/// <summary>
		/// Name of device as entered in name textbox.
		/// </summary>
		public string DeviceName
		{
			// Assigned only by the OK handler in Automatic mode when the text is neither a system
			// address nor an IP address; otherwise it stays empty.
			get
			{
				return this._stName;
			}
		}
		/// <summary>
		/// SystemAddress of device as entered in addressbox, if specified.
		/// </summary>
		public string SystemAddress
		{
			get
			{
				return this._stSystemAddress;
			}
		}
		/// <summary>
		/// Get the entered IP Address
		/// </summary>
		public System.Net.IPAddress IpAddress
		{
			// Filled by IPAddress.TryParse inside IsValidIPAddress; a failed parse leaves null,
			// and the value is not cleared when later text validates as a system address instead.
			get
			{
				return this._ipAddress;
			}
		}
		/// <summary>
		/// Get the entered LogicPort
		/// </summary>
		public ushort PortNumber
		{
			// Preset to 1740 in UdpIp mode and 11740 otherwise, then replaced by an explicit port
			// after a colon; a port that fails to parse leaves 0.
			get
			{
				return this._usPort;
			}
		}
		#endregion

		#region address and port expression matching
		/// <summary>
		/// IsValidAddress validates a SystemAddress by looking at as few details as possible.
		/// Only the overall structure is checked.
		/// </summary>
		/// <returns>True if it looks like a system address.</returns>
		private bool IsValidSystemAddress()
		{
			// Upper-casing lets lower-case hex digits match the upper-case classes below, and the
			// stored address keeps the upper-cased form.
			string stAddress = _tbAddress.Text.Trim().ToUpperInvariant();
			if(stAddress.StartsWith("[") && stAddress.EndsWith("]"))
			{
				stAddress = stAddress.Substring(1, stAddress.Length-2);				
			}
			// Four characters or fewer can only form one group, and the pattern needs four hex
			// digits, so 00A1 passes while 1A or empty text fail.
			if(stAddress.Length <= 4)
			{
				Regex regex1 = new Regex(@"\b[A-F0-9]{4}\b");
				if(regex1.IsMatch(stAddress))
				{
					_stSystemAddress = stAddress;
					return true;
				}
			}
			else if(stAddress.Length <= 4*18+2)
			{
				// Each further group takes five characters (a dot plus four digits), so length / 5
				// counts the groups after the first. For example, 0001.00A2.0003 has length 14, 14
				// / 5 = 2, and exactly two dotted groups are required. The 74-character limit
				// allows up to 15 groups.
				int iNumberOfGroups = stAddress.Length / 5;
				Regex regex2 = new Regex(@"\b[A-F0-9]{4}([.]{1}[A-F0-9]{4}){"+iNumberOfGroups.ToString()+@"}\b");
				if(regex2.IsMatch(stAddress))
				{
					_stSystemAddress = stAddress;
					return true;
				}
			}

			// A failed check clears the stored address, so earlier text cannot leave one behind
			// through this path.
			_stSystemAddress = string.Empty;
			return false;
		}

		/// <summary>
		/// IsValidAdress validates a IP-Address by parsing
		/// </summary>
		/// <returns>True if it looks like a IPv4 address with optional port.</returns>
		private bool IsValidIPAddress()
		{
			string stAddress = _tbAddress.Text.Trim();
			string stPort = string.Empty;
			int iPos;

			// The default port depends on the mode: UDP uses 1740, while Automatic and TCP use
			// 11740.
			if (_mode == DeviceTrackingMode.UdpIp)
			{
				_usPort = 1740;
			}
			else
			{
				_usPort = 11740;
			}
			
			if (stAddress.Contains(":"))
			{
				// IPv4:Port
				// search for port
				iPos = stAddress.IndexOf(":");

				stPort = stAddress.Substring(iPos + 1);
				stAddress = stAddress.Substring(0, iPos);

				// more than one colon
				if (stPort.Contains(":"))
					return false;

				//format of PortNumber
				if (!UInt16.TryParse(stPort, out _usPort))
					return false;
			}

			//Check for minimal length of IPv4-Address
			int iCounter = 0;
			// At least three dots are required, which rejects shortened forms such as 10.1 that
			// IPAddress.TryParse would otherwise accept.
			foreach (char c in stAddress.ToCharArray()) //count number of Points
				if (c == '.')
					iCounter++;

			if (iCounter < 3)
			{
				return false;
			}

			//parsing of IPv4-Address
			if (IPAddress.TryParse(stAddress, out _ipAddress))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// IsValidName
		/// </summary>
		/// <returns></returns>
		private bool IsValidName()
		{
			// Names come from the same text box as addresses and may be up to 64 characters. Empty
			// text is not rejected here; UpdateControlStates keeps OK disabled for it.
			string stName = _tbAddress.Text.Trim();
			if(stName.Length > 64)
			{
				return false;
			}
			if((_compage != null)&&(!_compage.CheckUniqueName(_gwNode, stName)))
			{
				return false;
			}
			return true;
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Click on Ok Button
		/// -> close form with result canceled=false and do OK function
		/// </summary>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			// Automatic is resolved in the same order as validation: system address first, then
			// IP, then name, so 00A1 is always taken as a system address. The button closes the
			// dialog with OK, so the fields set here are what the caller reads.
			if (_mode == DeviceTrackingMode.Automatic)
			{
				if (IsValidSystemAddress()) // SA : either Address or Name can be used
				{
					_mode = DeviceTrackingMode.ClassicMode;
				}
				else if (IsValidIPAddress()) // IP without port : TCP : Port = 11740, UDP : Port = 1740
				{
					_mode = DeviceTrackingMode.TcpIp;
				}
				else
				{
					// The mode stays Automatic for a name. The name was already checked while
					// typing, because OK is disabled whenever the error provider shows an error.
					_stName = _tbAddress.Text.Trim(); // Name without checking
				}
			}
			else if (_mode == DeviceTrackingMode.UdpIp)
			{
                // The IP and port parsed while typing become a system address. The caller then
                // sees ClassicMode with SystemAddress filled rather than UdpIp.
                ConvertIPtoELREVIA();
				_mode = DeviceTrackingMode.ClassicMode;                
			}
		}
		/// <summary>
		/// DropDown selection changed
		/// </summary>
		private void _boxAssignment_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The raw index is cast to the enum, relying on the item order set up in the
			// constructor.
			_mode = (DeviceTrackingMode)_boxAssignment.SelectedIndex;
			switch (_mode)
			{
				case DeviceTrackingMode.Automatic:
					if (IsValidSystemAddress())
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					else if (IsValidIPAddress())
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					else if (!IsValidName())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidDeviceName);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					_noteLabel.Text = Strings.Info_AddDevice_Auto;
					break;
				case DeviceTrackingMode.ClassicMode:
					if (!IsValidSystemAddress())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					_noteLabel.Text = Strings.Info_AddDevice_NodeAddress;
					break;
				case DeviceTrackingMode.UdpIp:
					//Converting Ip-Address to ElreVia Systemaddress 
                    if (!IsValidIPAddress())
                    {
                        this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
                    }
                    else
                    {
                        this._errorProvider.SetError(this._tbAddress, string.Empty);
                        // In UDP mode the conversion runs on every valid entry, so a subnet or
                        // local-port problem shows before OK. The conversion clears the error set
                        // just above and may set a new one.
                        ConvertIPtoELREVIA();
                    }
					_noteLabel.Text = Strings.Info_AddDevice_IP_UDP;
					break;
				case DeviceTrackingMode.TcpIp:
					if (!IsValidIPAddress())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					_noteLabel.Text = Strings.Info_AddDevice_IP_TCP;
					break;
			}
			// Runs after the error text is settled, so the OK button follows the final verdict.
			UpdateControlStates();
		}
		/// <summary>
		/// Text of address box changed
		/// </summary>
		private void _tbAddress_TextChanged(object sender, System.EventArgs e)
		{
			// Same checks as the mode handler, keyed by the combo index rather than _mode; the
			// Automatic case leaves the note text as it is.
			switch (this._boxAssignment.SelectedIndex)
			{
				case (int)DeviceTrackingMode.Automatic:
					if (IsValidSystemAddress())
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					else if (IsValidIPAddress())
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					else if (!IsValidName())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidDeviceName);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					break;
				case (int)DeviceTrackingMode.ClassicMode:
					if (!IsValidSystemAddress())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					_noteLabel.Text = Strings.Info_AddDevice_NodeAddress;
					break;
				case (int)DeviceTrackingMode.UdpIp:
					if (!IsValidIPAddress())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
                        ConvertIPtoELREVIA();
					}
					_noteLabel.Text = Strings.Info_AddDevice_IP_UDP;
					break;
				case (int)DeviceTrackingMode.TcpIp:
					if (!IsValidIPAddress())
					{
						this._errorProvider.SetError(this._tbAddress, Strings.InvalidAddressSpecification);
					}
					else
					{
						this._errorProvider.SetError(this._tbAddress, string.Empty);
					}
					_noteLabel.Text = Strings.Info_AddDevice_IP_TCP;
					break;
			}
			UpdateControlStates();
		}
		/// <summary>
		///  Updates the enabled state of any buttons on the dialog.
		/// </summary>
        private void UpdateControlStates()
		{
			// GetError returns an empty string when no error is set. A valid IP with no error
			// enables OK, while empty text keeps it disabled even without an error.
			if(this._errorProvider.GetError(this._tbAddress) == string.Empty && this._tbAddress.Text.Length > 0)
			{
				this._okButton.Enabled = true;
			}
			else
			{
				this._okButton.Enabled = false;
			}
		}
		#endregion

		/// <summary>
		/// local method for converting IP to ElreVia-Adress
		/// </summary>
		/// <param name="ulIP"></param>
		/// <param name="ulMask"></param>
		/// <returns>string ElreVia-Address</returns>
		private string CalculateElreViaAddress(uint ulIP, uint ulMask)
		{
			uint ulHostId = 0;
			uint ulInverseMask = 0;
			uint ulBitLength = 2;
			string cblString = string.Empty;
			string cbsString = "000000000000";

			//Determine inverse Mask
			ulInverseMask = ~ulMask;
			ulHostId = ulIP & ulInverseMask;

			//n Determine bits for Hostid
			for (;ulInverseMask > 0; ulInverseMask >>= 1)
				ulBitLength++;

			//add Tcp-Port even UDP TargetSearch
			ulHostId += (uint)(_usPort % 1740 << (int)ulBitLength - 2);
         
			// The bit length (host bits + 2) becomes a count of 16-bit groups: 10 gives 1, 18
			// gives 2 and 34 gives 3. A value that is already a multiple of 16, such as 16 or 32,
			// is left unchanged and falls to the default case.
			if (ulBitLength % 16 != 0)
			{
				ulBitLength = (16 + ulBitLength - (ulBitLength % 16)) / 16;
			}

			//Hostid + Tcp-Port to System-Address
			cblString = Convert.ToString((long)ulHostId, 16);
			// Hex output contains no 'h', so IndexOf returns -1 and the whole string is kept; it
			// is then left-padded with zeros to 12 digits.
			cblString = cblString.Substring(cblString.IndexOf("h") + 1);
			cbsString = cbsString.Substring(0, 12 - cblString.Length) + cblString;

			// One group keeps the last four digits, two give XXXX.XXXX, and three give
			// XXXX.XXXX.XXXX, which is the dotted form IsValidSystemAddress accepts.
			switch (ulBitLength)
			{
				case 3: cbsString = cbsString.Insert(8, ".");
					cbsString = cbsString.Insert(4, ".");
					break;
				case 2: cbsString = cbsString.Insert(8, ".");
					cbsString = cbsString.Substring(4);
					break;
				default: cbsString = cbsString.Substring(8);
					break;
			}
			return cbsString.ToUpperInvariant();

		}
       
		/// <summary>
		/// local method for converting unsigned integer 
		/// </summary>
		/// <param name="byIP">Array of byte values</param>
		/// <returns></returns>
		internal static uint ConvertIPtoUINT( byte[] byIP)
		{
			uint lResult = 0;

			for (int n = 0; n < 4; n++)
			{
				lResult += ((uint)byIP[3 - n] << (n * 8));
			}
			return lResult;
		}

		/// <summary>
		/// method for converting IP-Address to ElreVia System-Address
		/// </summary>
		/// <returns></returns>
		private bool ConvertIPtoELREVIA()
		{
			// Scans up, non-loopback local addresses and uses the first one whose subnet contains
			// the target, passing that adapter's mask to CalculateElreViaAddress; the first match
			// ends the search.
			uint ulIpAddr = 0;
			uint ulThisIpAddr = 0;
			uint ulThisMask = 0;
			byte[] byIPadr = new byte[4];
            
			// Cleared first so that only this conversion's outcome is shown.
			_errorProvider.SetError(_tbAddress, string.Empty);
           
			try
			{
				byIPadr = _ipAddress.GetAddressBytes();

				ulIpAddr = ConvertIPtoUINT(byIPadr);
  
					NetworkInterface[] aNetInterfaces = NetworkInterface.GetAllNetworkInterfaces();

					foreach (NetworkInterface adaptor in aNetInterfaces)
					{
						if (adaptor.NetworkInterfaceType != NetworkInterfaceType.Loopback && adaptor.OperationalStatus == OperationalStatus.Up)
						{
							UnicastIPAddressInformationCollection uni = adaptor.GetIPProperties().UnicastAddresses;

							foreach (UnicastIPAddressInformation unip in uni)
							{
								ulThisIpAddr = ConvertIPtoUINT(unip.Address.GetAddressBytes());
								ulThisMask = ConvertIPtoUINT(unip.IPv4Mask.GetAddressBytes());

                                //Check for IP-ADDRESS-IDENTIFIER (30.11.2007)
                                if (ulThisMask != 0)
                                {
                                    // Targeting one of this machine's own addresses is refused on
                                    // port 1740 but allowed on another port, which the calculation
                                    // folds into the address.
                                    if (ulIpAddr == ulThisIpAddr) // IP-Address of service = local IP
									{
										if (_usPort == 1740)// illegal for localhost
										{
											_errorProvider.SetError(_tbAddress, Strings.PortIllegal);
											return false;
										}
										else
										{
											_stSystemAddress = CalculateElreViaAddress(ulIpAddr, ulThisMask);
											return true;
										}
									}

									else if ((ulIpAddr & ulThisMask) == (ulThisIpAddr & ulThisMask)) // IpObject in SubNet 
									{  // conversion to SA after subnet check
										_stSystemAddress = CalculateElreViaAddress(ulIpAddr, ulThisMask);
										return true;
									}

                                }
							}
						}
					}
				// No local adapter shares a subnet with the target.
				_errorProvider.SetError(_tbAddress, Strings.NoRouteToHost);
				return false;
			}
			catch
			{
				// Any exception, for instance when no IP address has been parsed, ends the search
				// and is shown as an invalid address.
				_errorProvider.SetError(_tbAddress, Strings.InvalidAddressSpecification);
				return false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The OK button carries DialogResult.OK and is the AcceptButton, so its Click handler runs
		/// and the dialog then closes with OK. Cancel and Escape close the dialog without running
		/// that conversion.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddDeviceForm));
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._noteLabel = new System.Windows.Forms.Label();
			this._tbAddress = new System.Windows.Forms.TextBox();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this._boxAssignment = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _noteLabel
			// 
			this._noteLabel.BackColor = System.Drawing.SystemColors.Info;
			this._noteLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this._noteLabel, "_noteLabel");
			this._noteLabel.ForeColor = System.Drawing.Color.Blue;
			this._noteLabel.Name = "_noteLabel";
			// 
			// _tbAddress
			// 
			resources.ApplyResources(this._tbAddress, "_tbAddress");
			this._tbAddress.Name = "_tbAddress";
			this._tbAddress.TextChanged += new System.EventHandler(this._tbAddress_TextChanged);
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this._tbAddress);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this._boxAssignment);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _boxAssignment
			// 
			this._boxAssignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._boxAssignment.FormattingEnabled = true;
			resources.ApplyResources(this._boxAssignment, "_boxAssignment");
			this._boxAssignment.Name = "_boxAssignment";
			this._boxAssignment.SelectedIndexChanged += new System.EventHandler(this._boxAssignment_SelectedIndexChanged);
			// 
			// AddDeviceForm
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this._noteLabel);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddDeviceForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
    }
}
