// Part of the stand-in for the platform: a device found by a device scan, as the scanner plug-ins see it.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceScan
{
    public interface IScannedDevice
    {
        List<DeviceScanAdditionalParameters> AdditionalParams { get; }

        string DeviceID { get; set; }

        /// <summary>The explicit connector of the parent the device sits at (-1 for none).</summary>
        int ExplicitConnectorID { get; set; }

        /// <summary>The module type (device type number) of the scanned device.</summary>
        int DeviceType { get; set; }

        int VendorId { get; }

        int ProductID { get; }

        int Revision { get; }

        /// <summary>The selected matching device description, or null.</summary>
        IDeviceDescription DevDesc { get; }

        string DeviceName { get; set; }

        bool DeviceError { get; set; }

        int Slotnumber { get; set; }

        IDeviceIdentification DevIdentification { get; set; }

        /// <summary>The device type as the scanner shows it.</summary>
        string DeviceTypeName { get; set; }

        int Index { get; set; }

        void AddSubDevice(IScannedDevice subDevice);

        void AddMultiDevDesc(List<IDeviceDescription> liDevsDesc);

        string BuildIecIdentifier(string stBase);
    }
}
