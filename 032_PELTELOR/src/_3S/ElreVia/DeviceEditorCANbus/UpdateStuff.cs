/*
 * Two update hooks for CAN devices. UpdateSlaveCatalogFilter narrows the device catalogue offered
 * when a remote device is updated. It does this only when the owning PLC's target settings enable
 * version-only updates. UpdateParameterFactory decides per parameter whether the update may merge
 * or add it. StartUpdateParameters must run first, because it sets the master/slave mode and the
 * keep-settings flag that MergeParameter and AddParameter read. In slave mode, the PDO parameters
 * picked out by IsPdoParameter are either kept untouched or stripped from the connector before the
 * merge.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    #region SlaveUpdateCatalogFilter
    /// <summary>
    /// This class is created during the update process. This class is only used for the update process.
    /// The update process counts only the ID, but not the revision.
    /// The project designer needs to update the device manually to the required revision. Only when the update process
    /// is active the "MergeDevices" could be called. "Merge" means here REPLACE the current project device with the same device with the new revision.
    /// </summary>
    [TypeGuid("{459C7B6C-08E5-4489-BAFD-A09C05455EDB}")]
    class UpdateSlaveCatalogFilter : IDeviceCatalogueFactory
    {
        #region fields
        /// <summary>
        /// Stub the cached results below belong to; Match recomputes them only when it is called
        /// with a different stub.
        /// </summary>
        private IMetaObjectStub targetMos;
        /// <summary>
        /// Set from the PLC's "update-only-device-version" target setting; it defaults to false
        /// when no settings are found.
        /// </summary>
        private bool bUpdateVersion;
        private bool bIsCANopenSlave;
        /// <summary>
        /// Identification of the project device, kept only when it is a remote or safe remote
        /// device.
        /// </summary>
        private IDeviceIdentification deviceID;
        #endregion
        #region constructor
        public UpdateSlaveCatalogFilter() { }
        #endregion
        #region IDeviceCatalogueFactory Members
        /// <summary>
        /// Returns true when this filter decides visibility for the catalogue entry devdesc, and
        /// then sets bDoNotShowDevice. If buffer is null or its DeviceGuids is empty,
        /// bIsCANopenSlave stays false and the method returns false with the device shown. Any
        /// exception also yields false with the device shown.
        /// </summary>
        public bool Match(IMetaObjectStub mos, PELTELOR.ElreVia.DeviceObject.IDeviceDescription devdesc, IRepositorySource source, out bool bDoNotShowDevice)
        {
            try
            {

                if (mos == null || devdesc == null)
                {
                    bDoNotShowDevice = false;
                    return false;
                }
                // Because targetMos is set before the early returns inside, a later call for the
                // same stub skips this block and falls through to the final return false.
                if (targetMos == null || targetMos != mos)
                {
                    targetMos = mos;
                    bUpdateVersion = false;
                    bIsCANopenSlave = false;
                    deviceID = null;
                    IDeviceManagerBuffer buffer = CANNotification.MasterBuffer;

                    if (buffer != null && buffer.DeviceGuids.Length > 0)
                    {
                        // A parent GUID not in the master buffer means the device is not under a
                        // known CAN master, so the filter does not apply.
                        if (Array.IndexOf(buffer.DeviceGuids, mos.ParentObjectGuid) < 0)
                        {
                            bIsCANopenSlave = false;
                            bDoNotShowDevice = false;
                            return false;
                        }

                        IMetaObjectStub plcMos = CANHelper.GetPLCMetaObjStub(mos.ObjectGuid);
                        if (plcMos != null)
                        {
                            IDeviceManagerInfo devInfoPlc = CANNotification.Instance.DeviceManager.CreateInfo(plcMos.ProjectHandle, plcMos.ObjectGuid);
                            if (devInfoPlc != null && devInfoPlc.IsDevice)
                            {
                                ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById((devInfoPlc.Object as IDeviceObject5).DeviceIdentificationNoSimulation);

                                if (targetSettings != null)
                                {
                                    bUpdateVersion = targetSettings.GetBoolValue("deviceconfiguration\\update-only-device-version", false);
                                }

                            }

                        }

                        // Without the version-only setting, the catalogue is left unfiltered.
                        if (!bUpdateVersion)
                        {
                            bDoNotShowDevice = false;
                            return false;
                        }

                        IDeviceObject devobj = null;
                        IDeviceManagerInfo info = CANNotification.Instance.DeviceManager.CreateInfo(mos.ProjectHandle, mos.ObjectGuid);
                        devobj = info.Object as IDeviceObject;
                        if (devobj != null)
                        {
                            if (devobj.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE ||
                                devobj.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
                            {
                                deviceID = devobj.DeviceIdentification;
                                bIsCANopenSlave = true;
                            }
                        }
                    }
                }

                if (bIsCANopenSlave && bUpdateVersion)
                {
                    // Entries of another type are hidden. Entries of the same type are hidden
                    // unless CANHelper.CompareCANopenDeviceID accepts their ID against the current
                    // device's ID.
                    if (deviceID != null && deviceID.Type == devdesc.DeviceIdentification.Type)
                    {
                        //true == remove device
                        bDoNotShowDevice = !CANHelper.CompareCANopenDeviceID(deviceID.Id, devdesc.DeviceIdentification.Id);
                    }
                    else
                    {
                        bDoNotShowDevice = true;
                    }
                    return true;
                }
                bDoNotShowDevice = false;
                return false;
            }
            catch
            {
                bDoNotShowDevice = false;
                return false;
            }
        }
        #endregion
    }
    #endregion
    #region UpdateParameterFactory
    /// <summary>
    /// This class is created during the update process. This class is only used for the update process.
    /// The update process counts only the ID, but not the revision.
    /// The project designer needs to update the device manually to the required revision. Only when the update process
    /// is active the "MergeDevices" could be called. "Merge" means here REPLACE the current project device with the same device with the new revision.
    /// </summary>
    [TypeGuid("{A61B7013-5FE5-4c6c-9E9D-9DFBD4019478}")]
    public class UpdateParameterFactory : IUpdateDeviceParametersFactory
    {
        #region definitions
        enum UpdateMode
        {
            MASTER,
            SLAVE
        }
        #endregion

        #region IUpdateDeviceParametersFactory Members
        /// <summary>
        /// Operator precedence makes this (CAN_TYPE and Parent) or REMOTE_DEVICE. A REMOTE_DEVICE
        /// connector matches whatever its role.
        /// </summary>
        public bool GetMatch(IDeviceObject deviceObject, IConnector con)
        {
            if (con.ModuleType == CANConstants.CAN_TYPE &&
                con.ConnectorRole == ConnectorRole.Parent ||
                con.ModuleType == CANConstants.REMOTE_DEVICE)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returning false here leaves the old PDO parameter as it is when settings are kept on a
        /// slave update.
        /// </summary>
        public bool MergeParameter(IParameterSet paramset, IParameter oldparam, IParameter newparam)
        {
            if (mode == UpdateMode.SLAVE && _bKeepSettings && IsPdoParameter(oldparam))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same rule as MergeParameter: new PDO parameters are not added when a slave keeps its
        /// settings.
        /// </summary>
        public bool AddParameter(IParameterSet paramset, IParameter newparam)
        {
            if (mode == UpdateMode.SLAVE && _bKeepSettings && IsPdoParameter(newparam))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Connectors matched by the first test return at once, so mode and _bKeepSettings keep the
        /// values from the previous call. A Parent CAN_TYPE connector is treated as master and
        /// every other connector as slave.
        /// </summary>
        public void StartUpdateParameters(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ConnectorRole == ConnectorRole.Child &&
                connector.ModuleType == CANConstants.CAN_DEVICE_MODULE_CONTYPE &&
                connector.VisibleInterfaceName.Equals(CANConstants.CANMODULE_INTERFACE_NAME))
            {
                return;
            }
            if (connector.ModuleType == CANConstants.CAN_TYPE && connector.ConnectorRole == ConnectorRole.Parent)
            {
                mode = UpdateMode.MASTER;
            }
            else
            {
                mode = UpdateMode.SLAVE;
            }
            if (mode == UpdateMode.SLAVE)
            {
                // Keeping settings is the default whenever no prompt is shown.
                this._bKeepSettings = true;
                if (!CANopenCustomization.AutoKeepConfigurationOnUpdate
                    && !CANopenCustomization.SupressMessagesOnUpdate)
                {
                    // The comparison is with Yes only, so both No and Cancel discard the settings.
                    _bKeepSettings = SystemInstances.Engine.MessageService.Prompt(
                            string.Format(Strings.UpdateQueryKeepSettings, deviceObject.MetaObject.Name),
                            PromptChoice.YesNoCancel,
                            PromptResult.Yes) == PromptResult.Yes;
                }
                else if (connector.HostParameterSet.Contains((long)CANConstants.CAN_DEVICE_UPDATE_ID_MISMATCH))
                {
                    if (!CANopenCustomization.SupressMessagesOnUpdate)
                    {
                        _bKeepSettings = SystemInstances.Engine.MessageService.Prompt(
                                string.Format(Strings.UpdateQueryDifferentIDs, deviceObject.MetaObject.Name),
                                PromptChoice.YesNoCancel,
                                PromptResult.Yes) == PromptResult.Yes;
                    }
                    else
                    {
                        _bKeepSettings = false;
                    }
                }
                if (!_bKeepSettings)
                {
                    // The index grows only when nothing was removed, because a removal shifts the
                    // next parameter into slot i.
                    for (int i = 0; i < connector.HostParameterSet.Count; )
                    {
                        IParameter param = connector.HostParameterSet[i] as IParameter;

                        if (IsPdoParameter(param))
                        {
                            connector.HostParameterSet.RemoveParameter(param.Id);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    return;
                }

            }
            else
            {
                // On a master update, only the required-config-version parameter is dropped from
                // the host set.
                connector.HostParameterSet.RemoveParameter((long)CANConstants.CAN_REQUIREDCONFIG_VERSION);
            }
        }

        public void EndUpdateParameters(IDeviceObject deviceObject, IConnector connector)
        {

        }
        #endregion
        #region Private member
        /// <summary>
        /// Shared between StartUpdateParameters and the later per-parameter calls on the same
        /// instance.
        /// </summary>
        private UpdateMode mode;
        private bool _bKeepSettings = true;
        #endregion
        #region private methods
        /// <summary>
        /// Checks four half-open ID ranges. For example, 0x1500000 falls in the first range and
        /// returns true, while 0x1600000 equals that range's upper bound and is excluded.
        /// </summary>
        private bool IsPdoParameter(IParameter param)
        {
            if (param.Id >= (long)0x1400000 && param.Id < (long)0x1600000)
            {
                return true;
            }
            if (param.Id >= (long)0x11600000 && param.Id < (long)0x11800000)
            {
                return true;
            }
            if (param.Id >= (long)0x1800000 && param.Id < (long)0x1A00000)
            {
                return true;
            }
            if (param.Id >= (long)0x11A00000 && param.Id < (long)0x11C00000)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
    #endregion
}
