/*
 * Translates EtherNet/IP connection settings between EthernetIPConnection objects and a
 * connector's host parameter set, and builds that connector's I/O channel parameters.
 * ReadAllConnectionsFromConfig walks parameter IDs made of a fixed base plus the connection index
 * and fills one object per connection. For non-generic devices, the reader replaces fields with
 * data from the matching EDS connection. SaveAllConnectionsToConfig writes a list back under the
 * same IDs, drops entries past the new count and rebuilds parameters whose name or array type no
 * longer fits. CreateConnectionMapping then hands out consecutive channel IDs across all
 * connections, asking GetChannelMappingType per connection whether to make word, byte or
 * byte-array channels, and deletes leftover channel parameters after the last ID used.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    /// <summary>
    /// This class represents one device of the kind EtherNetIP scanner / Modul.
    /// </summary>
    public class EthernetIPDevice : CIPDeviceBase
    {
        /// <summary>
        /// Parameter ID whose value is the number of stored connections as text; the reader uses it
        /// to size its loop and the saver overwrites it with the new list count.
        /// </summary>
        private const long EIP_ConnList = 0x10000000;
        /// <summary>
        /// Base ID of the per-connection settings struct; connection i sits at this value plus i,
        /// e.g. 0x10000001 + 2 = 0x10000003 for the third connection, and the section holding it
        /// supplies the connection name and help text.
        /// </summary>
        private const long EIP_ConnectionName0 = 0x10000001;
        /// <summary>
        /// Base ID of connection i's configuration byte array, again offset by the list index i.
        /// </summary>
        private const long EIP_ConnectionConfigData0 = 0x10001001;
        /// <summary>
        /// Base ID of connection i's connection path byte array, offset by the list index i.
        /// </summary>
        private const long EIPConnectionPath = 0x10002001;
        /// <summary>
        /// First input channel parameter ID; channel names use the low 16 bits plus one, so this ID
        /// is named "Input1".
        /// </summary>
        private const long EIP_IParaStartID = 0x10010000;
        /// <summary>
        /// First output channel parameter ID; by the same rule it is named "Output1".
        /// </summary>
        private const long EIP_OParaStartID = 0x10020000;
        /// <summary>
        /// Offset from each channel base to its mirror range in byte-array mapping: 0x10010000 +
        /// 0x20000 = 0x10030000 for input mirrors and 0x10020000 + 0x20000 = 0x10040000 for output
        /// mirrors.
        /// </summary>
        private const long EIP_IMappedStartOffset = 0x20000;

        /// <summary>
        /// Passes the connector to the base class and fixes the device type to EtherNet/IP for
        /// every instance.
        /// </summary>
        public EthernetIPDevice(IConnector con)
            : base(con)
        {
            _deviceType = CIPDeviceType.ETHERNETIP;
        }


        /// <summary>
        /// Reads all ConnectionConfigs.
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        public ArrayList ReadAllConnectionsFromConfig(IConnector con)
        {
            // Returned list; it stays empty when con is null, when the count parameter is missing
            // or when its value does not parse.
            ArrayList connectionconfiglist = new ArrayList();

            if (null != con)
            {
                // Remains 0 if the count parameter is absent or TryParse fails, so the loop below
                // never runs.
                UInt32 ilistlen = 0;
                string HostParameterValue;
                long lList = EIP_ConnList;
                if (con.HostParameterSet.Contains(lList))
                {
                    HostParameterValue = (con.HostParameterSet.GetParameter(lList) as IDataElement).Value;
                    UInt32.TryParse(HostParameterValue, out ilistlen);
                }

                for (int i = 0; i < ilistlen; i++)
                {
                    EthernetIPConnection connectionconfig = new EthernetIPConnection();
                    IParameter connectionparamstructure = null;

                    // Generic devices start every connection from default values; fields found in
                    // the stored struct below overwrite those defaults.
                    if (IsGenericDevice) // on generic device we have to set defaults only
                    {
                        connectionconfig.GenericConnection();
                    }

                    long lParaNK = EIP_ConnectionName0 + i;

                    // A missing name parameter ends reading: connections collected so far are
                    // returned and any higher indices are ignored, even if the stored count is
                    // larger.
                    if (!con.HostParameterSet.Contains(lParaNK))
                        break;

                    connectionparamstructure = con.HostParameterSet.GetParameter(lParaNK);

                    // Name and help text come from the section that owns the struct parameter,
                    // since the saver creates one subsection per connection titled with its name.
                    connectionconfig.stConnectionName = connectionparamstructure.Section.Name;
                    connectionconfig.stHelpString = connectionparamstructure.Section.Description;

                    // A stored name equal to the generic connection string resets the object to
                    // defaults before the stored field values are applied over them.
                    if (connectionconfig.stConnectionName == Strings.GenericConnection) // no configured connection anymore 
                    {
                        connectionconfig.GenericConnection();
                    }

                    if (null != connectionparamstructure)
                    {
                        if (connectionparamstructure.HasSubElements)
                        {
                            // Each sub-element is read only when present; a failed TryParse leaves
                            // that field 0 because the out argument is set to zero on failure.
                            if (connectionparamstructure.SubElements.Contains("ConnectionNumber"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["ConnectionNumber"].Value;
                                UInt16.TryParse(HostParameterValue, out connectionconfig.usConnectionNumber);
                            }

                            if (connectionparamstructure.SubElements.Contains("RPI"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["RPI"].Value;
                                UInt32.TryParse(HostParameterValue, out connectionconfig.uiRPI);
                                // The stored value is in microseconds and the object keeps
                                // milliseconds; integer division drops the remainder, e.g. 10000
                                // becomes 10 and 1500 becomes 1, and the saver multiplies by 1000
                                // again.
                                connectionconfig.uiRPI = connectionconfig.uiRPI / 1000; // transform value to ms
                            }

                            if (connectionparamstructure.SubElements.Contains("TimeoutMultiplier"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["TimeoutMultiplier"].Value;
                                byte.TryParse(HostParameterValue, out connectionconfig.byTimeoutMultiplier);
                            }

                            if (connectionparamstructure.SubElements.Contains("OTConnectionParams"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["OTConnectionParams"].Value;
                                UInt16.TryParse(HostParameterValue, out connectionconfig.usOTConnectionParams);
                            }

                            if (connectionparamstructure.SubElements.Contains("TOConnectionParams"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["TOConnectionParams"].Value;
                                UInt16.TryParse(HostParameterValue, out connectionconfig.usTOConnectionParams);
                            }

                            if (connectionparamstructure.SubElements.Contains("TransportType"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["TransportType"].Value;
                                byte.TryParse(HostParameterValue, out connectionconfig.byTransportClass_Trigger);
                            }

                            if (connectionparamstructure.SubElements.Contains("TransmissionInhibitTimeScanner"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["TransmissionInhibitTimeScanner"].Value;
                                UInt32.TryParse(HostParameterValue, out connectionconfig.uiTransmissionInhibitScanner);
                            }

                            if (connectionparamstructure.SubElements.Contains("TransmissionInhibitTimeTarget"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["TransmissionInhibitTimeTarget"].Value;
                                byte.TryParse(HostParameterValue, out connectionconfig.byTransmissionInhibitTarget);
                            }

                            if (connectionparamstructure.SubElements.Contains("ConnectionFlags"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["ConnectionFlags"].Value;
                                UInt16.TryParse(HostParameterValue, out connectionconfig.usConnectionFlags);
                            }


                            // The two sizes are set to 0 explicitly when absent because they
                            // decide below whether configuration data is read at all.
                            if (connectionparamstructure.SubElements.Contains("Config1Size"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["Config1Size"].Value;
                                UInt32.TryParse(HostParameterValue, out connectionconfig.uiConfigSize1);
                            }
                            else
                            {
                                connectionconfig.uiConfigSize1 = 0;
                            }

                            if (connectionparamstructure.SubElements.Contains("Config2Size"))
                            {
                                HostParameterValue = connectionparamstructure.SubElements["Config2Size"].Value;
                                UInt32.TryParse(HostParameterValue, out connectionconfig.uiConfigSize2);
                            }
                            else
                            {
                                connectionconfig.uiConfigSize2 = 0;
                            }
                        }
                    }

                    // Read Path Data:

                    lParaNK = EIPConnectionPath + i;
                    // Without a path parameter reading stops and the connection built so far is
                    // not added to the list.
                    if (!con.HostParameterSet.Contains(lParaNK))
                        break;
                    connectionparamstructure = con.HostParameterSet.GetParameter(lParaNK);

                    // The stored path string, as produced by GetIECArray in the saver, is loaded
                    // into a padded EPath.
                    connectionconfig.ConnectionPath = new EPath(EPath.EPathType.PADDED);
                    connectionconfig.ConnectionPath.SetEPath(connectionparamstructure.Value, false);

                    if (!IsGenericDevice)
                    {
                        // A non-generic device looks for the EDS connection that both Equals this
                        // one and has the same name; if found, only its EDS-defined data is copied
                        // in, otherwise the connection falls back to generic defaults.
                        bool bfound = false;

                        // take over only EDS-Data
                        foreach (EthernetIPConnection conconfig in this.EDSFile.ConnectionManager.GetAllConnections)
                        {
                            if (conconfig.Equals(connectionconfig) && conconfig.stConnectionName == connectionconfig.stConnectionName)
                            {
                                connectionconfig.CloneOnlyEDSData(conconfig);
                                bfound = true;
                                break;
                            }
                        }

                        if (!bfound)
                        {
                            connectionconfig.GenericConnection();
                        }
                    }


                    lParaNK = EIP_ConnectionConfigData0 + i;

                    // Configuration bytes are read only when the connection declares a nonzero
                    // total config size or is a generic connection.
                    if (connectionconfig.uiConfigSize1 + connectionconfig.uiConfigSize2 > 0 || connectionconfig.IsGenericConnection)
                    {
                        if (con.HostParameterSet.Contains(lParaNK))
                        {
                            connectionparamstructure = con.HostParameterSet.GetParameter(lParaNK);
                            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                            if (connectionconfig.IsGenericConnection)
                            {
                                // For generic connections the array bounds in the base type are
                                // inspected, e.g. "ARRAY[0..5] OF BYTE" yields "0..5", which
                                // splits on ',' and '.' into "0", "" and "5"; three or more parts
                                // cause a fresh default buffer of size1 + size2 bytes.
                                string str = connectionparamstructure.BaseType;
                                int sBracketIndex = str.IndexOf('[');
                                int eBracketIndex = str.IndexOf(']');
                                if ((sBracketIndex > -1) && (eBracketIndex > -1))
                                {
                                    char[] charsep = new char[] { ',', '.' };
                                    string sstr = str.Substring(sBracketIndex + 1, eBracketIndex - sBracketIndex - 1);
                                    string[] strings = sstr.Split(charsep);
                                    if (strings.Length >= 3)
                                    {
                                        connectionconfig.byDefData = new byte[connectionconfig.uiConfigSize1 + connectionconfig.uiConfigSize2];
                                    }
                                }
                            }

                            // Buffer length is the sum of both config sizes; bytes for which no
                            // value is parsed stay zero.
                            byte[] data = new byte[connectionconfig.uiConfigSize1 + connectionconfig.uiConfigSize2];

                            // The value is a bracketed comma list such as "[16#a,16#ff]", the form
                            // the saver writes; brackets are stripped and each item goes through
                            // the IEC converter to become one byte.
                            HostParameterValue = connectionparamstructure.Value;
                            HostParameterValue = HostParameterValue.Replace("[", "");
                            HostParameterValue = HostParameterValue.Replace("]", "");

                            int i4 = 0;
                            foreach (string bytevalue in HostParameterValue.Split(','))
                            {
                                object obj = null;
                                TypeClass tc = default(TypeClass);
                                // An item whose conversion or store throws is skipped with its
                                // byte left zero, but i4 still advances so later items keep their
                                // positions.
                                try
                                {
                                    converter.GetInteger(bytevalue, ref obj, ref tc);
                                    data[i4] = Convert.ToByte(obj);
                                }
                                catch
                                {
                                }
                                i4++;
                            }
                            connectionconfig.byConfigData = data;
                        }
                    }

                    // A connection reaches the list only after both its name and path parameters
                    // were found.
                    connectionconfiglist.Add(connectionconfig);

                }
            }

            return connectionconfiglist;
        }

        /// <summary>
        /// Stores the list in the connector under index-based IDs: each connection gets a
        /// subsection under "Device connections" holding its settings struct, its path array and,
        /// when it has config bytes, a configuration array. Nothing happens when con is null.
        /// </summary>
        public void SaveAllConnectionsToConfig(IConnector con, ArrayList connectionconfiglist)
        {
            if (con != null)
            {
                IParameterSet2 paraSet = null;
                IStringTable stringTable = null;
                IParameterSection2 parentEtherNetIPConnectionSection = null;
                IParameterSection subSection = null;

                try
                {
                    // The explicit cast runs inside try; if the set is not an IParameterSet2 the
                    // exception is swallowed and paraSet and stringTable stay null.
                    paraSet = (IParameterSet2)con.HostParameterSet;
                    stringTable = paraSet.StringTable;
                }
                catch
                {

                }

                if (paraSet != null)
                {
                    // The top-level section is looked up or created; the method returns without
                    // changes when it cannot be obtained.
                    parentEtherNetIPConnectionSection = SectionHelper.GetOrCreateSection(paraSet, null, "Device connections", string.Empty);

                    if (null == parentEtherNetIPConnectionSection)
                    {
                        return;
                    }
                }

                IStringRef strname;
                IStringRef strDescripton;

                int ilistlen = 0;
                string HostParameterValue;
                long lList = EIP_ConnList;
                // The old count is read before being replaced by the new list count, because the
                // old value decides which trailing entries must be removed; without a count
                // parameter no trailing cleanup happens.
                if (con.HostParameterSet.Contains(lList))
                {
                    HostParameterValue = (con.HostParameterSet.GetParameter(lList) as IDataElement).Value;
                    int.TryParse(HostParameterValue, out ilistlen);

                    IDataElement HPElem = (con.HostParameterSet.GetParameter(lList) as IDataElement);

                    HPElem.Value = connectionconfiglist.Count.ToString();
                }

                // Shrinking the list: with an old count of 3 and a new count of 1, indices 1 and 2
                // lose their name, path and config parameters and their subsection, which is taken
                // from the name parameter before that parameter is removed.
                if (ilistlen > connectionconfiglist.Count)
                {
                    for (int i = connectionconfiglist.Count; i < ilistlen; i++)
                    {
                        long lParaNK = EIP_ConnectionName0 + i;

                        IParameterSection subsectionr = null;
                        IParameter conname = con.HostParameterSet.GetParameter(lParaNK);
                        if (conname != null)
                        {
                            subsectionr = conname.Section;
                        }

                        con.HostParameterSet.RemoveParameter(lParaNK);

                        lParaNK = EIPConnectionPath + i;
                        con.HostParameterSet.RemoveParameter(lParaNK);

                        lParaNK = EIP_ConnectionConfigData0 + i;
                        con.HostParameterSet.RemoveParameter(lParaNK);

                        if (null != subsectionr)
                        {
                            parentEtherNetIPConnectionSection.RemoveSubSection(subsectionr);
                        }
                    }
                }

                for (int i = 0; i < connectionconfiglist.Count; i++)
                {

                    // Every list element must be an EthernetIPConnection; any other type makes
                    // this cast throw.
                    EthernetIPConnection connectionconfig = (EthernetIPConnection)connectionconfiglist[i];


                    UInt32 uiLength;
                    // The path is turned into an IEC array string, and uiLength receives its byte
                    // length, used for the path array type and ConnectionPathSize.
                    string szINDesNew =
                      connectionconfig.ConnectionPath.GetIECArray(out uiLength);

                    long lParaNK = EIP_ConnectionName0 + i;

                    IParameter pConName = null;

                    // ConnectionName:
                    if (con.HostParameterSet.Contains(lParaNK))
                    {
                        pConName = con.HostParameterSet.GetParameter(lParaNK);
                        // When a different connection now occupies this index, its three old
                        // parameters and its subsection are removed so that everything is rebuilt
                        // under the new name.
                        if (pConName.Section.Name != connectionconfig.stConnectionName)
                        {
                            subSection = pConName.Section;
                            con.HostParameterSet.RemoveParameter(lParaNK);
                            con.HostParameterSet.RemoveParameter(EIPConnectionPath + i);
                            con.HostParameterSet.RemoveParameter(EIP_ConnectionConfigData0 + i);

                            if (null != subSection)
                            {
                                parentEtherNetIPConnectionSection.RemoveSubSection(subSection);
                            }

                            subSection = null;
                            pConName = null;
                        }

                    }

                    // A new subsection titled with the connection name and help text is created,
                    // then the "Connection Settings" struct inside it; failures are swallowed,
                    // leaving pConName null so no sub-elements are written.
                    if (null == pConName)
                    {
                        try
                        {
                            strname = (IStringRef)stringTable.CreateStringRef("", "", connectionconfig.stConnectionName);
                            strDescripton = (IStringRef)stringTable.CreateStringRef("", "", connectionconfig.stHelpString);
                            subSection = parentEtherNetIPConnectionSection.AddSubSection(strname, strDescripton, -1);

                            strname = (IStringRef)stringTable.CreateStringRef("", "", "Connection Settings");
                            strDescripton = (IStringRef)stringTable.CreateStringRef("", "", string.Empty);
                            pConName = paraSet.AddParameter(lParaNK,
                                                            strname,
                                                            strDescripton,
                                                            AccessRight.Read,
                                                            AccessRight.Read,
                                                            ChannelType.None,
                                                            "localTypes:StructEthernetIPConnection",
                                                            subSection);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // An existing entry is reused, so the path and config parameters below are
                        // placed in its section.
                        subSection = (IParameterSection2)pConName.Section;
                    }

                    if (null != pConName)
                    {
                        if ((pConName as IDataElement).HasSubElements)
                        {
                            // The connection number is written as the list index and copied back
                            // into the object, so numbering follows list order after every save,
                            // e.g. the third entry gets 2.
                            if ((pConName as IDataElement).SubElements.Contains("ConnectionNumber"))
                            {
                                (pConName as IDataElement).SubElements["ConnectionNumber"].Value = i.ToString();
                                connectionconfig.usConnectionNumber = (ushort)i;
                            }

                            // Milliseconds go back to the stored microseconds, e.g. 10 is written
                            // as "10000", matching the division in the reader.
                            if ((pConName as IDataElement).SubElements.Contains("RPI"))
                            {
                                (pConName as IDataElement).SubElements["RPI"].Value = (connectionconfig.uiRPI * 1000).ToString(); // transform to us
                            }

                            if ((pConName as IDataElement).SubElements.Contains("TimeoutMultiplier"))
                            {
                                (pConName as IDataElement).SubElements["TimeoutMultiplier"].Value = connectionconfig.byTimeoutMultiplier.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("OTConnectionParams"))
                            {
                                (pConName as IDataElement).SubElements["OTConnectionParams"].Value = connectionconfig.usOTConnectionParams.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("TOConnectionParams"))
                            {
                                (pConName as IDataElement).SubElements["TOConnectionParams"].Value = connectionconfig.usTOConnectionParams.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("TransportType"))
                            {
                                (pConName as IDataElement).SubElements["TransportType"].Value = connectionconfig.byTransportClass_Trigger.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("TransmissionInhibitTimeScanner"))
                            {
                                (pConName as IDataElement).SubElements["TransmissionInhibitTimeScanner"].Value = connectionconfig.uiTransmissionInhibitScanner.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("TransmissionInhibitTimeTarget"))
                            {
                                (pConName as IDataElement).SubElements["TransmissionInhibitTimeTarget"].Value = connectionconfig.byTransmissionInhibitTarget.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("ConnectionFlags"))
                            {
                                (pConName as IDataElement).SubElements["ConnectionFlags"].Value = connectionconfig.usConnectionFlags.ToString();
                            }

                            // ConnectionPathSize is only written here; the reader takes the path
                            // length from the path parameter itself.
                            if ((pConName as IDataElement).SubElements.Contains("ConnectionPathSize"))
                            {
                                (pConName as IDataElement).SubElements["ConnectionPathSize"].Value = uiLength.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("Config1Size"))
                            {
                                (pConName as IDataElement).SubElements["Config1Size"].Value = connectionconfig.uiConfigSize1.ToString();
                            }

                            if ((pConName as IDataElement).SubElements.Contains("Config2Size"))
                            {
                                (pConName as IDataElement).SubElements["Config2Size"].Value = connectionconfig.uiConfigSize2.ToString();
                            }
                        }
                    }

                    IParameter pConPath = null;

                    // Connection Path:
                    lParaNK = EIPConnectionPath + i;
                    // An existing path parameter is kept only if its base type fits the new path
                    // size, e.g. uiLength 6 needs "ARRAY[0..5] OF BYTE"; otherwise it is removed
                    // and recreated below.
                    if (con.HostParameterSet.Contains(lParaNK))
                    {
                        pConPath = con.HostParameterSet.GetParameter(lParaNK);

                        string szIN_Des = "ARRAY[0..{0}] OF BYTE";
                        string szIN_new = string.Format(szIN_Des, uiLength - 1);

                        if (pConPath.BaseType != szIN_new)
                        {
                            con.HostParameterSet.RemoveParameter(lParaNK);
                            pConPath = null;
                        }
                    }

                    if (null == pConPath)
                    {
                        try
                        {
                            // The type used for creation carries the "std:" prefix, while the
                            // comparison above uses the unprefixed form.
                            string szIN_Des = "std:ARRAY[0..{0}] OF BYTE";
                            string szIN_new = string.Format(szIN_Des, uiLength - 1);

                            strname = (IStringRef)stringTable.CreateStringRef("", "", "Connection Path");
                            strDescripton = (IStringRef)stringTable.CreateStringRef("", "", string.Empty);
                            pConPath = paraSet.AddParameter(lParaNK,
                                                            strname,
                                                            strDescripton,
                                                            AccessRight.Read,
                                                            AccessRight.Read,
                                           ChannelType.None, szIN_new, subSection);
                        }
                        catch
                        { }
                    }

                    // The path value is rewritten on every save, whether the parameter was reused
                    // or just created.
                    if (null != pConPath)
                    {
                        (pConPath as IDataElement).Value = szINDesNew;
                    }

                    // Connection Config:

                    lParaNK = EIP_ConnectionConfigData0 + i;

                    // A config parameter exists only while at least one config size is nonzero;
                    // otherwise the parameter at this index is removed so the reader finds no
                    // stale bytes.
                    if (connectionconfig.uiConfigSize1 > 0 || connectionconfig.uiConfigSize2 > 0)
                    {
                        IParameter pConConfig = null;

                        string szIN_Des = "ARRAY[0..{0}] OF BYTE";
                        // The array type covers both blocks, e.g. sizes 4 and 2 give "ARRAY[0..5]
                        // OF BYTE".
                        string szIN_new = string.Format(szIN_Des, connectionconfig.uiConfigSize1 + connectionconfig.uiConfigSize2 - 1);

                        if (con.HostParameterSet.Contains(lParaNK))
                        {
                            pConConfig = con.HostParameterSet.GetParameter(lParaNK);

                            if ((pConConfig as IDataElement).BaseType != szIN_new)
                            {
                                con.HostParameterSet.RemoveParameter(lParaNK);
                                pConConfig = null;
                            }
                        }

                        if (null == pConConfig)
                        {
                            try
                            {
                                szIN_new = "std:" + szIN_new;

                                strname = (IStringRef)stringTable.CreateStringRef("", "", "Configuration Data");
                                strDescripton = (IStringRef)stringTable.CreateStringRef("", "", string.Empty);
                                pConConfig = paraSet.AddParameter(lParaNK,
                                                              strname,
                                                              strDescripton,
                                                              AccessRight.Read,
                                                              AccessRight.Read,
                                                             ChannelType.None,
                                                              szIN_new, subSection);
                            }
                            catch
                            { }
                        }

                        // Bytes are written only when the object holds config data; otherwise the
                        // parameter keeps whatever value it already had.
                        if (null != pConConfig && null != connectionconfig.byConfigData)
                        {
                            string szConData = "[";

                            // Each byte becomes a lowercase, unpadded IEC hex literal, e.g. {10,
                            // 255} gives "[16#a,16#ff]" once the trailing comma is cut and the
                            // closing bracket appended.
                            foreach (byte d in connectionconfig.byConfigData)
                            {
                                szConData = szConData + "16#" + d.ToString("x") + ",";
                            }

                            szConData = szConData.Substring(0, szConData.Length - 1);
                            szConData = szConData + "]";

                            (pConConfig as IDataElement).Value = szConData;
                        }
                    }
                    else
                    {
                        con.HostParameterSet.RemoveParameter(lParaNK);
                    }
                }
            }
        }

        /// <summary>
        /// Creates channel parameters for each connection in list order; the ID counters are never
        /// reset between connections, so the channels of one connection directly follow those of
        /// the previous one.
        /// </summary>
        public void CreateConnectionMapping(IConnector con, ArrayList connectionconfiglist)
        {
            // Each counter holds the next free ID in its range, starting at the bases for inputs,
            // outputs and their two mirror ranges.
            long lastInputParameterID = EIP_IParaStartID;
            long lastOutputParameterID = EIP_OParaStartID;
            long lastInputMappedParameterID = EIP_IParaStartID + EIP_IMappedStartOffset;
            long lastOutputMappedParameterID = EIP_OParaStartID + EIP_IMappedStartOffset;

            // Generic-device options are read once; only _bOnlyByteChannels is used here, and it
            // forces byte-sized channels.
            GenericDeviceOptions options = new GenericDeviceOptions();
            options.ReadGenericeDeviceOptions(con);

            ChannelMappingType cmType = ChannelMappingType.BYTE_ARRAY;
            string paramName;
            string stType;
            string stOrISType;

            for (int i = 0; i < connectionconfiglist.Count; i++)
            {
                EthernetIPConnection connectionconfig = (EthernetIPConnection)connectionconfiglist[i];

                bool bOutputMirrorIsDetermined = false;
                // An exception while mapping one connection silently abandons its remaining
                // channels; the counters keep the values reached, so the next connection continues
                // from there.
                try
                {
                    // The mapping type is chosen per connection from the parameter currently found
                    // at the next input ID, which is passed for both arguments.
                    cmType = GetChannelMappingType(con, lastInputParameterID, lastInputParameterID);
                    switch (cmType)
                    {
                        case ChannelMappingType.WORD:
                        case ChannelMappingType.BYTE:
                            // Walks the connection's input bytes, advancing by 1 or 2 inside the
                            // body; in WORD mode a size of 5 yields WORD, WORD, BYTE, that is
                            // three parameters.
                            for (int byInputIndex = 0; byInputIndex < connectionconfig.uiTOSize; )
                            {
                                // The name comes from the low 16 bits plus one, e.g. 0x10010003 &
                                // 0xFFFF = 3 gives "Input4".
                                paramName = "Input" + ((lastInputParameterID & 0xFFFF) + 1).ToString();

                                stType = string.Empty; stOrISType = string.Empty;
                                if (cmType == ChannelMappingType.WORD)
                                {
                                    // Together these tests allow a WORD only when two bytes
                                    // remain; the uiTOSize >= 2 test stops sizes 0 and 1, whose
                                    // unsigned subtraction wraps to a huge value, from passing the
                                    // first test.
                                    if ((byInputIndex <= (connectionconfig.uiTOSize - 2)) &&
                                        (connectionconfig.uiTOSize >= 2) &&
                                        !options._bOnlyByteChannels) // only add a WORD-Param. when WORD-Type not disabled for Generic-Devices
                                    {
                                        stType = "localTypes:TBitFieldWord";
                                        stOrISType = "WORD";
                                        byInputIndex += 2;
                                    }
                                    else
                                    {
                                        stType = "localTypes:TBitFieldByte";
                                        stOrISType = "BYTE";
                                        byInputIndex += 1;
                                    }
                                }
                                else
                                {
                                    stType = "localTypes:TBitFieldByte";
                                    stOrISType = "BYTE";
                                    byInputIndex += 1;
                                }
                                // One parameter per channel, tagged with the connection number; an
                                // existing parameter with the same base type is reused rather than
                                // replaced.
                                AddChannelMappingParameter(con,
                                            lastInputParameterID,
                                            stOrISType,
                                            stType,
                                            paramName,
                                            ChannelType.Input,
                                            AccessRight.ReadWrite,
                                            connectionconfig.usConnectionNumber);
                                lastInputParameterID++;
                            }

                            for (int byOutputIndex = 0; byOutputIndex < connectionconfig.uiOTSize; )
                            {
                                paramName = "Output" + ((lastOutputParameterID & 0xFFFF) + 1).ToString();

                                stType = string.Empty; stOrISType = string.Empty;
                                // bOutputMirrorIsDetermined is set to false for each connection
                                // and not changed in this method, so every output channel here
                                // becomes a BYTE parameter, e.g. an output size of 4 gives four
                                // parameters.
                                if (bOutputMirrorIsDetermined)
                                {
                                    // only add a WORD-Param. when WORD-Type not disabled for Generic-Devices
                                    if ((byOutputIndex <= (connectionconfig.uiOTSize - 2)) && (connectionconfig.uiOTSize >= 2) && !options._bOnlyByteChannels)
                                    {
                                        stType = "localTypes:TBitFieldWord";
                                        stOrISType = "WORD";
                                        byOutputIndex += 2;
                                    }
                                    else
                                    {
                                        stType = "localTypes:TBitFieldByte";
                                        stOrISType = "BYTE";
                                        byOutputIndex += 1;
                                    }
                                }
                                else
                                {
                                    stType = "localTypes:TBitFieldByte";
                                    stOrISType = "BYTE";
                                    byOutputIndex += 1;
                                }
                                AddChannelMappingParameter(con,
                                            lastOutputParameterID,
                                            stOrISType,
                                            stType,
                                            paramName,
                                            ChannelType.Output,
                                            AccessRight.ReadWrite,
                                            connectionconfig.usConnectionNumber);
                                lastOutputParameterID++;
                            }

                            break; // break only case ~ WORD or BYTE
                        // Byte-array mode makes exactly one input and one output parameter per
                        // connection, whatever the sizes, each with a mirror in the mapped range.
                        case ChannelMappingType.BYTE_ARRAY:
                            ChannelType typ;
                            // A direction of size zero still gets a BYTE placeholder with no
                            // channel type, so each connection occupies exactly one input ID and
                            // one output ID.
                            if (connectionconfig.uiTOSize > 0)
                            {
                                typ = ChannelType.Input;
                                // The whole input block becomes one array, e.g. an input size of 8
                                // gives "std:ARRAY [0..7] OF BYTE", used as both base type and
                                // type.
                                stType = "std:ARRAY [0.." + (connectionconfig.uiTOSize - 1).ToString() + "] OF BYTE";
                                stOrISType = stType;
                            }
                            else
                            {
                                typ = ChannelType.None;
                                stType = "std:BYTE";
                                stOrISType = stType;
                            }
                            paramName = "Input" + ((lastInputParameterID & 0xFFFF) + 1).ToString();
                            AddChannelMappingParameter(con,
                                        lastInputParameterID,
                                        stOrISType,
                                        stType,
                                        paramName,
                                        typ,
                                        AccessRight.ReadWrite,
                                        connectionconfig.usConnectionNumber);
                            lastInputParameterID++;

                            // inputmirror
                            AddChannelMappingParameter(con,
                                        lastInputMappedParameterID,
                                        stOrISType,
                                        stType,
                                        paramName,
                                        ChannelType.None,
                                        AccessRight.None,
                                        connectionconfig.usConnectionNumber);
                            // Mirrors take the channel's name and type but have no channel type
                            // and no offline access, and live at the mapped ID.
                            lastInputMappedParameterID++;

                            if (connectionconfig.uiOTSize > 0)
                            {
                                typ = ChannelType.Output;
                                stType = "std:ARRAY [0.." + (connectionconfig.uiOTSize - 1).ToString() + "] OF BYTE";
                                stOrISType = stType;
                            }
                            else
                            {
                                typ = ChannelType.None;
                                stType = "std:BYTE";
                                stOrISType = stType;
                            }
                            paramName = "Output" + ((lastOutputParameterID & 0xFFFF) + 1).ToString();
                            AddChannelMappingParameter(con,
                                        lastOutputParameterID,
                                        stOrISType,
                                        stType,
                                        paramName,
                                        typ,
                                        AccessRight.ReadWrite,
                                        connectionconfig.usConnectionNumber);
                            lastOutputParameterID++;

                            // outputmirror
                            AddChannelMappingParameter(con,
                                        lastOutputMappedParameterID,
                                        stOrISType,
                                        stType,
                                        paramName,
                                        ChannelType.None,
                                        AccessRight.None,
                                        connectionconfig.usConnectionNumber);
                            lastOutputMappedParameterID++;

                            // After each connection, contiguous mirrors beyond the current
                            // counters are deleted up to the first missing ID; later connections
                            // recreate theirs at those IDs, so mirrors past the final connection
                            // end up removed.
                            long lStaleInputMappedID = lastInputMappedParameterID;
                            while (con.HostParameterSet.Contains(lStaleInputMappedID))
                            {
                                con.HostParameterSet.RemoveParameter(lStaleInputMappedID);
                                lStaleInputMappedID++;
                            }

                            long lStaleOutputMappedID = lastOutputMappedParameterID;
                            while (con.HostParameterSet.Contains(lStaleOutputMappedID))
                            {
                                con.HostParameterSet.RemoveParameter(lStaleOutputMappedID);
                                lStaleOutputMappedID++;
                            }
                            break;
                    }
                }
                catch
                { }
            }
            // After all connections, leftover channel parameters are deleted up to the first gap,
            // e.g. with 8 old input parameters and 5 new ones, IDs base+5 to base+7 go.
            while (con.HostParameterSet.Contains(lastInputParameterID))
            {
                con.HostParameterSet.RemoveParameter(lastInputParameterID);
                lastInputParameterID++;
            }
            while (con.HostParameterSet.Contains(lastOutputParameterID))
            {
                con.HostParameterSet.RemoveParameter(lastOutputParameterID);
                lastOutputParameterID++;
            }
        }

        /// <summary>
        /// Makes sure a parameter with this ID and base type exists. It returns true only when the
        /// ID was absent beforehand and false whenever it existed, even if a type mismatch led to
        /// removal and recreation.
        /// </summary>
        private bool AddChannelMappingParameter(
            IConnector con,
            long ParameterID,
            string stBaseType,
            string stType,
            string stName,
            ChannelType chType,
            AccessRight offlineRights,
            UInt16 usConnectionNumber)
        {
            bool bNewCreated = true;
            IParameter15 param = null;

            if (con.HostParameterSet.Contains(ParameterID))
            {
                param = con.HostParameterSet.GetParameter(ParameterID) as IParameter15;
                // ParamType is compared with stBaseType: in word or byte mode that is "WORD" or
                // "BYTE", in array mode the full array type, so a size change also forces
                // recreation.
                if (param.ParamType != stBaseType)
                {
                    con.HostParameterSet.RemoveParameter(ParameterID);
                    param = null;
                }
                bNewCreated = false;
            }

            if (null == param)
            {
                // Online access is always ReadWrite; offline access comes from the caller.
                param = con.HostParameterSet.AddParameter(ParameterID,
                                            stName,
                                            AccessRight.ReadWrite,
                                            offlineRights,
                                            chType,
                                            stType) as IParameter15;
                // The connection number is stored in DriverSpecific only on creation; a reused
                // parameter keeps its previous value.
                param.DriverSpecific = usConnectionNumber.ToString();
            }

            return bNewCreated;
        }

        /// <summary>
        /// Defaults to BYTE; returns BYTE_ARRAY when the parent scanner needs an adapter instance,
        /// otherwise WORD only if the existing parameter at the given input or output ID has base
        /// type "WORD". A first mapping with no parameters in place therefore yields BYTE, and WORD
        /// mode persists only where it already exists.
        /// </summary>
        private ChannelMappingType GetChannelMappingType(IConnector con, long lLastInputParameter, long lLastOutputParameter)
        {
            ChannelMappingType cmType = ChannelMappingType.BYTE;
            IParameter param = null;
            // The array decision depends on the parent scanner connector obtained through the
            // helper, not on this device's own parameters.
            IConnector10 parentconIC10 = EtherNetIPHelper.GetParentConnector(con) as IConnector10;
            if (EtherNetIPHelper.ScannerNeedsAdapterInstance(parentconIC10))
            {
                cmType = ChannelMappingType.BYTE_ARRAY;
            }
            else
            {
                if (con.HostParameterSet.Contains(lLastInputParameter))
                {
                    param = con.HostParameterSet.GetParameter(lLastInputParameter);
                    if (param.BaseType.Equals("WORD"))
                    {
                        cmType = ChannelMappingType.WORD;
                    }
                }

                // The output ID is checked only when the input check has not already produced
                // WORD.
                if (cmType == ChannelMappingType.BYTE && con.HostParameterSet.Contains(lLastOutputParameter))
                {
                    param = con.HostParameterSet.GetParameter(lLastOutputParameter);
                    if (param.BaseType.Equals("WORD"))
                    {
                        cmType = ChannelMappingType.WORD;
                    }
                }
            }

            return cmType;
        }
    }
}
