/*
 * Reads dataserver target settings for one device and gives a default whenever no value is found.
 * Each constructor gets an IDeviceIdentification, either directly, from a device object, or from a
 * meta object stub, and hands it to Initialize, which looks up the settings once. Every query
 * builds its key with GetKey under the dataserver section. If no settings were found, _ts stays
 * null and each query returns its built-in default.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using PELTELOR.ElreVia.DataSourceObject.Obsolete;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal class Targetsettings
    {
        #region ---------- fields

        /// <summary>
        /// Section prefix that GetKey puts in front of every key name below.
        /// </summary>
        const string DataserverSection = "dataserver";
        const string SupportedByPlcKey = "supportedbydevice";
        const string ProtocolSupport = "protocolsupport";
        const string DefaultStdPlcCommunicationTypeKey = "defaultstdplccommunicationtype";

        /// <summary>
        /// Can be null, so every getter checks it before reading and otherwise returns its default.
        /// </summary>
        private ITargetSettings _ts;

        #endregion ---------- fields

        #region ---------- constructors/destructor

        public Targetsettings(IDeviceIdentification devIdent)
        {
            if (devIdent == null)
                throw new ArgumentNullException("devIdent");

            Initialize(devIdent);
        }

        public Targetsettings(IDeviceObject devObject)
        {
            if (devObject == null)
                throw new ArgumentNullException("devObject");

            Initialize(devObject.DeviceIdentification);
        }

        public Targetsettings(IMetaObjectStub mosDevice)
        {
            if (mosDevice == null)
                throw new ArgumentNullException("mosDevice");

            // Rejects stubs of any non-device type before GetDeviceIdentification reads their
            // properties.
            if (!typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType))
                throw new ArgumentException("No device object passed", "mosDevice");

            Initialize(GetDeviceIdentification(mosDevice));
        }

        #endregion ---------- constructors/destructor

        #region ---------- public members

        public bool SupportedByPlc
        {
            get
            {
                // True is the result when there are no settings, and it is also the default passed
                // to GetBoolValue.
                bool supByPlc = true;
                if (_ts != null)
                {
                    string stKey = GetKey(SupportedByPlcKey);
                    supByPlc = _ts.GetBoolValue(stKey, supByPlc);
                }
                
                return supByPlc;
            }
        }

        /// <summary>
        /// An empty or missing setting means every protocol is allowed. "none" in any case means
        /// none is allowed. Otherwise the setting is a list split on ';' or ',', compared
        /// case-insensitively; for example, "3S_Addresses;3S_Symbolic" with "3s_symbolic" gives
        /// true, and with "Other" gives false.
        /// </summary>
        public bool IsProtocolSupported(string protocol)
        {
            string stProtocolSupport = string.Empty;
            if (_ts != null)
                stProtocolSupport = _ts.GetStringValue(GetKey(ProtocolSupport), string.Empty);
            if (stProtocolSupport == string.Empty)
                return true;

            if (stProtocolSupport.Equals("none", StringComparison.OrdinalIgnoreCase))
                return false;

            string[] supportedProtocols = stProtocolSupport.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string supportedProtocol in supportedProtocols)
            {
                if (supportedProtocol.Equals(protocol, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public PlcCommAddressDerivation DefaultStdPlcCommunicationType
        {
            get
            {
                // 3 is the default, and any stored value outside 0..3 is also replaced by 3 before
                // the cast, so 7 or -1 both give (PlcCommAddressDerivation)3.
                int i = 3;
                if (_ts != null)
                    i = _ts.GetIntValue(GetKey(DefaultStdPlcCommunicationTypeKey), i);

                if (i < 0 || i > 3)
                    i = 3;

                return (PlcCommAddressDerivation)i;
            }
        }

        #endregion ---------- public members

        #region ---------- private members

        private void Initialize(IDeviceIdentification devIdent)
        {
            Debug.Assert(devIdent != null, "devIdent != null");
            
            // The only lookup. Later queries reuse _ts and do not see settings that change after
            // construction.
            _ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
        }

        private string GetKey(string stKey)
        {
            // For example, GetKey("protocolsupport") returns "dataserver\protocolsupport".
            return string.Format("{0}\\{1}", DataserverSection, stKey);
        }

        private static PELTELOR.ElreVia.Core.Device.IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mosDevice)
        {
            Debug.Assert(mosDevice != null, "mosDevice != null");
            Debug.Assert(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(mosDevice.ObjectType), "typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType)");

            // The first property implementing IDeviceProperty supplies the identification without
            // loading the device. Only when none is found is the object read through ObjectMgr.
            foreach (IObjectProperty prop in mosDevice.Properties)
            {
                IDeviceProperty devProp = prop as IDeviceProperty;
                if (devProp != null)
                {
                    return devProp.DeviceIdentification;
                }
            }

            IDeviceObject devObject = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(mosDevice.ProjectHandle, mosDevice.ObjectGuid).Object;
            Debug.Assert(devObject != null);

            return devObject.DeviceIdentification;

        }

        #endregion ---------- private members
    }
}
