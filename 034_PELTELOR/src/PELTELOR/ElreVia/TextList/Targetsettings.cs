/*
 * Reads text list options from the target settings of one device. Each constructor turns its
 * argument into a device identification and passes it to Initialize, which looks up the settings
 * once and keeps them in _ts. SupportedByPlc then reads the bool stored under
 * "textlist\supportedbydevice", passing true as the default. When the lookup gives no settings at
 * all, SupportedByPlc returns true.
 */
#region Using directives

using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;

#endregion

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// KLasse für Zielsystem-Voreinstellungen des Textlistenplugins
	/// </summary>
    class Targetsettings
    {
        #region Konstruktion

        /// <param name="devIdent">Device-Identifikation</param>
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
            // Only a stub whose object type is assignable to IDeviceObject is accepted; any other
            // type throws before the lookup.
            if (!typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType))
                throw new ArgumentException("No device object passed", "mosDevice");

            Initialize(GetDeviceIdentification(mosDevice));
        }
       
        #endregion

        #region Eigenschaften

        ///<summary>
        /// Liefert, ob das Ziel-System textlistenf"ahig ist
        ///</summary>
        public bool SupportedByPlc
        {
            get
            {
                bool bSupportedByPlcDefault = true;

                if (_ts != null)
                {
                    // For example, SupportedByPlcKey becomes "textlist\supportedbydevice".
                    string stKey = GetKey(SupportedByPlcKey);
                    return _ts.GetBoolValue(stKey, bSupportedByPlcDefault);
                }
                // With no target settings the device counts as able to use text lists.
                return bSupportedByPlcDefault;
            }
        }
        
        #endregion

        #region private Member
        
        /// <summary>
        /// Stays null if the lookup returned null, and SupportedByPlc checks for this case.
        /// </summary>
        private ITargetSettings _ts = null;
        private const string TextListSection = "textlist";
        private const string SupportedByPlcKey = "supportedbydevice";

        #endregion

        #region private Methoden

        private void Initialize(IDeviceIdentification devIdent)
        {
            Debug.Assert(devIdent != null, "devIdent != null");

            _ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
        }

        private String GetKey(string stKey)
        {
            // The C# literal "\\" is a single backslash, so the result is section, backslash, key.
            return String.Format("{0}\\{1}", TextListSection, stKey);
        }

        /// <summary>
        /// Tries the cheap path first: the first IDeviceProperty found among the stub's properties
        /// supplies the identification. Only when no such property exists is the full object loaded
        /// for reading.
        /// </summary>
        private static IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mosDevice)
        {
            Debug.Assert(mosDevice != null, "mosDevice != null");
            Debug.Assert(typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType), "typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType)");

            foreach (IObjectProperty property in mosDevice.Properties)
            {
                IDeviceProperty deviceProperty = property as IDeviceProperty;
                if (deviceProperty != null)
                    return deviceProperty.DeviceIdentification;
            }

            // The cast relies on the type check made by the constructor before this call.
            IDeviceObject deviceObject = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(mosDevice.ProjectHandle, mosDevice.ObjectGuid).Object;
            Debug.Assert(deviceObject != null);

            return deviceObject.DeviceIdentification;
        }

        #endregion
    }
}
