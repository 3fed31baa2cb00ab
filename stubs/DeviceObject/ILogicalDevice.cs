// Part of the stand-in for the platform: logical devices (mapped to physical ones, or the reverse)
// and their mappings.
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IMappedDevice
    {
        bool IsMapped { get; }

        /// <summary>The name of the device it is mapped to.</summary>
        string MappedDevice { get; }
    }

    public interface ILogicalDevice
    {
        bool IsPhysical { get; }

        /// <summary>The IMappedDevice entries.</summary>
        IList MappedDevices { get; }
    }
}
