/*
 * Describes a UDP gateway interface whose settings are name, IP address, network mask, port index
 * and PPP remote address. Edited text arrives through UpdateSetting under setting keys and is
 * parsed into byte arrays or an int before the notifying setters store it; text that fails to
 * parse leaves the old value. The indexer validates name, IP address and port index by property
 * name and returns empty for the others, keeping messages in _lastError. The default setting list
 * is built once on first read and also serves as the lookup table for
 * AddGatewayOnlineConfigSetting.
 */
#region using

using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections.Generic;
using System.Net;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [TypeGuid("{A1BD4105-EAE5-4165-A811-2F1F857212EE}")]
    public class UdpDrv : AbstractDriver, System.ComponentModel.IDataErrorInfo, IGatewayConfigInterface
    {
        private List<GatewayDefaultConfigSetting> _InterfaceSettings;
        private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = new List<GatewayOnlineConfigSetting>();
        /// <summary>
        /// A per-instance Guid, fixed for the object's lifetime.
        /// </summary>
        readonly Guid _guidAssociatedDriver = Guid.NewGuid();
        
        public GatewayConfigInterfaceType InterfaceType
        {
            get { return GatewayConfigInterfaceType.UDP; }
        }

        public string HumanReadableName
        {
            get { return Strings.InterfaceName_UDP_IP; }
        }

        public Guid AssociatedDriverGuid
        {
            get { return _guidAssociatedDriver; }
        }

        /// <summary>
        /// Dispatches on the setting key, and keys and property names differ: networkmask feeds
        /// NetworkMask, portindex feeds PortIndex, and PPPRemoteAddress feeds PppRemoteAddress. A
        /// null data or an unknown key changes nothing.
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

                    case "networkmask":
                        IPAddress networkmask = null;
                        if (IPAddress.TryParse(data.Setting, out networkmask))
                        {
                            NetworkMask = networkmask.GetAddressBytes();
                        }
                        break;

                    case "portindex":
                        int portindex = 0;
                        // Any Int32 is stored; only the indexer limits PortIndex to 0 through 3.
                        if (Int32.TryParse(data.Setting, out portindex))
                        {
                            PortIndex = portindex;
                        }
                        break;

                    case "PPPRemoteAddress":
                        IPAddress ppp_ip_address = null;
                        // A null setting clears the PPP remote address; text that fails to parse
                        // keeps the previous bytes.
                        if (data.Setting == null)
                        {
                            PppRemoteAddress = null;
                        }
                        else if (IPAddress.TryParse(data.Setting, out ppp_ip_address))
                        {
                            PppRemoteAddress = ppp_ip_address.GetAddressBytes();
                        }
                       
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only for UDP, appends one online entry for each default setting whose ConfigString
        /// equals the key; other interface types are ignored, and duplicates accumulate.
        /// </summary>
        public void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string ConfigString, string Value)
        {
            if (AssociatedInterface == GatewayConfigInterfaceType.UDP)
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
        /// Five settings built once and cached: Name, ipaddress, networkmask, portindex and
        /// PPPRemoteAddress.
        /// </summary>
        public List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable
        {
            get
            {
                if (_InterfaceSettings == null)
                {
                    this._InterfaceSettings = new List<GatewayDefaultConfigSetting>();
                    
                    GatewayDefaultConfigSetting Name = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.UDP,
                        GatewayConfigNodeEditorType.EditorPlainText,
                        Res.ParamName,
                        "Name",
                        Strings.Docu_Name,
                        null,
                        true,
                        false);
                    this._InterfaceSettings.Add(Name);

                    List<string> ipParam = new List<string>();
                    ipParam.Add("127.0.0.1");
                    GatewayDefaultConfigSetting ipaddress = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.UDP, 
                        GatewayConfigNodeEditorType.EditorIpAddress, 
                        Res.ParamIPAddress,
                        "ipaddress",
                        Strings.Docu_IpAddress,
                        ipParam,
                        true,
                        false);
                    this._InterfaceSettings.Add(ipaddress);

                    List<string> kwParam = new List<string>();
                    kwParam.Add("255.255.255.0");
                    GatewayDefaultConfigSetting networkmask = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.UDP, 
                        GatewayConfigNodeEditorType.EditorIpAddress,
                        Res.ParamNetworkMask,
                        "networkmask",
                        Strings.Docu_NetworkMask,
                        kwParam,
                        true,
                        false);
                    this._InterfaceSettings.Add(networkmask);

                    // Two entries, 0 and 3, matching the inclusive range the indexer enforces for
                    // PortIndex; the field itself starts at 0.
                    List<string> pIndexParam = new List<string>();
                    pIndexParam.Add("0");
                    pIndexParam.Add("3");                    
                    GatewayDefaultConfigSetting portindex = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.UDP, 
                        GatewayConfigNodeEditorType.EditorNumericalUpDown,
                        Res.ParamPortIndex,
                        "portindex",
                        Strings.Docu_IpPortIndex,
                        pIndexParam,
                        true,
                        false);
                    this._InterfaceSettings.Add(portindex);

                    List<string> pppRemoteParam = new List<string>();
                    pppRemoteParam.Add("127.0.0.1");
                    GatewayDefaultConfigSetting pppaddress = new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.UDP,
                        GatewayConfigNodeEditorType.EditorIpAddress,
                        Res.ParamPppAddress,
                        "PPPRemoteAddress",
                        Strings.Docu_PppAddress,
                        pppRemoteParam,
                        true,
                        true);
                    this._InterfaceSettings.Add(pppaddress);
                }

                return this._InterfaceSettings;
            }
        }

        private byte[] _ipAddress;
        public byte[] IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; NotifyPropertyChanged("IpAddress"); }
        }

        private byte[] _networkMask;
        public byte[] NetworkMask
        {
            get { return _networkMask; }
            set { _networkMask = value; NotifyPropertyChanged("NetworkMask"); }
        }

        /// <summary>
        /// Starts at 0, the lowest value the indexer accepts.
        /// </summary>
        private int _portIndex;
        public int PortIndex
        {
            get { return _portIndex; }
            set { _portIndex = value; NotifyPropertyChanged("PortIndex"); }
        }

        /// <summary>
        /// Null means no PPP remote address; otherwise it holds the bytes from
        /// IPAddress.GetAddressBytes.
        /// </summary>
        private byte[] _pppRemoteAddress;
        public byte[] PppRemoteAddress
        {
            get { return _pppRemoteAddress; }
            set { _pppRemoteAddress = value; NotifyPropertyChanged("PppRemoteAddress"); }
        }

        /// <summary>
        /// Holds the message from the most recent indexer lookup, which Error returns unchanged.
        /// </summary>
        private string _lastError = String.Empty;
        public string Error
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Returns the message for one property: Name through DriverManager when one is set,
        /// IpAddress through Validator.CheckIp, and PortIndex by range. PortIndex 4 or -1 returns
        /// Res.ErrorInvalidValue, while 0 to 3 return empty. NetworkMask, PppRemoteAddress and
        /// unknown names return an empty string.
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
                            // Only the message written into _lastError matters; the returned flag
                            // is discarded.
                            DriverManager.CheckDriverName(this, out _lastError);
                        }
                        else
                        {
                            _lastError = String.Empty;
                        }
                        break;
                    case "IpAddress":
                        Validator.CheckIp(IpAddress, out _lastError);
                        break;
                    case "PortIndex":
                        if (this.PortIndex < 0 || this.PortIndex > 3)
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
