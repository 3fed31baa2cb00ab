// Part of the stand-in for the platform: the PDOs and SDOs that a modular device profile gives an EtherCAT device.
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public interface IModularDeviceProfile
    {
        List<IPDO> PDOList { get; }
        List<ISDO> SDOList { get; }
    }

    public interface IModularDeviceProfileFactory
    {
        IModularDeviceProfile CreateProfile(IDeviceObject device);
    }
}
