/*
 * Converts one CANopen EDS or DCF device description, read from a stream, into a device
 * description through a builder component, and reports problems as converter messages. Import
 * reads the stream twice: once as a plain INI file to get tool sections, and once as a CanEdsFile
 * for the object dictionary. It refuses manager DCFs, then creates identity, info and file
 * references, a fixed set of struct, bitfield and range types, and one child connector. It then
 * fills parameter sections for supported functions, CAN settings, Rx and Tx PDOs with their
 * mappings, SDOs and optional modules. The fields _builder, _edsFile, _stSlaveDescriptionName and
 * section fields such as _psCANparameter hold the result and are overwritten on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public partial class CANopenImporter : IDeviceDescriptionConverter3, IDeviceDescriptionConverter2, IDeviceDescriptionConverter, IDeviceDescriptionConverterMessages
    {
        #region IDeviceDescriptionConverter3 members


        /// <summary>
        /// Imports the given stream
        /// </summary>
        /// <param name="stream">A stream representing the file beeing imported</param>
        /// <param name="stStreamName">The name of the file which is beeing imported</param>
        /// <returns>TRUE if the file could be imported, FALSE if not</returns>
        public bool Import(System.IO.Stream stream, string stStreamName)
        {
            // The INI view of the stream is only used to collect tool sections. Those sections
            // later supply the automap flags, the user SDO lists and the SDO timeout. Loading
            // reads through the stream, so it has to be rewound before CanEdsFile parses it.
            IniFile iniDevice = new IniFile();
            iniDevice.Load((new System.IO.StreamReader(stream)));

            _builder = (IBuilder2)ComponentManager.Singleton.CreateInstance(new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}"));

            string stValue;
            string stValue_COBID;
            IBuilderValueType builderValueType;
            IBuilderSlotAdapter builderSlotAdapter;
            IBuilderStringRef builderStringRef;
            IBuilderComponent builderComponent;
            IBuilderParameter builderParameter;
            IBuilderParameterSection builderSectionParameter;
            int mHierarchieInformation;
            // The node id starts at 1 and changes only for a DCF, which supplies its own value. It
            // feeds every COBID that is resolved against a node id below, such as the emergency
            // and PDO COBIDs and the Node-ID parameter.
            byte cNode_ID = 0x01;

            bool bHasModules;

            // IniFile.Load consumed the stream through a StreamReader, so the position goes back
            // to 0 before CanEdsFile reads the same bytes. Setting Position needs a seekable
            // stream; a non-seekable one throws NotSupportedException here.
            stream.Position = 0;
            _edsFile = new CanEdsFile(stream, stStreamName);

            // The name is cleared before the possible early return, so a rejected import does not
            // leave the name from a previous call behind.
            _stSlaveDescriptionName = "";
            _builder = null;

            // A DCF that describes a CANopen manager instead of a slave is refused. An error
            // message is queued, _builder stays null, and Import returns false. This is the only
            // path in the method that returns false.
            if (_edsFile.IsCANopenDCF && _edsFile.DCFIsCANopenManager())
            {
                ConverterMessage cm_Manager = new ConverterMessage(DeviceDescriptionMessageSeverity.Error, GenericStrings.CANopenManagerDCFNotSupported, String.Empty);
                _lConverterMessage.Add(cm_Manager);
                _builder = null;
                return false;
            }

            // The identity checks only add warnings and never stop the import. Missing and zero
            // values are tested separately, so one file can collect several of these warnings at
            // once, for example both vendor warnings.
            if (_edsFile.VendorNumberMissing)
            {
                ConverterMessage cm_VendorNumberMissing = new ConverterMessage(DeviceDescriptionMessageSeverity.Warning, GenericStrings.CANopenNoVendorNumber, String.Empty);
                _lConverterMessage.Add(cm_VendorNumberMissing);
            }
            if (_edsFile.VendorNumber == 0)
            {
                ConverterMessage cm_InvalidVendorNumber = new ConverterMessage(DeviceDescriptionMessageSeverity.Warning, GenericStrings.CANopenInvalidVendorNumber, String.Empty);
                _lConverterMessage.Add(cm_InvalidVendorNumber);
            }
            if (_edsFile.ProductCodeMissing)
            {
                ConverterMessage cm_NoProductCode = new ConverterMessage(DeviceDescriptionMessageSeverity.Warning, GenericStrings.CANopenNoProductCode, String.Empty);
                _lConverterMessage.Add(cm_NoProductCode);
            }
            if (_edsFile.ProductNumber == 0)
            {
                ConverterMessage cm_InvalidProductCode = new ConverterMessage(DeviceDescriptionMessageSeverity.Warning, GenericStrings.CANopenInvalidProductCode, String.Empty);
                _lConverterMessage.Add(cm_InvalidProductCode);
            }

            // Modules count only when the file sets its module flag and at least one module was
            // parsed. The result decides whether PDO objects are built in detail or only counted,
            // and whether the PDO autoconfig flag is added.
            bHasModules = (_edsFile.bHasModules == true);
            bHasModules &= _edsFile.Modules.Count > 0;

            // This is the builder every later call writes into. It is created by class id through
            // the component manager. The cast to IBuilder2 throws InvalidCastException if the
            // created component does not implement that interface.
            _builder = (IBuilder2)ComponentManager.Singleton.CreateInstance(new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}"));

            stream.Position = 0;
            // The import plugin version is recorded only when the builder also implements
            // IBuilder5. Builders without it still receive the full description, just without the
            // version stamp.
            if (_builder is IBuilder5)
            {
                ((_builder as IBuilder5)).SetImportPluginVersion(CANopenImportVersion);
            }
            _stSlaveDescriptionName = _edsFile.GetProductName();

            // Tool sections are INI sections picked out by CANopenHelper.GetToolSection. An empty
            // list means there are no automap flags, no user SDO lists and no SDO timeout.
            List<IniSection> nplToolSections = CANopenHelper.GetToolSection(iniDevice);

            // When the customization flag CANopenFilenameVersioning is on,
            // DeviceVersionWithFileName replaces the plain device version. The chosen sVersion is
            // also built into the module connector type strings, so device identity and module
            // connectors always use the same version text.
            string sVersion = _edsFile.DeviceVersion;
            if (EDSConverterCustomization.CANopenFilenameVersioning == true)
            {
                sVersion = _edsFile.DeviceVersionWithFileName;
            }
            // The identity is made from the remote-device type constant, the file's device id and
            // sVersion. Two imports with the same device id and version therefore produce the same
            // identity.
            IBuilderDeviceIdentification builderDeviceIdentification = _builder.CreateDeviceIdentification(CANOpenConstants.REMOTE_DEVICE, _edsFile.DeviceID, sVersion);
            IBuilderStringRef builderPackageTitle = _builder.AddStringRef(null, "DeviceName", _stSlaveDescriptionName);
            IBuilderStringRef builderPackageDescription;
            // For a DCF, the description names the EDS it came from when GetLastEDS returns
            // visible text. A null, empty or whitespace result falls back to the plain EDS
            // description format, exactly as an EDS file gets.
            if (_edsFile.IsCANopenDCF)
            {
                stValue = _edsFile.GetLastEDS();
                if (string.IsNullOrWhiteSpace(stValue))
                {
                    builderPackageDescription = _builder.AddStringRef(null, "DeviceDescription", String.Format(GenericStrings.CANopenEDSDesc, _edsFile.GetProductName(), _edsFile.GetFileName()));
                }
                else
                {
                    builderPackageDescription = _builder.AddStringRef(null, "DeviceDescription", String.Format(GenericStrings.CANopenDCFDesc, _edsFile.GetProductName(), _edsFile.GetFileName(), stValue));
                }
                // DCFGetNodeId returns a byte. The value 0 is taken as unset and replaced by 1,
                // which keeps the node id inside the 1–127 range type declared further down.
                cNode_ID = _edsFile.DCFGetNodeId();
                if (cNode_ID == 0)
                {
                    cNode_ID = 1;
                }
            }
            else
            {
                builderPackageDescription = _builder.AddStringRef(null, "DeviceDescription", String.Format(GenericStrings.CANopenEDSDesc, _edsFile.GetProductName(), _edsFile.GetFileName()));
            }
            IBuilderStringRef builderPackageVendor = _builder.AddStringRef(null, "DeviceVendor", _edsFile.GetVendorName());
            // The order code is the file's order code if it has one; otherwise it is the product
            // number printed in decimal, for example 4660 for product 0x1234. The empty catch
            // means any exception here leaves whatever string was assigned so far, possibly empty.
            string packageOrderString = "";
            try
            {
                packageOrderString = _edsFile.GetOrderCode();
                if (String.IsNullOrEmpty(packageOrderString))
                {
                    UInt32 cVarProdNo = 0;
                    if (_edsFile.GetProductNumber(out cVarProdNo))
                    {
                        packageOrderString = cVarProdNo.ToString();
                    }
                }
            }
            catch
            {
            }
            // The main file reference is keyed DCFFile or EDSFile depending on the file kind. The
            // same reference object is reused for the common EDS key on the device and on every
            // module's device info.
            IBuilderFileRef packageFileRef = null;
            if (_edsFile.IsCANopenDCF)
            {
                packageFileRef = _builder.AddFileRef(null, "local", "DCFFile", _edsFile.GetFileName());
            }
            else
            {
                packageFileRef = _builder.AddFileRef(null, "local", "EDSFile", _edsFile.GetFileName());
            }
            IBuilderFileRef packageImageIO = null;
            IBuilderFileRef packageImageIco = null;

            // Companion files are searched in the directory of the imported path. They must have
            // the same base name with any extension, top level only; for example "drive.eds"
            // matches "drive.bmp" and "drive.ico".
            String searchFilter = (_edsFile.GetFileNameWithoutSuffix() + ".*");
            IEnumerable<string> allFiles = Directory.EnumerateFiles(Path.GetDirectoryName(stStreamName), searchFilter, SearchOption.TopDirectoryOnly);
            foreach (string file in allFiles)
            {
                string extension = Path.GetExtension(file);
                // The description files themselves are skipped. Extensions are compared
                // upper-cased with the invariant culture, so ".eds", ".Eds" and ".EDS" are all
                // treated alike.
                if (extension.ToUpperInvariant().Equals(".EDS") || extension.ToUpperInvariant().Equals(".DCF"))
                {
                    continue;
                }
                // An .ICO file becomes the icon reference and replaces any icon found earlier. Any
                // other image becomes the device image only if none has been chosen yet, so the
                // first non-icon image in enumeration order wins.
                if (Helper.IsImage(file))
                {
                    if (extension.ToUpperInvariant().Equals(".ICO"))
                    {
                        packageImageIco = _builder.AddFileRef(null, "local", CANOpenConstants.FILEID_DEVICEICON, Path.GetFileName(file));
                    }
                    else
                    {
                        if (packageImageIO == null)
                        {
                            packageImageIO = _builder.AddFileRef(null, "local", CANOpenConstants.FILEID_DEVICEIMAGE, Path.GetFileName(file));
                        }
                    }
                }
                // The search stops as soon as both an icon and a device image are known. Until
                // then every matching file is checked, so several .ICO files can replace each
                // other in turn.
                if ((packageImageIco != null) && (packageImageIO != null))
                {
                    break;
                }
            }
            // Without a separate image, the icon fills both slots. If neither kind of file exists,
            // both references stay null and are passed to the device info that way.
            if (packageImageIO == null)
            {
                packageImageIO = packageImageIco;
            }

            IBuilderDeviceInfo builderDeviceInfo = _builder.CreateDeviceInfo(builderPackageTitle, builderPackageDescription, builderPackageVendor,
                                                                                packageOrderString, packageImageIO, packageImageIco);
            // The same file reference is also registered under the common EDS key. This lets
            // consumers find the source file the same way whether a DCF or an EDS was imported.
            builderDeviceInfo.AddFileRef(CANOpenConstants.FILEKEY_COMMON_EDS, packageFileRef);

            // The device can only be created after the identity and the info, because
            // CreateDevice2 takes both.
            IBuilderDevice2 builderDevice = _builder.CreateDevice2(false, builderDeviceIdentification, builderDeviceInfo);
            // Range types must be declared before anything uses their names: node id from 1 to
            // 127, number of entries from 2 to 5, granularity from 0 to 64. The heartbeat struct,
            // the Node-ID parameter and the Granularity parameter below refer to these names as
            // their types.
            _builder.AddRangeType(CANOpenConstants.CAN_RANGETYPE_NODEID, "std:USINT", "1", "127", "1");
            _builder.AddRangeType(CANOpenConstants.CAN_RANGETYPE_NO_OF_ENTRIES, "std:USINT", "2", "5", "1");
            _builder.AddRangeType(CANOpenConstants.CAN_RANGETYPE_GRANULARITY, "std:USINT", "0", "64", "1");

            // Predefined Structures
            IBuilderStructType builderStructSDO = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SDO);
            // The SDO struct has seven components in this order: index, subindex, value, size,
            // abort-if-error, jump-to-line and line. Each component's display text is a string ref
            // with the same key as its name. Every SDO parameter in the SDO part fills all seven
            // by these constant names.
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_INDEX, CANOpenConstants.CAN_PARAMETER_SDO_INDEX);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_INDEX, stValue, null, builderStringRef);

            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_SUBINDEX, CANOpenConstants.CAN_PARAMETER_SDO_SUBINDEX);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_SUBINDEX, stValue, null, builderStringRef);

            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_VALUE, CANOpenConstants.CAN_PARAMETER_SDO_VALUE);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_VALUE, stValue, null, builderStringRef);

            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_SIZE, CANOpenConstants.CAN_PARAMETER_SDO_SIZE);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_SIZE, stValue, null, builderStringRef);

            stValue = "std:BOOL";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_ABORTIFERROR, CANOpenConstants.CAN_PARAMETER_SDO_ABORTIFERROR);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_ABORTIFERROR, stValue, null, builderStringRef);

            stValue = "std:BOOL";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_JUMPTOLINE, CANOpenConstants.CAN_PARAMETER_SDO_JUMPTOLINE);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_JUMPTOLINE, stValue, null, builderStringRef);

            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_SDO_LINE, CANOpenConstants.CAN_PARAMETER_SDO_LINE);
            builderComponent = builderStructSDO.AddComponent(CANOpenConstants.CAN_PARAMETER_SDO_LINE, stValue, null, builderStringRef);

            // The PDO parameter struct holds a UINT index and USINT subindex, start bit and end
            // bit. Each component is labelled with its own constant name.
            IBuilderStructType builderStructPDO_COMM = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_PDO_PARAMETER);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_INDEX, CANOpenConstants.CAN_PARAMETER_PDO_INDEX);
            builderComponent = builderStructPDO_COMM.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_INDEX, stValue, null, builderStringRef);

            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_SUBINDEX, CANOpenConstants.CAN_PARAMETER_PDO_SUBINDEX);
            builderComponent = builderStructPDO_COMM.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_SUBINDEX, stValue, null, builderStringRef);

            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_STARTBIT, CANOpenConstants.CAN_PARAMETER_PDO_STARTBIT);
            builderComponent = builderStructPDO_COMM.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_STARTBIT, stValue, null, builderStringRef);

            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_ENDBIT, CANOpenConstants.CAN_PARAMETER_PDO_ENDBIT);
            builderComponent = builderStructPDO_COMM.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_ENDBIT, stValue, null, builderStringRef);

            // The heartbeat consumer struct types its node id with the node-id range type. Values
            // outside 1–127 are therefore outside the type. The time component carries the "ms"
            // unit.
            IBuilderStructType builderStructHeartbeat = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_HEARTBEAT);
            stValue = CANOpenConstants.CAN_RANGETYPE_NODEID;
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID, "Node-ID");
            builderComponent = builderStructHeartbeat.AddComponent(CANOpenConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID, stValue, null, builderStringRef);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME, "Heartbeat-Time");
            // The unit string ref is attached through IBuilderSetUnit. The cast result is used
            // without a null check, so a component that lacks that interface would throw
            // NullReferenceException.
            builderComponent = builderStructHeartbeat.AddComponent(CANOpenConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME, stValue, null, builderStringRef);
            (builderComponent as IBuilderSetUnit).SetUnit(_builder.AddStringRef(null, "unit_ms", "ms"));

            // The node guarding struct is a guard time in ms plus a USINT life time factor. It is
            // filled from the EDS values only when node guarding is supported.
            IBuilderStructType builderStructNodeGuarding = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_NODEGUARDING);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_NODEGUARDING_GUARDTIME, "Guard Time");
            builderComponent = builderStructNodeGuarding.AddComponent(CANOpenConstants.CAN_NODEGUARDING_GUARDTIME, stValue, null, builderStringRef);
            (builderComponent as IBuilderSetUnit).SetUnit(_builder.AddStringRef(null, "unit_ms", "ms"));
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_NODEGUARDING_LIFETIMEFACTOR, "Life Time Factor");
            builderComponent = builderStructNodeGuarding.AddComponent(CANOpenConstants.CAN_NODEGUARDING_LIFETIMEFACTOR, stValue, null, builderStringRef);

            // The time stamp struct has two enable flags and a COBID. All three are derived from
            // one raw COBID value read from the file.
            IBuilderStructType builderStructTimeStamp = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_TIMESTAMP);
            stValue = "std:BOOL";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_CONSUMING_ENABLE, "Time Consuming enabled");
            builderComponent = builderStructTimeStamp.AddComponent(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_CONSUMING_ENABLE, stValue, null, builderStringRef);
            stValue = "std:BOOL";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_ENABLE, "Time Producing enabled");
            builderComponent = builderStructTimeStamp.AddComponent(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_ENABLE, stValue, null, builderStringRef);
            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_COBID, "Time Producing COBID");
            builderComponent = builderStructTimeStamp.AddComponent(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_COBID, stValue, null, builderStringRef);

            // The sync struct holds the sync COBID and the communication cycle period. The period
            // carries the "usec" unit.
            IBuilderStructType builderStructSync = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SYNC);
            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SYNC_SYNCCOBID, "Sync-COBID");
            builderComponent = builderStructSync.AddComponent(CANOpenConstants.CAN_SYNC_SYNCCOBID, stValue, null, builderStringRef);
            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SYNC_COMMCYCLEPERIOD, "Communication Cycle Period");
            builderComponent = builderStructSync.AddComponent(CANOpenConstants.CAN_SYNC_COMMCYCLEPERIOD, stValue, null, builderStringRef);
            (builderComponent as IBuilderSetUnit).SetUnit(_builder.AddStringRef(null, "unit_usec", "usec"));

            // The emergency struct holds an enable flag and the evaluated emergency COBID.
            IBuilderStructType builderStructEmergency = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_EMERGENCY);
            stValue = "std:BOOL";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_EMERGENCY_ENABLE, "Emergency enabled");
            builderComponent = builderStructEmergency.AddComponent(CANOpenConstants.CAN_EMERGENCY_ENABLE, stValue, null, builderStringRef);
            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_EMERGENCY_EMCYCOBID, "Emergency COBID");
            builderComponent = builderStructEmergency.AddComponent(CANOpenConstants.CAN_EMERGENCY_EMCYCOBID, stValue, null, builderStringRef);

            // The PDO communication struct holds the COBID, transmission type, a nested bitfield
            // saying which optional timers exist, the inhibit time and the event timer. The nested
            // bitfield type is only referenced by name here and is defined further down with the
            // other bitfields.
            IBuilderStructType builderStructPDO_Communication = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER);
            stValue = "std:UDINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_COBID, "COBID");
            builderComponent = builderStructPDO_Communication.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_COBID, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, "Transmission Type");
            builderComponent = builderStructPDO_Communication.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, stValue, null, builderStringRef);
            stValue = CANOpenConstants.CAN_BITFIELD_PDO_PARAMETER;
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, "available PDO-Parameter");
            builderComponent = builderStructPDO_Communication.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, stValue, null, builderStringRef);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIME, "Inhibit Time");
            builderComponent = builderStructPDO_Communication.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIME, stValue, null, builderStringRef);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIME, "Event Timer");
            builderComponent = builderStructPDO_Communication.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIME, stValue, null, builderStringRef);

            // A mapping entry holds the mapped object's index, subindex and object length, in the
            // form GetMapping returns them.
            IBuilderStructType builderStructPDO_Mapping = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_PDO_MAPPING);
            stValue = "std:UINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, "Index");
            builderComponent = builderStructPDO_Mapping.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, "Subindex");
            builderComponent = builderStructPDO_Mapping.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, "ObjectLength");
            builderComponent = builderStructPDO_Mapping.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, stValue, null, builderStringRef);

            // Integers of 24 bits and wider are modelled as structs of single bytes, three for 24
            // bits. Signed variants use SINT bytes and unsigned variants use USINT. Both share the
            // byte component constants.
            IBuilderStructType builderStructSigned24 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SIGNED24);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructSigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructSigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructSigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);

            IBuilderStructType builderStructUnsigned24 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_UNSIGNED24);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructUnsigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructUnsigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructUnsigned24.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);

            // Five-byte signed variant of the byte structs.
            IBuilderStructType builderStructSigned40 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SIGNED40);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructSigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructSigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructSigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructSigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructSigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);


            // Five-byte unsigned variant, with the same component names as the signed one.
            IBuilderStructType builderStructUnsigned40 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_UNSIGNED40);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructUnsigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructUnsigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructUnsigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructUnsigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructUnsigned40.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);

            // Six-byte signed variant.
            IBuilderStructType builderStructSigned48 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SIGNED48);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE6, CANOpenConstants.CAN_STRUCT_BYTE6);
            builderComponent = builderStructSigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE6, stValue, null, builderStringRef);

            // Six-byte unsigned variant.
            IBuilderStructType builderStructUnsigned48 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_UNSIGNED48);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE6, CANOpenConstants.CAN_STRUCT_BYTE6);
            builderComponent = builderStructUnsigned48.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE6, stValue, null, builderStringRef);

            // Seven-byte signed variant.
            IBuilderStructType builderStructSigned56 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_SIGNED56);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE6, CANOpenConstants.CAN_STRUCT_BYTE6);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE6, stValue, null, builderStringRef);
            stValue = "std:SINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE7, CANOpenConstants.CAN_STRUCT_BYTE7);
            builderComponent = builderStructSigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE7, stValue, null, builderStringRef);

            // Seven-byte unsigned variant, the widest of the byte structs.
            IBuilderStructType builderStructUnsigned56 = _builder.AddStructType(CANOpenConstants.CAN_STRUCT_UNSIGNED56);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE1, CANOpenConstants.CAN_STRUCT_BYTE1);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE1, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE2, CANOpenConstants.CAN_STRUCT_BYTE2);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE2, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE3, CANOpenConstants.CAN_STRUCT_BYTE3);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE3, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE4, CANOpenConstants.CAN_STRUCT_BYTE4);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE4, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE5, CANOpenConstants.CAN_STRUCT_BYTE5);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE5, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE6, CANOpenConstants.CAN_STRUCT_BYTE6);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE6, stValue, null, builderStringRef);
            stValue = "std:USINT";
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_STRUCT_BYTE7, CANOpenConstants.CAN_STRUCT_BYTE7);
            builderComponent = builderStructUnsigned56.AddComponent(CANOpenConstants.CAN_STRUCT_BYTE7, stValue, null, builderStringRef);

            // Predefined Bitfieldtypes
            IBuilderBitfieldType builderBitfieldType1 = _builder.AddBitfieldType(CANOpenConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS, "std:DWORD");
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED, "Nodeguarding");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED, "Heartbeat-Consuming");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED, "Heartbeat-Producing");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED, "TimeStamp");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_TIME29BITCOBID, "Time Stamp 29 Bit COBID");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_TIME29BITCOBID, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION, "High Resolution Time Stamp");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_SYNC_SUPPORTED, "Sync");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_SYNC_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_SYNC29BITCOBID, "Sync 29 Bit COBID");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_SYNC29BITCOBID, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE, "Sync Window Length");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_EMCY_SUPPORTED, "Emergency");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_EMCY_SUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_EMCY29BITCOBID, "29 Bit Emergency-COBID");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_EMCY29BITCOBID, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE, "Inhibit Time");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE, "std:BOOL", null, builderStringRef);
            // The baudrate components cover the rates 10, 20, 50, 100, 125, 250, 500, 800 and 1000
            // kbit/s. They are set from the file's supported baudrate list.
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_10, "Baudrate_10");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_10, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_20, "Baudrate_20");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_20, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_50, "Baudrate_50");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_50, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_100, "Baudrate_100");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_100, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_125, "Baudrate_125");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_125, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_250, "Baudrate_250");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_250, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_500, "Baudrate_500");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_500, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_800, "Baudrate_800");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_800, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_BAUDRATE_1000, "Baudrate_1000");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_1000, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER, "SimpleBootupMaster");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE, "SimpleBootupSlave");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_RXPDOS, "RXPDOS available");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_RXPDOS, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_TXPDOS, "TXPDOs available");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_TXPDOS, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_RXPDOMAPPING, "RXPDOMapping available");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_RXPDOMAPPING, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_TXPDOMAPPING, "TXPDOMapping available");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_TXPDOMAPPING, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED, "DynamicChannelsSupported");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED, "GroupMessaging");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, "MultipleSDOChannelsSupported");
            builderBitfieldType1.AddComponent(CANOpenConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, "std:BOOL", null, builderStringRef);

            // The PDO parameter bitfield is one byte with two flags. It is nested in each
            // communication struct to say whether inhibit time and event timer exist for that PDO.
            IBuilderBitfieldType builderBitfieldTypePDOParameter = _builder.AddBitfieldType(CANOpenConstants.CAN_BITFIELD_PDO_PARAMETER, "std:BYTE");
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, "Inhibit Time available");
            builderBitfieldTypePDOParameter.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, "Event Timer available");
            builderBitfieldTypePDOParameter.AddComponent(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, "std:BOOL", null, builderStringRef);

            // The general options bitfield holds five flags. At import, four of them are always
            // FALSE; only reset-node depends on the file, through object 0x1011.
            IBuilderBitfieldType builderBitfieldTypeOptions = _builder.AddBitfieldType(CANOpenConstants.CAN_BITFIELD_FLAGS_Options, "std:BYTE");
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE, "Write DCF");
            builderBitfieldTypeOptions.AddComponent(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS, "Create all SDOs");
            builderBitfieldTypeOptions.AddComponent(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL, "Optional Device");
            builderBitfieldTypeOptions.AddComponent(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE, "Not initialize");
            builderBitfieldTypeOptions.AddComponent(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE, "std:BOOL", null, builderStringRef);
            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "Reset Node");
            builderBitfieldTypeOptions.AddComponent(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "std:BOOL", null, builderStringRef);

            builderSlotAdapter = builderDevice.CreateSlotAdapter(1, false);

            // AddConnector is a helper of this class. The device gets exactly this one child
            // connector. Every later parameter section, the diagnostic parameters and the mapping
            // channels are attached to it.
            IBuilderConnector2 builderDeviceConnector = AddConnector(builderDevice,CANOpenConstants.REMOTE_DEVICE, CANOpenConstants.INTERFACE_COMMON_CANOPEN, builderSlotAdapter, 0, !CANOpenConstants.Explicit, ConnectorRole.Child);
            builderDeviceConnector.SetHostPath(-1);

            builderStringRef = _builder.AddStringRef(null, CANOpenConstants.INTERFACE_CANOPEN, CANOpenConstants.INTERFACE_CANOPEN);
            builderDeviceConnector.SetInterfaceName(builderStringRef);

            // The cast throws InvalidCastException if the extended driver info returned by the
            // builder is not IBuilderExtendedDriverInfo3.
            IBuilderExtendedDriverInfo3 builderExtDriverInfo = (IBuilderExtendedDriverInfo3)(builderDeviceConnector.SetExtendedDriverInfo(false));

            // The required library entry is built entirely from CANOpenConstants values. The
            // function block instance added to it has its initialize method set to the configured
            // constant, so the library, block and method names all change in one place.
            IBuilderLib builderLib = builderExtDriverInfo.AddRequiredLib(CANOpenConstants.REQUIREDLIB_CANCONFIG, CANOpenConstants.REQUIREDLIB_CANCONFIG_VENDOR, CANOpenConstants.REQUIREDLIB_CANCONFIG_VERSION, CANOpenConstants.REQUIREDLIB_CANCONFIG, CANOpenConstants.REQUIREDLIB_CANCONFIG);

            IBuilderFB builderFBInstance = builderLib.AddFBInstance(CANOpenConstants.REMOTEDEVICE_FB_NAME, CANOpenConstants.REMOTEDEVICE_FB_BASENAME);
            builderFBInstance.SetInitialize(CANOpenConstants.REMOTEDEVICE_FB_INITIALIZE_METHOD);

            // SupportedFunctions is a flags value. Each feature below is tested with (value &
            // flag) == flag, so a flag that spans several bits counts only when all of them are
            // set.
            CANOpen_SupportedModes cFunktionalitaet = _edsFile.SupportedFunctions;

            _psSupportedFunctions = AddParameterSection(builderDeviceConnector, null, "SupportedFunctions", "Supported Functions");
            builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS);
            // Each flag becomes the literal "TRUE" or "FALSE" that the BOOL components of the
            // bitfield expect.
            if (((cFunktionalitaet & CANOpen_SupportedModes.NodeGuarding) == CANOpen_SupportedModes.NodeGuarding))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatProducing) == CANOpen_SupportedModes.HeartbeatProducing))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatConsuming) == CANOpen_SupportedModes.HeartbeatConsuming))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.TimeStamp) == CANOpen_SupportedModes.TimeStamp))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.TimeStampCOBID) == CANOpen_SupportedModes.TimeStampCOBID))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_TIME29BITCOBID, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.HighResolutionTimeStamp) == CANOpen_SupportedModes.HighResolutionTimeStamp))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.Sync) == CANOpen_SupportedModes.Sync))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_SYNC_SUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.TimeStampCOBID) == CANOpen_SupportedModes.TimeStampCOBID))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_SYNC29BITCOBID, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.SyncWindowLength) == CANOpen_SupportedModes.SyncWindowLength))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.Emergency) == CANOpen_SupportedModes.Emergency))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_EMCY_SUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.EmergencyCOBID) == CANOpen_SupportedModes.EmergencyCOBID))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_EMCY29BITCOBID, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.InhibitTime) == CANOpen_SupportedModes.InhibitTime))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE, stValue);

            // Rates are looked up as int values in bit/s, for example 125000 sets Baudrate_125.
            // bool.ToString yields "True" or "False"; upper-casing turns this into the "TRUE" or
            // "FALSE" literal used by the other flags.
            ArrayList cAvailableBaudrates = _edsFile.GetSupportedBaudrates();

            stValue = (cAvailableBaudrates.Contains(10000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_10, stValue);
            stValue = (cAvailableBaudrates.Contains(20000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_20, stValue);
            stValue = (cAvailableBaudrates.Contains(50000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_50, stValue);
            stValue = (cAvailableBaudrates.Contains(100000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_100, stValue);
            stValue = (cAvailableBaudrates.Contains(125000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_125, stValue);
            stValue = (cAvailableBaudrates.Contains(250000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_250, stValue);
            stValue = (cAvailableBaudrates.Contains(500000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_500, stValue);
            stValue = (cAvailableBaudrates.Contains(800000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_800, stValue);
            stValue = (cAvailableBaudrates.Contains(1000000)).ToString().ToUpperInvariant();
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_BAUDRATE_1000, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.SimpleBootUpMaster) == CANOpen_SupportedModes.SimpleBootUpMaster))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.SimpleBootUpSlave) == CANOpen_SupportedModes.SimpleBootUpSlave))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.RxPDOs) == CANOpen_SupportedModes.RxPDOs))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_RXPDOS, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.TxPDOs) == CANOpen_SupportedModes.TxPDOs))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_TXPDOS, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.RxPDOMapping) == CANOpen_SupportedModes.RxPDOMapping))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_RXPDOMAPPING, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.TxPDOMapping) == CANOpen_SupportedModes.TxPDOMapping))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_TXPDOMAPPING, stValue);

            if (((cFunktionalitaet & CANOpen_SupportedModes.DynamicChannels) == CANOpen_SupportedModes.DynamicChannels))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.Grouping) == CANOpen_SupportedModes.Grouping))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED, stValue);
            if (((cFunktionalitaet & CANOpen_SupportedModes.SDO) == CANOpen_SupportedModes.SDO))
            {
                stValue = "TRUE";
            }
            else
            {
                stValue = "FALSE";
            }
            builderValueType.AddElementValue(CANOpenConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, stValue);

            // The supported-functions parameter is read-only online and offline and is never
            // downloaded. It describes the device and is not configuration.
            stValue = CANOpenConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS;
            builderStringRef = _builder.AddStringRef(null, "SupportedFunctions", "Supported Functions");
            builderParameter = _psSupportedFunctions.AddParameter(0, stValue, builderStringRef, builderValueType);
            builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
            builderParameter.SetAttributeOfflineAccess(AccessRight.ReadOnly);
            builderParameter.SetAttributeDownload(false);

            // DummyParameter1 is a DWORD at id 6 with default 0 and no access online or offline.
            // Its download flag follows CANOpenConstants.Download.
            stValue = "DummyParameter1";
            builderStringRef = _builder.AddStringRef(null, stValue, stValue);
            builderValueType = _builder.CreateValueType("std:DWORD");
            builderValueType.SetDefaultValue("0");
            builderParameter = builderDeviceConnector.AddParameter(6, "std:DWORD", builderStringRef, builderValueType);
            builderParameter.SetAttributeDownload(CANOpenConstants.Download);
            builderParameter.SetAttributeOnlineAccess(AccessRight.NoAccess);
            builderParameter.SetAttributeOfflineAccess(AccessRight.NoAccess);

            // The diagnostic string sits at 0x50100. It is read-only online, hidden offline,
            // downloaded and not functional. It is tagged as a status diagnostic and given the CAN
            // diag-string custom type.
            IBuilderStringRef builderStringRef_Diag = _builder.AddStringRef(null, "DiagString", "Diag String:");
            builderValueType = _builder.CreateValueType("std:STRING(255)");
            builderValueType.SetDefaultValue("");
            IBuilderParameter2 builderParameterDiag = (IBuilderParameter2)(builderDeviceConnector.AddParameter(0x50100, "std:STRING(255)", builderStringRef_Diag, builderValueType));
            builderParameterDiag.SetAttributeOfflineAccess(AccessRight.NoAccess);
            builderParameterDiag.SetAttributeOnlineAccess(AccessRight.ReadOnly);
            builderParameterDiag.SetAttributeDownload(true);
            builderParameterDiag.SetAttributeFunctional(false);
            builderParameterDiag.AddCustomType(CANOpenConstants.CAN_DIAG_STRING_TYPE);
            builderParameterDiag.SetAttributeDiag(DiagType.Status);

            // The acknowledge flag sits at 0x50101, next to the diagnostic string. It is hidden
            // both online and offline, is downloaded, carries the confirmation custom type, is
            // tagged as error acknowledgement, and uses its own label as its description.
            IBuilderStringRef builderStringRef_DiagAck = _builder.AddStringRef(null, "DiagAck", "Diag Acknowledge");
            builderValueType = _builder.CreateValueType("std:BOOL");
            builderValueType.SetDefaultValue("FALSE");
            builderParameterDiag = (IBuilderParameter2)(builderDeviceConnector.AddParameter(0x50101, "std:BOOL", builderStringRef_DiagAck, builderValueType));
            builderParameterDiag.SetAttributeOfflineAccess(AccessRight.NoAccess);
            builderParameterDiag.SetAttributeOnlineAccess(AccessRight.NoAccess);
            builderParameterDiag.SetAttributeDownload(true);
            builderParameterDiag.SetAttributeFunctional(false);
            builderParameterDiag.AddCustomType(CANOpenConstants.CAN_DIAG_CONFIRMATION_TYPE);
            builderParameterDiag.SetAttributeDiag(DiagType.AcknowledgeError);
            builderParameterDiag.SetDescription(builderStringRef_DiagAck);

            // The CAN parameter section collects device type, node id, baudrate, options, identity
            // and the optional node guarding, heartbeat, time stamp, sync and emergency data.
            _psCANparameter = AddParameterSection(builderDeviceConnector, null, "CANParameter", "CAN-Parameter");

            // The device type is written as an IEC hex literal: Convert.ToString with base 16
            // drops leading zeros, and ToUpperInvariant turns a–f into A–F. For example 0x000F0191
            // becomes "16#F0191".
            stValue = "16#" + (Convert.ToString(_edsFile.GetDeviceType(), 16)).ToUpperInvariant();
            AddParameter(0x1000000, _psCANparameter, stValue, "std:UDINT", null, "DeviceType", "Device-Type", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.Read);
            // Node-ID has id 1, uses the node-id range type, is downloaded and is read/write. Its
            // value is 1 for an EDS, and for a DCF the file's value or 1 when that value is 0.
            AddParameter(1, _psCANparameter, cNode_ID.ToString(), CANOpenConstants.CAN_RANGETYPE_NODEID, null, "Node-ID", "Node-ID", CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.ReadAndWrite);

            if (_edsFile.IsCANopenDCF)
            {
                // The configured baudrate is added only for a DCF and only when DCFGetBaudrate
                // returns nonzero. It is read-only, has id 18 and is not downloaded.
                UInt16 uiBaudrate = _edsFile.DCFGetBaudrate();
                if (uiBaudrate != 0)
                {
                    AddParameter(18, _psCANparameter, uiBaudrate.ToString(), "std:UINT", null, "ConfiguredBaudrate", "Configured Baudrate", false, false, AccessType.Read);
                }
            }

            // The explicit PDO deactivation flag always starts FALSE, is read-only and is not
            // downloaded. Its id is a constant cast to int.
            AddParameter((int)CANOpenConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO, _psCANparameter, "FALSE", "std:BOOL", null, CANOpenConstants.CAN_PARAMETER_EXPLICITDEACTIVATEPDO, "Explicit Deactivate PDOs", false, false, AccessType.Read);

            #region NodeGuarding

            // Guard time and life time factor are printed in decimal into one struct at 0x100C000.
            // The struct is read-only online and read/write offline.
            if (((cFunktionalitaet & CANOpen_SupportedModes.NodeGuarding) == CANOpen_SupportedModes.NodeGuarding))
            {
                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_NODEGUARDING);
                stValue = Convert.ToString(_edsFile.GetGuardTime(), 10);
                builderValueType.AddElementValue(CANOpenConstants.CAN_NODEGUARDING_GUARDTIME, stValue);
                stValue = Convert.ToString(_edsFile.GetLifeTimeFactor(), 10);
                builderValueType.AddElementValue(CANOpenConstants.CAN_NODEGUARDING_LIFETIMEFACTOR, stValue);

                builderStringRef = _builder.AddStringRef(null, "NodeguardingParameters", "Nodeguarding");
                builderParameter = _psCANparameter.AddParameter(0x100C000, CANOpenConstants.CAN_STRUCT_NODEGUARDING, builderStringRef, builderValueType);
                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                builderParameter.SetAttributeOfflineAccess((AccessRight.WriteOnly | AccessRight.ReadOnly));
            }

            #endregion

            #region Heartbeating

            // A heartbeat section exists when either heartbeat direction is supported. Consumer
            // entries and the producer time are then added separately, each according to its own
            // flag.
            if (((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatConsuming) == CANOpen_SupportedModes.HeartbeatConsuming) ||
                ((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatProducing) == CANOpen_SupportedModes.HeartbeatProducing))
            {
                _psHeartbeatParameter = AddParameterSection(_psCANparameter, null, "Heartbeat_Section", "Heartbeating");

                if (((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatConsuming) == CANOpen_SupportedModes.HeartbeatConsuming))
                {
                    builderSectionParameter = AddParameterSection(_psHeartbeatParameter, null, "HeartbeatConsuming_Section", "Heartbeat-Consuming");
                    // Consumer entry ids start at this fixed value and rise by 16 per entry, so
                    // the n-th entry gets the start value plus 16·(n−1).
                    Int32 iSubParameterNR = 285302800;
                    // Subindices 1 through count−1 of object 0x1016 are read, where count is
                    // GetSubNumber(0x1016, true). A count of 0 or 1 adds no consumer entries, but
                    // the empty section remains.
                    int cNrOfHeartbeats = _edsFile.GetSubNumber(0x1016, true);
                    for (int i = 1; i <= (cNrOfHeartbeats-1); i++)
                    {
                        int cPartendValue = _edsFile.ReadIntValue(0x1016, i, "0");
                        // Each entry packs the node id into bits 16–23 and the time into bits
                        // 0–15. For example 0x00050064 gives node 5 and 100 ms. Bits 24–31 are
                        // ignored, and an entry missing from the file reads as "0", giving node 0
                        // and time 0.
                        UInt16 cValue_Node_ID = (ushort)((cPartendValue & 0xff0000) >> 16);
                        UInt16 cValue_Heartbeat_Time = (ushort)(cPartendValue & 0xffff);

                        builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_HEARTBEAT);
                        stValue = Convert.ToString(cValue_Node_ID, 10).ToUpperInvariant();
                        builderValueType.AddElementValue(CANOpenConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID, stValue);
                        stValue = Convert.ToString(cValue_Heartbeat_Time, 10);
                        builderValueType.AddElementValue(CANOpenConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME, stValue);

                        builderStringRef = _builder.AddStringRef(null, "HeartbeatConsumingParameters" + i.ToString(), "Heartbeat-Consuming" + i.ToString());
                        builderParameter = builderSectionParameter.AddParameter(iSubParameterNR,
                                                                                CANOpenConstants.CAN_STRUCT_HEARTBEAT,
                                                                                builderStringRef,
                                                                                builderValueType);
                        builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                        builderParameter.SetAttributeOfflineAccess((AccessRight.WriteOnly | AccessRight.ReadOnly));
                        builderParameter.SetAttributeDownload(false);
                        iSubParameterNR += 16;
                    }
                }

                if (((cFunktionalitaet & CANOpen_SupportedModes.HeartbeatProducing) == CANOpen_SupportedModes.HeartbeatProducing))
                {
                    // The producer time is printed in decimal and stored at 0x1017000 in the
                    // heartbeat section. It is downloaded and read/write.
                    stValue = Convert.ToString(_edsFile.GetHeartbeatProducerTime(), 10);
                    AddParameter(0x1017000, _psHeartbeatParameter, stValue, "std:UINT", null, "HeartbeatProducerTime", "Heartbeat-Producer Time", CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.ReadAndWrite);
                }
            }

            #endregion Heartbeating

            #region Timestamp

            if (((cFunktionalitaet & CANOpen_SupportedModes.TimeStamp) == CANOpen_SupportedModes.TimeStamp))
            {
                // Bit 30 of the time COBID means producing and bit 31 means consuming. When both
                // are set, consuming wins and producing is cleared; for example 0xC0000100 gives
                // consuming TRUE and producing FALSE.
                UInt32 ulCOBID = _edsFile.GetTimeCOBID();
                bool cProducingEnabled = ((ulCOBID & 0x40000000) != 0);
                bool cConsumingEnabled = ((ulCOBID & 0x80000000) != 0);
                if (cConsumingEnabled)
                {
                    cProducingEnabled = false;
                }

                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_TIMESTAMP);
                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_CONSUMING_ENABLE, cConsumingEnabled ? "TRUE" : "FALSE");
                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_ENABLE, cProducingEnabled ? "TRUE" : "FALSE");
                // The stored COBID keeps the flag bits, so 0xC0000100 is written as "16#C0000100".
                // The struct is not downloaded and has no online access.
                stValue = "16#" + Convert.ToString(ulCOBID, 16).ToUpperInvariant();
                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_COBID, stValue);

                builderStringRef = _builder.AddStringRef(null, "TimeStampParameters", "Time Stamp");
                builderParameter = _psCANparameter.AddParameter(0x1012000, CANOpenConstants.CAN_STRUCT_TIMESTAMP, builderStringRef, builderValueType);
                builderParameter.SetAttributeOfflineAccess((AccessRight.WriteOnly | AccessRight.ReadOnly));
                builderParameter.SetAttributeOnlineAccess(AccessRight.NoAccess);
                builderParameter.SetAttributeDownload(false);
            }

            #endregion Timestamp

            #region Sync

            if (((cFunktionalitaet & CANOpen_SupportedModes.Sync) == CANOpen_SupportedModes.Sync))
            {
                // The sync section holds one struct at 0x1005000 with the COBID in upper-case hex
                // and the cycle period in decimal. The struct is read-only online and is not
                // downloaded.
                builderSectionParameter = AddParameterSection(_psCANparameter, null, "Sync_Section", "Sync");

                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_SYNC);
                stValue = "16#" + Convert.ToString(_edsFile.GetSyncCOBID(), 16).ToUpperInvariant();
                builderValueType.AddElementValue(CANOpenConstants.CAN_SYNC_SYNCCOBID, stValue);
                stValue = Convert.ToString(_edsFile.GetCommCyclePeriod(), 10);
                builderValueType.AddElementValue(CANOpenConstants.CAN_SYNC_COMMCYCLEPERIOD, stValue);

                builderStringRef = _builder.AddStringRef(null, "SyncParameters", "Sync-General Parameters");
                builderParameter = builderSectionParameter.AddParameter(0x1005000, CANOpenConstants.CAN_STRUCT_SYNC, builderStringRef, builderValueType);
                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                builderParameter.SetAttributeDownload(false);

                // A subindex of -1 asks for the object as a whole. The window length at 0x1007000
                // is added only when object 0x1007 exists.
                if (_edsFile.HasObject(0x1007, -1))
                {
                    UInt32 ulValue = _edsFile.GetSyncWindowLength();
                    stValue = ulValue.ToString().ToUpperInvariant();
                    AddParameter(0x1007000, builderSectionParameter, stValue, "std:UDINT", null, "SyncWindowLength", "Synchronous Window Length", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.ReadAndWrite);
                }
            }

            #endregion Sync

            #region EMCY

            if (((cFunktionalitaet & CANOpen_SupportedModes.Emergency) == CANOpen_SupportedModes.Emergency))
            {
                builderSectionParameter = AddParameterSection(_psCANparameter, null, "EMCY_Section", "Emergency");

                // The emergency COBID text is wrapped in single quotes before CalcCobID resolves
                // it against the node id.
                stValue = "'" + _edsFile.GetEmergencyCOBID() + "'";

                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_EMERGENCY);
                UInt32 ulCOBID_Eval = _edsFile.CalcCobID(@stValue, cNode_ID);
                // Emergency counts as disabled when bit 31 is set or the resolved value is 0 or 1.
                // Any other value enables it.
                if (((ulCOBID_Eval & 0x80000000) == 0x80000000) ||
                    (ulCOBID_Eval == 0x0001) ||
                    (ulCOBID_Eval == 0x0000))
                {
                    builderValueType.AddElementValue(CANOpenConstants.CAN_EMERGENCY_ENABLE, "FALSE");
                }
                else
                {
                    builderValueType.AddElementValue(CANOpenConstants.CAN_EMERGENCY_ENABLE, "TRUE");
                }
                // The access type comes from subindex 0 of 0x1014 when it exists, otherwise from
                // the object as a whole, otherwise it stays Read. It sets the access of the
                // generic COBID parameter and the offline access of the emergency struct.
                AccessType eType = AccessType.Read;
                if (_edsFile.HasObject(0x1014, 0))
                {
                    eType = _edsFile.GetAccessType(0x1014, 0);
                }
                else if (_edsFile.HasObject(0x1014, -1))
                {
                    eType = _edsFile.GetAccessType(0x1014, -1);
                }

                // A value of 0 or 1 falls back to 0x80 plus the node id, written with lower-case
                // hex. For example node 5 gives "16#85", and the generic COBID string becomes
                // '$NODEID+16#80'.
                if ((ulCOBID_Eval == 0x0000) ||
                    (ulCOBID_Eval == 0x0001))
                {
                    stValue = "16#" + ((cNode_ID + 0x80).ToString("x"));
                    builderValueType.AddElementValue(CANOpenConstants.CAN_EMERGENCY_EMCYCOBID, stValue);
                    stValue = "'$NODEID+16#80'";
                    AddParameter(0x1014001,
                                                            builderSectionParameter,
                                                            stValue,
                                                            "std:STRING",
                                                            null,
                                                            CANOpenConstants.CAN_EMERGENCY_GENERICEMCYCOBID,
                                                            "Generic Emergency COBID",
                                                            !CANOpenConstants.Download,
                                                            !CANOpenConstants.Functional,
                                                            eType);
                }
                else
                {
                    // Otherwise bit 31 is cleared and the generic string is written relative to
                    // the node id: COBID 0x85 with node 5 gives '$NODEID+16#80'. A DCF whose
                    // offset from the node id is not 0x80 gets the absolute form instead, for
                    // example 0x190 with node 5 gives '16#190'.
                    ulCOBID_Eval &= 0x7FFFFFFF;
                    builderValueType.AddElementValue(CANOpenConstants.CAN_EMERGENCY_EMCYCOBID, ("16#" + (Convert.ToString(ulCOBID_Eval, 16))));
                    stValue = "'$NODEID+16#" + Convert.ToString((ulCOBID_Eval - cNode_ID), 16) + "'";
                    if ((_edsFile.IsCANopenDCF == true) && ((ulCOBID_Eval - cNode_ID) != 0x80))
                    {
                        stValue = "'16#" + ulCOBID_Eval.ToString("x") + "'";
                    }
                    AddParameter(0x1014001,
                                                            builderSectionParameter,
                                                            stValue,
                                                            "std:STRING",
                                                            null,
                                                            CANOpenConstants.CAN_EMERGENCY_GENERICEMCYCOBID,
                                                            "Generic Emergency COBID",
                                                            !CANOpenConstants.Download,
                                                            !CANOpenConstants.Functional,
                                                            eType);
                }

                builderStringRef = _builder.AddStringRef(null, "EMCYParameters", "Emergency-General Parameters");
                builderParameter = builderSectionParameter.AddParameter(0x1014000,
                                                                        CANOpenConstants.CAN_STRUCT_EMERGENCY,
                                                                        builderStringRef,
                                                                        builderValueType);
                // Read or Const access makes the struct read-only offline; every other access type
                // makes it read/write. Online it is always read-only.
                if ((eType == AccessType.Read) || (eType == AccessType.Const))
                {
                    builderParameter.SetAttributeOfflineAccess(AccessRight.ReadOnly);
                }
                else
                {
                    builderParameter.SetAttributeOfflineAccess((AccessRight.ReadOnly | AccessRight.WriteOnly));
                }
                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);

                // The inhibit time at 0x1015000 is placed inside the emergency section. It is
                // added only when the inhibit flag is set, and is printed in decimal.
                if (((cFunktionalitaet & CANOpen_SupportedModes.InhibitTime) == CANOpen_SupportedModes.InhibitTime))
                {
                    stValue = Convert.ToString(_edsFile.GetInhibitTime(), 10);
                    AddParameter(0x1015000, builderSectionParameter, stValue, "std:UINT", null, CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIME, "Inhibit Time", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.ReadAndWrite);
                }
            }

            #endregion EMCY

            // The options value is built next. Write DCF, create all SDOs, optional and
            // not-initialize are fixed to FALSE; reset-node is set by the 0x1011 logic that
            // follows.
            builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_BITFIELD_FLAGS_Options);
            builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE, "FALSE");
            builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS, "FALSE");
            builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL, "FALSE");
            builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE, "FALSE");

            // For a DCF, each entry of 0x1011 from 1 to its count is compared with a fixed
            // constant, and the first match gives the subindex. For an EDS, subindex 2 is
            // preferred over 1. No result leaves the string empty, which means RESETNODE is FALSE
            // and no ResetSubIndex parameter is added.
            if (_edsFile.HasObject(0x1011, -1))
            {
                stValue = String.Empty;
                if (_edsFile.IsCANopenDCF)
                {
                    int cNumber_of_entries = _edsFile.GetSubNumber(0x1011, true);
                    for (int i = 1; i <= cNumber_of_entries; i++)
                    {
                        int cValue = _edsFile.ReadIntValue(0x1011, i, "0");
                        if (cValue == 0x64616F6C)
                        {
                            stValue = i.ToString();
                            break;
                        }
                    }
                }
                else if (_edsFile.HasObject(0x1011, 2))
                {
                    stValue = "2";
                }
                else if (_edsFile.HasObject(0x1011, 1))
                {
                    stValue = "1";
                }
                if (!string.IsNullOrEmpty(stValue))
                {
                    builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "TRUE");
                    AddParameter(0x1011000, _psCANparameter, stValue, "std:USINT", null, "ResetSubIndex", "SubIndex for reset node", CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.ReadAndWrite);
                }
                else
                {
                    builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "FALSE");
                }
            }
            else
            {
                builderValueType.AddElementValue(CANOpenConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "FALSE");
            }

            builderStringRef = _builder.AddStringRef(null, "GeneralOptions", "General Options");
            // General options use id 2 and are read-only online.
            builderParameter = _psCANparameter.AddParameter(2, CANOpenConstants.CAN_BITFIELD_FLAGS_Options, builderStringRef, builderValueType);
            builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);

            // Identity subentries 1–3 of 0x1018 each become a DWORD parameter, and only when that
            // subentry exists. The id is 0x10000000 + index·0x1000 + sub·0x10, so the vendor id
            // gets 0x11018010, product code 0x11018020 and revision 0x11018030.
            int mobjectnr = 0x1018;
            int msubobjectnr = 1;
            if (_edsFile.HasObject(mobjectnr, msubobjectnr))
            {
                uint vendornr = 0;
                // The bool result is not checked; the printed text is whatever the out parameter
                // holds afterwards. Among the identity entries only the vendor id keeps download
                // enabled.
                _edsFile.GetVendorNumber(out vendornr);
                stValue = vendornr.ToString();
                mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10);
                builderParameter = AddParameter(mHierarchieInformation, _psCANparameter, stValue, "std:DWORD", null, "Vendor_id", "Vendor ID", true, false, AccessType.ReadAndWrite);
            }

            mobjectnr = 0x1018;
            msubobjectnr = 2;
            if (_edsFile.HasObject(mobjectnr, msubobjectnr))
            {
                uint productnr = 0;
                // Product code and revision are switched back to no download right after being
                // added, because AddParameter was called with download true.
                _edsFile.GetProductNumber(out productnr);
                stValue = productnr.ToString();
                mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10);
                builderParameter = AddParameter(mHierarchieInformation, _psCANparameter, stValue, "std:DWORD", null, "Product_code", "Product Code", true, false, AccessType.ReadAndWrite);
                builderParameter.SetAttributeDownload(false);
            }

            mobjectnr = 0x1018;
            msubobjectnr = 3;
            if (_edsFile.HasObject(mobjectnr, msubobjectnr))
            {
                uint revisionnampr = 0;
                _edsFile.GetProductRevision(out revisionnampr);
                stValue = revisionnampr.ToString();
                mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10);
                builderParameter = AddParameter(mHierarchieInformation, _psCANparameter, stValue, "std:DWORD", null, "Product_revision", "Product Revision", true, false, AccessType.ReadAndWrite);
                builderParameter.SetAttributeDownload(false);
            }

            // The PDO autoconfig flag is added only for a DCF with modules. It has id 256, default
            // FALSE, no access in either direction, no download and is not functional.
            if (bHasModules && _edsFile.IsCANopenDCF)
            {
                builderStringRef = _builder.AddStringRef(null, "PDO_Autoconfig", "PDO Autoconfig");
                builderValueType = _builder.CreateValueType("std:BOOL");
                builderValueType.SetDefaultValue("FALSE");
                builderParameter = _psCANparameter.AddParameter(256, "std:BOOL", builderStringRef, builderValueType);
                builderParameter.SetAttributeOfflineAccess(AccessRight.NoAccess);
                builderParameter.SetAttributeOnlineAccess(AccessRight.NoAccess);
                builderParameter.SetAttributeDownload(false);
                builderParameter.SetAttributeFunctional(false);
            }

            #region PDOs

            // The PDO section first holds the granularity at id 3. Its value is typed with the
            // 0–64 range type and printed in decimal.
            _psPDOs = AddParameterSection(builderDeviceConnector, null, "PDOs", "PDOs");

            stValue = Convert.ToString(_edsFile.GetGranularity(), 10);
            builderParameter = AddParameter(3, _psPDOs, stValue, CANOpenConstants.CAN_RANGETYPE_GRANULARITY, null, "Granularity", "Granularity", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.Read);

            #region RxPDOs

            _psRxPDOs = AddParameterSection(_psPDOs, null, "RxPDOs", "RxPDOs");
            // cSDOPDOMapper maps each communication object index to its final COBID. The mapping
            // blocks look up index − 0x200, so 0x1600 looks at 0x1400 and 0x1A00 looks at 0x1800.
            // Hashtable.Add throws ArgumentException on a duplicate key; each communication index
            // is added at most once per block.
            Hashtable cSDOPDOMapper = new Hashtable();
            Int32 cNrOfPDOs = (ushort)0;

            _psAvailableRXPDOs = AddParameterSection(_psRxPDOs, null, "AvailableRxPDOs", "available RxPDOs");

            // The condition reduces to "no modules, or a DCF". In that case the RxPDO
            // communication objects 0x1400–0x15FF are built in detail. An EDS with modules only
            // counts them.
            if ((bHasModules == false) || ((_edsFile.IsCANopenDCF == true) && (bHasModules != false)))
            {
                for (mobjectnr = 0x1400; mobjectnr <= 0x15FF; mobjectnr++)

                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        cNrOfPDOs++;

                        // Section key and display text come from the index in upper-case hex, so
                        // 0x1400 gives "PDO0x1400" shown as "PDO 16#1400".
                        stValue = "PDO0x" + Convert.ToString(mobjectnr, 16).ToUpperInvariant();
                        stValue_COBID = "PDO 16#" + Convert.ToString(mobjectnr, 16).ToUpperInvariant();
                        builderSectionParameter = AddParameterSection(_psAvailableRXPDOs, null, stValue, stValue_COBID);
                        builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER);

                        // bDynamicObjectAccess starts true and turns false once the resolved COBID
                        // has bit 31 set. It controls whether the communication struct is
                        // downloaded.
                        bool bDynamicObjectAccess = true;
                        bool bDynamicObject;
                        uint ulValue;
                        int cValue;
                        IBuilderValueType builderValueType3;

                        // For RxPDOs only subindices 0–2 are read. The upper bound is the smaller
                        // of the object's sub count and 3.
                        for (msubobjectnr = 0; msubobjectnr < ((_edsFile.GetSubNumber(mobjectnr, true) < 3) ? _edsFile.GetSubNumber(mobjectnr, true) : 3); msubobjectnr++)
                        {
                            switch (msubobjectnr)
                            {
                                case 0:
                                    // Subindex 0 sets the RxPDO defaults: both timer flags FALSE,
                                    // and inhibit and event time 0. No later Rx subindex overrides
                                    // these values.
                                    builderValueType3 = _builder.CreateValueType(CANOpenConstants.CAN_BITFIELD_PDO_PARAMETER);
                                    builderValueType3.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, "FALSE");
                                    builderValueType3.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, "FALSE");
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, builderValueType3);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIME, "0");
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIME, "0");
                                    break;
                                case 1:
                                    // For an EDS, the COBID is handled like this: a resolved 0
                                    // takes GetDefaultPDOCOBID with false; text containing $NODEID
                                    // keeps the relative form '$NODEID+16#…' built from the
                                    // one-argument CalcCobID; anything else becomes absolute
                                    // '16#…'. ulValue always keeps the node-resolved number.
                                    stValue = _edsFile.GetValue(mobjectnr, 1);
                                    bDynamicObject = (stValue.ToLowerInvariant().Contains("$nodeid"));

                                    ulValue = _edsFile.CalcCobID(stValue, cNode_ID);
                                    if (_edsFile.IsCANopenEDS)
                                    {
                                        if (ulValue == 0)
                                        {
                                            GetDefaultPDOCOBID(mobjectnr, out ulValue, out stValue, false);
                                        }
                                        else if (bDynamicObject)
                                        {
                                            stValue = "'$NODEID+16#" + Convert.ToString(_edsFile.CalcCobID(stValue), 16) + "'";
                                        }
                                        else
                                        {
                                            stValue = "'16#" + Convert.ToString(ulValue, 16) + "'";
                                        }
                                    }
                                    else if (ulValue == 0)
                                    {
                                        // For a DCF whose COBID resolves to 0, only the first four
                                        // objects up to 0x1403 try the file's default value. That
                                        // default is resolved relative or absolute depending on
                                        // whether it contains $NODEID.
                                        if (mobjectnr <= 0x1403)
                                        {
                                            stValue = _edsFile.GetDefaultValue(mobjectnr, 1);
                                            bDynamicObject = (stValue.ToLowerInvariant().Contains("$nodeid"));
                                            if (bDynamicObject)
                                            {
                                                ulValue = _edsFile.CalcCobID(stValue);
                                            }
                                            else
                                            {
                                                ulValue = _edsFile.CalcCobID(stValue, cNode_ID);
                                            }
                                        }
                                        // If the value is still 0, GetDefaultPDOCOBID supplies it.
                                        // A nonzero default gets bit 31 set. In both cases the
                                        // string GetDefaultPDOCOBID returned is replaced by the
                                        // formatting that follows.
                                        if (ulValue == 0)
                                        {
                                            GetDefaultPDOCOBID(mobjectnr, out ulValue, out stValue, true);
                                        }
                                        else
                                        {
                                            ulValue = ulValue | 0x80000000;
                                        }
                                        // For example, a default of 0x205 without $NODEID becomes
                                        // ulValue 0x80000205 and the string '16#80000205'. The
                                        // $NODEID prefix is used when the last text checked
                                        // contained $NODEID.
                                        stValue = "'16#";
                                        if (bDynamicObject)
                                        {
                                            stValue = "'$NODEID+16#";
                                        }
                                        stValue = stValue + Convert.ToString(ulValue, 16) + "'";
                                    }
                                    else
                                    {
                                        // A DCF whose COBID resolves to nonzero is always written
                                        // absolute, for example '16#181'.
                                        stValue = "'16#" + Convert.ToString(ulValue, 16) + "'";
                                    }
                                    // The generic COBID string goes to index·0x1000 + 1, which is
                                    // 0x1400001 for 0x1400. It is not downloaded and is
                                    // read/write.
                                    AddParameter(mobjectnr * 0x1000 + 1,
                                                                        builderSectionParameter,
                                                                        stValue,
                                                                        "std:STRING",
                                                                        null,
                                                                        "GenericPDOCOBID",
                                                                        "Generic COBID",
                                                                        !CANOpenConstants.Download,
                                                                        !CANOpenConstants.Functional,
                                                                        AccessType.ReadAndWrite);
                                    // The final COBID is recorded for the mapping pass. It also
                                    // goes into the struct in lower-case hex, for example
                                    // "16#80000205".
                                    cSDOPDOMapper.Add(mobjectnr, ulValue);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_COBID,
                                                                    "16#" + (ulValue.ToString("x")));

                                    if ((ulValue & 0x80000000) != 0)
                                    {
                                        bDynamicObjectAccess = false;
                                    }
                                    break;
                                case 2:
                                    // A value of -1 means the transmission type is absent, and a
                                    // DCF then falls back to its default value. Values below 0,
                                    // from 241 to 253 and above 255 become 255, so 250 gives
                                    // "16#FF". Values 0–240, 254 and 255 are kept.
                                    cValue = _edsFile.ReadIntValue(mobjectnr, 2, "-1");
                                    if ((_edsFile.IsCANopenDCF == true) && (cValue == -1))
                                    {
                                        cValue = _edsFile.ReadIntDefaultValue(mobjectnr, 2, "-1");
                                    }
                                    if (((cValue > 240) && (cValue < 254)) ||
                                    ((cValue > 255) || (cValue < 0)))
                                    {
                                        cValue = 255;
                                    }
                                    stValue = "16#" + Convert.ToString(cValue, 16).ToUpperInvariant();
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, stValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Parameter names number the PDOs from 1 by offset, so 0x1401 gives
                        // "RxPDOCommunicationParameter2". The display text uses lower-case hex,
                        // "PDO 16#1401".
                        stValue = "RxPDOCommunicationParameter" + Convert.ToString((mobjectnr - 0x1400 + 1), 10);

                        stValue_COBID = "PDO 16#" + Convert.ToString(mobjectnr, 16);

                        builderStringRef = _builder.AddStringRef(null, stValue, stValue_COBID);
                        // The struct sits at index·0x1000, which is 0x1400000 for 0x1400, one
                        // below its generic COBID string. It is read-only online and downloaded
                        // only while bDynamicObjectAccess is true.
                        builderParameter = builderSectionParameter.AddParameter((mobjectnr * 0x1000), CANOpenConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER, builderStringRef, builderValueType);
                        builderParameter.SetAttributeDownload(bDynamicObjectAccess);
                        builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    }
            }
            else
            {
                for (mobjectnr = 0x1400; mobjectnr <= 0x15FF; mobjectnr++)
                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        cNrOfPDOs++;
                    }
            }
            // The RxPDO count is written in decimal at id 4. It equals the number of existing
            // objects in 0x1400–0x15FF in both branches.
            stValue = Convert.ToString(cNrOfPDOs, 10);
            builderParameter = AddParameter(4, _psRxPDOs, stValue, "std:UINT", null, "NrOfRXPDO", "NrOfSupportedRXPDOs", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.Read);

            #region RxPDOMapping

            mobjectnr = 0x1600;
            msubobjectnr = 0;

            _psRxPDOMapping = AddParameterSection(_psRxPDOs, null, "RxPDOMappings", "RxPDO-Mappings");
            // The RxPDO mapping objects 0x1600–0x17FF are built under the same "no modules, or a
            // DCF" condition as the communication objects.
            if ((bHasModules == false) || ((_edsFile.IsCANopenDCF == true) && (bHasModules != false)))
            {
                for (; mobjectnr <= 0x17FF; mobjectnr++)

                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        // The key is "automappdo" followed by the lower-case hex of the
                        // communication index, so 0x1600 looks for "automappdo1400". The value
                        // must be exactly "1" in any tool section. Once set, a later section
                        // cannot clear the flag.
                        bool bTransferAddress = false;
                        foreach (IniSection plToolSection in nplToolSections)
                        {
                            string stKey = "automappdo" + (mobjectnr - 0x200).ToString("x");
                            IniSectionEntry nplAutomap = plToolSection.GetSectionEntry(stKey);
                            if ((nplAutomap != null) && (nplAutomap.GetValue() == "1"))
                            {
                                bTransferAddress = true;
                            }
                        }

                        // Section keys use the communication index in hex, for example
                        // "RxMapping1400" displayed as "PDO 16#1400".
                        builderSectionParameter = AddParameterSection(_psRxPDOMapping, null, "RxPDOMapping" + Convert.ToString(mobjectnr - 0x200, 16), "PDO 16#" + Convert.ToString(mobjectnr - 0x200, 16));

                        // When no communication object was recorded, the COBID defaults to
                        // 0x80000000. Such a mapping is then treated as disabled: it is not
                        // downloaded and creates no channels.
                        UInt32 cMappingValue = 0x80000000;
                        if (cSDOPDOMapper.ContainsKey(mobjectnr - 0x200))
                        {
                            cMappingValue = (uint)(cSDOPDOMapper[(mobjectnr - 0x200)]);
                        }
                        // Subindices 1 through count−1 are read, where count is
                        // GetSubNumber(mobjectnr, false).
                        for (msubobjectnr = 1; msubobjectnr <= ((_edsFile.GetSubNumber(mobjectnr, false)) - 1); msubobjectnr++)
                        {
                            uint cMappingObjectIndex;
                            uint cMappingObjectSubindex;
                            uint ucSize;

                            // When GetMapping fails, a DCF whose PDO is disabled retries with the
                            // file's default mapping. In every other case the out values from
                            // GetMapping are used as they are.
                            if (_edsFile.GetMapping(mobjectnr, msubobjectnr, out cMappingObjectIndex, out cMappingObjectSubindex, out ucSize) == false)
                            {
                                if (_edsFile.IsCANopenDCF && ((cMappingValue & 0x80000000) != 0))
                                {
                                    _edsFile.GetDefaultMapping(mobjectnr, msubobjectnr, out cMappingObjectIndex, out cMappingObjectSubindex, out ucSize);
                                }
                            }

                            // Entries whose index, subindex and size are all zero produce nothing.
                            if ((cMappingObjectIndex != 0) || (cMappingObjectSubindex != 0) || (ucSize != 0))
                            {
                                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_PDO_MAPPING);

                                // Index and subindex are written in upper-case hex and the length
                                // in decimal. For example 0x6000, sub 1, size 8 gives "16#6000",
                                // "16#1" and "8".
                                stValue = "16#" + Convert.ToString(cMappingObjectIndex, 16).ToUpperInvariant();
                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, stValue);
                                stValue = "16#" + Convert.ToString(cMappingObjectSubindex, 16).ToUpperInvariant();
                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, stValue);
                                stValue = Convert.ToString(ucSize, 10);
                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, stValue);

                                // The label comes from the subentry's name when that subentry
                                // exists, otherwise from the object's name.
                                if (_edsFile.HasObject((int)cMappingObjectIndex, (int)cMappingObjectSubindex))
                                {
                                    stValue_COBID = _edsFile.GetObjectName((int)cMappingObjectIndex, (int)cMappingObjectSubindex);
                                }
                                else
                                {
                                    stValue_COBID = _edsFile.GetObjectName((int)cMappingObjectIndex, -1);
                                }

                                // For 0x1600 sub 1 the name is "RxMapping160001" and the id is
                                // 0x10000000 + 0x1600000 + 0x10 = 0x11600010. The entry is
                                // downloaded only when the COBID's bit 31 is clear.
                                stValue = "RxMapping" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                builderStringRef = _builder.AddStringRef(null, stValue, stValue_COBID);
                                mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10);
                                builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation, CANOpenConstants.CAN_STRUCT_PDO_MAPPING, builderStringRef, builderValueType);
                                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                builderParameter.SetAttributeDownload(((cMappingValue & 0x80000000) != 0) ? false : true);

                                // With the automap flag set, a DWORD pointer parameter is added at
                                // id +2, for example 0x11600012. Its default is the decimal form
                                // of id +1, which is the channel id. It is hidden offline,
                                // read-only online and tagged POINTER_TO_IOCONFIGADDRESS.
                                if (bTransferAddress)
                                {
                                    stValue = "std:DWORD";
                                    builderValueType = _builder.CreateValueType(stValue);
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 1;
                                    // The default value is decimal text, so 0x11600011 becomes
                                    // "291504145".
                                    builderValueType.SetDefaultValue(mHierarchieInformation.ToString());
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 2;
                                    string stPointerName = "RxMappingAddress" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                    builderStringRef = _builder.AddStringRef(null, stPointerName, stValue_COBID);
                                    builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation, stValue, builderStringRef, builderValueType);
                                    builderParameter.SetAttributeOfflineAccess(AccessRight.NoAccess);
                                    builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                    builderParameter.AddCustomType("POINTER_TO_IOCONFIGADDRESS");
                                }

                                // With modules and a DCF, mapping entries stop here and the device
                                // itself gets no channel for them.
                                if (bHasModules && _edsFile.IsCANopenDCF)
                                {
                                    continue;
                                }

                                // An empty type string means no channel type could be determined.
                                // For subindex 0 the lookup is retried with -1, meaning the whole
                                // object. Casting -1 through uint and back to int gives -1 again,
                                // and the retried subindex is also used for the channel's label.
                                stValue = GetDatatypeForChannel((int)cMappingObjectIndex, (int)cMappingObjectSubindex);

                                if ((string.Compare(stValue, string.Empty) == 0) && (cMappingObjectSubindex == 0))
                                {
                                    int cNoSubindex = -1;
                                    cMappingObjectSubindex = (uint)cNoSubindex;
                                    stValue = GetDatatypeForChannel((int)cMappingObjectIndex, (int)cMappingObjectSubindex);
                                }

                                // A channel is created only when a type was found and the PDO is
                                // enabled. Rx mappings become output channels on the connector at
                                // id +1, for example 0x11600011, with default 0 and read-only
                                // online access.
                                if ((string.Compare(stValue, string.Empty) != 0) && ((cMappingValue & 0x80000000) == 0))
                                {
                                    builderValueType = _builder.CreateValueType(stValue);
                                    builderValueType.SetDefaultValue("0");
                                    stValue_COBID = "MappingChannel" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                    builderStringRef = _builder.AddStringRef(null, stValue_COBID, _edsFile.GetObjectName((int)cMappingObjectIndex, (int)cMappingObjectSubindex));
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 0x01;
                                    builderParameter = builderDeviceConnector.AddParameter(mHierarchieInformation, stValue, builderStringRef, builderValueType);
                                    builderParameter.SetAttributeChannel(ChannelType.OutputVariable);
                                    builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                }
                            }
                        }
                    }
                // The map is emptied before the TxPDO pass, so Tx lookups only see COBIDs recorded
                // for 0x1800–0x19FF.
                cSDOPDOMapper.Clear();
            }
            #endregion

            #endregion

            #region TxPDOs

            // The TxPDO part mirrors the Rx part. It differs in that subindices 0–5 are read,
            // subindex 0 decides the timer flags, the transmission-type rule is different, inhibit
            // time and event timer come from the file, and channels become inputs.
            _psTxPDOs = AddParameterSection(_psPDOs, null, "TxPDOs", "TxPDOs");

            _psAvailableTXPDOs = AddParameterSection(_psTxPDOs, null, "AvailableTxPDOs", "available TxPDOs");

            cNrOfPDOs = 0;

            if ((bHasModules == false) || ((_edsFile.IsCANopenDCF == true) && (bHasModules != false)))
            {
                for (mobjectnr = 0x1800; mobjectnr <= 0x19FF; mobjectnr++)

                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        cNrOfPDOs++;
                        stValue = "PDO0x" + Convert.ToString(mobjectnr, 16).ToUpperInvariant();
                        stValue_COBID = "PDO 16#" + Convert.ToString(mobjectnr, 16).ToUpperInvariant();
                        builderSectionParameter = AddParameterSection(_psAvailableTXPDOs, null, stValue, stValue_COBID);
                        builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER);

                        bool bDynamicObjectAccess = true;
                        bool bDynamicObject;
                        uint ulValue;
                        int cValue;
                        IBuilderValueType builderValueType3;

                        // The bound is the smaller of the sub count and 6. Subindex 4 has no case
                        // and falls through to default.
                        for (msubobjectnr = 0; msubobjectnr < ((_edsFile.GetSubNumber(mobjectnr, true)<6)?_edsFile.GetSubNumber(mobjectnr,true):6); msubobjectnr++)
                        {
                            switch (msubobjectnr)
                            {
                                case 0:
                                    builderValueType3 = _builder.CreateValueType(CANOpenConstants.CAN_BITFIELD_PDO_PARAMETER);
                                    // GetBase receives the text by reference and returns its base;
                                    // for base 10 or 16 the text is parsed in that base, otherwise
                                    // the sub count is used. Convert.ToInt32 throws
                                    // FormatException for text that is not valid in that base.
                                    stValue = _edsFile.GetValue(mobjectnr, 0);
                                    var iBase = CanEdsFile.GetBase(ref stValue);
                                    int cSub0_Value = 0;
                                    switch (iBase)
                                    {
                                        case 10:
                                        case 16:
                                            cSub0_Value = Convert.ToInt32(stValue, iBase);
                                            break;
                                        default:
                                            cSub0_Value = _edsFile.GetSubNumber(mobjectnr,true);
                                            break;
                                    }
                                    // Values above 5 become 2. Inhibit time counts as available
                                    // when the value is above 2, and the event timer only when it
                                    // is exactly 5. So 5 gives both TRUE, 3 gives inhibit only,
                                    // and 7 turns into 2, giving both FALSE.
                                    cSub0_Value = (cSub0_Value > 5) ? 2 : cSub0_Value;
                                    stValue = (cSub0_Value > 2) ? "TRUE" : "FALSE";
                                    builderValueType3.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, stValue);
                                    stValue = (cSub0_Value == 5) ? "TRUE" : "FALSE";
                                    builderValueType3.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, stValue);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, builderValueType3);
                                    break;
                                case 1:
                                    // The COBID follows the same rules as for RxPDOs. The DCF
                                    // default lookup here covers objects up to 0x1803.
                                    stValue = _edsFile.GetValue(mobjectnr, 1);
                                    bDynamicObject = (stValue.ToLowerInvariant().Contains("$nodeid"));

                                    ulValue = _edsFile.CalcCobID(stValue, cNode_ID);
                                    if (_edsFile.IsCANopenEDS)
                                    {
                                        if (ulValue == 0)
                                        {
                                            GetDefaultPDOCOBID(mobjectnr, out ulValue, out stValue, false);
                                        }
                                        else if (bDynamicObject)
                                        {
                                            stValue = "'$NODEID+16#" + Convert.ToString(_edsFile.CalcCobID(stValue), 16) + "'";
                                        }
                                        else
                                        {
                                            stValue = "'16#" + Convert.ToString(ulValue, 16) + "'";
                                        }
                                    }
                                    else if (ulValue == 0)
                                    {
                                        if (mobjectnr <= 0x1803)
                                        {
                                            stValue = _edsFile.GetDefaultValue(mobjectnr, 1);
                                            bDynamicObject = (stValue.ToLowerInvariant().Contains("$nodeid"));
                                            if (bDynamicObject)
                                            {
                                                ulValue = _edsFile.CalcCobID(stValue);
                                            }
                                            else
                                            {
                                                ulValue = _edsFile.CalcCobID(stValue, cNode_ID);
                                            }
                                        }
                                        if (ulValue == 0)
                                        {
                                            GetDefaultPDOCOBID(mobjectnr, out ulValue, out stValue, true);
                                        }
                                        else
                                        {
                                            ulValue = ulValue | 0x80000000;
                                        }
                                        stValue = "'16#";
                                        if (bDynamicObject)
                                        {
                                            stValue = "'$NODEID+16#";
                                        }
                                        stValue = stValue + Convert.ToString(ulValue, 16) + "'";
                                    }
                                    else
                                    {
                                        stValue = "'16#" + Convert.ToString(ulValue, 16) + "'";
                                    }
                                    AddParameter(mobjectnr * 0x1000 + 1,
                                                                        builderSectionParameter,
                                                                        stValue,
                                                                        "std:STRING",
                                                                        null,
                                                                        "GenericPDOCOBID",
                                                                        "Generic COBID",
                                                                        !CANOpenConstants.Download,
                                                                        !CANOpenConstants.Functional,
                                                                        AccessType.ReadAndWrite);
                                    cSDOPDOMapper.Add(mobjectnr, ulValue);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_COBID,
                                                                    "16#" + (ulValue.ToString("x")));
                                    if ((ulValue & 0x80000000) != 0)
                                    {
                                        bDynamicObjectAccess = false;
                                    }
                                    break;
                                case 2:
                                    // Values below 0, from 241 to 251 and above 255 become 255.
                                    // Values 0–240 and 252–255 are kept, so 252 gives "16#FC".
                                    cValue = _edsFile.ReadIntValue(mobjectnr, 2, "-1");
                                    if ((_edsFile.IsCANopenDCF == true) && (cValue == -1))
                                    {
                                        cValue = _edsFile.ReadIntDefaultValue(mobjectnr, 2, "-1");
                                    }
                                    if ((cValue < 0) ||
                                        ((cValue > 240) && (cValue < 252)) ||
                                        (cValue > 255))
                                    {
                                        cValue = 255;
                                    }
                                    stValue = "16#" + Convert.ToString(cValue, 16).ToUpperInvariant();
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, stValue);
                                    break;
                                case 3:
                                    // The DCF fallback to the default value applies to any
                                    // negative inhibit time. A value that is still negative
                                    // becomes 0, and the result is written in decimal.
                                    cValue = _edsFile.ReadIntValue(mobjectnr, 3, "-1");
                                    if ((_edsFile.IsCANopenDCF == true) && (cValue < 0))
                                    {
                                        cValue = _edsFile.ReadIntDefaultValue(mobjectnr, 3, "-1");
                                    }
                                    if (cValue < 0)
                                    {
                                        cValue = 0;
                                    }
                                    stValue = Convert.ToString(cValue, 10);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_INHIBITTIME, stValue);
                                    break;
                                case 5:
                                    // For the event timer the DCF fallback applies only to exactly
                                    // -1. Any negative result becomes 0, and the value is written
                                    // in decimal.
                                    cValue = _edsFile.ReadIntValue(mobjectnr, 5, "-1");
                                    if ((_edsFile.IsCANopenDCF == true) && (cValue == -1))
                                    {
                                        cValue = _edsFile.ReadIntDefaultValue(mobjectnr, 5, "-1");
                                    }
                                    if (cValue < 0)
                                    {
                                        cValue = 0;
                                    }
                                    stValue = Convert.ToString(cValue, 10);
                                    builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_EVENTTIME, stValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Names count from 0x1800, so 0x1800 gives "TxPDOCommunicationParameter1".
                        // The struct sits at index·0x1000, is read-only online, and is downloaded
                        // only while bDynamicObjectAccess is true.
                        stValue = "TxPDOCommunicationParameter" + Convert.ToString((mobjectnr - 0x1800 + 1), 10);
                        stValue_COBID = "PDO 16#" + Convert.ToString(mobjectnr, 16);
                        builderStringRef = _builder.AddStringRef(null, stValue, stValue_COBID);
                        builderParameter = builderSectionParameter.AddParameter((mobjectnr * 0x1000), CANOpenConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER, builderStringRef, builderValueType);
                        builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                        builderParameter.SetAttributeDownload(bDynamicObjectAccess);
                    }
            }
            else
            {
                for (mobjectnr = 0x1800; mobjectnr <= 0x19FF; mobjectnr++)

                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        cNrOfPDOs++;
                    }
            }

            // The TxPDO count is written in decimal at id 5. It counts the existing objects in
            // 0x1800–0x19FF in both branches.
            stValue = Convert.ToString(cNrOfPDOs, 10);
            builderParameter = AddParameter(5, _psTxPDOs, stValue, "std:UINT", null, "NrOfTXPDO", "NrOfSupportedTXPDOs", !CANOpenConstants.Download, !CANOpenConstants.Functional, AccessType.Read);

            #region TXPDOMapping

            mobjectnr = 0x1A00;
            msubobjectnr = 0;

            // TxPDO mappings 0x1A00–0x1BFF follow the same rules as the Rx mappings. The automap
            // key uses the communication index, for example "automappdo1800" for 0x1A00.
            _psTxPDOMapping = AddParameterSection(_psTxPDOs, null, "TxPDOMappings", "TxPDO-Mappings");
            if ((bHasModules == false) || ((_edsFile.IsCANopenDCF == true) && (bHasModules != false)))
            {
                for (; mobjectnr <= 0x1BFF; mobjectnr++)

                    if (_edsFile.HasObject(mobjectnr, -1))
                    {
                        bool bTransferAddress = false;
                        foreach (IniSection plToolSection in nplToolSections)
                        {
                            string stKey = "automappdo" + (mobjectnr - 0x200).ToString("x");
                            IniSectionEntry nplAutomap = plToolSection.GetSectionEntry(stKey);
                            if ((nplAutomap != null) && (nplAutomap.GetValue() == "1"))
                            {
                                bTransferAddress = true;
                            }
                        }

                        builderSectionParameter = AddParameterSection(_psTxPDOMapping, null, "TxPDOMapping" + Convert.ToString(mobjectnr - 0x200, 16), "PDO 16#" + Convert.ToString(mobjectnr - 0x200, 16));

                        UInt32 cMappingValue = 0x80000000;
                        if (cSDOPDOMapper.ContainsKey(mobjectnr - 0x200))
                        {
                            cMappingValue = (uint)(cSDOPDOMapper[(mobjectnr - 0x200)]);
                        }
                        for (msubobjectnr = 1; msubobjectnr <= ((_edsFile.GetSubNumber(mobjectnr, false)) - 1); msubobjectnr++)
                        {
                            uint cMappingObjectIndex;
                            uint cMappingObjectSubindex;
                            uint ucSize;

                            if (_edsFile.GetMapping(mobjectnr, msubobjectnr, out cMappingObjectIndex, out cMappingObjectSubindex, out ucSize) == false)
                            {
                                if (_edsFile.IsCANopenDCF && ((cMappingValue & 0x80000000) != 0))
                                {
                                    _edsFile.GetDefaultMapping(mobjectnr, msubobjectnr, out cMappingObjectIndex, out cMappingObjectSubindex, out ucSize);
                                }
                            }

                            if ((cMappingObjectIndex != 0) || (cMappingObjectSubindex != 0) || (ucSize != 0))
                            {
                                builderValueType = _builder.CreateValueType(CANOpenConstants.CAN_STRUCT_PDO_MAPPING);

                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, "16#" + Convert.ToString(cMappingObjectIndex, 16).ToUpperInvariant());

                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, "16#" + Convert.ToString(cMappingObjectSubindex, 16).ToUpperInvariant());

                                builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, Convert.ToString(ucSize, 10));

                                if (_edsFile.HasObject((int)cMappingObjectIndex, (int)cMappingObjectSubindex))
                                {
                                    stValue_COBID = _edsFile.GetObjectName((int)cMappingObjectIndex, (int)cMappingObjectSubindex);
                                }
                                else
                                {
                                    stValue_COBID = _edsFile.GetObjectName((int)cMappingObjectIndex, -1);
                                }

                                // For 0x1A00 sub 2 the id is 0x11A00020 and the name is
                                // "TxMapping1a0002", in lower-case hex from Convert.ToString.
                                mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10);
                                stValue = "TxMapping" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                builderStringRef = _builder.AddStringRef(null, stValue, stValue_COBID);
                                builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation, CANOpenConstants.CAN_STRUCT_PDO_MAPPING, builderStringRef, builderValueType);
                                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                builderParameter.SetAttributeDownload(((cMappingValue & 0x80000000) != 0) ? false : true);
                                if (bTransferAddress)
                                {
                                    stValue = "std:DWORD";
                                    builderValueType = _builder.CreateValueType(stValue);
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 1;
                                    builderValueType.SetDefaultValue(mHierarchieInformation.ToString());
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 2;
                                    string stPointerName = "TxMappingAddress" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                    builderStringRef = _builder.AddStringRef(null, stPointerName, stValue_COBID);
                                    builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation, stValue, builderStringRef, builderValueType);
                                    builderParameter.SetAttributeOfflineAccess(AccessRight.NoAccess);
                                    builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                    builderParameter.AddCustomType("POINTER_TO_IOCONFIGADDRESS");
                                }

                                // With modules and a DCF no channel is created for the mapping
                                // entry, just as for RxPDOs.
                                if (bHasModules && _edsFile.IsCANopenDCF)
                                {
                                    continue;
                                }

                                stValue = GetDatatypeForChannel((int)cMappingObjectIndex, (int)cMappingObjectSubindex);

                                if ((string.Compare(stValue, string.Empty) == 0) && (cMappingObjectSubindex == 0))
                                {
                                    int cNoSubindex = -1;
                                    cMappingObjectSubindex = (uint)cNoSubindex;
                                    stValue = GetDatatypeForChannel((int)cMappingObjectIndex, (int)cMappingObjectSubindex);
                                }

                                // Tx mappings become input channels at id +1 with default 0. They
                                // are created only when a type was found and the COBID's bit 31 is
                                // clear.
                                if ((string.Compare(stValue, string.Empty) != 0) && ((cMappingValue & 0x80000000) == 0))
                                {
                                    builderValueType = _builder.CreateValueType(stValue);
                                    builderValueType.SetDefaultValue("0");
                                    mHierarchieInformation = 0x10000000 + (mobjectnr * 0x1000) + (msubobjectnr * 0x10) + 0x01;
                                    stValue_COBID = "MappingChannel" + Convert.ToString((mobjectnr * 256) + msubobjectnr, 16);
                                    builderStringRef = _builder.AddStringRef(null, stValue_COBID, _edsFile.GetObjectName((int)cMappingObjectIndex, (int)cMappingObjectSubindex));
                                    builderParameter = builderDeviceConnector.AddParameter(mHierarchieInformation, stValue, builderStringRef, builderValueType);
                                    builderParameter.SetAttributeChannel(ChannelType.InputVariable);
                                    builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                }
                            }
                        }
                    }
                // The map is emptied after the Tx pass, leaving no COBIDs behind for later calls.
                cSDOPDOMapper.Clear();
            }
            #endregion

            #endregion

            #endregion

            #region SDO

            builderSectionParameter = null;

            // The SDO section is attached directly to the device connector, next to the CAN and
            // PDO sections.
            builderSectionParameter = AddParameterSection(builderDeviceConnector, null, "SDOs", "SDOs");
            List<string> nplDcfObjects = new List<string>();
            List<string> nplSequence = new List<string>();
            List<string> nplNeverSequence = new List<string>();

            // Three lists feed the SDOs: the list from GetUserSDO(true), the DCF-derived objects
            // and the list from GetUserSDO(false). For a DCF, strings found in either user list
            // are removed from the DCF list. List.Remove drops only the first equal string, so a
            // duplicate in the DCF list survives once.
            nplSequence = CANopenHelper.GetUserSDO(true, nplToolSections);
            nplNeverSequence = CANopenHelper.GetUserSDO(false, nplToolSections);

            if (_edsFile.IsCANopenDCF)
            {
                nplDcfObjects = CANopenHelper.GetDCFSDOList(_edsFile);

                foreach (string stHex in nplSequence)
                {
                    nplDcfObjects.Remove(stHex);
                }
                foreach (string stHex in nplNeverSequence)
                {
                    nplDcfObjects.Remove(stHex);
                }
            }

            #region SDOTimeout

            uint timeout = 0;
            // The timeout parameter has id 17 and is added only when the tool sections yield a
            // value above 0. Its unit is "us", and download is switched off when the value is
            // exactly 1000000.
            if (CANopenHelper.GetSDOTimeout(nplToolSections, out timeout))
            {
                if ((builderSectionParameter != null) && (timeout > 0))
                {
                    builderStringRef = _builder.AddStringRef(null, "unit_us", "us");
                    builderParameter = AddParameter(17, builderSectionParameter, timeout.ToString(), "std:UDINT", null, "SDO_Timeout", CANOpenConstants.CAN_PARAMETER_SDOTIMEOUT, true, false, AccessType.ReadAndWrite);
                    (builderParameter as IBuilderSetUnit).SetUnit(builderStringRef);
                    builderParameter.SetAttributeDownload(!(timeout == 1000000));
                }
            }

            #endregion

            #region SDO
            if (builderSectionParameter != null)
            {
                string finisched_description = "";
                Int32 nrOfSDOs = 0;

                // Passes 0, 1 and 2 walk the three lists in order, so SDO ids follow that order.
                // Only SDOs from pass 0 are tagged SendBeforeConfig.
                for (int i = 0; i < 3; i++)
                {
                    List<string> nplListToUse;
                    if (i == 0)
                    {
                        nplListToUse = nplSequence;
                    }
                    else if (i == 1)
                    {
                        nplListToUse = nplDcfObjects;
                    }
                    else
                    {
                        nplListToUse = nplNeverSequence;
                    }
                    foreach (string stHex in nplListToUse)
                    {
                        int dcf_mobjectnr = 0;
                        int sub_dcf_mobjectnr = 0;
                        // An entry is a hex index, optionally followed by "sub" and a hex
                        // subindex. "1017sub0" gives 0x1017 sub 0, and "6040" gives 0x6040 with
                        // -1. A part that fails TryParse becomes 0, and text with a second "sub"
                        // splits into three parts and keeps 0 and 0.
                        if (stHex.Contains("sub"))
                        {
                            char[] seperator = { ',' };
                            string stValueSplit = stHex.Replace("sub", ",");
                            string[] stValues = stValueSplit.Split(seperator);
                            if (stValues.Length == 2)
                            {
                                Int32.TryParse(stValues[0], System.Globalization.NumberStyles.AllowHexSpecifier, null, out dcf_mobjectnr);
                                Int32.TryParse(stValues[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out sub_dcf_mobjectnr);
                            }
                        }
                        else
                        {
                            Int32.TryParse(stHex, System.Globalization.NumberStyles.AllowHexSpecifier, null, out dcf_mobjectnr);
                            sub_dcf_mobjectnr = -1;
                        }
                        // Only existing entries whose access is neither Const nor Read, and whose
                        // value text is not empty, become SDOs.
                        if (_edsFile.HasObject(dcf_mobjectnr, sub_dcf_mobjectnr))
                        {
                            AccessType cAccessType = _edsFile.GetAccessType(dcf_mobjectnr, sub_dcf_mobjectnr);

                            if ((cAccessType != AccessType.Const) && (cAccessType != AccessType.Read))
                            {
                                // The value is lower-cased and "0x" becomes the IEC prefix, so
                                // "0x1F4" turns into "16#1f4".
                                string stValue_COBIDTmp = _edsFile.GetValue(dcf_mobjectnr, sub_dcf_mobjectnr).ToLowerInvariant();
                                string value_name = _edsFile.GetObjectName(dcf_mobjectnr, sub_dcf_mobjectnr);

                                if (stValue_COBIDTmp.Contains("0x"))
                                {
                                    stValue_COBIDTmp = stValue_COBIDTmp.Replace("0x", "16#");
                                }
                                if (string.IsNullOrEmpty(stValue_COBIDTmp) == false)
                                {
                                    int cDataTypeIndex = _edsFile.GetDataTypeIndex(dcf_mobjectnr, sub_dcf_mobjectnr);
                                    int data_size = 0;

                                    // The size in bits depends on the data type index: 1 gives 1;
                                    // 2 and 5 give 8; 3 and 6 give 16; 4, 7 and 8 give 32. Any
                                    // other index stays 0 and the object is skipped without taking
                                    // an SDO id.
                                    switch (cDataTypeIndex)
                                    {
                                        case 1:
                                            data_size = 1;
                                            break;
                                        case 2:
                                        case 5:
                                            data_size = 8;
                                            break;
                                        case 3:
                                        case 6:
                                            data_size = 16;
                                            break;
                                        case 4:
                                        case 7:
                                        case 8:
                                            data_size = 32;
                                            break;
                                        default:
                                            break;
                                    }

                                    if ((data_size <= (sizeof(Int32) * 8)) && (data_size > 0))
                                    {
                                        bool bSigned = false;
                                        const string structDataType_localSDO = "localTypes:Struct_SDOParameters";
                                        // Ids count up from 0x20001000 in the order SDOs are
                                        // accepted, so the first is 0x20001000 and the second
                                        // 0x20001001. The count parameter sits at 0x20000000.
                                        mHierarchieInformation = 0x20001000 + nrOfSDOs;
                                        builderValueType = _builder.CreateValueType(structDataType_localSDO);
                                        builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_INDEX, "16#" + dcf_mobjectnr.ToString("x"));

                                        // An object addressed as a whole, with subindex -1, is
                                        // written with subindex "16#0".
                                        if (sub_dcf_mobjectnr == -1)
                                        {
                                            builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_SUBINDEX, "16#0");
                                        }
                                        else
                                        {
                                            builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_SUBINDEX, "16#" + sub_dcf_mobjectnr.ToString("x"));
                                        }
                                        // The label key is "AutomapSDO" plus a 1-based number, and
                                        // the text is the object's name from the file.
                                        builderStringRef = _builder.AddStringRef(null, "AutomapSDO" + (nrOfSDOs + 1), value_name);

                                        // For data type 8, the struct value is "0" and the real
                                        // value goes into a separate REAL parameter at id
                                        // +0x10000, which is 0x20011000 for the first SDO. Commas
                                        // become dots, so "1,5" is stored as "1.5". Both
                                        // parameters share the same string ref.
                                        if (cDataTypeIndex == 8)
                                        {
                                            builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_VALUE, "0");
                                            IBuilderValueType builderValueType4;
                                            builderValueType4 = _builder.CreateValueType("std:REAL");
                                            stValue_COBIDTmp = stValue_COBIDTmp.Replace(',', '.');
                                            builderValueType4.SetDefaultValue(stValue_COBIDTmp);
                                            builderSectionParameter.AddParameter(mHierarchieInformation + 0x10000,
                                                                                "std:REAL",
                                                                                builderStringRef,
                                                                                builderValueType4);
                                        }
                                        else
                                        {
                                            // Types 2, 3 and 4 are tagged Signed and their value
                                            // is rewritten as an unsigned number. "-1" gives
                                            // 4294967295 and "16#ff" gives 255; text that fails to
                                            // parse gives 0. Other types keep their text
                                            // unchanged.
                                            if ((cDataTypeIndex == 2) || (cDataTypeIndex == 3) ||
                                                (cDataTypeIndex == 4))
                                            {
                                                bSigned = true;
                                                uint uiVal = 0;
                                                int iVal = 0;
                                                if (stValue_COBIDTmp.StartsWith("16#", StringComparison.Ordinal))
                                                {
                                                    uint.TryParse(stValue_COBIDTmp.Substring(3), NumberStyles.AllowHexSpecifier, null, out uiVal);
                                                }
                                                else
                                                {
                                                    int.TryParse(stValue_COBIDTmp, out iVal);
                                                    uiVal = (uint)iVal;
                                                }
                                                stValue_COBIDTmp = uiVal.ToString();
                                            }
                                            builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_VALUE, stValue_COBIDTmp);
                                        }
                                        // Size, abort-if-error, jump-to-line and line complete the
                                        // struct. The flags are always FALSE and the line is
                                        // always "16#0".
                                        builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_SIZE, data_size.ToString());
                                        builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_ABORTIFERROR, "FALSE");
                                        builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_JUMPTOLINE, "FALSE");
                                        builderValueType.AddElementValue(CANOpenConstants.CAN_PARAMETER_SDO_LINE, "16#0");
                                        builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation,
                                                                                                structDataType_localSDO,
                                                                                                builderStringRef,
                                                                                                builderValueType);
                                        builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);

                                        if (i == 0)
                                        {
                                            builderParameter.AddCustomType("SendBeforeConfig");
                                        }
                                        if (bSigned == true)
                                        {
                                            builderParameter.AddCustomType("Signed");
                                        }
                                        nrOfSDOs++;
                                    }
                                }
                            }
                        }
                    }
                }
                // The SDO count is a UINT at 0x20000000 whose default is the number of SDOs added,
                // 0 when none were.
                finisched_description = "std:UINT";

                builderValueType = _builder.CreateValueType(finisched_description);
                builderValueType.SetDefaultValue(nrOfSDOs.ToString());
                builderStringRef = _builder.AddStringRef(null, "NumberOfSDOParameters", "Number of SDO");
                mHierarchieInformation = 0x20000000;
                builderParameter = builderSectionParameter.AddParameter(mHierarchieInformation, finisched_description, builderStringRef, builderValueType);
                builderParameter.SetAttributeOnlineAccess(AccessRight.ReadOnly);
            }
            #endregion 

            #endregion

            #region Modules
            // The module check repeats the bHasModules condition: the module flag must be set and
            // at least one module must be listed.
            if ((_edsFile.bHasModules == true) && (_edsFile.Modules.Count > 0))
            {
                //additionally it is possible to create a Bus-Module, attention: a remote connector with the connectorId == 2 needs to be created at the moment!

                builderStringRef = _builder.AddStringRef(null, "CANopen-Module", "CANopen-Module");

                IBuilderVarAdapter builderAdapterModule;
                // The variable adapter allows up to 255 modules. The parent connector has id 257
                // and connector id 2, with host path 0. Its type string
                // "CANopen.Module.<DeviceID>.<sVersion>" is the same one each module's child
                // connector uses.
                builderAdapterModule = builderDevice.CreateVarAdapter();
                builderAdapterModule.SetMax(255);
                IBuilderConnector2 builderConnectorModule = builderDevice.AddConnector2(257, "CANopen.Module." + _edsFile.DeviceID + "." + sVersion, builderAdapterModule);
                builderConnectorModule.SetConnectorRole(ConnectorRole.Parent);
                builderConnectorModule.SetConnectorId(2);
                builderConnectorModule.SetHostPath(0);
                builderConnectorModule.SetInterfaceName(builderStringRef);
                // Hiding from the status page is applied only when the connector also implements
                // IBuilderConnector4.
                if (builderConnectorModule is IBuilderConnector4)
                {
                    ((builderConnectorModule as IBuilderConnector4)).SetHideInStatusPage(true);
                }

                // Modules are numbered 1 to N from the file but registered with ids from "0". Each
                // gets its own model name, description and module order code, no images, and the
                // shared "Vendor" string key.
                int cNrOfModules = _edsFile.GetNrOfSupportedModules();
                for (int i = 1; i <= cNrOfModules; i++)
                {
                    IBuilderStringRef builderStringRef_Model = _builder.AddStringRef(null, Convert.ToString(i - 1, 10) + ".ModelName", _edsFile.GetProductNameOfModule(i));
                    IBuilderStringRef builderStringRef_Desc = _builder.AddStringRef(null, "Module" + i.ToString() + ".Desc", "CANopen-Module for CAN-Device " + _edsFile.GetProductName() + " imported from " + _edsFile.GetFileName());
                    IBuilderStringRef builderStringRef_Vendor = _builder.AddStringRef(null, "Vendor", _edsFile.GetVendorName());
                    IBuilderDeviceInfo targetDeviceInfo = _builder.CreateDeviceInfo(builderStringRef_Model, builderStringRef_Desc, builderStringRef_Vendor, _edsFile.GetOrderCodeFromModule(i), null, null);
                    IBuilderModuleDevice2 builderCanopenModule = _builder.AddModuleDevice2(Convert.ToString(i - 1, 10), targetDeviceInfo);

                    IBuilderSlotAdapter builderSlotAdapterModules;
                    IBuilderConnector2 builderModuleConnector;

                    // Each module gets one slot adapter and one child connector with connector id
                    // 1 and host path -1. The child uses the same type string and "CANopen-Module"
                    // interface name as the parent connector.
                    builderSlotAdapterModules = builderCanopenModule.CreateSlotAdapter(1, false);

                    builderModuleConnector = (IBuilderConnector2)builderCanopenModule.AddConnector(CANOpenConstants.CAN_MODULE, "CANopen.Module." + _edsFile.DeviceID + "." + sVersion, builderSlotAdapterModules);
                    builderModuleConnector.SetConnectorId(1);
                    builderModuleConnector.SetConnectorRole(ConnectorRole.Child);
                    builderModuleConnector.SetHostPath(-1);
                    builderModuleConnector.SetInterfaceName(builderStringRef);

                    // Every module's info points at the device's own description file under the
                    // common EDS key.
                    targetDeviceInfo.AddFileRef(CANOpenConstants.FILEKEY_COMMON_EDS, packageFileRef);
                }
            }
            #endregion

            // Every path that gets this far returns true; warnings stay in the message list.
            // Exceptions from the builder or file access propagate to the caller instead of
            // producing false.
            return true;
        }
        #endregion
    }
}
