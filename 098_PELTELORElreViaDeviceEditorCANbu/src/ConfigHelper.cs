/*
 * Moves the settings of a CAN local device between a connector's host parameter set and a
 * CANSlaveParams object, and adds helpers for parameter sections and type names. ReadConfig fills
 * CANSlaveParams with the node ID, vendor and product names, read-only options, object dictionary,
 * I/O ranges and SDO ranges. SaveConfig writes the same data back with the same parameter IDs and
 * the same quoting, so a load followed by a save round-trips. The range readers and the range
 * writer follow one numbering rule: ranges sit at consecutive IDs from a start ID, and the first
 * missing ID ends the list. Type names are turned into sizes, type classes and CAN data types by
 * parsing them with the language model's scanner and parser.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    public partial class ConfigHelper
    {
        /// <summary>
        /// Decides from the first relevant property of the object. That is the first device
        /// property that has an identification or, failing that, the first explicit-connector
        /// property; its module type is compared with the CAN local device module type. Later
        /// properties are never looked at. Objects that don't exist, aren't device objects, or have
        /// neither kind of property give false. Any exception thrown while inspecting the object is
        /// swallowed and also gives false.
        /// </summary>
        public static bool IsCANOpenDevice(Int32 iProjectHandle, Guid ObjectGuid)
        {
            try
            {
                if (SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, ObjectGuid))
                {
                    IMetaObjectStub metaobject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, ObjectGuid);

                    if (typeof(IDeviceObject).IsAssignableFrom(metaobject.ObjectType))
                    {
                        foreach (IObjectProperty objectprop in metaobject.Properties)
                        {
                            if (objectprop is IDeviceProperty)
                            {
                                IDeviceProperty dp = objectprop as IDeviceProperty;
                                // A device property without an identification does not decide the
                                // result; the same property is still tested as an
                                // explicit-connector property below.
                                if (dp.DeviceIdentification != null)
                                {
                                    IDeviceIdentification deviceID = dp.DeviceIdentification;
                                    if (deviceID.Type == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                            }
                            if (objectprop is IExplicitConProperty)
                            {
                                IExplicitConProperty ecp = objectprop as IExplicitConProperty;

                                if (ecp.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }

                    }
                }
            }
            catch
            {
                /*not a device object, do not evaluate here*/
            }

            return false;


        }

        /// <summary>
        /// Returns the first connector whose module type is the CAN local device type and whose
        /// role is Child, so the first matching connector in the list wins. Returns null for a null
        /// device, a null connector list or no match.
        /// </summary>
        public static IConnector GetCANDeviceConnector(IDeviceObject device)
        {
            IConnector ret = null;
            if (device != null && device.Connectors != null)
            {
                foreach (IConnector con in device.Connectors)
                {
                    if (con.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE && con.ConnectorRole == ConnectorRole.Child)
                    {
                        ret = con;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Fills slaveparams from the connector's host parameters. An absent parameter leaves its
        /// field as it was, except for the three number access rights, the object dictionary and
        /// the range lists, which are reset on every call. The converter turns the IEC literal
        /// texts of the options and range members into .NET values.
        /// </summary>
        public static void ReadConfig(IConnector con, CANSlaveParams slaveparams)
        {
            IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
            {
                IParameter nodeidpar = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID);
                // An empty value keeps the previous node ID. A non-empty value that doesn't parse
                // makes TryParse write 0, so the text abc leaves uiNodeID at 0.
                if (!String.IsNullOrEmpty(nodeidpar.Value))
                {
                    UInt32.TryParse(nodeidpar.Value, out slaveparams.uiNodeID);
                }

                // The access right is read whenever the parameter exists, even when its value is
                // empty.
                slaveparams.nodeIdAccess = nodeidpar.GetAccessRight(false);
            }

            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_VENDORDNAME))
            {
                IParameter VendorNamePar = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_VENDORDNAME);
                if (!String.IsNullOrEmpty(VendorNamePar.Value))
                {
                    // The stored value is a quoted string literal and every single quote is
                    // stripped, so 'ABC' becomes ABC; SaveGeneralSettings adds the quotes back.
                    slaveparams.stVendorName = VendorNamePar.Value.Replace("'", "");
                }

                slaveparams.vendorNameAccess = VendorNamePar.GetAccessRight(false);
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_PRODUCTNAME))
            {
                IParameter ProductNamePar = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_PRODUCTNAME);
                if (!String.IsNullOrEmpty(ProductNamePar.Value))
                {
                    slaveparams.stProductName = ProductNamePar.Value.Replace("'", "");
                }

                slaveparams.ProductNameAccess = ProductNamePar.GetAccessRight(false);
            }

            // The three number fields start as read-write on every call and are only lowered to
            // Read by a true read-only option below, so a Read right from an earlier call never
            // carries over.
            slaveparams.VendorNumberAccess = AccessRight.ReadWrite;
            slaveparams.ProductNumberAccess = AccessRight.ReadWrite;
            slaveparams.RevisionNumberAccess = AccessRight.ReadWrite;
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CONFIGURATOROPTIONS))
            {
                IParameter ConfigOptionsPar = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CONFIGURATOROPTIONS);
                if (ConfigOptionsPar.HasSubElements)
                {
                    foreach (IDataElement SubElem in ConfigOptionsPar.SubElements)
                    {
                        bool bConfigOption = false;

                        // Sub-elements with any other identifier are ignored, and an option that
                        // is present with a false value keeps ReadWrite.
                        switch (SubElem.Identifier)
                        {
                            case "VendorNumberReadOnly":
                                bConfigOption = conv.GetBoolean(SubElem.Value);
                                if (bConfigOption)
                                {
                                    slaveparams.VendorNumberAccess = AccessRight.Read;
                                }
                                break;

                            case "ProductNumberReadOnly":
                                bConfigOption = conv.GetBoolean(SubElem.Value);
                                if (bConfigOption)
                                {
                                    slaveparams.ProductNumberAccess = AccessRight.Read;
                                }
                                break;

                            case "RevisionNumberReadOnly":
                                bConfigOption = conv.GetBoolean(SubElem.Value);
                                if (bConfigOption)
                                {
                                    slaveparams.RevisionNumberAccess = AccessRight.Read;
                                }
                                break;
                        }
                    }
                }
            }

            // A fresh dictionary replaces any earlier one before loading from the connector, so
            // entries from a previous read can't survive.
            slaveparams.OD = new CANObjectDictionary();
            slaveparams.OD.LoadFromConfig(con);

            LoadIoRangesFromConfig(con, slaveparams, conv);

            LoadSdoRangesFromConfig(con, slaveparams, conv);
        }

        /// <summary>
        /// Rebuilds liIoRange in two passes. The first pass reads input ranges from the input start
        /// ID and the second reads output ranges from the output start ID, and each pass tags its
        /// ranges with the matching IOType. Inputs therefore always come before outputs in the
        /// list.
        /// </summary>
        private static void LoadIoRangesFromConfig(IConnector con, CANSlaveParams slaveparams, IConverterFromIEC conv)
        {
            TypeClass typeclass;
            // Cleared first so that a repeated read doesn't append duplicates.
            slaveparams.liIoRange.Clear();
            for (uint i = 0; i < 2; i++)
            {
                IParameter param = null;
                long lStartingID;
                bool bIsInput;

                if (i == 0)
                {
                    lStartingID = CANConstants.CAN_DEVICE_INPUTIORANGESTARTID;
                    bIsInput = true;
                }
                else
                {
                    lStartingID = CANConstants.CAN_DEVICE_OUTPUTIORANGESTARTID;
                    bIsInput = false;
                }

                // Ranges are expected at consecutive IDs, and the scan stops at the first missing
                // ID or after CAN_DEVICE_MAXNUMIORANGES IDs. With ranges at start, start+1 and
                // start+3, only the first two are read.
                for (long ioparamId = lStartingID; ioparamId < lStartingID + CANConstants.CAN_DEVICE_MAXNUMIORANGES; ioparamId++)
                {
                    param = con.HostParameterSet.GetParameter(ioparamId);

                    if (param == null)
                    {
                        break;
                    }
                    else
                    {
                        IORange range = new IORange();
                        // Each member is optional; a member missing from the structure leaves the
                        // IORange default for that field.
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_RANGENAME))
                        {
                            range.stRangeName = conv.GetSingleByteString(param.SubElements[CANConstants.CAN_DEVICE_RANGENAME].Value);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_DATATYPE))
                        {
                            range.stDatatype = conv.GetSingleByteString(param.SubElements[CANConstants.CAN_DEVICE_DATATYPE].Value);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_RANGECOUNT))
                        {
                            object val;
                            // GetInteger parses the IEC literal into a boxed integer.
                            // Convert.ToInt32 then narrows it, throws OverflowException for values
                            // beyond Int32, and turns a null result into 0.
                            conv.GetInteger(param.SubElements[CANConstants.CAN_DEVICE_RANGECOUNT].Value, out val, out typeclass);
                            range.nCount = Convert.ToInt32(val);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_FORCENEWPDO))
                        {
                            range.bForceNewPdo = conv.GetBoolean(param.SubElements[CANConstants.CAN_DEVICE_FORCENEWPDO].Value);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_ODINDEX))
                        {
                            object val;
                            conv.GetInteger(param.SubElements[CANConstants.CAN_DEVICE_ODINDEX].Value, out val, out typeclass);
                            // Convert.ToUInt32 throws OverflowException when the parsed index is
                            // negative.
                            range.uiIndex = Convert.ToUInt32(val);
                        }

                        if (bIsInput)
                        {
                            range.IOType = IORangeEnum.Input;
                        }
                        else
                        {
                            range.IOType = IORangeEnum.Output;
                        }

                        slaveparams.liIoRange.Add(range);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same scan as LoadIoRangesFromConfig over the read and write parameter ranges,
        /// with the same cap and the same stop at the first missing ID. Read ranges become Readable
        /// and write ranges become Writeable. No force-new-PDO member is read here.
        /// </summary>
        private static void LoadSdoRangesFromConfig(IConnector con, CANSlaveParams slaveparams, IConverterFromIEC conv)
        {
            TypeClass typeclass;
            slaveparams.liSdoRange.Clear();
            for (uint i = 0; i < 2; i++)
            {
                IParameter param = null;
                long lStartingID;
                bool bIsInput;

                if (i == 0)
                {
                    lStartingID = CANConstants.CAN_DEVICE_READPARAMRANGESTARTID;
                    bIsInput = true;
                }
                else
                {
                    lStartingID = CANConstants.CAN_DEVICE_WRITEPARAMRANGESTARTID;
                    bIsInput = false;
                }

                for (long paramId = lStartingID; paramId < lStartingID + CANConstants.CAN_DEVICE_MAXNUMIORANGES; paramId++)
                {
                    param = con.HostParameterSet.GetParameter(paramId);

                    if (param == null)
                    {
                        break;
                    }
                    else
                    {
                        SDOParameter sdoParam = new SDOParameter();
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_RANGENAME))
                        {
                            sdoParam.stRangeName = conv.GetSingleByteString(param.SubElements[CANConstants.CAN_DEVICE_RANGENAME].Value);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_DATATYPE))
                        {
                            sdoParam.stDatatype = conv.GetSingleByteString(param.SubElements[CANConstants.CAN_DEVICE_DATATYPE].Value);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_RANGECOUNT))
                        {
                            object val;
                            conv.GetInteger(param.SubElements[CANConstants.CAN_DEVICE_RANGECOUNT].Value, out val, out typeclass);
                            sdoParam.nCount = Convert.ToInt32(val);
                        }
                        if (param.SubElements.Contains(CANConstants.CAN_DEVICE_ODINDEX))
                        {
                            object val;
                            conv.GetInteger(param.SubElements[CANConstants.CAN_DEVICE_ODINDEX].Value, out val, out typeclass);
                            sdoParam.uiIndex = Convert.ToUInt32(val);
                        }

                        if (bIsInput)
                        {
                            sdoParam.accessType = SDOAccessType.Readable;
                        }
                        else
                        {
                            sdoParam.accessType = SDOAccessType.Writeable;
                        }

                        slaveparams.liSdoRange.Add(sdoParam);
                    }
                }
            }
        }

        /// <summary>
        /// Writes slaveparams back into the connector in the order general settings, object
        /// dictionary, I/O ranges, SDO ranges. The converter is requested with decimal display, so
        /// integer members are written in decimal. It is cast to IConverterToIEC3 for the
        /// GetSingleByteString and GetInteger calls made in SaveRanges.
        /// </summary>
        public static void SaveConfig(IConnector contomodify, CANSlaveParams slaveparams)
        {
            IConverterToIEC3 conv = (IConverterToIEC3)SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

            SaveGeneralSettings(contomodify, slaveparams);

            slaveparams.OD.SaveToConfig(contomodify);

            SaveIoRanges(contomodify, slaveparams, conv);

            SaveSdoRanges(contomodify, slaveparams, conv);
        }

        /// <summary>
        /// Only overwrites parameters that already exist and never creates them. Access rights are
        /// not written back.
        /// </summary>
        /// <summary>
        /// Writes the I/O ranges as LoadIoRangesFromConfig reads them: inputs from the input start
        /// ID, outputs from the output start ID, one Struct_IoRange parameter each.
        /// </summary>
        private static void SaveIoRanges(IConnector con, CANSlaveParams slaveparams, IConverterToIEC3 conv)
        {
            // Each range is flattened into five values in the order SaveRanges reads them by
            // position. FindAll keeps list order, so the n-th input range goes to the input start
            // ID plus n.
            SaveRanges(con, CANConstants.CAN_DEVICE_INPUTIORANGESTARTID, CANConfigTypes.IORANGE_TYPE,
                slaveparams.liIoRange.FindAll(r => r.IOType == IORangeEnum.Input).ConvertAll(r => new object[] { r.stRangeName, r.stDatatype, r.nCount, r.uiIndex, r.bForceNewPdo }), conv);
            SaveRanges(con, CANConstants.CAN_DEVICE_OUTPUTIORANGESTARTID, CANConfigTypes.IORANGE_TYPE,
                slaveparams.liIoRange.FindAll(r => r.IOType == IORangeEnum.Output).ConvertAll(r => new object[] { r.stRangeName, r.stDatatype, r.nCount, r.uiIndex, r.bForceNewPdo }), conv);
        }

        /// <summary>As SaveIoRanges for the SDO ranges: readable from the read start ID, writeable from the write start ID.</summary>
        private static void SaveSdoRanges(IConnector con, CANSlaveParams slaveparams, IConverterToIEC3 conv)
        {
            // The fifth slot is null because SDO ranges have no force-new-PDO flag, which makes
            // SaveRanges skip that member.
            SaveRanges(con, CANConstants.CAN_DEVICE_READPARAMRANGESTARTID, CANConfigTypes.PARAMRANGE_TYPE,
                slaveparams.liSdoRange.FindAll(r => r.accessType == SDOAccessType.Readable).ConvertAll(r => new object[] { r.stRangeName, r.stDatatype, r.nCount, r.uiIndex, null }), conv);
            SaveRanges(con, CANConstants.CAN_DEVICE_WRITEPARAMRANGESTARTID, CANConfigTypes.PARAMRANGE_TYPE,
                slaveparams.liSdoRange.FindAll(r => r.accessType == SDOAccessType.Writeable).ConvertAll(r => new object[] { r.stRangeName, r.stDatatype, r.nCount, r.uiIndex, null }), conv);
        }

        /// <summary>
        /// Replaces the range parameters from lStartingID on (name, data type, count, object index,
        /// force-new-PDO flag or null) and removes the ones after them.
        /// </summary>
        private static void SaveRanges(IConnector con, long lStartingID, string stType, System.Collections.Generic.List<object[]> ranges, IConverterToIEC3 conv)
        {
            // Removes the old parameters with the same scan the loaders use: consecutive IDs from
            // the start until the first missing one or the cap. With three old ranges and two new
            // ones, IDs start to start+2 are removed, and then start and start+1 are added again.
            for (long id = lStartingID; id < lStartingID + CANConstants.CAN_DEVICE_MAXNUMIORANGES && con.HostParameterSet.Contains(id); id++)
            {
                con.HostParameterSet.RemoveParameter(id);
            }
            for (int i = 0; i < ranges.Count; i++)
            {
                object[] range = ranges[i];
                // The range name doubles as the parameter's visible name, and the parameter is
                // created with the structure type stType and read-write rights on both sides.
                IParameter param = con.HostParameterSet.AddParameter(lStartingID + i, (string)range[0], AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, stType);
                // Null names and data types are turned into empty strings before they are
                // converted to single-byte string literals.
                SetMember(param, CANConstants.CAN_DEVICE_RANGENAME, conv.GetSingleByteString((string)range[0] ?? "", true));
                SetMember(param, CANConstants.CAN_DEVICE_DATATYPE, conv.GetSingleByteString((string)range[1] ?? "", true));
                // The count is written as a DINT and the object index as a UDINT, matching the
                // Int32 and UInt32 the loaders convert them back to.
                SetMember(param, CANConstants.CAN_DEVICE_RANGECOUNT, conv.GetInteger(range[2], TypeClass.DInt));
                SetMember(param, CANConstants.CAN_DEVICE_ODINDEX, conv.GetInteger(range[3], TypeClass.UDInt));
                // Only I/O ranges carry a boolean in this slot, so the member is left untouched
                // for SDO ranges.
                if (range[4] != null)
                    SetMember(param, CANConstants.CAN_DEVICE_FORCENEWPDO, conv.GetBoolean((bool)range[4]));
            }
        }

        /// <summary>
        /// Writes a structure member only if the parameter has it; a missing member is skipped
        /// without error.
        /// </summary>
        private static void SetMember(IParameter param, string stMember, string stValue)
        {
            if (param.SubElements.Contains(stMember))
                param.SubElements[stMember].Value = stValue;
        }

        /// <summary>
        /// Writes the node ID as decimal text and wraps both names in single quotes, which is the
        /// reverse of the quote stripping in ReadConfig.
        /// </summary>
        private static void SaveGeneralSettings(IConnector contomodify, CANSlaveParams slaveparams)
        {
            if (contomodify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
            {
                ((IDataElement)contomodify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID)).Value = slaveparams.uiNodeID.ToString();
            }

            if (contomodify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_VENDORDNAME))
            {
                ((IDataElement)contomodify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_VENDORDNAME)).Value = "'" + slaveparams.stVendorName + "'";
            }

            if (contomodify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_PRODUCTNAME))
            {
                ((IDataElement)contomodify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_PRODUCTNAME)).Value = "'" + slaveparams.stProductName + "'";
            }
        }

        #region Parameter Section Helper Methods

        /// <summary>
        /// Searches and returns a specified section
        /// </summary>
        /// <param name="sections">list of sections to search in</param>
        /// <param name="stName">name of the section</param>
        /// <returns>gets the first section found otherwise null</returns>
        public static IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
        {
            // Linear search with an exact, case-sensitive name comparison; when several sections
            // share a name, the first one wins.
            foreach (IParameterSection2 section in sections)
            {
                if (section.Name == stName)
                {
                    return section;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets or creates a specified section
        /// </summary>
        /// <param name="param">Parameter set containing the sections</param>
        /// <param name="subsection">In case of a subsection for a section parent otherwise null</param>
        /// <param name="stName">name of the section to search for</param>
        /// <returns>gets or creates the specified section</returns>
        public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
        {
            IParameterSection2 section;

            IParameterSection2[] searchIn;
            // Without a parent, the search runs over the set's top-level sections cast to
            // IParameterSection2. With a parent, only its direct subsections are searched, not
            // deeper levels.
            if (subsection == null)
            {
                searchIn = Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
            }
            else
            {
                searchIn = subsection.SubSections;
            }

            section = FindSection(searchIn, stName);
            // A section is created only when the set has a string table, because its texts are
            // string references made from that table. Without a table, a missing section yields
            // null.
            if (section == null && param.StringTable != null)
            {
                IStringTable stringTable = param.StringTable;
                if (subsection == null)
                {
                    // The new section gets stName as its name text and an empty string as its
                    // second text.
                    section = (IParameterSection2)param.AddParameterSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", ""), -1);
                }
                else
                {
                    section = subsection.AddSubSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", ""), -1);
                }
            }

            return section;
        }
        #endregion

        /// <summary>
        /// Gets the size in bytes of a elrevia datatype
        /// </summary>
        /// <param name="stDataType">datatype to get the size of</param>
        /// <returns>size in bytes</returns>
        public static uint GetSizeOfDataType(string stDataType)
        {
            // Parses the type text into a compiled type and returns its size in bytes; null or
            // empty text gives 0.
            if (!String.IsNullOrEmpty(stDataType))
            {
                IScanner m_scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDataType, false, false, false, false);
                IParser2 m_pParser = SystemInstances.LanguageModelMgr.CreateParser(m_scanner) as IParser2;

                ICompiledType compType = m_pParser.ParseTypeDeclaration();

                int size = compType.Size(null);

                return (uint)size;
            }
            return 0;
        }

        public static TypeClass GetClassDataType(string stDataType)
        {
            // Same parse as GetSizeOfDataType, but returns the class of the compiled type's base
            // type; null or empty text gives Bool.
            if (!String.IsNullOrEmpty(stDataType))
            {
                IScanner m_scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDataType, false, false, false, false);
                IParser2 m_pParser = SystemInstances.LanguageModelMgr.CreateParser(m_scanner) as IParser2;

                ICompiledType compType = m_pParser.ParseTypeDeclaration();

                return compType.BaseType.Class;
            }
            return TypeClass.Bool;
        }

        /// <summary>
        /// Maps a type name to a CANopen data type and its value range, with both bounds given as
        /// raw UInt64 bit patterns. Type classes without a case keep INTEGER16 with minimum and
        /// maximum 0. Empty text also ends up there, because GetClassDataType returns Bool for it
        /// and Bool has no case.
        /// </summary>
        internal static void GetDataType(string stDatatype, out DataTypes typeClass, out UInt64 ulMinimum, out UInt64 ulMaximum)
        {
            typeClass = DataTypes.INTEGER16;
            TypeClass baseType = GetClassDataType(stDatatype);
            ulMaximum = 0;
            ulMinimum = 0;


            switch (baseType)
            {
                // minVal is declared in this section but reused by later sections, since the whole
                // switch block forms one scope.
                case TypeClass.Int:
                    typeClass = DataTypes.INTEGER16;
                    long minVal = Int16.MinValue;
                    // The 16-bit minimum is masked to its two's complement pattern: -32768 &
                    // 0xFFFF = 0x8000 = 32768.
                    ulMinimum = (UInt64)(minVal & 0xFFFF);
                    ulMaximum = (UInt64)Int16.MaxValue;
                    break;
                case TypeClass.UInt:
                    typeClass = DataTypes.UNSIGNED16;
                    ulMinimum = 0;
                    ulMaximum = UInt16.MaxValue;
                    break;
                case TypeClass.SInt:
                    typeClass = DataTypes.INTEGER8;
                    minVal = SByte.MinValue;
                    // -128 & 0xFF = 0x80 = 128, which is the 8-bit pattern of SByte.MinValue.
                    ulMinimum = (UInt64)(minVal & 0xFF);
                    ulMaximum = (UInt64)SByte.MaxValue;
                    break;
                case TypeClass.USInt:
                    typeClass = DataTypes.UNSIGNED8;
                    ulMinimum = 0;
                    ulMaximum = Byte.MaxValue;
                    break;
                case TypeClass.DInt:
                    typeClass = DataTypes.INTEGER32;
                    minVal = Int32.MinValue;
                    // No mask is applied here, so the minimum is sign-extended to 64 bits:
                    // Int32.MinValue becomes 0xFFFFFFFF80000000.
                    ulMinimum = (UInt64)minVal;
                    ulMaximum = Int32.MaxValue;
                    break;
                case TypeClass.UDInt:
                    typeClass = DataTypes.UNSIGNED32;
                    ulMinimum = 0;
                    ulMaximum = UInt32.MaxValue;
                    break;
                case TypeClass.LInt:
                    typeClass = DataTypes.INTEGER64;
                    minVal = Int64.MinValue;
                    // Int64.MinValue cast to UInt64 is 0x8000000000000000.
                    ulMinimum = (UInt64)minVal;
                    ulMaximum = Int64.MaxValue;
                    break;
                case TypeClass.ULInt:
                    typeClass = DataTypes.UNSIGNED64;
                    ulMinimum = 0;
                    ulMaximum = UInt64.MaxValue;
                    break;
                case TypeClass.Real:
                    // REAL32 takes its bounds from the Int32 range, giving the same values as the
                    // DInt case.
                    typeClass = DataTypes.REAL32;
                    minVal = Int32.MinValue;
                    ulMinimum = (UInt64)minVal;
                    ulMaximum = Int32.MaxValue;
                    break;
                case TypeClass.LReal:
                    typeClass = DataTypes.REAL64;
                    // REAL64 takes the Int64 bounds, giving the same values as the LInt case.
                    minVal = Int64.MinValue;
                    ulMinimum = (UInt64)minVal;
                    ulMaximum = Int64.MaxValue;
                    break;
                default:
                    break;
            }
        }
    }
}
