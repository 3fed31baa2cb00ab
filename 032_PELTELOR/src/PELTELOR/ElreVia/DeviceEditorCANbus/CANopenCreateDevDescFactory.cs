using System;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using System.Xml;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Class to create device description for CANopen DTMs
    /// </summary>
    [TypeGuid("{01326E21-54DF-454e-B68C-98F7AD1D5F1F}")]
    public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3, IFdtCreateDevDescFactory2, IFdtCreateDevDescFactory
    {
        #region IDeviceDescriptionFactory implementation
        /// <summary>
        /// Indicate if the FDT bus manager uses the standard FDT mechanisms for configuring a new device bus address.
        /// </summary>
        public bool UsesStandardFdtBusAddressMechanism
        {
            // The node id is handled through this factory's own members instead of the standard
            // FDT mechanism, hence false here and true below.
            get { return false; }
        }

        /// <summary>
        /// Specifies if the factory offers own mechanisms for configuring a new device bus address.
        /// </summary>
        public bool ProvidesOwnBusAddressParameter
        {
            get { return true; }
        }

        /// <summary>
        /// Indicate if the DTM is a primary DTM  or a secondary DTM like e.g. Profibus I-ON.
        /// </summary>
        public bool IsPrimaryFactory
        {
            get { return true; }
        }

        /// <summary>
        /// The name of the Parameter for the Bus where the DTM is located.
        /// </summary>
        public string BusSpecificAddressName
        {
            get { return Strings.BusAddressString_CANopen; }
        }

        /// <summary>
        /// Check if the value fits the BusAddress.
        /// </summary>
        /// <param name="stBusAddress">new BusAddress from user-interface</param>
        /// <returns>true if ok, else false.</returns>
        public bool ValidateBusAddress(string stBusAddress)
        {
            try
            {
                ushort uNodeId = Convert.ToUInt16(stBusAddress);
                // CANopen node ids range from 1 to 127, so "0" and "128" are rejected. Empty,
                // non-numeric, negative or over-65535 input throws in Convert.ToUInt16 and also
                // yields false.
                if ((uNodeId < 128) && (uNodeId > 0))
                    return true;

            }
            catch { }
            return false;
        }

        /// <summary>
        /// Transfer the current bus address to the device object.
        /// </summary>
        /// <param name="paramSet">Parameters of the Connector</param>
        /// <param name="stBusAddress">the current bus address</param>
        public void SetBusAddressToDeviceObject(IParameterSet2 paramSet, string stBusAddress)
        {
            // This is a no-op when the set is null or has no node-id parameter. The string is
            // stored as given, with no range check here.
            if (paramSet != null && paramSet.Contains((long)CANConstants.CAN_DEVICE_NODEID))
            {
                //set the node id
                IParameter param = paramSet.GetParameter((long)CANConstants.CAN_DEVICE_NODEID);
                param.Value = stBusAddress;
            }
        }

        /// <summary>
        /// Provides the BusCategoryGuid, where the description belongs to.
        /// </summary>
        public Guid GetBusCategory
        {
            get
            {
                return _busCategory;
            }
        }

        private static IDeviceRepository DeviceRepository
        {
            // The cast throws if the system instance does not implement IDeviceRepository.
            get { return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName); }
        }

        private IBuilder2 CreateBuilder()
        {
            // The result is null when the created instance is not an IBuilder2.
            return ComponentManager.Singleton.CreateInstance(GUID_DEVICEDESCRIPTIONBUILDER) as IBuilder2;
        }

        #endregion

        /// <summary>
        /// Add a CANopen Dtm to the DeviceRepository.
        /// </summary>
        /// <param name="info">The specification of the desired DTM</param>
        /// <param name="nIndex">the index of the DeviceType in the DTMList array</param>
        /// <param name="stPath">The path where the device-device description should be stored.</param>
        /// <returns>returns IDeviceIdentification of the new FDT DTM</returns>
        public IDeviceIdentification AddDtmToDeviceRepository(object info, int nIndex, string stPath)
        {
            IDeviceIdentification devId = null;

            // Any other info type returns null without a message.
            if (info is OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo)
            {
                MemoryStream devDescStream = new MemoryStream();
                OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo infoA = info as OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo;
                try
                {
                    // if the Fdt container provides an xml file with device information then it is used to create the device
                    int iPos = infoA.DeviceTypes[nIndex].FDTXml.IndexOf("deviceTypeInformationPath");
                    if (iPos > 0)
                    {
                        // The first quote after the key opens the value and the next quote closes
                        // it. For example, deviceTypeInformationPath="a.xml" gives "a.xml".
                        iPos = infoA.DeviceTypes[nIndex].FDTXml.IndexOf("\"", iPos) + 1;
                        int iPosEnd = infoA.DeviceTypes[nIndex].FDTXml.IndexOf("\"", iPos);
                        string sPath = infoA.DeviceTypes[nIndex].FDTXml.Substring(iPos, iPosEnd - iPos);
                        // Both the import path and the builder path always go into the
                        // repository's first source.
                        devId = DeviceRepository.ImportDevice(sPath, DeviceRepository.Sources[0]);
                    }

                    // else create the device using builder
                    else
                    {
                        string sName = CreateDtmCANopenDevice(devDescStream, infoA, nIndex);
                        // The builder leaves the stream at its end, so it must be rewound before
                        // ImportDevice reads it.
                        devDescStream.Position = 0;
                        devId = DeviceRepository.ImportDevice(devDescStream, DeviceRepository.Sources[0], sName);

                        if (stPath != null && Directory.Exists(stPath))
                        {
                            // ImportDevice consumed the stream, so it is rewound again before it
                            // is copied to the file.
                            devDescStream.Position = 0;
                            // Path separators in the type name become dots so the name stays a
                            // single file name. For example, ProgID "P.Q", type "A/B" and index 2
                            // give "P.Q_CANopen_A.B_2.devdesc.xml".
                            string sDevType = infoA.DeviceTypes[nIndex].Name.Replace("/", ".");
                            sDevType = sDevType.Replace(@"\", ".");
                            // FileMode.Create overwrites an existing file of the same name.
                            using (FileStream stream = new FileStream(stPath + "\\" + infoA.ProgID + @"_CANopen_" + sDevType + @"_" + nIndex + ".devdesc.xml", FileMode.Create, FileAccess.ReadWrite))
                            {
                                devDescStream.WriteTo(stream);
                                stream.Close();
                            }
                            devDescStream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the file write fails after a successful import, the already set devId is
                    // still returned. Otherwise the result stays null.
                    SystemInstances.Engine.Frame.MessageService.Error(Strings.Error_AddingDeviceToRepository + " (Exception: " + ex.Message + ")");
                }
            }
            return devId;
        }

        /// <summary>
        /// Provides a xml code that could replace the current "FDT_ParameterUserDefinedBus" parameter.
        /// Using of xml replacing because string contains subitems.
        /// </summary>
        /// <param name="dtmParameterXml">The xml document of the dtm parameters</param>
        /// <param name="stNewBusAddress">the new bus address</param>
        /// <returns>the new xml string</returns>
        public string GetXmlForSettingNewBusAddress(XmlDocument dtmParameterXml, string stNewBusAddress)
        {
            if (dtmParameterXml != null && stNewBusAddress != null)
            {
                try
                {
                    if (dtmParameterXml != null)
                    {
                        // inspect the GIVEN xml string
                        // we need to find the "UserDefinedBus" element in which the node id should be replaced
                        var lstUsedDef = dtmParameterXml.GetElementsByTagName("UserDefinedBus");
                        if (lstUsedDef != null && lstUsedDef.Count > 0)
                        {
                            // check if this element contains the canNodeID attribute
                            foreach (XmlNode xNwUsedDef in lstUsedDef)
                            {
                                if (xNwUsedDef.InnerXml.Contains("canNodeID"))
                                {
                                    // do the NetworkManagment_Access:NetworkManagement element contain the nodeid ?
                                    foreach (XmlNode xNwMgmtAcc in xNwUsedDef.ChildNodes)
                                    {
                                        // we need the prefix of the network management access node
                                        // prefix can differ depending on used schema for the DTM
                                        if (xNwMgmtAcc.Name.Contains("DeviceList"))
                                        {
                                            // GetElementsByTagName matches the qualified name, so
                                            // the DeviceList prefix is needed. The
                                            // NetworkManagement search then runs over the whole
                                            // document, not only under this UserDefinedBus
                                            // element.
                                            string sNwMgmtAccPrefix = xNwMgmtAcc.GetPrefixOfNamespace(xNwMgmtAcc.NamespaceURI);
                                            // search element "NetworkManagement"
                                            var nwMgmtAcc = dtmParameterXml.GetElementsByTagName(sNwMgmtAccPrefix + ":NetworkManagement");
                                            foreach (XmlNode xNwMgmt in nwMgmtAcc)
                                            {
                                                // element found = check for attribute "canNodeID"
                                                foreach (XmlAttribute xAttr in xNwMgmt.Attributes)
                                                {
                                                    if (xAttr.Name.Equals("canNodeID"))
                                                    {
                                                        // found the attribute - replace the value
                                                        xAttr.Value = stNewBusAddress;
                                                        // and return the new xml string
                                                        return dtmParameterXml.OuterXml ;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // Only the first UserDefinedBus whose text contains
                                    // "canNodeID" is inspected. If no attribute is found there,
                                    // later elements are not tried and the method returns an empty
                                    // string.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            // An empty string signals that no canNodeID attribute was found, that an argument was
            // null, or that an exception was swallowed.
            return String.Empty;
        }


        /// <summary>
        /// Reads canNodeID with the same search as GetXmlForSettingNewBusAddress but leaves the
        /// document unchanged. Returns an empty string when the attribute is not found or an
        /// exception occurs.
        /// </summary>
        public string ParseBusAddressFromParameterXml(XmlDocument dtmParameterXml)
        {
            if (dtmParameterXml != null)
            {
                try
                {
                    if (dtmParameterXml != null)
                    {
                        // inspect the given xml string
                        // we need to find the "UserDefinedBus" element which contains the node id
                        var lstUsedDef = dtmParameterXml.GetElementsByTagName("UserDefinedBus");
                        if (lstUsedDef != null && lstUsedDef.Count > 0)
                        {
                            // check if this element contains the canNodeID attribute
                            foreach (XmlNode xNwUsedDef in lstUsedDef)
                            {
                                // This is a plain text test over the whole subtree, so the
                                // attribute may sit at any depth.
                                if (xNwUsedDef.InnerXml.Contains("canNodeID"))
                                {
                                    // do the NetworkManagment_Access:NetworkManagement element contain the nodeid ?
                                    foreach (XmlNode xNwMgmtAcc in xNwUsedDef.ChildNodes)
                                    {
                                        if (xNwMgmtAcc.Name.Contains("DeviceList"))
                                        {
                                            // we need the prefix of the network management access node
                                            // prefix can differ depending on used schema for the DTM
                                            string sNwMgmtAccPrefix = xNwMgmtAcc.GetPrefixOfNamespace(xNwMgmtAcc.NamespaceURI);
                                            // search element "NetworkManagement"
                                            var nwMgmtAcc = dtmParameterXml.GetElementsByTagName(sNwMgmtAccPrefix + ":NetworkManagement");
                                            foreach (XmlNode xNwMgmt in nwMgmtAcc)
                                            {
                                                // element found = check for attribute "canNodeID"
                                                foreach (XmlAttribute xAttr in xNwMgmt.Attributes)
                                                {
                                                    if (xAttr.Name.Equals("canNodeID"))
                                                    {
                                                        return (xAttr.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return String.Empty;
        }

        /// <summary>
        /// Provides the actual bus-address, stored within the IDeviceObject.
        /// </summary>
        /// <param name="nProjectHandle">The handle of the project</param>
        /// <param name="objectGuid">The Guid of the IDeviceObject</param>
        /// <returns>The actual bus address.</returns>
        public string GetCurrentBusAddressFromDeviceObject(int nProjectHandle, Guid objectGuid)
        {
            try
            {
                IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                if (metaObj != null && metaObj.Object is IDeviceObject)
                {
                    IDeviceObject devObj = metaObj.Object as IDeviceObject;
                    foreach (IConnector conn in devObj.Connectors)
                    {
                        // Only these four module types are considered. The first matching
                        // connector that has a node-id parameter decides the result.
                        if (conn.ModuleType == CANConstants.REMOTE_DEVICE ||
                            conn.ModuleType == CANConstants.LOCAL_DEVICE ||
                            conn.ModuleType == CANConstants.CAN_TYPE ||
                            conn.ModuleType == CANConstants.CAN_MODULE)
                        {
                            if (conn.HostParameterSet != null && conn.HostParameterSet.Contains((long)CANConstants.CAN_DEVICE_NODEID))
                            {
                                IParameter param = conn.HostParameterSet.GetParameter((long)CANConstants.CAN_DEVICE_NODEID);
                                if (param != null)
                                {
                                    // Without a CAN_DEVICE_NODEIDSAVED parameter, the value from
                                    // GetUnusedNodeId is offered instead of the stored one. A
                                    // result of 0 from it falls back to the stored node id.
                                    if (!conn.HostParameterSet.Contains((long)CANConstants.CAN_DEVICE_NODEIDSAVED))
                                    {
                                        CheckCANbusSettings ccs = new CheckCANbusSettings();
                                        byte uNodeId = ccs.GetUnusedNodeId(devObj);
                                        if (uNodeId != 0)
                                        {
                                            return uNodeId.ToString();
                                        }
                                    }
                                    return param.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // An empty string covers a missing object, a non-device object, no matching connector,
            // and any exception.
            return String.Empty;
        }
    }
}
