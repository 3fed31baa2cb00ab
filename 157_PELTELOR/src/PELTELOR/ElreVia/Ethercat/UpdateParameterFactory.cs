/*
 * Decides how a device's parameters are carried over when an EtherCAT slave device object is
 * updated. StartUpdateParameters compares the stored copy of the object with the incoming one and
 * sets _bKeepSettings. MergeParameter and AddParameter read that flag to refuse PDO-related
 * parameters. StartUpdateParameters also snapshots the connector's SDO or IDN start-up list into
 * _sdoList and deletes it. EndUpdateParameters, called afterwards, appends the snapshot entries
 * that the rebuilt list lacks and saves it.
 */
using System;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Ethercat
{
    [TypeGuid("{EBA7F20C-EDE3-464e-A642-346E73B1E79E}")]
    public class UpdateParameterFactory : IUpdateDeviceParametersFactory
    {
        /// <summary>
        /// True while PDO settings of the existing device are to be preserved.
        /// StartUpdateParameters sets it false when the PDO layout or the device identity differs,
        /// and the two filter methods then accept every parameter.
        /// </summary>
        private bool _bKeepSettings = true;

        /// <summary>
        /// SDOITEM entries captured from the connector before the update. Null when none were
        /// captured, and EndUpdateParameters does nothing in that case.
        /// </summary>
        private ArrayList _sdoList;

        #region IUpdateParameterFactory Implementation
        public bool GetMatch(IDeviceObject deviceObject, IConnector con)
        {
            // Only connectors whose ModuleType is the EtherCAT slave type are handled by this
            // factory.
            if (con.ModuleType == ETCConstants.SLAVE_TYPE)
                return true;
            else
                return false;
        }


        public bool MergeParameter(PELTELOR.ElreVia.DeviceObject.IParameterSet paramset, PELTELOR.ElreVia.DeviceObject.IParameter oldparam, PELTELOR.ElreVia.DeviceObject.IParameter newparam)
        {
            // While settings are kept, PDO parameters are refused, so the caller gets false for
            // them and true for everything else.
            if (this._bKeepSettings)
            {
                if (IsPdoParameter(oldparam))
                    return false;
            }
            return true;
        }

        public bool AddParameter(PELTELOR.ElreVia.DeviceObject.IParameterSet paramset, PELTELOR.ElreVia.DeviceObject.IParameter newparam)
        {
            if (this._bKeepSettings)
            {
                if (IsPdoParameter(newparam))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Works only on child connectors. Every other role leaves _sdoList and _bKeepSettings as
        /// they were.
        /// </summary>
        public void StartUpdateParameters(PELTELOR.ElreVia.DeviceObject.IDeviceObject deviceObject, PELTELOR.ElreVia.DeviceObject.IConnector connector)
        {
            if (connector.ConnectorRole == PELTELOR.ElreVia.DeviceObject.ConnectorRole.Child)
            {
                _sdoList = null;
                try
                {
                    // Fetches the stored object with the same project handle and GUID, so the
                    // incoming object can be compared with it.
                    PELTELOR.ElreVia.Core.Objects.IMetaObject oldDeviceObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
                    if (oldDeviceObject != null && oldDeviceObject.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject)
                    {

                        // The identifiers of both objects are compared without their last eight
                        // characters.
                        PELTELOR.ElreVia.DeviceObject.IDeviceObject oldObj = deviceObject;
                        string identifierOld = oldObj.DeviceIdentification.Id;
                        // An Id shorter than eight characters makes Substring throw, and the empty
                        // catch below then ends the method before anything has been changed.
                        identifierOld = identifierOld.Substring(0, identifierOld.Length - 8);

                        PELTELOR.ElreVia.DeviceObject.IDeviceObject deviceObj = oldDeviceObject.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
                        string identifier = deviceObj.DeviceIdentification.Id;
                        identifier = identifier.Substring(0, identifier.Length - 8);

                        if (deviceObj.DeviceIdentification.Type == oldObj.DeviceIdentification.Type && identifier.Equals(identifierOld, StringComparison.OrdinalIgnoreCase))
                        {
                            // Counts as modular if any non-child connector of the stored object
                            // has the parent module type. Modular devices skip the PDO comparison
                            // and always keep their settings.
                            bool bModular = false;
                            foreach (IConnector conn in deviceObj.Connectors)
                            {
                                if (conn.ConnectorRole != ConnectorRole.Child && conn.ModuleType == ETCConstants.MODULE_TYPE_PARENT)
                                    bModular = true;
                            }

                            if (bModular == false)
                            {
                                _bKeepSettings = true;
                                uint nRxpdoOld = 0;
                                uint nTxpdoOld = 0;
                                long sizeOldTxPdo = 0;
                                long sizeOldRxPdo = 0;
                                uint nRxpdo = 0;
                                uint nTxpdo = 0;
                                long sizeTxPdo = 0;
                                long sizeRxPdo = 0;

                                // Totals the stored object's PDO channels: Input channels count as
                                // Tx PDOs and Output channels as Rx PDOs, with their bit sizes
                                // summed.
                                foreach (IConnector conn in deviceObj.Connectors)
                                {
                                    foreach (IParameter param in conn.HostParameterSet)
                                    {
                                        if (param.ChannelType == PELTELOR.ElreVia.DeviceObject.ChannelType.Input)
                                        {
                                            nTxpdoOld += 1;
                                            sizeOldTxPdo += param.GetBitSize();
                                        }
                                        if (param.ChannelType == PELTELOR.ElreVia.DeviceObject.ChannelType.Output)
                                        {
                                            nRxpdoOld += 1;
                                            sizeOldRxPdo += param.GetBitSize();
                                        }
                                    }
                                }

                                // Same totals for the incoming object, so the two layouts can be
                                // compared.
                                foreach (IConnector conn in deviceObject.Connectors)
                                {
                                    foreach (IParameter param in conn.HostParameterSet)
                                    {
                                        if (param.ChannelType == PELTELOR.ElreVia.DeviceObject.ChannelType.Input)
                                        {
                                            nTxpdo += 1;
                                            sizeTxPdo += param.GetBitSize();
                                        }
                                        if (param.ChannelType == PELTELOR.ElreVia.DeviceObject.ChannelType.Output)
                                        {
                                            nRxpdo += 1;
                                            sizeRxPdo += param.GetBitSize();
                                        }
                                    }
                                }

                                // Any difference in count or total bit size counts as a changed
                                // layout. Example: two 16-bit inputs (count 2, 32 bits) against
                                // one 32-bit input (count 1, 32 bits) differ in count, so settings
                                // are dropped even though the sizes match.
                                if ((nRxpdoOld != nRxpdo) || (nTxpdoOld != nTxpdo) || (sizeOldTxPdo != sizeTxPdo) || (sizeOldRxPdo != sizeRxPdo))
                                {
                                    // PDO layout changed: drop the stored PDO parameters
                                    _bKeepSettings = false;
                                    // The index i advances only when the parameter at i is kept,
                                    // so after a removal the same index is examined again.
                                    for (int i = 0; i < connector.HostParameterSet.Count; )
                                    {
                                        PELTELOR.ElreVia.DeviceObject.IParameter par = connector.HostParameterSet[i] as PELTELOR.ElreVia.DeviceObject.IParameter;
                                        if (IsPdoParameter(par))
                                            connector.HostParameterSet.RemoveParameter(par.Id);
                                        else
                                            i++;
                                    }
                                }
                            }
                            else
                                _bKeepSettings = true;

                            //remove EtherCAT Device Revision Number from host parameter set.
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_REVNUMBEROFSLAVE))
                                connector.HostParameterSet.RemoveParameter((long)ETCConstants.ETC_REVNUMBEROFSLAVE);
                            // Picks the list type by the helper's HasSercos result: the IDN list
                            // for Sercos devices, otherwise the SDO list. The list is loaded, kept
                            // in _sdoList, then deleted from the connector.
                            XMLFileHelper helper = new XMLFileHelper(deviceObject);
                            if (helper.HasSercos())
                            {
                                helper.LoadIDNFromConfig(connector);
                                _sdoList = helper.GetIDNList;
                                helper.DeleteIDNConfig(connector, true);
                            }
                            else
                            {
                                helper.LoadSDOFromConfig(connector);
                                _sdoList = helper.GetSDOList;
                                helper.DeleteSDOConfig(connector, true);
                            }
                        }
                        else
                        {
                            // A different type or identifier means nothing is preserved. Every
                            // host parameter is removed and no SDO snapshot is taken.
                            _bKeepSettings = false;
                            // The loop never advances i, so it runs until Count reaches zero.
                            for (int i = 0; i < connector.HostParameterSet.Count; )
                            {
                                PELTELOR.ElreVia.DeviceObject.IParameter par = connector.HostParameterSet[i] as PELTELOR.ElreVia.DeviceObject.IParameter;
                                connector.HostParameterSet.RemoveParameter(par.Id);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs after the parameters were rebuilt. It reloads the connector's current SDO or IDN
        /// list and merges in the entries captured by StartUpdateParameters.
        /// </summary>
        public void EndUpdateParameters(PELTELOR.ElreVia.DeviceObject.IDeviceObject deviceObject, PELTELOR.ElreVia.DeviceObject.IConnector connector)
        {
            if (connector.ConnectorRole == PELTELOR.ElreVia.DeviceObject.ConnectorRole.Child && _sdoList != null && _sdoList.Count > 0)
            {
                ArrayList tempList;

                XMLFileHelper helper = new XMLFileHelper(deviceObject);
                if (helper.HasSercos())
                {
                    helper.LoadIDNFromConfig(connector);
                    tempList = helper.GetIDNList;
                }
                else
                {
                    helper.LoadSDOFromConfig(connector);
                    tempList = helper.GetSDOList;
                }

                bool bExists;
                bool bNeedSave = false;

                // An entry is matched by its index and subindex pair only; other fields are
                // ignored. Example: saved (10,0) and (20,1) against current (10,0) adds only
                // (20,1).
                foreach (SDOITEM item in _sdoList)
                {
                    bExists = false;
                    foreach (SDOITEM tempItem in tempList)
                    {
                        if (tempItem.uiIndex == item.uiIndex && tempItem.usSubIndex == item.usSubIndex)
                        {
                            bExists = true;
                            break;
                        }
                    }

                    if (!bExists)
                    {
                        tempList.Add(item);

                        bNeedSave = true;
                    }
                }

                // Saves only when at least one entry was added, so an unchanged list is not
                // written back.
                if (bNeedSave)
                {
                    if (helper.HasSercos())
                        helper.SaveIDNToConfig(connector);
                    else
                        helper.SaveSDOToConfig(connector);
                }
            }

        }
        #endregion IUpdateParameterFactory Implementation


        #region private methods

        /// <summary>
        /// Recognises parameters that describe PDO mapping or sync manager settings by their Id.
        /// </summary>
        private bool IsPdoParameter(PELTELOR.ElreVia.DeviceObject.IParameter param)
        {
            // The lower bound is the outputs map number and the upper bound is the inputs map
            // number plus 0x1000000, exclusive.
            if (param.Id >= (long)ETCConstants.ETC_MAPNUMBEROFOUTPUTS && param.Id < (long)(ETCConstants.ETC_MAPNUMBEROFINPUTS + 0x1000000u))
                return true;
            // Rx PDO entry parameters occupy a window of 0x200000 Ids starting at
            // ETC_RXPDO_ENTRIES.
            if (param.Id >= (long)ETCConstants.ETC_RXPDO_ENTRIES && param.Id < (long)(ETCConstants.ETC_RXPDO_ENTRIES + 0x200000u))
                return true;
            if (param.Id == (long)ETCConstants.ETC_NOTXPDO || param.Id == (long)ETCConstants.ETC_NORXPDO)
                return true;
            if (param.Id == (long)ETCConstants.ETC_MAPNUMBEROFOUTPUTINFOS || param.Id == (long)ETCConstants.ETC_MAPNUMBEROFINPUTSINFOS)
                return true;
            // Sync manager parameters span ETC_SYNCMANPARAADR through ETC_SYNCMANPARAADR + 80
            // inclusive, which is 81 Ids.
            if (param.Id >= (long)ETCConstants.ETC_SYNCMANPARAADR && param.Id <= (long)(ETCConstants.ETC_SYNCMANPARAADR + 80u))
                return true;
            return false;
        }
        #endregion private methods

    }
}
