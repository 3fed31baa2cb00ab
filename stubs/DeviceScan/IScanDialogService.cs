// Part of the stand-in for the platform: the scan dialog as a scanner plug-in sees it (scan, name and
// identify devices) and the model of its selection; the families of their versions.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceScan
{
    public delegate void ScanViewEventHandler(object sender, EventArgs e);

    public interface IScanViewModel
    {
        event ScanViewEventHandler ScannedDevicesChanged;

        event ScanViewEventHandler SelectedScannedDevicesChanged;

        List<ScannerDeviceItem> ScannedDevices { get; }

        List<ScannerDeviceItem> SelectedScannedDevices { get; }
    }

    public interface IScanViewModel2 : IScanViewModel
    {
        event ScanViewEventHandler SelectedConfiguredDeviceChanged;

        /// <summary>The object of the device selected among the configured ones, or Guid.Empty.</summary>
        Guid SelectedConfiguredDevice { get; }
    }

    public interface IScanDialogService
    {
        IScanViewModel ViewModel { get; }

        void Scan();

        void NominateDevice(ScannerDeviceItem scanDevice);
    }

    public interface IScanDialogService2 : IScanDialogService
    {
        void IdentifyDevice(bool identifyOn, ScannerDeviceItem scanDevice);
    }
}
