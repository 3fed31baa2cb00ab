/*
 * Reads a device's network-variable protocol settings from its target settings. Protocols are
 * stored under networkvariables\protocols\protocolN\, with N counting from 1 up to numofprotocols.
 * Each per-protocol getter first finds the N whose protocolname matches, then reads one key below
 * it. When the device has no target settings or the protocol is not found, the getters return
 * fixed defaults. ScanDuration validates a duration literal using one scanner shared by all
 * instances.
 */
using System.IO;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public class NetVarTargetSettings : INetVarTargetSetting2, INetVarTargetSettings
    {
        /// <summary>
        /// Keys are built by plain concatenation; for example, protocol 2's packet size is read
        /// from "networkvariables\protocols\protocol2\packetsize".
        /// </summary>
        static string _PATH = "networkvariables\\protocols\\";
        static string _PATHPROTOCOL = "protocol{0}\\";
        static string _KEY_NUMOFPROTOCOLS = "numofprotocols";
        static string _KEY_PROTOCOLNAME = "protocolname";
        static string _KEY_LIBRARY = "library";
        static string _KEY_LIBRARYVERSION = "libraryversion";
        static string _KEY_PACKAGESIZE = "packetsize";
        static string _KEY_MAXNUMSENDER = "max-num-sender";
        static string _KEY_MAXNUMRECEIVER = "max-num-receiver";
        static string _KEY_MAXGVLSIZE = "max-gvl-size";
        static string _KEY_MININTERVAL = "min-interval";
        static string _KEY_MAXINTERVAL = "max-interval";

        #region Parser For Interval/Duration
        /// <summary>
        /// Created once, when the type is first used, so LanguageModelMgr must be available by
        /// then. s_token keeps the last scanned token between calls.
        /// </summary>
        static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
        static IToken s_token = null;
        #endregion

        /// <summary>
        /// Null when no settings exist for the device identification; every getter checks for this.
        /// </summary>
        ITargetSettings _ts;

        public NetVarTargetSettings(IDeviceObject deviceObject)
        {
            IDeviceIdentification ident = null;
            // IDeviceObject5 devices are looked up by their identification without simulation;
            // other devices by DeviceIdentification.
            if (deviceObject is IDeviceObject5)
            {
                ident = (deviceObject as IDeviceObject5).DeviceIdentificationNoSimulation;
            }
            else
            {
                ident = deviceObject.DeviceIdentification;
            }
            _ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(ident);
        }

        /// <summary>
        /// Lists protocol names for indexes 1 to the count, skipping any index whose name is
        /// missing or empty. Without target settings the list is empty.
        /// </summary>
        public ArrayList GetProtocolNames()
        {
            ArrayList protocols = new ArrayList();
            if (_ts == null)
                return protocols;
            int numofprotocols = ProtocolCount;
            for (int i = 0; i < numofprotocols; i++)
            {
                int id = i + 1;
                string stPath = _PATH + string.Format(_PATHPROTOCOL, id);
                string stVal = _ts.GetStringValue(stPath + _KEY_PROTOCOLNAME, "");
                if (stVal != string.Empty)
                {
                    protocols.Add(stVal);
                }
            }
            return protocols;
        }

        /// <summary>
        /// Returns 0 without target settings, but 256 when the protocol is unknown or has no
        /// packetsize key.
        /// </summary>
        public int GetPackageSize(string stProtocol)
        {
            if (_ts == null)
                return 0;
            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return 256;
            sKey = sKey + _KEY_PACKAGESIZE;
            return _ts.GetIntValue(sKey, 256);
        }

        /// <summary>
        /// Strips the directory and extension from the configured library, so "libs\Foo.lib" gives
        /// "Foo". Returns an empty string when the protocol is unknown or the key is unset.
        /// </summary>
        public string GetLibrary(string stProtocol)
        {
            if (_ts == null)
                return string.Empty;

            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return string.Empty;

            sKey = sKey + _KEY_LIBRARY;
            string stVal = _ts.GetStringValue(sKey, string.Empty);
            if (stVal == string.Empty)
                return string.Empty;
            return System.IO.Path.GetFileNameWithoutExtension(stVal);
        }

        /// <summary>
        /// Produces "&lt;library&gt;, &lt;version&gt; (System)". Without a libraryversion key the
        /// version is "*", giving "Foo, * (System)".
        /// </summary>
        public string GetLibraryDisplayName(string stProtocol)
        {
            if (_ts == null)
                return string.Empty;
            string stLib = GetLibrary(stProtocol);
            if (stLib == string.Empty)
                return string.Empty;
            return stLib = stLib + ", " + GetLibraryVersion(stProtocol) + " (System)";
        }

        /// <summary>
        /// Always uses "*" as the version and does not check for an empty library name, so an
        /// unknown protocol gives ", * (System)".
        /// </summary>
        public string GetLibraryDefaultName(string stProtocol)
        {
            return GetLibrary(stProtocol) + ", * (System)";
        }

        public string GetLibraryVersion(string stProtocol)
        {
            if (_ts == null)
                return string.Empty;
            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return string.Empty;
            sKey = sKey + _KEY_LIBRARYVERSION;
            return _ts.GetStringValue(sKey, "*");
        }

        /// <summary>
        /// The sender, receiver and GVL-size limits all default to int.MaxValue when the settings,
        /// the protocol or the key are missing.
        /// </summary>
        public int GetMaxNumSender(string stProtocol)
        {
            if (_ts == null)
                return int.MaxValue;
            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return int.MaxValue;
            sKey = sKey + _KEY_MAXNUMSENDER;
            return _ts.GetIntValue(sKey, int.MaxValue);
        }

        public int GetMaxNumReceiver(string stProtocol)
        {
            if (_ts == null)
                return int.MaxValue;

            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return int.MaxValue;

            sKey = sKey + _KEY_MAXNUMRECEIVER;
            return _ts.GetIntValue(sKey, int.MaxValue);
        }

        public int GetMaxGVLSize(string stProtocol)
        {
            if (_ts == null)
                return int.MaxValue;
            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return int.MaxValue;

            sKey = sKey + _KEY_MAXGVLSIZE;
            return _ts.GetIntValue(sKey, int.MaxValue);
        }

        /// <summary>
        /// Returns the interval as an unparsed string, or an empty string when it is unavailable;
        /// ScanDuration can convert it.
        /// </summary>
        public string GetMinInterval(string stProtocol)
        {
            if (_ts == null)
                return string.Empty;

            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return string.Empty;
            sKey = sKey + _KEY_MININTERVAL;
            return _ts.GetStringValue(sKey, "");
        }
        
        public string GetMaxInterval(string stProtocol)
        {
            if (_ts == null)
                return string.Empty;

            string sKey = GetProtocolKey(stProtocol);
            if (sKey == string.Empty)
                return string.Empty;
            sKey = sKey + _KEY_MAXINTERVAL;
            return _ts.GetStringValue(sKey, "");
        }

        
        /// <summary>
        /// Read from numofprotocols directly under the protocols path; 0 when the key is missing.
        /// </summary>
        public int ProtocolCount
        {
            get 
            {
                if (_ts == null)
                    return 0;
                return _ts.GetIntValue(_PATH + _KEY_NUMOFPROTOCOLS, 0); 
            }
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively. Returns the first matching protocol path,
        /// ending in a backslash so a key can be appended, or an empty string when nothing matches.
        /// Every call rereads the settings from the start.
        /// </summary>
        private string GetProtocolKey(string stProtocolName)
        {
            if (_ts == null)
                return string.Empty;

            int numofprotocols = ProtocolCount;
            for (int i = 0; i < numofprotocols; i++)
            {
                int id = i + 1;
                string stPath = _PATH + string.Format(_PATHPROTOCOL, id);
                string stVal = _ts.GetStringValue(stPath + _KEY_PROTOCOLNAME, "");
                if (stVal != string.Empty && stVal == stProtocolName)
                {
                    return stPath;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the scanned duration only when the whole string is a single duration literal
        /// that does not overflow. A first token that is not a duration, an overflow, or any token
        /// after the literal gives 0, so 0 also signals failure: "T#100ms" scans, while "T#100ms 5"
        /// returns 0.
        /// </summary>
        public uint ScanDuration(string stDuration)
        {
            uint uDuration = 0;

            s_scanner.Initialize(stDuration);

            if (s_scanner.GetNext(ref s_token) != TokenType.T_DURATION_CONST)
            {
                return 0;
            }
            bool bOverflow = false;

            s_scanner.GetDuration(s_token, ref uDuration, ref bOverflow);
            if (bOverflow)
            {
                return 0;
            }
            // check that there is no garbage afterwards
            if (s_scanner.GetNext(ref s_token) != TokenType.TOKEN_EOF)
            {
                return 0;
            }

            return uDuration;
        }

        public ITargetSettings TargetSettings
        {
            get { return _ts; }
        }
    }
}
