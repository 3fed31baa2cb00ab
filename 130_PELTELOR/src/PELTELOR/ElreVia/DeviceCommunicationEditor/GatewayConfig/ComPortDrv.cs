/*
 * Describes a serial-port gateway interface. It publishes the editable settings with their editor
 * kinds and value lists, takes edited text back through UpdateSetting, and validates values for
 * data-bound editors through IDataErrorInfo. UpdateSetting matches on the same setting keys that
 * InterfaceSettingsAvailable defines, and pushes parsed values into properties whose setters raise
 * NotifyPropertyChanged. The indexer and CheckError share the private check helpers, which report
 * through the common _lastError field, so the last check run decides what Error returns.
 * AddGatewayOnlineConfigSetting records values read from a gateway against the default list, which
 * is built on first read.
 */
#region using

using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [TypeGuid("{C85C6465-1F7B-4A27-BC5E-5571019120CF}")]
    public class ComPortDrv : AbstractDriver, System.ComponentModel.IDataErrorInfo, IGatewayConfigInterface
    {
        /// <summary>
        /// Starts at -1 and is read and written only through InstanceNr, which, unlike the setting
        /// properties, raises no change notification.
        /// </summary>
        private int _nInstanceNr = -1;

        /// <summary>
        /// Stays null until the first read of InterfaceSettingsAvailable builds it; after that,
        /// every read returns this same list instance.
        /// </summary>
        private List<GatewayDefaultConfigSetting> _InterfaceSettings;
        /// <summary>
        /// Starts empty and only grows: AddGatewayOnlineConfigSetting appends, and nothing in this
        /// class removes entries.
        /// </summary>
        private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = new List<GatewayOnlineConfigSetting>();
        /// <summary>
        /// Each instance draws its own Guid, which AssociatedDriverGuid exposes unchanged for the
        /// object's lifetime.
        /// </summary>
        readonly Guid _guidAssociatedDriver = Guid.NewGuid();

        public GatewayConfigInterfaceType InterfaceType
        {
            get { return GatewayConfigInterfaceType.SERIAL_PORT; }
        }

        public string HumanReadableName
        {
            get { return Strings.InterfaceName_COM; }
        }

        public Guid AssociatedDriverGuid
        {
            get { return _guidAssociatedDriver; }
        }

        /// <summary>
        /// Applies one edited value, chosen by data.ConfigString, to the matching property; a null
        /// data, an unknown key or text that fails to parse changes nothing. For example, Port "5"
        /// sets ComPort to 5, while Port "COM5" fails Int32.TryParse and keeps the old port.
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
                    case "Port":
                        int port = -1;
                        if (Int32.TryParse(data.Setting, out port))
                        {
                            ComPort = port;
                        }
                        break;
                    case "Baudrate":
                        int baudrate = -1;
                        if (Int32.TryParse(data.Setting, out baudrate))
                        {
                            // Any parsed rate is stored, whether or not it is in the drop-down
                            // list; CheckBaudRate later rejects values of 1200 or less.
                            Baudrate = baudrate;
                        }
                        break;
                    case "EnableAutoAddressing":
                        bool enableAutoAddressing = false;
                        // A null setting means no choice was made and becomes Indeterminate. Text
                        // that matches neither option and that Boolean.TryParse rejects leaves the
                        // previous state untouched.
                        if (data.Setting == null)
                        {
                            EnableAutoAddressing = CheckState.Indeterminate;
                        }
                        else if (data.Setting == Strings.TRUE)
                        {
                            EnableAutoAddressing = CheckState.Checked;
                        }
                        else if (data.Setting == Strings.FALSE)
                        {
                            EnableAutoAddressing = CheckState.Unchecked;
                        }
                        else if (Boolean.TryParse(data.Setting, out enableAutoAddressing))
                        {
                            // Reached when the text differs from Strings.TRUE and Strings.FALSE
                            // but Boolean.TryParse accepts it; that parse ignores case and
                            // surrounding spaces, so " false " yields Unchecked.
                            EnableAutoAddressing = enableAutoAddressing ? CheckState.Checked : CheckState.Unchecked;
                        }
                        break;
                    case "LocalAddress":
                        LocalAddress = data.Setting;
                        break;
                }
            }
        }

        /// <summary>
        /// Records a value read from a gateway: for each default setting whose ConfigString equals
        /// the given key, one online entry is appended. Calls for another interface type or with an
        /// unknown key add nothing, and repeating a call appends a second entry for the same key.
        /// </summary>
        public void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string ConfigString, string Value)
        {
            if (AssociatedInterface == GatewayConfigInterfaceType.SERIAL_PORT)
            {
                // Reading InterfaceSettingsAvailable here builds the default list if it does not
                // exist yet.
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
        /// Builds the five serial settings on first read, in the order Name, Port, Baudrate,
        /// EnableAutoAddressing, LocalAddress, and caches them. The ConfigString of each entry is
        /// the key that UpdateSetting and AddGatewayOnlineConfigSetting match on.
        /// </summary>
        public List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable
        {
            get
            {
                if (_InterfaceSettings == null)
                {
                    this._InterfaceSettings = new List<GatewayDefaultConfigSetting>();

                    GatewayDefaultConfigSetting Name = 
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SERIAL_PORT,
                        GatewayConfigNodeEditorType.EditorPlainText,
                        Res.ParamName,
                        "Name",
                        Strings.Docu_Name,
                        null,
                        true,
                        false);
                    this._InterfaceSettings.Add(Name);

                    // Three entries, 1, 99 and 4, go to the numeric editor; the ComPort field
                    // itself starts at 1.
                    List<string> rangePortParam = new List<string>();
                    rangePortParam.Add("1");
                    rangePortParam.Add("99");
                    rangePortParam.Add("4");
                    GatewayDefaultConfigSetting Port = 
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SERIAL_PORT,
                        GatewayConfigNodeEditorType.EditorNumericalUpDown,
                        Res.ParamPort,
                        "Port",
                        Strings.Docu_SerialPort,
                        rangePortParam,
                        true,
                        false);
                    this._InterfaceSettings.Add(Port);

                    // Seven fixed rates from 2400 to 115200. The field default 57600 is one of
                    // them, and all of them pass CheckBaudRate.
                    List<string> possibleBaudrates = new List<string>();
                    possibleBaudrates.Add("2400");
                    possibleBaudrates.Add("4800");
                    possibleBaudrates.Add("9600");
                    possibleBaudrates.Add("19200");
                    possibleBaudrates.Add("38400");
                    possibleBaudrates.Add("57600");
                    possibleBaudrates.Add("115200");
                    GatewayDefaultConfigSetting Baudrate = 
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SERIAL_PORT,
                        GatewayConfigNodeEditorType.EditorDropDown,
                        Res.ParamBaudrate,
                        "Baudrate",
                        Strings.Docu_Baudrate,
                        possibleBaudrates,
                        true,
                        false);
                    this._InterfaceSettings.Add(Baudrate);

                    // The option texts are the same Strings.TRUE and Strings.FALSE that
                    // UpdateSetting compares against first.
                    List<string> autoAddressingOptions = new List<string>();
                    autoAddressingOptions.Add(Strings.TRUE);
                    autoAddressingOptions.Add(Strings.FALSE);
                    GatewayDefaultConfigSetting EnableAutoAddressing = 
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SERIAL_PORT,
                        GatewayConfigNodeEditorType.EditorEnum,
                        Res.ParamEnableAutoAddressing,
                        "EnableAutoAddressing",
                        Strings.Docu_AutoAddressing,
                        autoAddressingOptions,
                        false,
                        true);
                    this._InterfaceSettings.Add(EnableAutoAddressing);

                    // The drop-down offers 1 to 10, while CheckLocalAddress accepts empty text or
                    // any text that passes the uint check with bounds 0u and 100u.
                    List<string> possibleLocalAddresses = new List<string>();
                    possibleLocalAddresses.Add("1");
                    possibleLocalAddresses.Add("2");
                    possibleLocalAddresses.Add("3");
                    possibleLocalAddresses.Add("4");
                    possibleLocalAddresses.Add("5");
                    possibleLocalAddresses.Add("6");
                    possibleLocalAddresses.Add("7");
                    possibleLocalAddresses.Add("8");
                    possibleLocalAddresses.Add("9");
                    possibleLocalAddresses.Add("10");                    
                    GatewayDefaultConfigSetting LocalAddress = 
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SERIAL_PORT,
                        GatewayConfigNodeEditorType.EditorDropDown,
                        Res.ParamLocalAddress,
                        "LocalAddress",
                        Strings.Docu_LocalAddress,
                        possibleLocalAddresses,
                        true,
                        true);
                    this._InterfaceSettings.Add(LocalAddress);
                }

                return this._InterfaceSettings;
            }
        }

        public int InstanceNr
        {
            get { return _nInstanceNr; }
            set { _nInstanceNr = value; }
        }

        private int _nRouterInstanceNr = -1;
        /// <summary>
        /// Like InstanceNr, it starts at -1 and raises no change notification.
        /// </summary>
        public int RouterInstanceNr
        {
            get { return _nRouterInstanceNr; }
            set { _nRouterInstanceNr = value; }
        }

        /// <summary>
        /// The default port is 1. The setter raises its change under "Port", the same key used for
        /// this value in the settings list and in UpdateSetting.
        /// </summary>
        private int _nComPort = 1;
        public int ComPort
        {
            get { return _nComPort; }
            set { _nComPort = value; NotifyPropertyChanged("Port"); }
        }

        private int _nBaudrate = 57600;
        public int Baudrate
        {
            get { return _nBaudrate; }
            set { _nBaudrate = value; NotifyPropertyChanged("Baudrate"); }
        }

        private string _stPrefix;
        public string Prefix
        {
            get { return _stPrefix; }
            set { _stPrefix = value; NotifyPropertyChanged("Prefix"); }
        }

        private string _stLocalAddress;
        public string LocalAddress
        {
            get { return _stLocalAddress; }
            set { _stLocalAddress = value; NotifyPropertyChanged("LocalAddress"); }
        }

        private ComParity _parity;
        public ComParity Parity
        {
            get { return _parity; }
            set { _parity = value; NotifyPropertyChanged("Parity"); }
        }

        private int _nStopBits = 1;
        public int StopBit
        {
            get { return _nStopBits; }
            set { _nStopBits = value; NotifyPropertyChanged("Stopbit"); }
        }

        private CheckState _EnableAutoAddressing = CheckState.Indeterminate;
        public CheckState EnableAutoAddressing
        {
            get { return _EnableAutoAddressing; }
            set { _EnableAutoAddressing = value; NotifyPropertyChanged("EnableAutoAddressing"); }
        }

        /// <summary>
        /// Listeners see changes to this value under the name HalfDuplexAutoNegotiate.
        /// </summary>
        private int _nHalfDuplex;
        public int HalfDuplex
        {
            get { return _nHalfDuplex; }
            set { _nHalfDuplex = value; NotifyPropertyChanged("HalfDuplexAutoNegotiate"); }
        }

        private int _nEnableRtsToggle;
        public int EnableRtsToggleHandshake
        {
            get { return _nEnableRtsToggle; }
            set { _nEnableRtsToggle = value; NotifyPropertyChanged("EnableRtsToggleHandshake"); }
        }

        /// <summary>
        /// Shared by all check helpers and the indexer: a check that fails writes its message here,
        /// and Error returns whatever was written last.
        /// </summary>
        private string _lastError = String.Empty;
        public string Error
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Looks up the error for one property name. Each case calls a check whose true result
        /// counts as passing; on true the stored message is cleared and an empty string is
        /// returned, otherwise the failing check's message comes back. ComPort,
        /// EnableAutoAddressing and any unknown name pass without a check. For example, Baudrate
        /// 1200 makes CheckBaudRate store Res.ErrorInvalidValue and return false, so that message
        /// is returned.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                bool hasError = false;
                switch (columnName)
                {
                    case "Name":
                        hasError = CheckDriverName();
                        break;
                    case "ComPort":
                        hasError = true;
                        break;
                    case "Baudrate":
                        hasError = CheckBaudRate();
                        break;
                    case "EnableAutoAddressing":
                        hasError = true;
                        break;
                    case "LocalAddress":
                        hasError = CheckLocalAddress();
                        break;
                    default:
                        hasError = true;
                        break;
                }
                if (hasError)
                {
                    _lastError = String.Empty;
                }
                 return _lastError;
            }
        }

        /// <summary>
        /// Passes when there is no DriverManager; otherwise the result and the message both come
        /// from DriverManager.CheckDriverName, which writes straight into _lastError.
        /// </summary>
        bool CheckDriverName()
        {
            return DriverManager == null || DriverManager.CheckDriverName(this, out _lastError);
        }

        /// <summary>
        /// Null or empty text passes without touching _lastError; any other text goes through
        /// Validator.CheckNumber&lt;uint&gt; with bounds 0u and 100u, which sets the message.
        /// </summary>
        bool CheckLocalAddress()
        {
            return String.IsNullOrEmpty(this.LocalAddress) || Validator.CheckNumber<uint>(LocalAddress, out _lastError, 0u, 100u);
        }

        /// <summary>
        /// Rejects 1200 and below with Res.ErrorInvalidValue, while 2400 passes; only the lower
        /// bound is checked here.
        /// </summary>
        bool CheckBaudRate()
        {
            if(this.Baudrate <= 1200)
            {
                _lastError = Res.ErrorInvalidValue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the three checks in order and stops at the first that fails, returning true with
        /// that check's message. When all pass, the base check's result and message are used
        /// instead. For example, with no DriverManager, an empty LocalAddress and Baudrate 600, the
        /// name and address checks pass and the baud check fails, so message is
        /// Res.ErrorInvalidValue.
        /// </summary>
        public override bool CheckError(out string message)
        {
            bool hasError = CheckDriverName() && CheckLocalAddress() && CheckBaudRate();
            if (hasError)
            {
                return base.CheckError(out message);
            }
            message = _lastError;
            return true;
        }
    }
}
