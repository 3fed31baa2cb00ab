/*
 * Describes a TCP gateway interface with settings for name, IP address, listen port and inactivity
 * timeout. UpdateSetting turns edited text into typed values (address bytes, an int port, a
 * timeout string that must parse as a number), and the setters raise change notifications. The
 * indexer validates by property name for data binding and keeps its messages in _lastError. The
 * default settings are built once on first access, and AddGatewayOnlineConfigSetting attaches
 * online values from a gateway to them by matching setting keys.
 */
#region using

using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections.Generic;
using System.Net;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [TypeGuid("{A21BC4A1-B9C4-4AE2-B63C-F7784C548E64}")]
    public class TcpDrv : AbstractDriver, System.ComponentModel.IDataErrorInfo, IGatewayConfigInterface
    {
        private List<GatewayDefaultConfigSetting> _InterfaceSettings;
        private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = new List<GatewayOnlineConfigSetting>();
        /// <summary>
        /// Each instance draws its own Guid, exposed through AssociatedDriverGuid.
        /// </summary>
        readonly Guid _guidAssociatedDriver = Guid.NewGuid();
        public GatewayConfigInterfaceType InterfaceType
        {
            get { return GatewayConfigInterfaceType.TCP; }
        }

        public string HumanReadableName
        {
            get { return Strings.InterfaceName_TCP_IP; }
        }

        public Guid AssociatedDriverGuid
        {
            get { return _guidAssociatedDriver; }
        }

        /// <summary>
        /// Picks the property by setting key: Name, the lower-case ipaddress, ListenPort or
        /// InactivityTimeout. Text that fails to parse leaves the current value unchanged.
        /// </summary>
        public void UpdateSetting(ConfigNodeData data)
        {
            if (data != null)
            {
                switch (data.ConfigString)
                {
                    case "Name":
                        Name = data.Setting;
                        break;

                    case "ipaddress":
                        IPAddress ip_address = null;
                        if (IPAddress.TryParse(data.Setting, out ip_address))
                        {
                            IpAddress = ip_address.GetAddressBytes();
                        }
                        break;
                    case "ListenPort":
                        int ListenPort = 0;
                        // There is no range check here: a value such as 80 is stored, and only the
                        // indexer reports it as outside 1000 to 65535.
                        if (Int32.TryParse(data.Setting, out ListenPort))
                        {
                            this.ListenPort = ListenPort;
                        }
                        break;

                    case "InactivityTimeout":
                        // A null setting clears the timeout. Otherwise the text is stored
                        // unchanged only if it parses as Int32, and the parsed number is
                        // discarded: "120" is stored as "120", while "2 min" is ignored. The 30
                        // and 600 of the setting list are not compared here.
                        int InactivityTimeout = 0;

                        if (data.Setting == null)
                        {
                            this.InactivityTimeout = null;
                        }
                        else if (Int32.TryParse(data.Setting, out InactivityTimeout))
                        {
                            this.InactivityTimeout = data.Setting;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only for TCP, appends one online entry for each matching default setting; a key not in
        /// the default list adds nothing, and repeats are kept.
        /// </summary>
        public void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string ConfigString, string Value)
        {
            if (AssociatedInterface == GatewayConfigInterfaceType.TCP)
            {
                foreach (GatewayDefaultConfigSetting DefaultEntry in this.InterfaceSettingsAvailable)
                {
                    if (DefaultEntry.ConfigString == ConfigString)
                    {
                        GatewayOnlineConfigSetting NewOnlineEntry = new GatewayOnlineConfigSetting(DefaultEntry, AssociatedInterface, ConfigString, Value);
                        _InterfaceSettingsOnline.Add(NewOnlineEntry);
                    }
                }
            }
        }

        public List<GatewayOnlineConfigSetting> InterfaceSettingsOnline
        {
            get
            {
                return _InterfaceSettingsOnline;
            }
        }

        /// <summary>
        /// Builds the four TCP settings once, in the order Name, ipaddress, ListenPort,
        /// InactivityTimeout, and returns the cached list on later reads.
        /// </summary>
        public List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable
        {
            get
            {
                if (_InterfaceSettings == null)
                {
                    this._InterfaceSettings = new List<GatewayDefaultConfigSetting>();

                    List<string> paramSetName = new List<string>();
                    paramSetName.Add("BlkDrvTcp");
                    GatewayDefaultConfigSetting Name =
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.TCP,
                        GatewayConfigNodeEditorType.EditorPlainText,
                        Res.ParamName,
                        "Name",
                        Strings.Docu_Name,
                        paramSetName,
                        true,
                        false);
                    this._InterfaceSettings.Add(Name);

                    List<string> ipParam = new List<string>();
                    ipParam.Add("127.0.0.1");
                    GatewayDefaultConfigSetting ipaddress = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.TCP,
                        GatewayConfigNodeEditorType.EditorIpAddress,
                        Res.ParamIPAddress,
                        "ipaddress",
                        Strings.Docu_IpAddress,
                        ipParam,
                        true,
                        true);
                    this._InterfaceSettings.Add(ipaddress);

                    // 1000 and 65535 match the bounds the indexer enforces for ListenPort, and
                    // 11743 equals the _listenPort field default.
                    List<string> ListenPortParam = new List<string>();
                    ListenPortParam.Add("1000");
                    ListenPortParam.Add("65535");
                    ListenPortParam.Add("11743");
                    GatewayDefaultConfigSetting ListenPort = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.TCP,
                        GatewayConfigNodeEditorType.EditorNumericalUpDown,
                        Res.ParamPort,
                        "ListenPort",
                        Strings.Docu_TcpListenPort,
                        ListenPortParam,
                        true,
                        false);
                    this._InterfaceSettings.Add(ListenPort);

                    // The values 30, 600 and 60 go to the numeric editor; the InactivityTimeout
                    // property starts null.
                    List<string> tichTimeParam = new List<string>();
                    tichTimeParam.Add("30");
                    tichTimeParam.Add("600");
                    tichTimeParam.Add("60");
                    GatewayDefaultConfigSetting InactivityTimeout = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.TCP,
                        GatewayConfigNodeEditorType.EditorNumericalUpDown,
                        Res.ParamInactivityTimeout,
                        "InactivityTimeout",
                        Strings.Docu_TcpInactivityTimeout,
                        tichTimeParam,
                        true,
                        true);
                    this._InterfaceSettings.Add(InactivityTimeout);

                }

                return this._InterfaceSettings;
            }
        }

        /// <summary>
        /// Held as text. When set through UpdateSetting it is either null or a string that passed
        /// Int32.TryParse.
        /// </summary>
        private string _InactivityTimeout;
        public string InactivityTimeout
        {
            get { return _InactivityTimeout; }
            set { _InactivityTimeout = value; NotifyPropertyChanged("InactivityTimeout"); }
        }

        /// <summary>
        /// Raw address bytes as returned by IPAddress.GetAddressBytes; null until an address is
        /// applied.
        /// </summary>
        private byte[] _ipAddress;
        public byte[] IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; NotifyPropertyChanged("IpAddress"); }
        }

        private int _listenPort = 11743;
        public int ListenPort
        {
            get { return _listenPort; }
            set { _listenPort = value; NotifyPropertyChanged("ListenPort"); }
        }

        private string _lastError = String.Empty;
        public string Error
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Validates by property name, not by setting key. Name goes to DriverManager when one
        /// exists, IpAddress goes to Validator.CheckIp, and ListenPort is checked inclusively
        /// against 1000 to 65535: 999 and 65536 return Res.ErrorInvalidValue, while 1000 and 65535
        /// return an empty string. InactivityTimeout and unknown names return empty.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        if (DriverManager != null)
                        {
                            DriverManager.CheckDriverName(this, out _lastError);
                        }
                        else
                        {
                            _lastError = String.Empty;
                        }
                        break;
                    case "IpAddress":
                        // The message written by Validator.CheckIp is what gets returned; its
                        // boolean result is not used.
                        Validator.CheckIp(IpAddress, out _lastError);
                        break;
                    case "ListenPort":
                        if (this.ListenPort < 1000 || this.ListenPort > 65535)
                        {
                            _lastError = Res.ErrorInvalidValue;
                        }
                        else
                        {
                            _lastError = String.Empty;
                        }
                        break;
                    default:
                        _lastError = String.Empty;
                        break;
                } 
                 return _lastError;
            }
        }
    }
}
