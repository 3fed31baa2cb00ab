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

        /// <summary>The object of the device it is mapped to.</summary>
        System.Guid GetMappedDevice { get; }
    }

    public interface ILogicalDevice
    {
        bool IsPhysical { get; }

        /// <summary>The IMappedDevice entries.</summary>
        IList MappedDevices { get; }

        bool IsLogical { get; }
    }

    public interface ILogicalDevice2 : ILogicalDevice
    {
        /// <summary>Whether logical devices may be mapped to this physical one.</summary>
        bool MappingPossible { get; set; }
    }

    /// <summary>The global variable list of a logical device (its exchange variables).</summary>
    public interface ILogicalGVLObject
    {
    }
}
