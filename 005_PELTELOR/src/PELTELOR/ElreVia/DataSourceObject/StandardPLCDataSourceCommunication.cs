using System;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Type of a standardplc communication object
    /// </summary>
    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuid("{09D08F60-26C6-4dc5-A969-A2CB8ED8BD9F}")]
    public class StandardPLCDataSourceCommunication : GenericObject2, IDataSourceCommunication, IPlcDataSourceCommunication3, IDataSourceCommunicationWithCredentials2
    {
        /// <summary>
        /// Kept so older data can still be read; AfterDeserialize converts it into _addressSource.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("SearchForDevice")]
        [StorageVersion("3.3.0.0")]
        [Obsolete("Use _addressSource instead")]
        private bool _bSearchForDevice = false;

        [DefaultSerialization("TargetAddr")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private string _stAddress = String.Empty;

        [DefaultSerialization("CyclicTime")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private int _iCycleTime = 200;

        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("ServiceBufferSize")]
        [StorageVersion("3.3.0.0")]
        private int _serviceBufferSize = 20000;

        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("InitCommBufSize")]
        private int _initCommBufSize = 50000;

        [DefaultSerialization("TargetType")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private int _nTargetType = 0;

        [DefaultSerialization("NodeName")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private string _stNodeName = String.Empty;

        [DefaultSerialization("TargetId")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private string _stTargetId = String.Empty;

        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("TargetVersion")]
        [StorageVersion("3.3.0.0")]
        private string _stTargetVersion = String.Empty;

        [DefaultSerialization("SearchFlags")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private uint _uiNetworkScanFlags = 0;

        /// <summary>
        /// The enum is stored as Int64 but passes through int in both directions, so a loaded value
        /// outside the int range is truncated.
        /// </summary>
        [DefaultSerialization("NetworkLocationType")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private Int64 SerializeNetworkLocation
        {
            get
            {
                return (int)_nwLocationType;
            }
            set
            {
                _nwLocationType = (NetworkLocationType)((int)value);
            }
        }

        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("NetworkChildOf")]
        private string _stNetworkChildOf = string.Empty;

        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("LoginDevice")]
        [StorageVersion("3.3.0.0")]
        private bool _bLoginToDevice = false;

        [DefaultSerialization("UpdateInStopMode")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private bool _bUpdateWhileStopped = false;

        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("Credentials")]
        [StorageVersion("3.3.0.0")]
        private Credentials _credentials = new Credentials();

        /// <summary>
        /// Same int round trip as the network location; the field _loginType itself is not stored
        /// directly.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [DefaultSerialization("LoginType")]
        private Int64 SerializeLoginType
        {
            get
            {
                return (int)_loginType;
            }
            set
            {
                _loginType = (LoginType)((int)value);
            }
        }

        private NetworkLocationType _nwLocationType;
        private LoginType _loginType;
        /// <summary>
        /// Stored through SerializeAddressSourceType under "AddrType", which converts straight
        /// between Int64 and the enum.
        /// </summary>
        private PlcCommAddressDerivation _addressSource = PlcCommAddressDerivation.ConnectLastUsed;

        [DefaultSerialization("AddrTypeValid")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.4.1.0")]
        private bool _bNewAddressTypeValid = false;

        [DefaultSerialization("AddrType")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.4.1.0")]
        private Int64 SerializeAddressSourceType
        {
            get
            {
                return (Int64)_addressSource;
            }
            set
            {
                _addressSource = (PlcCommAddressDerivation)value;
            }
        }

        /// <summary>
        /// Unlike the other string fields this one has no initializer, so it stays null until set
        /// or loaded.
        /// </summary>
        [DefaultSerialization("TcpAddr")]
        [StorageDefaultValue(null)]
        [StorageVersion("3.5.4.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private string _tcpAddress;

        public override void BeforeSerialize()
        {
            base.BeforeSerialize();
            // Every saved object is marked as carrying a valid AddrType, so AfterDeserialize keeps
            // the stored address source on the next load.
            _bNewAddressTypeValid = true;
        }

#pragma warning disable 612
        /// <summary>
        /// Runs after the stored values are loaded, so it overwrites both field initializers and
        /// loaded values when converting older data.
        /// </summary>
        public override void AfterDeserialize()
        {
            // The old LoginDevice flag maps to LoginType.AskUser and is cleared, so later saves
            // carry only the login type.
            if (_bLoginToDevice)
            {
                _loginType = LoginType.AskUser;
                _bLoginToDevice = false;
            }

            if (_bNewAddressTypeValid == false)
            {
                if (_bSearchForDevice)
                {
                    _addressSource = PlcCommAddressDerivation.Scan;
                }
                else
                {
                    _addressSource = PlcCommAddressDerivation.UseStaticAddreess;
                }
            }
        }
#pragma warning restore 612

        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="stTargetAddr">Target address or null.</param>
        public StandardPLCDataSourceCommunication(String stTargetAddr)
        {
            // stTargetAddr may be null, unlike the empty-string default the parameterless
            // constructor keeps.
            _stAddress = stTargetAddr;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public StandardPLCDataSourceCommunication()
        {
        }
       
        #endregion // Constructor

        #region IDataSourceCommunication Members

        /// <summary>
        /// Gets or sets the target address of the plc.
        /// </summary>
        /// <value>The target address.</value>
        public String TargetAddress
        {
            get { return _stAddress; }
            set { _stAddress = value; }
        }

        /// <summary>
        /// Nodename from NetworkScan.
        /// </summary>
        /// <value>The nodename.</value>
        public string NetworkScanNodeName
        {
            get { return _stNodeName; }
            set { _stNodeName = value; }
        }

        /// <summary>
        /// Type of target from Network-scan
        /// </summary>
        /// <value>The type of the target.</value>
        public int NetworkScanTargetType
        {
            get { return _nTargetType; }
            set { _nTargetType = value; }
        }

        /// <summary>
        /// TargetID from Network-scan
        /// </summary>
        /// <value>The target ID.</value>
        public string NetworkScanTargetId
        {
            get { return _stTargetId; }
            set { _stTargetId = value; }
        }

        /// <summary>
        /// Target ID from NetworkScan as a number.
        /// </summary>
        public UInt32 TargetIdAsNumber
        {
            get
            {
                try
                {
                    // Example: "FF00 010A" gives the bytes FF, 00, 01 and 0A and the value
                    // 0xFF00010A. Any other length, a space elsewhere, non-hex digits or a null id
                    // give 0.
                    if ((_stTargetId.Length == 9) && (_stTargetId.IndexOf(' ') == 4))
                    {
                        // TargetId is in the format 'FF00 010A' and describes a 32-Bit value
                        Byte b1 = Byte.Parse(_stTargetId.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        Byte b2 = Byte.Parse(_stTargetId.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        Byte b3 = Byte.Parse(_stTargetId.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
                        Byte b4 = Byte.Parse(_stTargetId.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
                        return (UInt32)((UInt32)(b1 << 24) | (UInt32)(b2 << 16) | (UInt32)(b3 << 8) | (UInt32)b4);
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Version of target from Network-scan
        /// </summary>
        /// <value>The target version.</value>
        public string NetworkScanTargetVersion
        {
            get { return _stTargetVersion; }
            set { _stTargetVersion = value; }
        }

        /// <summary>
        /// Version of target as formatted number from Network-scan.
        /// </summary>
        public UInt32 TargetVersionAsNumber
        {
            get
            {
                try
                {
                    string[] aslTargetVersionNumberParts = _stTargetVersion.Split(new char[] { '.' });
                    Byte b1 = Byte.Parse(aslTargetVersionNumberParts[0]);
                    Byte b2 = Byte.Parse(aslTargetVersionNumberParts[1]);
                    Byte b3 = Byte.Parse(aslTargetVersionNumberParts[2]);
                    Byte b4 = Byte.Parse(aslTargetVersionNumberParts[3]);
                    return (UInt32)((UInt32)(b1 << 24) | (UInt32)(b2 << 16) | (UInt32)(b3 << 8) | (UInt32)b4);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Flags to describe the search-options for NetworkScan
        /// </summary>
        public PlcCommNetworkScanSearchTypeFlags NetworkScanFlags
        {
            get
            {
                return (PlcCommNetworkScanSearchTypeFlags)_uiNetworkScanFlags;
            }
            set
            {
                // Setting the flags also derives the network location type, which has no setter of
                // its own. Location search with AllowSearchFromPlc gives
                // DirectChildOfPlcOrAddress, and location search alone gives DirectChildOfAddress.
                // Without location search the type is DirectChildOfPlc.
                _uiNetworkScanFlags = (UInt32)value;
                if (((value & PlcCommNetworkScanSearchTypeFlags.EnableLocationSearch) != 0))
                {
                    // Search by location enabled
                    if ((value & PlcCommNetworkScanSearchTypeFlags.AllowSearchFromPlc) == PlcCommNetworkScanSearchTypeFlags.AllowSearchFromPlc)
                    {
                        _nwLocationType = NetworkLocationType.DirectChildOfPlcOrAddress;
                    }
                    else
                    {
                        _nwLocationType = NetworkLocationType.DirectChildOfAddress;
                    }
                }
                else
                {
                    _nwLocationType = NetworkLocationType.DirectChildOfPlc;
                }
            }
        }

        /// <summary>
        /// Gets the cyclic time value. 
        /// This should be the same value for a common interface to PLC to prevent overload
        /// of the interface to the target. Default value is 200 ms.
        /// </summary>
        /// <value>The cyclic time value.</value>
        public int CycleTime
        {
            get { return _iCycleTime; }
            set { _iCycleTime = value; }
        }

        /// <summary>
        /// Gets the TargetService buffer size. 
        /// This number describes the maximum number of variables which could be exchanged in one cycleTime.
        /// This value is taken as base for the buffer size calculation to be exchanged at the source side.
        /// </summary>
        /// <value>Default: 20000</value>
        public int ServiceBufferSize
        {
            get { return _serviceBufferSize; }
            set { _serviceBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the initial size of the communication buffer to be allocated at every target.
        /// This may be changed automatically by gateway or taken directly from the configuration settings.
        /// </summary>
        /// <value>The default: 50000.</value>
        public int InitialCommBufferSize
        {
            get { return _initCommBufSize; }
            set { _initCommBufSize = value; }
        }

        public NetworkLocationType NetworkLocation
        {
            get
            {
                return _nwLocationType;
            }
        }

        /// <summary>
        /// Represents the node name of the configured network device.
        /// </summary>
        public string NetworkScanChildOf
        {
            get { return _stNetworkChildOf; }
            set { _stNetworkChildOf = value; }
        }

        /// <summary>
        /// Indicates whether network location search gets enabled.
        /// </summary>
        /// <value>Returns true if network location search gets enabled, false otherwise.</value>
        public bool SearchByNetworkLocation
        {
            // True when either flag is set, so AllowSearchFromPlc alone counts here, while the
            // NetworkScanFlags setter still maps that case to DirectChildOfPlc.
            get { return (this.NetworkScanFlags & (PlcCommNetworkScanSearchTypeFlags.EnableLocationSearch |
                PlcCommNetworkScanSearchTypeFlags.AllowSearchFromPlc)) != 0; }
        }

        /// <summary>
        /// True if User ask for updating when PLC in Stop mode and download not required
        /// </summary>
        /// <value><c>true</c> if [update while in stop]; otherwise, <c>false</c>.</value>
        public bool UpdateWhileInStop
        {
            get { return _bUpdateWhileStopped; }
            set { _bUpdateWhileStopped = value; }
        }

        /// <summary>
        /// Gets the possible search types for NetworkScan.
        /// </summary>
        public string[] PossibleSearchTypes
        {
            get
            {
                return new string[] { Strings.FirstFoundDevice, Strings.ExactlyFoundDevice };
            }
        }

        /// <summary>
        /// Gets the possible login types.
        /// </summary>
        public string[] PossibleLoginTypes
        {
            get {
                return new string[] { Strings.LoginUsingCredentials_Text, Strings.LoginUsingRuntimeCredentials_Text };
            }
        }

        /// <summary>
        /// Gets the username and password for login.
        /// </summary>
        public Credentials Credentials
        {
            get { return _credentials; }
        }

        internal string[] PossibleNetworkLocationTypes
        {
            get
            {
                return new string[] { Strings.DirectChildOfPlc, Strings.DirectChildOfAddress, Strings.DirectChildOfPlcOrAddress };
            }
        }
        #endregion // IDataSourceCommunication Members

        #region IPlcDataSourceCommunication Members

        /// <summary>
        /// LegacySupport: Gets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            // Legacy alias; it reads and writes the same field as TargetAddress.
            get { return TargetAddress; }
            set { TargetAddress = value; }
        }

        /// <summary>
        /// LegacySupport: Gets or sets the size of the communication buffer.
        /// </summary>
        /// <value>The size of the communication buffer.</value>
        public int CommunicationBufferSize
        {
            // Legacy alias; it reads and writes the same field as InitialCommBufferSize.
            get { return InitialCommBufferSize; }
            set { InitialCommBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the login type.
        /// </summary>
        /// <value>The login type.</value>
        public LoginType LoginType
        {
            get { return _loginType; }
            set { _loginType = value; }
        }

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            set { _credentials.Password = value; }
        }

        /// <summary>
        /// Gets or sets the user name used for login.
        /// </summary>
        /// <value>The user name.</value>
        public string Username
        {
            get
            {
                return _credentials.UserName;
            }
            set
            {
                _credentials.UserName = value;
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <returns>The stored password, if the caller holds the password access permission.</returns>
        public string GetPassword()
        {
            // Password has no getter, so reading it through this interface goes through this
            // method, which runs the PasswordAccess key-flag check before returning the value.
            global::CodeAccessSecurity.AssertCallerHasKeyFlag("PasswordAccess");

            return _credentials.Password;
        }

        /// <summary>
        /// Gets or sets the address derivation type.
        /// </summary>
        /// <value>The address derivation type.</value>
        public PlcCommAddressDerivation AddressDerivationType
        {
            get { return _addressSource; }
            set { _addressSource = value;}
        }

        /// <summary>
        /// The complete IP-address for tcp connections, including IP-address and port (xx.xx.xx.xx:port)
        /// </summary>
        /// <value>The TCP connection ip address and port.</value>
        public string TCPConnectionIPAddressAndPort
        {
            get { return _tcpAddress; }
            set { _tcpAddress = value; }
        }

        #endregion
    }
}
