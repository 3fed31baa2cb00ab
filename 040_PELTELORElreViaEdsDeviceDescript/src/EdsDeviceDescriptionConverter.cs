/*
 * Routes EDS and DCF imports to one of two lazily created importers, one for CANopen and one for
 * the CIP family, based on the type Helper.GetEDSType detects in the stream. Import records that
 * type. GetDeviceDescription and DeviceDescriptionCount then forward to the importer it chose, so
 * they return an empty string and zero until an Import has classified a file. Version checks are
 * routed instead by the device type stored in an existing description. Messages from the chosen
 * importer are moved into this object's own list, which keeps growing across imports.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.IniFiles;
namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    /// <summary>
    /// Helper.GetEDSType yields every value except CIP_MODULE. Import sends CANOPEN to the CANopen
    /// importer, sends CIP_CHASSIS, DEVICENET and ETHERNETIP to the CIP importer, and refuses the
    /// rest.
    /// </summary>
    public enum EDSType
    {
        UNKNOWN,
        CANOPEN,
        CIP_CHASSIS,
        CIP_MODULE, //unscpported
        DEVICENET,
        ETHERNETIP,
    }
    [TypeGuid("{9D85D9DF-EDB2-4e13-A1B2-09E24D558CBB}")]
    public class EdsDeviceDescriptionConverter : IDeviceDescriptionConverter3, IDeviceDescriptionConverterMessages
    {
        /// <summary>
        /// Created on first use and kept, so the same instance serves Import and the later
        /// description and count calls.
        /// </summary>
        private CANopenImporter _CANopenImport;
        private IDeviceDescriptionConverter3 CANopenImport
        {
            get
            {
                if (_CANopenImport == null)
                {
                    _CANopenImport = new CANopenImporter();
                }
                return _CANopenImport;
            }
        }

        private CIPImporter _CIPImport;
        private IDeviceDescriptionConverter3 CIPImport
        {
            get
            {
                if (_CIPImport == null)
                {
                    _CIPImport = new CIPImporter();
                }
                return _CIPImport;
            }
        }
        /// <summary>
        /// Set by Import after the name checks, even when the detected type is then refused. It is
        /// left unchanged when Import rejects a file by its name.
        /// </summary>
        private EDSType CurrentEDSType = EDSType.UNKNOWN;
        #region IDeviceDescriptionConverter3 implementation
        #region IDeviceDescriptionConverter2 implementation
        #region IDeviceDescriptionConverter implementation
        /// <summary>
        /// Any known type other than CANOPEN goes to the CIP importer.
        /// </summary>
        public string GetDeviceDescription(int nIndex, Stream stream)
        {
            if (CurrentEDSType == EDSType.CANOPEN)
            {
                return CANopenImport.GetDeviceDescription(nIndex, stream);
            }
            else if (CurrentEDSType != EDSType.UNKNOWN)
            {
                return CIPImport.GetDeviceDescription(nIndex, stream);
            }
            return string.Empty;
        }
        public int DeviceDescriptionCount
        {
            get
            {
                if (CurrentEDSType == EDSType.CANOPEN)
                {
                    return CANopenImport.DeviceDescriptionCount;
                }
                else if (CurrentEDSType != EDSType.UNKNOWN)
                {
                    return CIPImport.DeviceDescriptionCount;
                }
                return 0;
            }
        }
        /// <summary>
        /// Checks the name first, ignoring case. A .dcf name is refused with an error when DCF
        /// support is off, and a name ending in neither .eds nor .dcf is refused with an error. The
        /// stream is read once to detect the type and rewound to 0 before the importer reads it
        /// again, so it must be seekable. An unknown type returns false without adding a message.
        /// </summary>
        public bool Import(Stream stream, string stStreamName)
        {
            if (!EDSConverterCustomization.IsDCFSupported && stStreamName.ToLowerInvariant().EndsWith(".dcf"))
            {
                ConverterMessage msg = new ConverterMessage(DeviceDescriptionMessageSeverity.Error,
                       GenericStrings.DCFNotSupported, string.Empty);
                _lMessages.Add(msg);
                return false;
            }

            if (stStreamName.ToLowerInvariant().EndsWith(".eds") || stStreamName.ToLowerInvariant().EndsWith(".dcf"))
            {
                IDeviceDescriptionConverter currentConverter = null;
                bool bSucess = false;
                CurrentEDSType = Helper.GetEDSType(stream);
                stream.Position = 0;
                switch (CurrentEDSType)
                {
                    case EDSType.CANOPEN:
                        currentConverter = CANopenImport;
                        break;
                    case EDSType.CIP_CHASSIS:
                    case EDSType.DEVICENET:
                    case EDSType.ETHERNETIP:
                        currentConverter = CIPImport;
                        break;
                    default:
                        return false;
                }
                bSucess = currentConverter.Import(stream, stStreamName);
                // The messages are moved, not copied: clearing the importer's list keeps them from
                // being added again on the next import through the same importer.
                if (currentConverter is IDeviceDescriptionConverterMessages)
                {
                    IDeviceDescriptionConverterMessages msgs = currentConverter as IDeviceDescriptionConverterMessages;
                    _lMessages.AddRange(msgs.Messages);
                    msgs.Messages.Clear();
                }
                return bSucess;
            }
            else
            {
                ConverterMessage msg = new ConverterMessage(DeviceDescriptionMessageSeverity.Error,
                     GenericStrings.NoEDSFile, string.Empty);
                _lMessages.Add(msg);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Concatenates the CANopen importer's types followed by the CIP importer's, creating both
        /// importers if needed. Example: 2 and 3 types give an array of 5, with the CIP types
        /// starting at index 2.
        /// </summary>
        public uint[] ResponsibleDeviceTypes
        {
            get
            {
                uint[] adevtypes = new uint[CANopenImport.ResponsibleDeviceTypes.Length + CIPImport.ResponsibleDeviceTypes.Length];
                CANopenImport.ResponsibleDeviceTypes.CopyTo(adevtypes, 0);
                CIPImport.ResponsibleDeviceTypes.CopyTo(adevtypes, CANopenImport.ResponsibleDeviceTypes.Length);
                return adevtypes;
            }
        }
        #endregion
        /// <summary>
        /// Picks the importer by stored device type: the two CANopen constants go to the CANopen
        /// importer, and types 49 and 101 go to the CIP importer. A null description or
        /// identification, or any other type, gives false.
        /// </summary>
        public bool CheckUpdateImportFile(System.Version PluginVersionInstalled, IDeviceDescription devdesc)
        {
            if ((devdesc != null) && (devdesc.DeviceIdentification != null))
            {
                if ((devdesc.DeviceIdentification.Type == CANOpenConstants.REMOTE_DEVICE) ||
                    (devdesc.DeviceIdentification.Type == CANOpenConstants.CAN_MODULE))
                {
                    return CANopenImport.CheckUpdateImportFile(PluginVersionInstalled, devdesc);
                }
                else if ((devdesc.DeviceIdentification.Type == 49) ||
                   (devdesc.DeviceIdentification.Type == 101))
                {
                    return CIPImport.CheckUpdateImportFile(PluginVersionInstalled, devdesc);
                }
            }
            return false;
        }
        public void StartReImport()
        {
        }
        public void EndReImport()
        {
        }
        /// <summary>
        /// Uses the same routing as CheckUpdateImportFile, but an unmatched type throws instead of
        /// returning false.
        /// </summary>
        public Version GetImportPluginVersion(IDeviceDescription devdesc)
        {
            if ((devdesc.DeviceIdentification.Type == CANOpenConstants.REMOTE_DEVICE) ||
                (devdesc.DeviceIdentification.Type == CANOpenConstants.CAN_MODULE))
            {
                return CANopenImport.GetImportPluginVersion(devdesc);
            }
            else if ((devdesc.DeviceIdentification.Type == 49) ||
               (devdesc.DeviceIdentification.Type == 101))
            {
                return CIPImport.GetImportPluginVersion(devdesc);
            }
            throw new Exception("Invalid Device Type.");
        }
        /// <summary>
        /// The existing description is not used; reimporting runs a plain Import with the same
        /// checks and message handling.
        /// </summary>
        public bool ReImport(Stream stream, string stStreamName, IDeviceDescription devdesc)
        {
            return Import(stream, stStreamName);
        }
        /// <summary>
        /// The notification handler is not used.
        /// </summary>
        public bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler)
        {
            return Import(stream, stStreamName);
        }
        public void CleanUp()
        {

        }
        #endregion
        public List<ConverterMessage> Messages
        {
            get
            {
                return _lMessages;
            }
        }
        private List<ConverterMessage> _lMessages = new List<ConverterMessage>();
    }
}
