/*
 * Builds an EtherCAT configuration XML file from a master device and the slaves below it. Export
 * picks the master, reads its settings and, in one mode, the bus task and task mappings. It then
 * gathers slave data, adds copy rules between safety modules and their mapped axes, and fills an
 * EtherCATConfig object that the shared serializer writes to the file. GenerateFSoECopyInfos finds
 * slave records through FindSlave in _arrSlaveData, so it runs after the slave settings are
 * gathered and before the slaves are exported. The classes after the exporter hold the per-slave,
 * per-cyclic-command and copy-rule data that these steps pass between them.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat.EtherCATConfigClass;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EtherCATExportXML
    {
        /// <summary>
        /// Per-slave records that FindSlave searches in order, returning the first record whose
        /// objectGuid matches.
        /// </summary>
        private ArrayList _arrSlaveData = new ArrayList();
        private bool _bAutoConfig = true;
        private uint _uiImageInStartAddress = 0x00010800;
        private uint _uiImageOutStartAddress = 0x00010000;
        private uint _uiEoeCount = 1;
        private uint _uiImageMailboxStartAddress = 0x00080000;
        /// <summary>
        /// Set in Export only when cycle times are used, are not taken from parameters, and
        /// messages are per task; otherwise it keeps Guid.Empty.
        /// </summary>
        private Guid _guidBusTask = Guid.Empty;
        /// <summary>
        /// Starts empty and is replaced by the parent's task mappings under the same condition as
        /// _guidBusTask, and only if the parent's IO application object exists.
        /// </summary>
        private List<IIOTaskUsage> _liTasks = new List<IIOTaskUsage>();
        private Dictionary<Guid, int> _dictTasks = new Dictionary<Guid, int>();

        private static int CYC_FRM_OFFSET = 0;
        private static int ECAT_MAX_PACKET_SIZE = 1486;
        private static int PROCESS_IMAGE_FIRST_BIT_OFFSET = 0;

        // ECAT Commands
        private enum ECatCommands
        {
            /// <summary>
            /// The members take values in declaration order, so CMD_NOP is 0, CMD_APRD is 1 and so
            /// on up to CMD_ARMW at 13; casting a member to int yields these numbers.
            /// </summary>
            CMD_NOP, // No Operation device ignores command completely
            CMD_APRD,// Read with AutoIncrement addressing
            CMD_APWR,// Write with autoincrement addressing
            CMD_APRW,// Read write with AI addressing (Exchange)
            CMD_NPRD,// read configured addressed slave
            CMD_NPWR, // write configured addressed slave
            CMD_NPRW,// Read write configured addressed slave
            CMD_BRD, // Broadcast Read to all slaves
            CMD_BWR, // Broadcast Write to all write
            CMD_BRW,// Broadcast Read Write
            CMD_LRD,// Logical memory read
            CMD_LWR, // Logical memory write
            CMD_LRW,// Logical memory read write (Exchange)
            CMD_ARMW, // Autoincrement addressed, Multiple Write
        }

        /// <summary>
        /// serializer to write the Ethercat Config in XML format
        /// </summary>
        public static readonly Lazy<XmlSerializer> S_EtherCatConfigSerializer = new Lazy<XmlSerializer>(()
            =>
        {
            // A single XmlAttributes marked XmlIgnore is shared by every override below, so each
            // listed member is left out of the written XML.
            var ignoreAttribute = new XmlAttributes();
            ignoreAttribute.XmlIgnore = true;

            // Each override names a type and a member by its exact property name; a name that does
            // not match that type's member does not take effect.
            var attrOverrides = new XmlAttributeOverrides();
            attrOverrides.Add(typeof(SyncManagerSettings), "Enable", ignoreAttribute);
            attrOverrides.Add(typeof(SyncManagerSettings), "Virtual", ignoreAttribute);
            attrOverrides.Add(typeof(ECatCmdType), "BeforeSlave", ignoreAttribute);
            attrOverrides.Add(typeof(PdoType), "Fixed", ignoreAttribute);
            attrOverrides.Add(typeof(PdoType), "Mandatory", ignoreAttribute);
            attrOverrides.Add(typeof(PdoType), "Virtual", ignoreAttribute);
            attrOverrides.Add(typeof(EtherCATConfigConfigSlaveDC), "ReferenceClock", ignoreAttribute);
            attrOverrides.Add(typeof(EtherCATConfigConfigSlaveProcessDataSend), "BitLength", ignoreAttribute);
            attrOverrides.Add(typeof(EtherCATConfigConfigSlaveProcessDataRecv), "BitLength", ignoreAttribute);

            // An XmlSerializer built with attribute overrides is not cached by the framework, so
            // holding it in a Lazy builds it once, on first use, and reuses it for every export.
            return new XmlSerializer(typeof(EtherCATConfig), attrOverrides);
        });

        public EtherCATExportXML()
        {
        }

        /// <summary>
        /// Returns true once the file was opened and the try block ended without an exception, even
        /// when no master device was found and nothing was serialized.
        /// </summary>
        public bool Export( string stFilePath, bool bCompressedFormat, int nProjectHandle, Guid masterGuid )
        {
            Stream myFile = null;
            #region Export Master
            // FileMode.Create replaces any existing file at the path, so a failed export can leave
            // an empty or partial file. The open happens before the try, so an open failure
            // reaches the caller unwrapped.
            myFile = System.IO.File.Open( stFilePath, System.IO.FileMode.Create );
            if ( myFile != null )
            {
                // The writer declares this encoding in the XML header and encodes the serialized
                // text with it.
                System.Text.Encoding encoding =  System.Text.Encoding.GetEncoding( "ISO8859-1" );
                // XmlTextWriter to serialize to file
                XmlTextWriter xmlWriter = new XmlTextWriter( myFile, encoding );
                // The compressed format is simply the unindented output; the content is the same.
                if ( !bCompressedFormat )
                    xmlWriter.Formatting = Formatting.Indented;
                try
                {
                    XmlSerializer serializer = S_EtherCatConfigSerializer.Value;
                    EtherCATConfig configData = new EtherCATConfig();
                    configData.Config = new EtherCATConfigConfig();
                    // Offsets are reset on every call so that reusing one exporter instance does
                    // not carry positions over from an earlier export.
                    _iInputOffset = 0;
                    _iOutputOffset = 0;
                    IDeviceObject device = null;
                    // An explicit master guid is used only if it is non-empty and the object
                    // exists in the project; otherwise GetMasterDevice supplies the master.
                    if ( masterGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, masterGuid) )
                        device = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, masterGuid).Object as IDeviceObject;
                    else
                        device = GetMasterDevice();
                    
                    if (device != null)
                    {
                        GetMasterSettings(device);
                        // Task mappings are collected only in this combination of settings, which
                        // GetMasterSettings sets from the master device before this check.
                        if (_bUseCycleTimes && !_bCycleTimesInParams && _bMessagesPerTask)
                        {
                            _guidBusTask = GetBusTask(device as IDeviceObject2);
                            // The host stub is the master's parent; its IO application guid is
                            // checked for existence before the mappings are read, so a missing
                            // application leaves _liTasks empty.
                            IMetaObjectStub stub = ETCNotification.GetHostStub(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);
                            if (stub != null)
                            {
                                IDeviceObject10 parent = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid).Object as IDeviceObject10;
                                if (parent != null && parent.DriverInfo is IDriverInfo2)
                                {
                                    Guid app = (parent.DriverInfo as IDriverInfo2).IoApplication;
                                    if (SystemInstances.ObjectMgr.ExistsObject(stub.ProjectHandle, app))
                                        _liTasks = parent.GetTaskMappings(app);
                                }
                            }
                        }
                        GetAllSlaveSettings(device, -1);
                        // Copy rules are added to slave data already gathered, before the slaves
                        // are exported, so they are present when ExportAllSlaves runs.
                        GenerateFSoECopyInfos(nProjectHandle, device.MetaObject.ObjectGuid);

                        ExportMasterParameters( device, configData.Config );

                        ExportAllSlaves( device, configData.Config );

                        // Serialization happens only when a master was found; otherwise the file
                        // stays empty but Export still returns true.
                        serializer.Serialize(xmlWriter, configData);
                    }
                }
                catch (ApplicationException e)
                {
                    throw e;
                }
                catch
                {
                    throw new Exception( Strings.ErrorExportingXML );
                }
                finally
                {
                    // The stream is closed on every path, including after a failure, once the file
                    // was opened.
                    myFile.Close();
                }
                return true;
            }
            #endregion
            return false;
        }

        /// <summary>
        /// Two phases. First, each safety module that has this master among its ancestors is linked
        /// to the parent of its logical device entry. Second, for each link, copy rules are added
        /// to the module's cyclic entries so that the data of every axis mapped by logical devices
        /// under that parent is copied into the module's areas and back.
        /// </summary>
        internal void GenerateFSoECopyInfos(int nProjectHandle, Guid masterGuid)
        {
            if (ETCNotification.LogicalDevices != null && ETCNotification.LogicalDevices.DeviceGuids != null)
            {
                Dictionary<Guid, Guid> dictLink = new Dictionary<Guid, Guid>();
                foreach (Guid deviceGuid in ETCNotification.LogicalDevices.DeviceGuids)
                {
                    IMetaObjectStub stubEL6900, stub;
                    if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, deviceGuid))
                    {
                        stubEL6900 = ETCNotification.GetMosEL6900(nProjectHandle, deviceGuid);
                        if (stubEL6900 != null)
                        {
                            // The walk starts at the module's parent and climbs until a stub whose
                            // parent is Guid.Empty. That top stub itself is never compared, so a
                            // master at the very top of the tree is not matched.
                            for(stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stubEL6900.ParentObjectGuid); 
                                stub.ParentObjectGuid != Guid.Empty;
                                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid))
                            {
                                if (stub.ObjectGuid == masterGuid)
                                {
                                    IMetaObjectStub busCoupler = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, deviceGuid);
                                    // If a module is matched more than once, the first link is
                                    // kept.
                                    if (!dictLink.ContainsKey(stubEL6900.ObjectGuid))
                                        dictLink.Add(stubEL6900.ObjectGuid, busCoupler.ParentObjectGuid);
                                }
                            }
                        }
                    }
                }
                foreach (KeyValuePair<Guid, Guid> kvp in dictLink)
                {
                    EthercatSlaveData dataEL6900 = FindSlave(kvp.Key);
                    if (dataEL6900 != null)
                    {
                        // Each cyclic entry with inputs or outputs overwrites these values, so the
                        // last matching entry across all lists gives the starting offsets of the
                        // module's input and output areas.
                        uint uiEL6900Inputs = 0;
                        uint uiEL6900Outputs = 0;
                        foreach (List<EthercatCyclicData> dataList in dataEL6900.dictCyclicCmds.Values)
                            foreach (EthercatCyclicData data in dataList)
                            {
                                if (data.bHasInputs)
                                    uiEL6900Inputs = data.uiStartOffset;
                                if (data.bHasOutputs)
                                    uiEL6900Outputs = data.uiStartOffset;
                            }
                        // Only sub objects that are logical devices are scanned, and mappings with
                        // an empty guid are skipped.
                        IMetaObjectStub busStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, kvp.Value);
                        foreach (Guid guidbusSub in busStub.SubObjectGuids)
                        {
                            IMetaObject objBusSub = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidbusSub);
                            if(objBusSub.Object is ILogicalDevice)
                            {
                                ILogicalDevice logicalDevice = objBusSub.Object as ILogicalDevice;
                                foreach(IMappedDevice mappedDevice in logicalDevice.MappedDevices)
                                {
                                    Guid guidAxis = mappedDevice.GetMappedDevice;
                                    if (Guid.Empty != guidAxis)
                                    {
                                        EthercatSlaveData dataAxis = FindSlave(guidAxis);
                                        if (dataAxis != null)
                                            foreach (List<EthercatCyclicData> dataList in dataAxis.dictCyclicCmds.Values)
                                                foreach (EthercatCyclicData data in dataList)
                                                {
                                                    // Axes without PDO items get no copy rules.
                                                    if (dataAxis.pdoitems != null)
                                                    {
                                                        // Combined path: the axis entry has both inputs and
                                                        // outputs, and the module has exactly one key in
                                                        // dictCyclicCmds. In that case both directions are
                                                        // added to every module entry.
                                                        if (data.bHasInputs && data.bHasOutputs && dataEL6900.dictCyclicCmds.Values.Count == 1)
                                                        {
                                                            uint uiAxisInputSize = 0;
                                                            uint uiAxisOutputSize = 0;
                                                            foreach (PDOITEM pdoitem in dataAxis.pdoitems)
                                                            {
                                                                // Only the PDO at 0x1A00 counts as axis input and
                                                                // only the one at 0x1600 as axis output; entry sizes
                                                                // are summed in bits, and other indices are ignored.
                                                                if (pdoitem.uiIndex == 0x1A00)
                                                                    foreach (PDOITEMENTRY pdoitementry in pdoitem.Entry)
                                                                        uiAxisInputSize += pdoitementry.uiSize;
                                                                if (pdoitem.uiIndex == 0x1600)
                                                                    foreach (PDOITEMENTRY pdoitementry in pdoitem.Entry)
                                                                        uiAxisOutputSize += pdoitementry.uiSize;
                                                            }
                                                            // Each safety module entry gets both rules, and the
                                                            // module offsets advance after each one. With 32
                                                            // input bits and 16 output bits on the axis, the
                                                            // output offset grows by 4 and the input offset by
                                                            // 2. The offsets carry on to the next mapped axis,
                                                            // so axes are packed one after another.
                                                            foreach (List<EthercatCyclicData> dataAxisList in dataEL6900.dictCyclicCmds.Values)
                                                                foreach (EthercatCyclicData dataAxisSub in dataAxisList)
                                                                {
                                                                    // The first rule copies from the axis data into the
                                                                    // safety module's output area. The second copies
                                                                    // from the module's input area into the axis data.
                                                                    EthercatCopyInfo copyinfo = new EthercatCopyInfo();
                                                                    copyinfo.uiBitSize = uiAxisInputSize;
                                                                    copyinfo.uiDstOffset = uiEL6900Outputs;
                                                                    copyinfo.uiSrcOffset = data.uiStartOffset;
                                                                    dataAxisSub.liCopyInfos.Add(copyinfo);                                                                    

                                                                    copyinfo = new EthercatCopyInfo();
                                                                    copyinfo.uiBitSize = uiAxisOutputSize;
                                                                    copyinfo.uiDstOffset = data.uiStartOffset;
                                                                    copyinfo.uiSrcOffset = uiEL6900Inputs;
                                                                    dataAxisSub.liCopyInfos.Add(copyinfo);

                                                                    // Sizes are in bits and offsets in bytes, so the
                                                                    // advance is divided by 8, and any remainder is
                                                                    // dropped: 12 bits move the offset by 1.
                                                                    uiEL6900Outputs += uiAxisInputSize / 8;
                                                                    uiEL6900Inputs += uiAxisOutputSize / 8;
                                                                }
                                                            // Skips the single-direction rule below for this
                                                            // axis entry, since both directions have already
                                                            // been added.
                                                            continue;
                                                        }
                                                        // Single-direction path. For example, an axis entry
                                                        // with inputs only and two 16-bit entries at 0x1A00
                                                        // gives a size of 32, a source at the axis start
                                                        // offset and a destination at the module output
                                                        // offset, and the output offset then grows by 4.
                                                        EthercatCopyInfo copyInfo = new EthercatCopyInfo();
                                                        uint uiByteSize = 0;
                                                        foreach (PDOITEM pdoitem in dataAxis.pdoitems)
                                                            if ((pdoitem.uiIndex == 0x1A00 && data.bHasInputs) || (pdoitem.uiIndex == 0x1600 && data.bHasOutputs))
                                                                foreach (PDOITEMENTRY pdoitementry in pdoitem.Entry)
                                                                    uiByteSize += pdoitementry.uiSize;
                                                        copyInfo.uiBitSize = uiByteSize;
                                                        if (data.bHasInputs)
                                                        {
                                                            copyInfo.uiSrcOffset = data.uiStartOffset;
                                                            copyInfo.uiDstOffset = uiEL6900Outputs;
                                                            uiEL6900Outputs += uiByteSize / 8;
                                                        }
                                                        // When both flags are set here, this assignment runs
                                                        // second, so its source and destination are the ones
                                                        // kept, while both module offsets advance by the
                                                        // same size.
                                                        if (data.bHasOutputs)
                                                        {
                                                            copyInfo.uiSrcOffset = uiEL6900Inputs;
                                                            copyInfo.uiDstOffset = data.uiStartOffset;
                                                            uiEL6900Inputs += uiByteSize / 8;
                                                        }
                                                        // One EthercatCopyInfo instance is added to each
                                                        // module entry whose command type matches, so all of
                                                        // those entries share it.
                                                        foreach (List<EthercatCyclicData> dataAxisList in dataEL6900.dictCyclicCmds.Values)
                                                            foreach (EthercatCyclicData dataAxisSub in dataAxisList)
                                                                if(dataAxisSub.cmdType == data.cmdType)
                                                                    dataAxisSub.liCopyInfos.Add(copyInfo);
                                                    }
                                                }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by object guid over the collected slaves; it returns null when no record
        /// matches, and callers skip such guids.
        /// </summary>
        internal EthercatSlaveData FindSlave(Guid objectGuid)
        {
            foreach (EthercatSlaveData esData in this._arrSlaveData)
                if (esData.objectGuid == objectGuid)
                    return esData;
            return null;
        }
    }

    /// <summary>
    /// Collected settings for one slave: identity, addressing, topology, process data, distributed
    /// clock timing, mailbox data and cyclic commands, which later steps read when building the
    /// configuration.
    /// </summary>
    public class EthercatSlaveData
    {
        public Guid objectGuid = Guid.Empty;
        public string stName = String.Empty;
        public int iAutoIncAddr = 0;
        public int iPhysAddr = 1001;
        public string stPhysics = "YY";             // physical port number for ring topology: 
                                                    // "YY": Port 0 is transmitting to port 1
        public int iLastSlave = -1;                 // ESC index of last slave before us on line (topology line)

        public int iLastSlavePort = -1;             // Port-Id of slave before us on line
        public uint uiVendorID;
        public uint uiProductCode;
        public uint uiRevisionNo;
        public uint uiSerialNo;

        public List<EthercatInOutput> Inputs = new List<EthercatInOutput>();
        public List<EthercatInOutput> Outputs = new List<EthercatInOutput>();

        public int iInputBitSize;
        public int iOutputBitSize;

        public bool bDCEnable;
        public bool bSync0Enable;
        public bool bSync1Enable;
        public int iSync0CycleTime;
        public int iSync1CycleTime;
        public int iCalculatedSync1CycleTime;
        public int iSync0ShiftTime;
        public int iSync1ShiftTime;
        public byte byCyclicUnitControl;
        public byte[] byEEprom;

        public List<ECatCmdType> initcommands = new List<ECatCmdType>();
        public EtherCATConfigConfigSlaveProcessData processdata;
        public EtherCATConfigConfigSlaveMailbox mailbox;
        public List<EtherCATConfigConfigSlaveMailboxProtocol> liProtocols = new List<EtherCATConfigConfigSlaveMailboxProtocol>();
        /// <summary>
        /// May stay null; GenerateFSoECopyInfos then adds no copy rules for this slave as an axis.
        /// </summary>
        public ArrayList pdoitems;

        public List<ETCStructMMUChannel> liFMMUS = new List<ETCStructMMUChannel>();
        /// <summary>
        /// Cyclic entries grouped by guid. GenerateFSoECopyInfos reads them all, and a single key
        /// on a safety module selects its combined copy path.
        /// </summary>
        public Dictionary<Guid, List<EthercatCyclicData>> dictCyclicCmds = new Dictionary<Guid, List<EthercatCyclicData>>();
        public List<EtherCATConfigConfigCyclicFrameCmd> liAdditionalCyclicCmds = new List<EtherCATConfigConfigCyclicFrameCmd>();
        public List<Guid> liCycleTimesMicroSecond = new List<Guid>();

        public Dictionary<Guid, List<ETCStructMMUChannel>> dictCyclicFmmu = new Dictionary<Guid, List<ETCStructMMUChannel>>();
    }

    public class EthercatInOutput
    {
        public string stName;
        public string stDataType;
        public int iBitSize;
        public int iBitOffs;
    }

    /// <summary>
    /// One copy rule: the source and destination are byte offsets, as the field comments state,
    /// while the size is in bits, matching the summed PDO entry sizes.
    /// </summary>
    public class EthercatCopyInfo
    {
        public uint uiSrcOffset;    // byte
        public uint uiDstOffset;    // byte
        public uint uiBitSize;
    }

    /// <summary>
    /// One cyclic command's placement for a slave. bHasInputs and bHasOutputs select the copy
    /// direction, and uiStartOffset is the byte offset used as the source or destination of copy
    /// rules.
    /// </summary>
    public class EthercatCyclicData
    {
        public CyclicDataCmdType cmdType;
        public uint uiStartAddress;   // logical memory address
        public uint uiStartBit;
        public uint uiOffset;
        public uint uiStartOffset;
        public bool bSendBitStartSet;
        public ulong ulSendBitStartAddress;
        public ulong ulSendBitLength;
        public bool bRecvBitStartSet;
        public ulong ulRecvBitStartAddress;
        public ulong ulRecvBitLength;

        public bool bHasInputs;
        public bool bHasOutputs;

        /// <summary>
        /// Filled by GenerateFSoECopyInfos on a safety module's entries. The list starts empty, so
        /// entries without rules keep an empty list rather than null.
        /// </summary>
        public List<EthercatCopyInfo> liCopyInfos = new List<EthercatCopyInfo>();
    }

    /// <summary>
    /// Per-frame command data with the same copy-rule list shape as EthercatCyclicData, plus a byte
    /// size and an expected working counter.
    /// </summary>
    public class EthercatCyclicFrame
    {
        public CyclicDataCmdType cmdType;
        public uint uiByteSize;
        public uint uiStartAddress;   // logical memory address
        public uint uiExpectedWorkingCounter;   // one for each command.
        public uint uiOffset;

        public List<EthercatCopyInfo> liCopyInfos = new List<EthercatCopyInfo>();
    }
}
