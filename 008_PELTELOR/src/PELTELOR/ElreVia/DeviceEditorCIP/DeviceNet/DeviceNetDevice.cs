/*
 * Keeps a DeviceNet device's connections, configuration assembly bytes and I/O channel variables
 * in step with the host parameter set of an IConnector. Parameter IDs encode the structure:
 * configuration uses 0x2000 to 0x2002, connection n owns the block at 0x10010000 + n * 0x1000000
 * with fixed offsets for its settings, input and output entries and paths, and its channel
 * variables start at 0x10060000 and 0x10070000 in that same block. The read methods rebuild
 * DeviceNetConnection objects and byConfigData from these parameters. The save methods write them
 * back, creating, retyping or deleting parameters and sections so that the set matches the
 * in-memory state. byConfigData and byDefData are filled by the constructor from EDS defaults,
 * overwritten by ReadConfigurationDataFromConfig and stored by SaveConfigData.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    /// <summary>
    /// Device class of the CIP device
    /// </summary>
    public class DeviceNetDevice : CIPDeviceBase
    {
        /// <summary>
        /// C'tor!
        /// </summary>
        /// <param name="con"></param>
        public DeviceNetDevice(IConnector con)
            : base(con)
        {
            _deviceType = CIPDeviceType.DEVICENET;
            // Both buffers are sized from the EDS configuration assembly. When there is no such
            // assembly, or its size is 0, byConfigData and byDefData stay null, and SaveConfigData
            // then treats the device as having no configuration data to store.
            CIPAssembly assembly = EDSFile.GetConfigAssembly();
            if (assembly != null && assembly.uiSize != 0)
            {
                byConfigData = new byte[assembly.uiSize];
                byDefData = new byte[assembly.uiSize];
                if (assembly.AssemblyParameters.Count > 0)
                {
                    // Each parameter's default is written into byDefData. Afterwards the whole
                    // buffer is copied into byConfigData, so both start out equal: byDefData keeps
                    // the defaults while byConfigData is the copy that the read and save methods
                    // work on.
                    foreach (CIPParameter param in assembly.AssemblyParameters)
                    {
                        // set the default values (refers to CIP spec. p. 3-68)
                        SetParameterDefault(param);
                    }
                }
                // set the loaded default values as the current configuration data
                byDefData.CopyTo(byConfigData, 0);
            }
        }

        /// <summary>
        /// Current configuration assembly bytes, one array element per byte, with the length of the
        /// assembly's uiSize. ReadConfigurationDataFromConfig fills it from the stored data
        /// parameter and SaveConfigData writes it out. It is null when the EDS file has no sized
        /// config assembly.
        /// </summary>
        public byte[] byConfigData;
        /// <summary>
        /// Default configuration bytes, built by SetParameterDefault in the constructor and copied
        /// into byConfigData there.
        /// </summary>
        public byte[] byDefData;  

        /// <summary>
        /// Reads all configured connections from ElreVia configuration
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        public ArrayList ReadAllConnectionsFromConfig(IConnector con)
        {
            // Builds one DeviceNetConnection per stored connection, in index order. The list is
            // empty when con is null or when no connection count is stored.
            ArrayList list = new ArrayList();
            //get call the configured connections
            if (con != null)
            {
                string lString;
                uint count = 0;

                // The count comes from the CIP_NUMBEROFCONNECTIONS parameter. If that parameter is
                // missing or does not parse as an unsigned number, count stays 0 and the loop does
                // not run.
                if (con.HostParameterSet.Contains(CIPConstants.CIP_NUMBEROFCONNECTIONS))
                {
                    lString = con.HostParameterSet.GetParameter(CIPConstants.CIP_NUMBEROFCONNECTIONS).Value;
                    uint.TryParse(lString, out count);
                }
                for (int i = 0; i < count; i++)
                {
                    DeviceNetConnection conntemp = new DeviceNetConnection();
                    IParameter param = null;
                    // Connection i owns the block that starts at 0x10010000 + i * 0x1000000; for
                    // example, i = 2 gives 0x12010000. Inside the block, the general settings sit
                    // at +0, the input entry at +0x10000, the input path at +0x20000, the output
                    // entry at +0x30000 and the output path at +0x40000. This matches the layout
                    // that SaveAllConnectionsToConfig writes.
                    long plParamID = 0x10010000 + i * 0x1000000;
                    // Reading stops at the first missing index. A gap therefore drops that
                    // connection and every later one, even when the stored count is larger.
                    if (!con.HostParameterSet.Contains(plParamID))
                    { //if conn1 doesn't exists there is no other conn
                        break;
                    }
                    param = con.HostParameterSet.GetParameter(plParamID);
                    if (param != null && param.HasSubElements)
                    {
                        if (param.SubElements.Contains("RPI"))
                        {
                            // RPI is stored multiplied by 1000 and divided back here, so a stored
                            // "10000" gives uiRPI 10. Integer division drops any remainder below
                            // 1000. Text that does not parse leaves 0, because TryParse sets its
                            // out value to 0 on failure.
                            uint.TryParse(param.SubElements["RPI"].Value, out conntemp.uiRPI);
                            conntemp.uiRPI /= 1000;
                        }
                        if (param.SubElements.Contains("ProductionInhibitTime"))
                        {
                            // Like the acknowledge timer below, this value must fit a ushort; text
                            // that fails to parse or is out of range stores 0.
                            ushort.TryParse(param.SubElements["ProductionInhibitTime"].Value, out conntemp.CoSCyclicSettings.usInhibitTime);
                        }
                        if (param.SubElements.Contains("AcknowledgeTimer"))
                        {
                            ushort.TryParse(param.SubElements["AcknowledgeTimer"].Value, out conntemp.CoSCyclicSettings.usTimeout);
                        }
                        if (param.SubElements.Contains("ConnectionType"))
                        {
                            // Text that is not a number from 0 to 255 makes ConfigType 0.
                            byte dummy = 0;
                            byte.TryParse(param.SubElements["ConnectionType"].Value, out dummy);
                            conntemp.ConfigType = dummy;
                        }
                        if (param.SubElements.Contains("WatchdogTimeoutAction"))
                        {
                            byte dummy = 0;
                            byte.TryParse(param.SubElements["WatchdogTimeoutAction"].Value, out dummy);
                            // The byte is cast straight to the enum, so a number that matches no
                            // named member is kept as it is.
                            conntemp.eTimeoutAction = (DeviceNetConnection.WatchdogTimeoutAction)dummy;
                        }
                        if (param.SubElements.Contains("UseOutputBit"))
                        {
                            // The comparison ignores case, so the "TRUE" and "FALSE" written by
                            // SaveAllConnectionsToConfig read back correctly. Any other text,
                            // including an empty string, gives false.
                            conntemp.bUseOutputBit = param.SubElements["UseOutputBit"].Value.ToLowerInvariant().Equals("true") ? true : false;
                        }
                        // read the input config for the connection created above
                        long plInputID = plParamID + 0x10000;
                        // The input entry lives at the connection ID + 0x10000. Its visible name
                        // and description become the I/O entry's name and help text.
                        if (con.HostParameterSet.Contains(plInputID))
                        {
                            param = con.HostParameterSet.GetParameter(plInputID);
                            if (param != null)
                            {
                                DeviceNetIOEntry io = new DeviceNetIOEntry();
                                io.stName = param.VisibleName;
                                io.stHelp = param.Description;
                                // The path parameter is the slot after the entry, at the
                                // connection ID + 0x20000. uiConnectionPathSize is taken from the
                                // Length of the parsed path and cast to ushort.
                                long plParamIDChild = plInputID + 0x10000;
                                if (con.HostParameterSet.Contains(plParamIDChild))
                                {
                                    IParameter paramChild = con.HostParameterSet.GetParameter(plParamIDChild);
                                    io.ConnectionPath = new EPath();
                                    io.ConnectionPath.SetEPath(paramChild.Value, true);    // adding default segment
                                    io.uiConnectionPathSize = (ushort)io.ConnectionPath.Length;
                                }

                                // The enable flag is kept on the connection (bInputEnabled), not
                                // on the I/O entry.
                                if (param.SubElements.Contains("Enable"))
                                {
                                    conntemp.bInputEnabled = param.SubElements["Enable"].Value.ToLowerInvariant().Equals("true") ? true : false;
                                }
                                if (param.SubElements.Contains("Size"))
                                {
                                    ushort.TryParse(param.SubElements["Size"].Value, out io.uiSize);
                                }

                                // For a device described by an EDS file, the stored entry is
                                // looked up among the EDS inputs for this connection's Type, using
                                // DeviceNetIOEntry's own equality, and CloneOnlyEDSData is called
                                // with the matching EDS entry. Generic devices, and entries with
                                // no match, keep only the stored name, help, path and size.
                                if (!IsGenericDevice)
                                {
                                    List<DeviceNetIOEntry> ioinputs = EDSFile.IOInfo.GetInputsByCompatibilityMask(conntemp.Type);
                                    DeviceNetIOEntry refobj = null;
                                    if (ioinputs != null && ioinputs.Count > 0 && ioinputs.Contains(io))
                                    {
                                        refobj = ioinputs[ioinputs.IndexOf(io)];
                                    }
                                    if (refobj != null)
                                    {
                                        io.CloneOnlyEDSData(refobj);
                                    }
                                }
                                // The entry is attached whether or not an EDS match was found.
                                conntemp.InputObject = io;
                            }
                        }
                        // read the data from ElreVia, which are missing in the EDS file, for the output-connection
                        long plOutputID = plParamID + 0x30000;
                        // The output side mirrors the input side: the entry is at the connection
                        // ID + 0x30000 and its path at + 0x40000.
                        if (con.HostParameterSet.Contains(plOutputID))
                        {
                            param = con.HostParameterSet.GetParameter(plOutputID);
                            if (param != null)
                            {
                                DeviceNetIOEntry io = new DeviceNetIOEntry();
                                io.stName = param.VisibleName;
                                io.stHelp = param.Description;
                                long plParamIDChild = plOutputID + 0x10000;
                                if (con.HostParameterSet.Contains(plParamIDChild))
                                {
                                    IParameter paramChild = con.HostParameterSet.GetParameter(plParamIDChild);
                                    io.ConnectionPath = new EPath();
                                    io.ConnectionPath.SetEPath(paramChild.Value, true);    // adding default segment
                                    io.uiConnectionPathSize = (ushort)io.ConnectionPath.Length;
                                }

                                if (param.SubElements.Contains("Enable"))
                                {
                                    // Same case-insensitive check as for the input; only "true" in
                                    // any casing enables the output.
                                    conntemp.bOutputEnabled = param.SubElements["Enable"].Value.ToLower().Equals("true") ? true : false;
                                }
                                if (param.SubElements.Contains("Size"))
                                {
                                    ushort.TryParse(param.SubElements["Size"].Value, out io.uiSize);
                                }

                                if (!IsGenericDevice)
                                {
                                    // Output entries are matched against the EDS outputs for the
                                    // connection's Type, in the same way as the inputs.
                                    List<DeviceNetIOEntry> iooutputs = EDSFile.IOInfo.GetOutputsByCompatibilityMask(conntemp.Type);
                                    DeviceNetIOEntry refobj = null;
                                    if (iooutputs != null && iooutputs.Count > 0 && iooutputs.Contains(io))
                                    {
                                        refobj = iooutputs[iooutputs.IndexOf(io)];
                                    }
                                    if (refobj != null)
                                    {
                                        io.CloneOnlyEDSData(refobj);
                                    }
                                }
                                conntemp.OutputObject = io;
                            }
                        }
                    }
                    // A connection is added even when its general parameter has no sub-elements.
                    // In that case it keeps the values DeviceNetConnection starts with.
                    list.Add(conntemp);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the configuration data from ElreVia configuration
        /// </summary>
        /// <param name="con"></param>
        public void ReadConfigurationDataFromConfig(IConnector con)
        {
            // Restores byConfigData from the three configuration parameters: the info at 0x2000,
            // the path at 0x2001 and the data at 0x2002. When the stored path does not match the
            // EDS config assembly, those parameters are deleted instead of being loaded.
            if (con != null)
            {
                long plParamID = 0x2000L;
                IParameter param = null;
                EPath configAssemblyPath = new EPath();
                uint puiConfigSize;
                uint puiConfigPathSize;
                puiConfigPathSize = puiConfigSize = 0;
                CIPAssembly ConfigAssembly = EDSFile.GetConfigAssembly();
                // With no config assembly in the EDS file, the stored configuration parameters are
                // removed and byConfigData is left as it is.
                if (ConfigAssembly == null)
                {
                    DeleteConfigurationParameters((IParameterSet2)con.HostParameterSet);
                    return;
                }
                // get the meta info about the config data and path
                if (con.HostParameterSet.Contains(plParamID))
                {
                    param = con.HostParameterSet.GetParameter(plParamID);
                    // ConfigSize and ConfigPathSize are parsed into locals. They stay 0 when the
                    // sub-element is absent or its text does not parse.
                    if (param.SubElements.Contains("ConfigSize"))
                    {
                        uint.TryParse(param.SubElements["ConfigSize"].Value, out puiConfigSize);
                    }
                    if (param.SubElements.Contains("ConfigPathSize"))
                    {
                        uint.TryParse(param.SubElements["ConfigPathSize"].Value, out puiConfigPathSize);
                    }
                }
                // check if the config path is matching with the selected config assembly
                param = null;
                plParamID++;
                if (con.HostParameterSet.Contains(plParamID))
                {
                    param = con.HostParameterSet.GetParameter(plParamID);
                    // SetEPath parses the stored path. If parsing fails, or the result differs
                    // from the assembly's LinkPath, the stored values do not belong to the
                    // selected assembly, so all three parameters are removed and byConfigData
                    // keeps its current contents.
                    if (!configAssemblyPath.SetEPath(param.Value, true)
                        || !ConfigAssembly.LinkPath.Equals(configAssemblyPath))
                    { // if the paths are different, delete all configuration values
                        DeleteConfigurationParameters((IParameterSet2)con.HostParameterSet);
                        return;
                    }
                }
                else
                { // if no config path parameter exists, delete all config values
                    // A missing path parameter is handled like a mismatch.
                    DeleteConfigurationParameters((IParameterSet2)con.HostParameterSet);
                    return;
                }
                // get the data
                param = null;
                plParamID++;
                if (con.HostParameterSet.Contains(plParamID))
                {
                    // The data parameter holds text such as "[16#a,16#ff,16#0]", as written by
                    // SaveConfigData. The brackets are stripped, and each comma-separated token is
                    // converted by the IEC converter obtained from
                    // SystemInstances.LanguageModelMgr.
                    IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    param = con.HostParameterSet.GetParameter(plParamID);
                    string value = param.Value;
                    value = value.Replace("[", "");  // remove left-square bracket
                    value = value.Replace("]", "");  // remove right-square bracket
                    int i = 0;
                    object o = null;
                    TypeClass t = default(TypeClass);
                    // Token k goes to byConfigData[k]; for example, "16#ff" in position 1 sets
                    // byConfigData[1] to 255. Any exception for a token, such as a failed
                    // conversion, a value above 255 or an index past the end of the buffer, is
                    // swallowed. The index i still advances, so later bytes keep their positions
                    // and the failed byte keeps its previous value.
                    foreach (string s in value.Split(','))
                    {
                        try
                        {
                            conv.GetInteger(s, ref o, ref t);
                            byConfigData[i] = Convert.ToByte(o);
                        }
                        catch { }
                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// Saves the connections with their meta data in the ElreVia configuration
        /// </summary>
        /// <param name="con"></param>
        /// <param name="connectionconfiglist"></param>
        public void SaveAllConnectionsToConfig(IConnector con, ArrayList connectionconfiglist)
        {
            // Writes connectionconfiglist into the connection blocks under the "Device
            // connections" section, keeping block i in step with list element i. Blocks left over
            // from an earlier, longer list are deleted first.
            if (con != null)
            {
                IParameterSet2 paramset = null;
                IStringTable strtable = null;
                /* get the IParameterSet and the string table from where we extract the keys to construct the name-with-info stuff -- */
                try
                {
                    // If the host parameter set is not an IParameterSet2, the cast exception is
                    // swallowed and paramset and strtable both stay null.
                    paramset = (IParameterSet2)con.HostParameterSet;
                    strtable = paramset.StringTable;
                }
                catch
                { }
                /* create the section node where we put the names of connection structs */
                IParameterSection2 configsect = null;
                IParameterSection2 connsect = null;
                if (paramset != null)
                {
                    // GetOrCreateSection reuses an existing top-level section with that name. If
                    // it still returns null, nothing is saved.
                    configsect = SectionHelper.GetOrCreateSection(paramset, null, "Device connections", string.Empty);
                    if (configsect == null)
                    {
                        return;
                    }
                }
                /* Get the number of configred connections - string from config and the number of Connections in our device */
                int prevConnsCount = 0;
                // The stored count is read before it is overwritten with the new list size, so the
                // old value is still available for pruning. This method only updates the count
                // parameter; it never creates it.
                if (con.HostParameterSet.Contains(CIPConstants.CIP_NUMBEROFCONNECTIONS))
                {
                    string stCount = con.HostParameterSet.GetParameter(CIPConstants.CIP_NUMBEROFCONNECTIONS).Value;
                    int.TryParse(stCount, out prevConnsCount);
                    con.HostParameterSet.GetParameter(CIPConstants.CIP_NUMBEROFCONNECTIONS).Value = connectionconfiglist.Count.ToString();
                }
                /*check if we have less of our own connection, than we have configured in Elrevia before */
                if (prevConnsCount > connectionconfiglist.Count)
                {
                    /* --> delete every non existant conn */
                    for (int ite = connectionconfiglist.Count; ite < prevConnsCount; ite++)
                    {
                        // For example, with an old count of 4 and a new list of 2, the blocks for
                        // i = 2 and i = 3 are deleted, at 0x12010000 and 0x13010000.
                        long plParamID = 0x10010000 + ite * 0x1000000;
                        DeleteConnectionParams(con, configsect, plParamID);
                    }
                }

                /* --> create the conn configuration metadata */
                for (int itel = 0; itel < connectionconfiglist.Count; itel++)
                {
                    IParameter4 param = null;
                    DeviceNetConnection temc = (DeviceNetConnection)connectionconfiglist[itel];

                    /* get the name param of the connection */
                    long plconnParamID = 0x10010000 + itel * 0x1000000;
                    // The connection's ToString text names its section. A stored connection whose
                    // section has a different name is treated as a different connection.
                    string lName = temc.ToString();


                    if (con.HostParameterSet.Contains(plconnParamID))
                    {
                        param = con.HostParameterSet.GetParameter(plconnParamID) as IParameter4;
                        // When the name has changed, the whole block, sections included, is
                        // deleted. The connection is then rebuilt below from scratch, and connsect
                        // is cleared so that the new section is used.
                        if (param.Section.Name != lName)
                        {
                            DeleteConnectionParams(con, configsect, plconnParamID);
                            connsect = null;
                            param = null;
                        }
                    }
                    // A new connection gets its own subsection, named after the connection,
                    // holding a "Connection Settings" parameter of the StructDeviceNetConnection
                    // type; its sub-elements come from that type. Exceptions while creating them
                    // are swallowed, which leaves param null so the settings step is skipped.
                    if (param == null)
                    {
                        try
                        {
                            /* create the section underneath the config section*/
                            IStringRef sname = strtable.CreateStringRef("", "", lName);
                            IStringRef shini = strtable.CreateStringRef("", "", "");
                            connsect = configsect.AddSubSection(sname, shini, -1);

                            /* create the param underneath the section */
                            sname = strtable.CreateStringRef("", "", "Connection Settings");
                            shini = strtable.CreateStringRef("", "", "");
                            param = paramset.AddParameter(plconnParamID, sname, shini, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:StructDeviceNetConnection", connsect) as IParameter4;
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // An existing connection reuses the section of its settings parameter, so
                        // the Input and Output subsections below are placed there.
                        connsect = param.Section as IParameterSection2;
                    }
                    if (param != null && param.HasSubElements)
                    {
                        if (param.SubElements.Contains("RPI"))
                        {
                            // RPI is multiplied by 1000 before it is stored, the inverse of the
                            // division in ReadAllConnectionsFromConfig; uiRPI 10 is stored as
                            // "10000". The uint multiplication is unchecked, so values above
                            // 4294967 wrap around.
                            uint conn1rpi = temc.uiRPI * 1000;
                            param.SubElements["RPI"].Value = conn1rpi.ToString();
                        }
                        if (param.SubElements.Contains("ProductionInhibitTime"))
                        {
                            param.SubElements["ProductionInhibitTime"].Value = temc.CoSCyclicSettings.usInhibitTime.ToString();
                        }
                        if (param.SubElements.Contains("AcknowledgeTimer"))
                        {
                            param.SubElements["AcknowledgeTimer"].Value = temc.CoSCyclicSettings.usTimeout.ToString();
                        }
                        if (param.SubElements.Contains("ConnectionType"))
                        {
                            param.SubElements["ConnectionType"].Value = temc.ConfigType.ToString();
                        }
                        if (param.SubElements.Contains("WatchdogTimeoutAction"))
                        {
                            // The enum is stored as its numeric byte value, which the reader casts
                            // back.
                            param.SubElements["WatchdogTimeoutAction"].Value = ((byte)temc.eTimeoutAction).ToString();
                        }
                        if (param.SubElements.Contains("UseOutputBit"))
                        {
                            // Stored in upper case; the reader compares without regard to case.
                            param.SubElements["UseOutputBit"].Value = (temc.bUseOutputBit) ? "TRUE" : "FALSE";
                        }
                    }


                    /* --> create the input object */
                    if (temc.InputObject != null && temc.InputObject.ConnectionPath != null)
                    {
                        // The input entry goes to the connection ID + 0x10000, inside an "Input"
                        // subsection of the connection's section.
                        long plInputConnParamID = plconnParamID + 0x10000;
                        IParameterSection2 inputsubsect = SectionHelper.GetOrCreateSection(paramset, connsect, "Input", string.Empty);

                        uint conn1pathsize = 0;
                        // GetIECArray returns the path as IEC array text and puts its byte count
                        // in conn1pathsize. That count determines the array type of the path
                        // parameter.
                        string value = temc.InputObject.ConnectionPath.GetIECArray(out conn1pathsize);

                        /* only delete the connectionEntry object; underlying path will be deleted below, too */
                        if (paramset.Contains(plInputConnParamID))
                        {
                            // The entry is removed whenever it is present and then added again, so
                            // its name and help text follow the current InputObject.
                            paramset.RemoveParameter(plInputConnParamID);
                        }

                        // connection entry's name
                        IStringRef sname = strtable.CreateStringRef("", "", temc.InputObject.stName);
                        IStringRef shini = strtable.CreateStringRef("", "", temc.InputObject.stHelp);
                        param = paramset.AddParameter(plInputConnParamID, sname, shini, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:StructDeviceNetConnectionEntry", inputsubsect) as IParameter4;
                        // SetDownload follows the input's enable flag, for both the entry and its
                        // path.
                        param.SetDownload(temc.bInputEnabled);

                        /* param for enabling this connection point to output data*/
                        if (param.SubElements.Contains("Enable"))
                        {
                            param.SubElements["Enable"].Value = (temc.bInputEnabled) ? "TRUE" : "FALSE";
                        }
                        if (param.SubElements.Contains("PathSize"))
                        {
                            param.SubElements["PathSize"].Value = conn1pathsize.ToString();
                        }
                        if (param.SubElements.Contains("Size"))
                        {
                            param.SubElements["Size"].Value = temc.InputObject.uiSize.ToString();
                        }

                        /* create input path object */
                        long plInputPathID = plconnParamID + 0x20000;
                        // The path parameter goes to the connection ID + 0x20000, typed
                        // ARRAY[0..size-1] OF BYTE; a 6-byte path, for example, gives "ARRAY[0..5]
                        // OF BYTE". An existing parameter is reused only if its BaseType equals
                        // that text, without the "std:" prefix, which is added only when the
                        // parameter is created.
                        if (conn1pathsize > 0)   // path has to have some bytes!
                        {
                            param = null;
                            string arrayBaseType = "ARRAY[0..{0}] OF BYTE";
                            string plbasetype = string.Format(arrayBaseType, conn1pathsize - 1);
                            if (paramset.Contains(plInputPathID))
                            {
                                /* get the entry and check, if the type stays for it */
                                param = con.HostParameterSet.GetParameter(plInputPathID) as IParameter4;
                                if (param.BaseType != plbasetype)
                                {
                                    con.HostParameterSet.RemoveParameter(plInputPathID);
                                    param = null;
                                }
                                /* if the type stays - ok, else we have to create a new one below from the scratch*/
                            }
                            if (param == null)
                            {
                                plbasetype = "std:" + plbasetype;
                                sname = strtable.CreateStringRef("", "", "Input Path");
                                shini = strtable.CreateStringRef("", "", "");
                                param = paramset.AddParameter(plInputPathID, sname, shini, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, plbasetype, inputsubsect) as IParameter4;
                            }
                            param.SetDownload(temc.bInputEnabled);
                            param.Value = value;
                        }
                        else
                        {
                            // A zero-length path gets no path parameter, so any stored one is
                            // removed.
                            if (paramset.Contains(plInputPathID))
                            {
                                paramset.RemoveParameter(plInputPathID);
                                param = null;
                            }
                        }
                    }

                    /* --> create the output object */
                    if (temc.OutputObject != null && temc.OutputObject.ConnectionPath != null)
                    {
                        /* create the path object */
                        uint conn2pathsize = 0;
                        // The output path is converted first so that its byte count is ready for
                        // the PathSize sub-element and the array type.
                        string value = temc.OutputObject.ConnectionPath.GetIECArray(out conn2pathsize);

                        // The output entry goes to the connection ID + 0x30000, inside an "Output"
                        // subsection, and is removed and re-added just like the input entry.
                        long plOutputConnParamID = plconnParamID + 0x30000;
                        IParameterSection2 outputsubsect = SectionHelper.GetOrCreateSection(paramset, connsect, "Output", string.Empty);
                        /* only delete the connectionEntry object; underlying path will be deleted below, too */
                        if (paramset.Contains(plOutputConnParamID))
                        {
                            paramset.RemoveParameter(plOutputConnParamID);
                        }

                        // connection entry's name
                        IStringRef sname = strtable.CreateStringRef("", "", temc.OutputObject.stName);
                        IStringRef shini = strtable.CreateStringRef("", "", temc.OutputObject.stHelp);
                        param = paramset.AddParameter(plOutputConnParamID, sname, shini, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:StructDeviceNetConnectionEntry", outputsubsect) as IParameter4;
                        param.SetDownload(temc.bOutputEnabled);

                        /* param for enabling this connection point to output data*/
                        if (param.SubElements.Contains("Enable"))
                        {
                            param.SubElements["Enable"].Value = (temc.bOutputEnabled) ? "TRUE" : "FALSE";
                        }
                        if (param.SubElements.Contains("PathSize"))
                        {
                            param.SubElements["PathSize"].Value = conn2pathsize.ToString();
                        }
                        if (param.SubElements.Contains("Size"))
                        {
                            param.SubElements["Size"].Value = temc.OutputObject.uiSize.ToString();
                        }

                        /* create the path param object */
                        long plOutputpathparam = plconnParamID + 0x40000;
                        // The output path goes to the connection ID + 0x40000. It is sized,
                        // retyped or removed by the same rules as the input path, and its download
                        // flag follows bOutputEnabled.
                        if (conn2pathsize > 0)
                        {
                            param = null;
                            string arrayBaseType = "ARRAY[0..{0}] OF BYTE";
                            string plbasetype = string.Format(arrayBaseType, conn2pathsize - 1);
                            if (paramset.Contains(plOutputpathparam))
                            {
                                /* get the entry and check, if the type stays for it */
                                param = con.HostParameterSet.GetParameter(plOutputpathparam) as IParameter4;
                                if (param.BaseType != plbasetype)
                                {
                                    con.HostParameterSet.RemoveParameter(plOutputpathparam);
                                    param = null;
                                }
                                /* if the type stays - ok, else we have to create a new one below from the scratch*/
                            }
                            if (param == null)
                            {
                                plbasetype = "std:" + plbasetype;
                                sname = strtable.CreateStringRef("", "", "Output Path");
                                shini = strtable.CreateStringRef("", "", "");
                                param = paramset.AddParameter(plOutputpathparam, sname, shini, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, plbasetype, outputsubsect) as IParameter4;
                            }
                            param.SetDownload(temc.bOutputEnabled);
                            param.Value = value;
                        }
                        else
                        {
                            if (paramset.Contains(plOutputpathparam))
                            {
                                paramset.RemoveParameter(plOutputpathparam);
                                param = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all parameters and sections of one connection from the configuration
        /// </summary>
        /// <param name="con"></param>
        /// <param name="topsection"></param>
        /// <param name="lParameterID"></param>
        private static void DeleteConnectionParams(IConnector con, IParameterSection2 topsection, long lParameterID)
        { // first the general section
            // Removes one connection block: the settings at lParameterID, the input entry and path
            // at +0x10000 and +0x20000, and the output entry and path at +0x30000 and +0x40000.
            // Each entry's section is taken before the entry is removed and is then detached from
            // the connection section. Finally, the connection section itself is removed from
            // topsection.
            IParameterSection2 subsect = null;
            IParameterSection2 subsubsect = null;
            IParameter param = con.HostParameterSet.GetParameter(lParameterID);
            if (param != null)
            {
                subsect = param.Section as IParameterSection2;
                con.HostParameterSet.RemoveParameter(lParameterID);
            }

            // input connection details
            param = con.HostParameterSet.GetParameter(lParameterID + 0x10000);
            if (param != null)
            {
                subsubsect = param.Section as IParameterSection2;
                con.HostParameterSet.RemoveParameter(lParameterID + 0x10000);

                param = con.HostParameterSet.GetParameter(lParameterID + 0x20000);
                if (param != null)
                {
                    con.HostParameterSet.RemoveParameter(lParameterID + 0x20000);
                }
                if (subsubsect != null)
                {
                    subsect.RemoveSubSection(subsubsect);
                }
            }
            // output connection details
            param = con.HostParameterSet.GetParameter(lParameterID + 0x30000);
            if (param != null)
            {
                subsubsect = param.Section as IParameterSection2;
                con.HostParameterSet.RemoveParameter(lParameterID + 0x30000);

                // output connection path
                param = con.HostParameterSet.GetParameter(lParameterID + 0x40000);
                if (param != null)
                {
                    con.HostParameterSet.RemoveParameter(lParameterID + 0x40000);
                }
                if (subsubsect != null)
                {
                    subsect.RemoveSubSection(subsubsect);
                }
            }
            // remove eventually found section from topsection section
            // this will also delete the parameters contained in it
            if (subsect != null)
            {
                topsection.RemoveSubSection(subsect);
            }
        }

        /// <summary>
        /// Saves the config data of the config assembly in the ElreVia configuration
        /// </summary>
        /// <param name="con"></param>
        public void SaveConfigData(IConnector con)
        {
            // Stores the config assembly's path and byConfigData in the "Configuration" section at
            // 0x2000 to 0x2002, the counterpart of ReadConfigurationDataFromConfig. Without an
            // assembly, without data, or with an empty link path, those parameters are deleted
            // instead.
            if (con != null)
            {
                IParameterSet2 paramset = null;
                IStringTable strtable = null;
                CIPAssembly configassembly = EDSFile.GetConfigAssembly();
                try
                {
                    paramset = (IParameterSet2)con.HostParameterSet;
                    strtable = paramset.StringTable;
                }
                catch
                { }
                if (paramset != null)
                {
                    if (configassembly != null && byConfigData != null && byConfigData.Length > 0 && configassembly.LinkPath.Length > 0)
                    {
                        // pathSize is the byte length of LinkPath. It sets both the ConfigPathSize
                        // value and the array type of the path parameter.
                        uint pathSize = configassembly.LinkPath.Length;
                        long plParamID = 0x2000L;
                        IParameter param = null;
                        IParameterSection configsubsect = null;
                        IStringRef sname = null;
                        IStringRef shname = null;

                        configsubsect = SectionHelper.GetOrCreateSection(paramset, null, "Configuration", string.Empty);

                        // The info parameter is reused if present and otherwise created with the
                        // StructDeviceNetConfigAssemblyInfo type. Its ConfigSize and
                        // ConfigPathSize sub-elements record byConfigData.Length and the path
                        // length.
                        if (con.HostParameterSet.Contains(plParamID))
                        {
                            param = con.HostParameterSet.GetParameter(plParamID);
                        }
                        if (param == null)
                        {
                            sname = strtable.CreateStringRef("", "", "Config Info");
                            shname = strtable.CreateStringRef("", "", "");
                            param = paramset.AddParameter(plParamID, sname, shname, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:StructDeviceNetConfigAssemblyInfo", configsubsect);
                        }
                        if (param != null)
                        {
                            /* set the params */
                            if (param.SubElements.Contains("ConfigSize"))
                            {
                                param.SubElements["ConfigSize"].Value = byConfigData.Length.ToString();
                            }
                            if (param.SubElements.Contains("ConfigPathSize"))
                            {
                                param.SubElements["ConfigPathSize"].Value = pathSize.ToString();
                            }
                        }

                        /* set the config path */
                        param = null;
                        // The path parameter at 0x2001 needs a type matching the path length; a
                        // 4-byte path needs "ARRAY[0..3] OF BYTE". A stored parameter with a
                        // different BaseType is removed and created again with the "std:" prefix.
                        string arrayBaseType = "ARRAY[0..{0}] OF BYTE";
                        string base_type = string.Format(arrayBaseType, pathSize - 1);
                        plParamID++;
                        if (con.HostParameterSet.Contains(plParamID))
                        {
                            param = con.HostParameterSet.GetParameter(plParamID);
                            if (param != null && param.BaseType != base_type)
                            {
                                paramset.RemoveParameter(plParamID);
                                param = null;
                            }
                        }
                        if (param == null)
                        {
                            sname = strtable.CreateStringRef("", "", "Config Path");
                            shname = strtable.CreateStringRef("", "", "");
                            param = paramset.AddParameter(plParamID, sname, shname, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:" + base_type, configsubsect);
                        }
                        if (param != null)
                        {
                            // GetIECArray also writes the byte count back into pathSize.
                            param.Value = configassembly.LinkPath.GetIECArray(out pathSize);
                        }

                        /* set the config data */
                        param = null;
                        // The data parameter at 0x2002 is typed from byConfigData.Length; 8 bytes
                        // give "ARRAY[0..7] OF BYTE". A stored parameter of another type is
                        // replaced in the same way as the path parameter.
                        plParamID++;
                        arrayBaseType = "ARRAY[0..{0}] OF BYTE";
                        base_type = string.Format(arrayBaseType, (byConfigData.Length) - 1);
                        if (con.HostParameterSet.Contains(plParamID))
                        {
                            param = con.HostParameterSet.GetParameter(plParamID);
                            if (param != null && param.BaseType != base_type)
                            {
                                paramset.RemoveParameter(plParamID);
                                param = null;
                            }
                        }
                        if (param == null)
                        {
                            sname = strtable.CreateStringRef("", "", "Config Data");
                            shname = strtable.CreateStringRef("", "", "");
                            param = paramset.AddParameter(plParamID, sname, shname, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:" + base_type, configsubsect);
                        }
                        if (param != null)
                        {
                            // Each byte becomes an IEC hex literal in lower case without zero
                            // padding, so bytes 0x0A, 0xFF and 0x00 give "[16#a,16#ff,16#0]".
                            // byConfigData is not empty here, so there is always a trailing comma
                            // for Substring to remove.
                            string boundedarray = "[";
                            foreach (byte b in byConfigData)
                            {
                                boundedarray += "16#" + b.ToString("x") + ",";
                            }
                            boundedarray = boundedarray.Substring(0, (boundedarray.Length - 1));
                            boundedarray += "]";
                            param.Value = boundedarray;
                        }
                    }
                    else
                    { // if no config data should be saved
                        // Reached when there is no assembly, no data or no link path, so any
                        // previously saved configuration is removed.
                        DeleteConfigurationParameters(paramset);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the config data from the given ElreVia parameter set
        /// </summary>
        /// <param name="paramset"></param>
        private static void DeleteConfigurationParameters(IParameterSet2 paramset)
        {
            // Removes the info, path and data parameters at 0x2000, 0x2001 and 0x2002 where they
            // exist. It then removes the section of the last one found, which is the section
            // SaveConfigData puts all three into.
            IParameterSection2 configsubsect = null;
            IParameter2 param = null;
            if (paramset != null)
            {
                long plParamID = 0x2000L;
                if (paramset.Contains(plParamID))
                { // remove the config info mandatory parameter;
                    param = (IParameter2)paramset.GetParameter(plParamID);
                    configsubsect = param.Section as IParameterSection2;
                    paramset.RemoveParameter(plParamID);
                }
                plParamID++;
                if (paramset.Contains(plParamID)) // remove the config file path param
                {
                    param = paramset.GetParameter(plParamID) as IParameter2;
                    configsubsect = param.Section as IParameterSection2;
                    paramset.RemoveParameter(plParamID);
                }
                plParamID++;
                if (paramset.Contains(plParamID)) // remove the config file data param
                {
                    param = paramset.GetParameter(plParamID) as IParameter2;
                    configsubsect = param.Section as IParameterSection2;
                    paramset.RemoveParameter(plParamID);
                }
                if (configsubsect != null)
                {
                    paramset.RemoveParameterSection(configsubsect);
                }
            }
        }

        /// <summary>
        /// Creates or updates the new connection mappings in the ElreVia configuration
        /// </summary>
        /// <param name="con"></param>
        /// <param name="connectionconfiglist"></param>
        public void CreateConnectionMapping(IConnector con, ArrayList connectionconfiglist)
        {
            // Creates the I/O channel variables for each connection: inputs from 0x10060000 and
            // outputs from 0x10070000 within connection n's 0x1000000-wide block, one channel per
            // BYTE or WORD of data. Existing channels are reused, renamed or retyped, and surplus
            // ones are removed. At the end, the channel blocks of connections beyond the list are
            // deleted.
            int conns = 0;
            long plInputMappingParamID = 0;
            long plOutputMappingParamID = 0;

            // get the generic device options to adhere to some settings there
            GenericDeviceOptions gdo = new GenericDeviceOptions();
            // GenericDeviceOptions supplies _bOnlyByteChannels, which forces BYTE channels where
            // WORD channels would otherwise be made.
            gdo.ReadGenericeDeviceOptions(con);

            for (conns = 0; conns < connectionconfiglist.Count; conns++)
            {
                DeviceNetConnection conn = (DeviceNetConnection)connectionconfiglist[conns];
                string lName = string.Empty;
                IParameter param = null;
                bool createwordvars = false;

                // this is the first input byte parameter for this connection
                plInputMappingParamID = 0x10060000 + (0x1000000 * conns);
                // this is the first output byte parameter for this connection
                plOutputMappingParamID = 0x10070000 + (0x1000000 * conns);

                // The whole per-connection body sits inside one try. An exception abandons the
                // rest of this connection's channels, and the loop continues with the next
                // connection. For example, connection 1 has inputs starting at 0x11060000 and
                // outputs starting at 0x11070000.
                try
                {
                    // setting to output only byte channels ?
                    if (con.HostParameterSet.Contains(plInputMappingParamID))
                    {
                        // WORD channels are made only if the first input or output channel of this
                        // connection is already a WORD, so an existing word layout is kept. With
                        // no channels stored yet, BYTE channels are made.
                        param = con.HostParameterSet.GetParameter(plInputMappingParamID);
                        if (param.BaseType.Equals("WORD"))
                        { // here we already svae words and not bytes
                            createwordvars = true;
                        }
                    }
                    if (!createwordvars)
                    {
                        if (con.HostParameterSet.Contains(plOutputMappingParamID))
                        {
                            param = con.HostParameterSet.GetParameter(plOutputMappingParamID);
                            if (param.BaseType.Equals("WORD"))
                            { // here we already svae words and not bytes
                                createwordvars = true;
                            }
                        }
                    }

                    /* construct the parameters for the input mapping data -- */
                    if (conn.bInputEnabled && conn.InputObject.uiSize > 0)
                    {
                        // Input channels are made only when the input is enabled and has a
                        // non-zero size; otherwise the else branch removes every consecutive input
                        // channel. ite counts the data bytes covered so far, while
                        // plInputMappingParamID advances by one per channel.
                        int ite = 0;
                        // Each name is the connection text with spaces and hyphens turned into
                        // underscores, followed by "_Input" and the low 16 bits of the channel ID.
                        // For example, a connection text "A B-1" gives "A_B_1_Input0" for its
                        // first channel and "A_B_1_Input1" for its second.
                        while (ite < conn.InputObject.uiSize)
                        {
                            param = null;

                            string plbasetype = string.Empty;
                            string datatype = string.Empty;

                            /* construct the new name of the channel variable */
                            lName = conn.ToString().Replace(" ", "_").Replace("-", "_") + "_Input";

                            /* add the # - sign to the name ... */
                            if ((plInputMappingParamID & 0xFFFF) == 0)
                            {
                                lName += "0";
                            }
                            else
                            {
                                lName += (plInputMappingParamID & 0xFFFF).ToString();
                            }

                            if (createwordvars)
                            {
                                // With word channels, a WORD covers two bytes while at least two
                                // remain and byte-only mode is off; an odd last byte becomes a
                                // BYTE. For example, a size of 5 gives WORD, WORD, BYTE at channel
                                // offsets 0, 1 and 2.
                                if (ite <= (conn.InputObject.uiSize - 2) && conn.InputObject.uiSize >= 2 && (!gdo._bOnlyByteChannels))
                                {
                                    plbasetype = "localTypes:TBitFieldWord";
                                    datatype = "WORD";
                                    ite += 2;
                                }
                                else
                                {
                                    plbasetype = "localTypes:TBitFieldByte";
                                    datatype = "BYTE";
                                    ite += 1;
                                }
                            }
                            else
                            {
                                plbasetype = "localTypes:TBitFieldByte";
                                datatype = "BYTE";
                                ite++;
                            }


                            if (con.HostParameterSet.Contains(plInputMappingParamID))
                            {
                                param = con.HostParameterSet.GetParameter(plInputMappingParamID) as IParameter3;
                                // A channel of the wrong type, for example after switching between
                                // WORD and BYTE, is removed and created again.
                                if (param.BaseType != datatype)
                                {
                                    con.HostParameterSet.RemoveParameter(plInputMappingParamID);
                                    param = null;
                                }
                            }
                            if (param == null)
                            {
                                // New channels are read-only input channels with the bit-field
                                // type. An existing channel of the right type is kept and only
                                // gets the new name when its name differs.
                                con.HostParameterSet.AddParameter(plInputMappingParamID, lName, AccessRight.ReadOnly,
                                    AccessRight.ReadOnly, ChannelType.Input, plbasetype);
                            }
                            else if (param.VisibleName != lName)
                            {
                                /* update the two display names of the varname */
                                IStringTable strtable = null;
                                IParameterSet2 paramset = null;
                                try
                                {
                                    // The rename uses IParameter3.SetName with a string ref from
                                    // the set's string table. Any failure is swallowed and the old
                                    // name stays.
                                    IParameter3 param3 = param as IParameter3;
                                    paramset = (IParameterSet2)con.HostParameterSet;
                                    strtable = paramset.StringTable;
                                    IStringRef sname = strtable.CreateStringRef("", "", lName);
                                    if (param3 != null)
                                    {
                                        param3.SetName(sname);
                                    }
                                }
                                catch { }
                            }
                            plInputMappingParamID++;
                        }
                        // Channels past the last one needed, for example left over from a larger
                        // size, are removed up to the first free ID; removal stops at a gap.
                        while (con.HostParameterSet.Contains(plInputMappingParamID))
                        {
                            con.HostParameterSet.RemoveParameter(plInputMappingParamID);
                            plInputMappingParamID++;
                        }
                    }
                    else
                    {
                        while (con.HostParameterSet.Contains(plInputMappingParamID))
                        {
                            con.HostParameterSet.RemoveParameter(plInputMappingParamID);
                            plInputMappingParamID++;
                        }
                    }
                    /* and for the output mapping data -- */
                    if (conn.bOutputEnabled && conn.OutputObject.uiSize > 0 && conn.Type != DeviceNetConnection.ConnectionType.STROBED)
                    {
                        // Output channels follow the same pattern, with "_Output" names, except
                        // that STROBED connections never get data output channels.
                        int ite = 0;
                        while (ite < conn.OutputObject.uiSize)
                        {
                            string plbasetype = string.Empty;
                            string datatype = string.Empty;

                            /* construct the new name of the channel variable */
                            lName = conn.ToString().Replace(" ", "_").Replace("-", "_") + "_Output";

                            /* add the # - sign to the name ... */
                            if ((plOutputMappingParamID & 0xFFFF) == 0)
                            {
                                lName += "0";
                            }
                            else
                            {
                                lName += (plOutputMappingParamID & 0xFFFF).ToString();
                            }

                            if (createwordvars)
                            {
                                if (ite <= (conn.OutputObject.uiSize - 2) && conn.OutputObject.uiSize >= 2 && (!gdo._bOnlyByteChannels))
                                {
                                    plbasetype = "localTypes:TBitFieldWord";
                                    datatype = "WORD";
                                    ite += 2;
                                }
                                else
                                {
                                    plbasetype = "localTypes:TBitFieldByte";
                                    datatype = "BYTE";
                                    ite += 1;
                                }
                            }
                            else
                            {
                                plbasetype = "localTypes:TBitFieldByte";
                                datatype = "BYTE";
                                ite++;
                            }

                            param = null;
                            if (con.HostParameterSet.Contains(plOutputMappingParamID))
                            {
                                param = con.HostParameterSet.GetParameter(plOutputMappingParamID);
                                if (param.BaseType != datatype)
                                {
                                    con.HostParameterSet.RemoveParameter(plOutputMappingParamID);
                                    param = null;
                                }
                            }

                            if (param == null)
                            {
                                con.HostParameterSet.AddParameter(plOutputMappingParamID, lName, AccessRight.ReadOnly,
                                    AccessRight.ReadOnly, ChannelType.Output, plbasetype);
                            }
                            else if (param.VisibleName != lName)
                            {
                                /* update the two display names of the varname */
                                IStringTable strtable = null;
                                IParameterSet2 paramset = null;
                                IParameter3 param3 = null;
                                try
                                {
                                    param3 = param as IParameter3;
                                    paramset = (IParameterSet2)con.HostParameterSet;
                                    strtable = paramset.StringTable;
                                    IStringRef sname = strtable.CreateStringRef("", "", lName);
                                    param3.SetName(sname);
                                }
                                catch { }
                            }
                            plOutputMappingParamID++;
                        }
                        while (con.HostParameterSet.Contains(plOutputMappingParamID))
                        {
                            con.HostParameterSet.RemoveParameter(plOutputMappingParamID);
                            plOutputMappingParamID++;
                        }
                    }
                    else
                    {
                        // add a align bit for strobed connections
                        if (conn.Type == DeviceNetConnection.ConnectionType.STROBED
                            && conn.bUseOutputBit)
                        {
                            // For a STROBED connection with bUseOutputBit set, the output block
                            // holds a single BIT channel at its first ID instead. In every other
                            // case that reaches this branch, no output channel is made.
                            lName = "Bit_Strobed_OutputBit";
                            string plbasetype = "BIT";

                            param = null;
                            if (con.HostParameterSet.Contains(plOutputMappingParamID))
                            {
                                param = con.HostParameterSet.GetParameter(plOutputMappingParamID);
                                if (param.BaseType != plbasetype)
                                {
                                    con.HostParameterSet.RemoveParameter(plOutputMappingParamID);
                                    param = null;
                                }
                            }

                            if (param == null)
                            {
                                con.HostParameterSet.AddParameter(plOutputMappingParamID, lName, AccessRight.ReadOnly,
                                    AccessRight.ReadOnly, ChannelType.Output, "std:" + plbasetype);
                            }
                            else if (param.VisibleName != lName)
                            {
                                /* update the two display names of the varname */
                                IStringTable strtable = null;
                                IParameterSet2 paramset = null;
                                try
                                {
                                    IParameter3 param3 = param as IParameter3;
                                    paramset = (IParameterSet2)con.HostParameterSet;
                                    strtable = paramset.StringTable;
                                    IStringRef sname = strtable.CreateStringRef("", "", lName);
                                    param3.SetName(sname);
                                }
                                catch { }
                            }
                            plOutputMappingParamID++;
                        }
                        // Removes whatever follows: every output channel when none was made, or
                        // everything after the BIT channel.
                        while (con.HostParameterSet.Contains(plOutputMappingParamID))
                        {
                            con.HostParameterSet.RemoveParameter(plOutputMappingParamID);
                            plOutputMappingParamID++;
                        }
                    }
                }
                catch
                { }
            }

            // remove too much of channel parameters
            plInputMappingParamID = 0x10060000 + (0x1000000 * conns);
            // Removes the input channel blocks of connections from index conns, the list count,
            // upward. After a run is removed, the ID jumps to the next connection's first channel;
            // for example, 0x12060003 + 0x1000000 = 0x13060003, masked to 0x13060000. The loop
            // ends at the first connection whose first channel is absent.
            while (con.HostParameterSet.Contains(plInputMappingParamID))
            {
                do
                {
                    con.HostParameterSet.RemoveParameter(plInputMappingParamID);
                    plInputMappingParamID++;
                }
                while (con.HostParameterSet.Contains(plInputMappingParamID));
                // continue with the first channel of the following connection
                plInputMappingParamID += (1 << 24);
                plInputMappingParamID = (uint)(plInputMappingParamID & 0xFFFF0000);
            }

            plOutputMappingParamID = 0x10070000 + (0x1000000 * conns);
            // Same cleanup for the output channel blocks, starting at the first connection index
            // beyond the list.
            while (con.HostParameterSet.Contains(plOutputMappingParamID))
            {
                do
                {
                    con.HostParameterSet.RemoveParameter(plOutputMappingParamID);
                    plOutputMappingParamID++;
                }
                while (con.HostParameterSet.Contains(plOutputMappingParamID));
                plOutputMappingParamID += (1 << 24);
                plOutputMappingParamID = (uint)(plOutputMappingParamID & 0xFFFF0000);
            }
        }

        /// <summary>
        /// Writes one parameter's default into byDefData; read-only parameters are skipped and keep
        /// their bytes in the newly created buffer. stDefault is parsed as a decimal long, and 0 is
        /// used if it does not parse. uiOffset is a bit offset, so an offset of 24 writes at byte
        /// 3. PrmDataUtil.SetValue encodes the value according to the parameter's DataType.
        /// </summary>
        private void SetParameterDefault(CIPParameter param)
        {
            if (!param.IsReadonly)
            { // exclude for readonly-params the upper bit, defining readonly
                byte datatype = (byte)(byDefData[param.uiOffset / 8] & 0x1F);
                long value = (long)0;
                long.TryParse(param.stDefault, out value);

                DataType dt = param.DataType;
                PrmDataUtil.SetValue(byDefData, param.uiOffset / 8, dt, value);
            }
        }
    }
}
