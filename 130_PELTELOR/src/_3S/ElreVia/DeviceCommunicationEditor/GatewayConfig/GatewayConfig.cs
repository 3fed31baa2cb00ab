using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Online.GwClient;
using System.Net;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    #region GatewayInterfaceSetting
    /// <summary>
    /// online values, will take default
    /// </summary>
    public class GatewayOnlineConfigSetting
    {
        #region private members
        /// <summary>
        /// Everything except Value is fixed at construction.
        /// </summary>
        private string _stConfigString = string.Empty;
        private string _stValue = string.Empty;
        private GatewayDefaultConfigSetting _default;
        private GatewayConfigInterfaceType _interface;
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="AssociatedDefaultSetting">associatedDefaultSetting</param>
        /// <param name="AssociatedInterface">associated interface</param>
        /// <param name="stConfigString">the default value</param>
        internal GatewayOnlineConfigSetting(GatewayDefaultConfigSetting AssociatedDefaultSetting,
                                            GatewayConfigInterfaceType AssociatedInterface,
                                            string stConfigString, string stValue)
        {
            // Both the default description and the interface are held as given; the default is
            // held by reference.
            _default = AssociatedDefaultSetting;
            _interface = AssociatedInterface;

            _stConfigString = stConfigString;
            // Value starts as the given value and is the only part that can change later.
            _stValue = stValue;
        }
        #endregion

        #region public properties
        /// <summary>
        /// getter
        /// </summary>
        public GatewayDefaultConfigSetting AssociatedDefaultSetting
        {
            get { return _default; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public GatewayConfigInterfaceType AssociatedInterface
        {
            get { return _interface; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public string ConfigString
        {
            get { return _stConfigString; }
        }

        /// <summary>
        /// setter getter
        /// </summary>
        public string Value
        {
            get {
                    return _stValue; 
                }
            set { _stValue = value; }
        }
        #endregion
    }

    /// <summary>
    /// client node editor type for tvl.
    /// default config. for one interface. holds all gwinterfaceconfig options which might be inserted via DragAndDrop
    /// </summary>
    public class GatewayDefaultConfigSetting
    {
        #region private class members
        /// <summary>
        /// Every field except Value is set by the constructor, so the initialisers below only
        /// matter for Value.
        /// </summary>
        private bool _bAllowCustomUserValues;
        private bool _bIsAdvancedSetting;
        /// <summary>
        /// Held by reference, so changes to the caller's list show here. Its meaning depends on the
        /// editor: one bool entry for a checkbox, minimum/maximum/preset for a number field, or the
        /// choice list.
        /// </summary>
        private List<string> _defaultValues;
        private GatewayConfigInterfaceType _associatedInterface = GatewayConfigInterfaceType.UDP;
        private string _stHumanReadableName = string.Empty;
        private string _stConfigString = string.Empty;
        /// <summary>
        /// Not set by the constructor; starts as an empty string.
        /// </summary>
        private string _stValue = string.Empty;
        private string _stDocumentation = string.Empty;

        GatewayConfigNodeEditorType _editor = GatewayConfigNodeEditorType.EditorPlainText;        
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="interfaceType"></param>
        /// <param name="editor"></param>
        /// <param name="stHumanReadableName"></param>
        /// <param name="stConfigString"></param>
        /// <param name="stDocumentation"></param>
        /// <param name="defaultValues"></param>
        /// <param name="bAllowCustomUserValues"></param>
        /// <param name="bIsAdvancedSetting"></param>
        public GatewayDefaultConfigSetting(GatewayConfigInterfaceType interfaceType,
                                    GatewayConfigNodeEditorType editor,
                                    string stHumanReadableName, string stConfigString,
                                    string stDocumentation, List<string> defaultValues,
                                    bool bAllowCustomUserValues, bool bIsAdvancedSetting)
        {
            _associatedInterface = interfaceType;
            _editor = editor;
            _stHumanReadableName = stHumanReadableName;
            _stConfigString = stConfigString;
            _stDocumentation = stDocumentation;
            _defaultValues = defaultValues;
            _bAllowCustomUserValues = bAllowCustomUserValues;
            _bIsAdvancedSetting = bIsAdvancedSetting;
        }
        #endregion

        #region public property
        /// <summary>
        /// getter
        /// </summary>
        public GatewayConfigInterfaceType AssociatedInterface
        {
            get { return _associatedInterface; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public bool AllowCustomUserValues
        {
            get { return _bAllowCustomUserValues; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public bool IsAdvancedSetting
        {
            get { return _bIsAdvancedSetting; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public string HumanReadableName
        {
            get { return _stHumanReadableName; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public string ConfigString
        {
            get { return _stConfigString; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public string Documentation
        {
            get { return _stDocumentation; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public List<string> DefaultValues
        {
            get { return _defaultValues; }
        }

        /// <summary>
        /// setter getter
        /// </summary>
        public string Value          
        {
            get { return _stValue; }
            set { _stValue = value; }
        }

        /// <summary>
        /// getter
        /// </summary>
        public GatewayConfigNodeEditorType ConfigNodeEditor
        {
            get { return _editor; }
        }
        #endregion
    }
    #endregion

    #region helper
    /// <summary>
    /// Helper class
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Static state shared by every editor, so only one form and one controller are in effect
        /// at a time.
        /// </summary>
        private static GatewayConfigFormEx _gatewayConfigFormEx = null;
        private static GatewayController _gwController = null;

        public static readonly Guid GUID_EDITDELETE =
            new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

        // Column indexes
        public static readonly int COLUMN_INTERFACE = 0;
        /// <summary>
        /// Cell 0 of each row carries the ConfigNodeData; the checkbox editor is always placed over
        /// cell 1.
        /// </summary>
        public static readonly int COLUMN_SETTING = 1;

        /// <summary>
        /// guid for router
        /// </summary>
        public static readonly Guid ROUTER =
            new Guid("{D15E8D7B-CFC7-40D7-83DF-280F5D1A7A6B}");

        /// <summary>
        /// guid for com
        /// </summary>
        public static readonly Guid BLK_DRV_COM =
            new Guid("{C85C6465-1F7B-4A27-BC5E-5571019120CF}");

        /// <summary>
        /// guid for shm
        /// </summary>
        public static readonly Guid BLK_DRV_SHARED_MEM =
            new Guid("{911D4AC9-E70E-4E6D-8812-5D0C9426A0F8}");

        /// <summary>
        /// guid for udp
        /// </summary>
        public static readonly Guid BLK_DRV_UDP =
            new Guid("{A1BD4105-EAE5-4165-A811-2F1F857212EE}");

        /// <summary>
        /// guid for tcp
        /// </summary>
        public static readonly Guid BLK_DRV_TCP =
            new Guid("{A21BC4A1-B9C4-4AE2-B63C-F7784C548E64}");

        /// <summary>
        /// NONE, ROUTER_INSTANCE and any type not listed, such as USB or ROUTER, give an empty
        /// string.
        /// </summary>
        public static string GetComponentName(GatewayConfigInterfaceType type)
        {
            switch (type)
            {
                case GatewayConfigInterfaceType.NONE: return string.Empty;
                case GatewayConfigInterfaceType.SERIAL_PORT: return "CmpBlkDrvCom";
                case GatewayConfigInterfaceType.UDP: return "CmpBlkDrvUdp";
                case GatewayConfigInterfaceType.SHARED_MEMORY: return "CmpBlkDrvShm";
                case GatewayConfigInterfaceType.TCP: return "CmpBlkDrvTcp";
                case GatewayConfigInterfaceType.ROUTER_INSTANCE: 
                default: return string.Empty;
            }
        }

        /// <summary>
        /// getesetter for _gwController which handles the communication between device and gateway
        /// </summary>
        public static GatewayController GatewayController
        {
            get { return _gwController; }
            set { _gwController = value; }
        }

        /// <summary>
        /// getter setter for GatewayFormEx
        /// </summary>
        public static GatewayConfigFormEx GatewayConfigForm
        {
            get {
                    return _gatewayConfigFormEx;
                }
            set { _gatewayConfigFormEx = value; }
        }

        /// <summary>
        /// search the config settings for one interface by its name
        /// </summary>
        /// <param name="interfaceType">the interface type</param>
        /// <param name="stHumanReadableName">interface type name</param>
        /// <returns>one default config setting</returns>
        public static GatewayDefaultConfigSetting FindConfigBySettingName(
                                    GatewayConfigInterfaceType interfaceType, string stHumanReadableName)
        {
            // Returns null when no form is set, the interface is unknown, or no name matches
            // exactly. With duplicate names, the first in list order wins.
            if (_gatewayConfigFormEx != null)
            {
                IGatewayConfigInterface itf = null;
                if (_gatewayConfigFormEx.Interfaces.TryGetValue(interfaceType, out itf))
                {
                    foreach (GatewayDefaultConfigSetting setting in itf.InterfaceSettingsAvailable)
                    {
                        if (setting.HumanReadableName == stHumanReadableName)
                        {
                            return setting;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// find all gw interface configs by interface name
        /// </summary>
        /// <param name="stHumanReadableName">interface name</param>
        /// <returns>the associated interface</returns>
        internal static IGatewayConfigInterface FindInterfaceBySettingName(string stHumanReadableName)
        {
            // Requires GatewayConfigForm to be set. Returns the first interface whose display name
            // matches exactly, or null.
            foreach (IGatewayConfigInterface itf in _gatewayConfigFormEx.Interfaces.Values)
            {
                if (itf.HumanReadableName == stHumanReadableName)
                {
                    return itf;
                }
            }

            return null;
        }

        /// <summary>
        /// return xml document for one interface
        /// </summary>
        /// <param name="type">the interface type</param>
        /// <returns>documentation for interface</returns>
        internal static string GetInterfaceDocumentation(GatewayConfigInterfaceType type)
        {
            // Types without documentation, and types not listed, give an empty string.
            string stDocu = string.Empty;

            switch (type)
            {
                case GatewayConfigInterfaceType.SERIAL_PORT: stDocu = Strings.Docu_Itf_SerialPort; break;
                case GatewayConfigInterfaceType.UDP: stDocu = Strings.Docu_Itf_UDP; break;
                case GatewayConfigInterfaceType.SHARED_MEMORY: stDocu = Strings.Docu_Itf_SHM; break;
                case GatewayConfigInterfaceType.TCP: stDocu = Strings.Docu_Itf_TCP; break;
                case GatewayConfigInterfaceType.NONE: break;
                case GatewayConfigInterfaceType.USB: break;
                case GatewayConfigInterfaceType.ROUTER: break;
                case GatewayConfigInterfaceType.ROUTER_INSTANCE: break; 
            }

            return stDocu;
        }
    }
    #endregion    

    /// <summary>
    /// class to check if a given IoAddress is assigned to a local network adapter
    /// </summary>
    public class LocalIPCheck
    {
        /// <summary>
        /// Filled on first use and kept for the object's lifetime, so addresses added later are not
        /// seen.
        /// </summary>
        private IPAddress[] _localIPs;

        /// <summary>
        /// A literal address is checked without DNS. Any other text is resolved, and it counts as
        /// local if any resolved address is local or loopback. Resolution failures propagate as
        /// exceptions.
        /// </summary>
        public bool CheckLocalIP(string stIpAddress)
        {
            //try to parse to ip address
            IPAddress ipAddress;
            // Loopback counts as local even if the host list lacks it, e.g. 127.0.0.1.
            if (IPAddress.TryParse(stIpAddress, out ipAddress))
                return CheckLocalIP(ipAddress) || IPAddress.IsLoopback(ipAddress);

            //now it can get resolved... but take all return values...
            IPAddress[] localips = Dns.GetHostAddresses(stIpAddress);
            foreach (IPAddress next in localips)
                if (CheckLocalIP(next) || IPAddress.IsLoopback(next))
                    return true;

            return false;
        }

        public bool CheckLocalIP(IPAddress ipAddress)
        {
            //take only local ip in list
            if (_localIPs == null)
            {
                string hostName = Dns.GetHostName();
                _localIPs = Dns.GetHostAddresses(hostName);
            }

            // IPAddress.Equals compares family and bytes, so the IPv4 and IPv6 forms of one host
            // differ.
            return Array.Exists<IPAddress>(_localIPs, delegate(IPAddress nextLocalIP)
            {
                return nextLocalIP.Equals(ipAddress);
            });
        }
    }
}
