/*
 * Connects to a master device through the system ICustomScanService, reads its DP scan result and
 * turns every DP slave or DP master entry into a ScanInfo. The device manager is resolved on first
 * use and cached. GetDeviceCatalogue creates an instance of the first registered catalogue type.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.DeviceEditorProfibus;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    internal class DeviceScanner
    {
        private IDeviceManager deviceManager = null;

        public IDeviceManager DeviceManager
        {
            get
            {
                // Resolved lazily through the component manager and reused on later calls.
                if (deviceManager == null)
                {
                    deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
                }
                return deviceManager;
            }
        }

        public IDeviceCatalogue GetDeviceCatalogue()
        {
            System.Guid[] deviceCatalogueTypes = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IDeviceCatalogue).FullName, null);
            // Returns null when no catalogue type is registered; otherwise it uses the first one
            // found.
            if(deviceCatalogueTypes.Length > 0)
            {
                return ComponentManager.Singleton.CreateInstance(deviceCatalogueTypes[0]) as IDeviceCatalogue;
            }
            return null;
        }

        /// <summary>
        /// The scan service is disposed by using on every path, including the throw. It disconnects
        /// after parsing and before the results are converted. Entries of other device types are
        /// skipped. If no IO-config parameter is present, providesIOConfig stays false and ioConfig
        /// stays null. A failed connect throws OnlineManagerException, which
        /// DeviceScanForm.PerformScan has a dedicated handler for.
        /// </summary>
        internal List<ScanInfo> Scan(IDeviceObject master)
        {
            using (var scanService = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICustomScanService).FullName) as ICustomScanService)
            {
                List<ScanInfo> scanInfos = new List<ScanInfo>();
                if (scanService.Connect(master))
                {
                    var dpScanService = scanService.OpenScanService((ushort)ModuleTypeIds.DpMaster);
                    var scanResults = scanService.ParseScanResult(dpScanService);
                    scanService.Disconnect();

                    foreach (var scanResult in scanResults)
                    {
                        if (scanResult.DeviceType == ModuleTypeIds.DpSlave
                            || scanResult.DeviceType == ModuleTypeIds.DpMaster)
                        {
                            var scanInfo = new ScanInfo();
                            scanInfo.stationAddress = scanResult.GetParameter(4096).Data.ReadByte();
                            // The ident number is read as 16 bits and widened into the uint field.
                            scanInfo.identNr = scanResult.GetParameter(4097).Data.ReadUInt16();
                            scanInfo.masterAddress = scanResult.GetParameter(4098).Data.ReadByte();
                            scanInfo.isMaster = (scanResult.DeviceType == ModuleTypeIds.DpMaster);
                            var ioConfigParam = scanResult.GetParameter(4099);
                            if (ioConfigParam != null)
                            {
                                scanInfo.providesIOConfig = true;
                                scanInfo.ioConfig = ioConfigParam.Data.Bytes;
                            }
                            scanInfos.Add(scanInfo);
                        }
                    }
                }
                else
                {
                    throw new OnlineManagerException(Strings.ErrorConnectTarget);
                }
                return scanInfos;
            }
        }

    }
}
