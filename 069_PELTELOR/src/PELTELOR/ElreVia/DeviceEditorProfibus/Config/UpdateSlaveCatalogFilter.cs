/*
 * Filters the device catalogue for a DP slave whose master's target settings ask for version-only
 * updates. In that case a candidate stays visible only if its identification type, ident number
 * and model name equal those of the current slave. Match keeps what it learns about a stub in
 * instance fields and recomputes only when a different stub object arrives. GetIdentInfo parses an
 * identification id into an ident number and a model name, and PBIdentInfo compares two such
 * results.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Device;
using System.Globalization;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    [TypeGuid("{CED08957-D2A2-450B-A509-807637F2C737}")]
    class UpdateSlaveCatalogFilter : IDeviceCatalogueFactory
    {
        /// <summary>
        /// Finds a dot with a non-space character on each side. GetIdentInfo's second id format
        /// needs exactly two such matches.
        /// </summary>
        Regex r = new Regex(@"[^ ]\.[^ ]", RegexOptions.Compiled);

        private IMetaObjectStub targetMos = null;
        bool updateVersion = false;
        bool isPBSlave = false;
        IDeviceIdentification deviceID = null;
        PBIdentInfo identInfo = null;

        public bool Match(IMetaObjectStub mos, IDeviceDescription devdesc, IRepositorySource source, out bool bDoNotShowDevice)
        {
            if (mos == null || devdesc == null)
            {
                bDoNotShowDevice = false;
                return false;
            }

            // This is a reference comparison: a new stub object resets every cached field before
            // they are recomputed.
            if (targetMos == null || targetMos != mos)
            {
                targetMos = mos;
                updateVersion = false;
                isPBSlave = false;
                deviceID = null;
                identInfo = null;

                ProfibusConfigController pccontrol = ProfibusConfigController.GetInstance();
                // Without a controller or any master device guids, the fields stay reset, so Match
                // returns false and the device is shown.
                if (pccontrol != null && pccontrol.MasterGuids.DeviceGuids.Length > 0)
                {

                    IMetaObjectStub masterStub = ConfigManager.GetHostStub(mos.ProjectHandle, mos.ObjectGuid);
                    if (masterStub != null)
                    {
                        IDeviceManagerInfo masterDevice = pccontrol.DeviceManager.CreateInfo(masterStub.ProjectHandle, masterStub.ObjectGuid);
                        if (masterDevice != null && masterDevice.IsDevice)
                        {
                            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById((masterDevice.Object as IDeviceObject5).DeviceIdentificationNoSimulation);
                            if (ts != null)
                            {
                                // The flag defaults to false when the master's target settings
                                // lack it.
                                updateVersion = ts.GetBoolValue(@"deviceconfiguration\update-only-device-version", false);
                            }
                        }
                    }

                    IDeviceManagerInfo slaveDevice = pccontrol.DeviceManager.CreateInfo(mos.ProjectHandle, mos.ObjectGuid);
                    System.Collections.Generic.IList<IConnector> list = slaveDevice.FindConnectors(ModuleTypeIds.DpSlave, ConnectorRole.Child);
                    foreach (IConnector con in list)
                    {
                        // Only the first connector in use counts. Its device identification and
                        // parsed ident info become the reference for later calls on this stub.
                        if (ConfigManager.CheckChildConnectorUsed(con))
                        {
                            isPBSlave = true;
                            IDeviceObject obj = con.GetDeviceObject();
                            deviceID = obj.DeviceIdentification;
                            identInfo = GetIdentInfo(deviceID);
                            break;
                        }
                    }
                }
            }

            if (isPBSlave && updateVersion)
            {
                // A candidate of another identification type is hidden outright. One of the same
                // type stays visible only if both ids parse and CheckVersionMatch agrees, so an
                // unparsable id on either side hides it.
                if (deviceID != null && deviceID.Type == devdesc.DeviceIdentification.Type)
                {
                    PBIdentInfo newIdentInfo = GetIdentInfo(devdesc.DeviceIdentification);
                    bDoNotShowDevice = true;
                    if(newIdentInfo != null && identInfo != null)
                    {
                        bDoNotShowDevice = !identInfo.CheckVersionMatch(newIdentInfo);
                    }
                }
                else
                {
                    bDoNotShowDevice = true;
                }

                // True marks that this filter applied. Otherwise the device is shown and false is
                // returned.
                return true;
            }

            bDoNotShowDevice = false;
            return false;
        }

        PBIdentInfo GetIdentInfo(IDeviceIdentification deviceID)
        {
            PBIdentInfo pbii = new PBIdentInfo();
            string id = deviceID.Id;
            ushort usID;
            // First format: four hex digits, a space, then the model name. For "00A1 Name" this
            // gives ident number 161 and model name "Name".
            if (id.Length >= 5 && id[4] == ' ')
            {
                usID = 0;
                if (ushort.TryParse(id.Substring(0, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out usID))
                {
                    pbii.identNr = usID;
                    pbii.modelName = id.Substring(5, id.Length - 5);
                    return pbii;
                }
            }

            //special case: HW-SST 
            int idx = id.IndexOf('.');
            // Second format: a decimal number before the first dot. For "123.45.Name" the matches
            // start at 2 and 5, so the model name begins at 7 ("Name") and the ident number is
            // 123.
            if (idx > 0)
            {
                usID = 0;
                if (ushort.TryParse(id.Substring(0, idx), out usID))
                {
                    pbii.identNr = usID;
                    MatchCollection mc = r.Matches(id);
                    if (mc.Count == 2)
                    {
                        pbii.modelName = id.Substring(mc[1].Index + 2);
                        return pbii;
                    }
                }
            }
            // Returns null when neither format fits or a parse fails.
            return null;
        }

        internal class PBIdentInfo
        {
            internal ushort identNr;
            internal string modelName;

            /// <summary>
            /// Equal only when the ident numbers match and the model names match exactly, case
            /// included.
            /// </summary>
            internal bool CheckVersionMatch(PBIdentInfo identInfo)
            {
                if (identNr == identInfo.identNr && modelName.Equals(identInfo.modelName))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
