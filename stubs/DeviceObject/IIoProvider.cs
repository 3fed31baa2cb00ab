// Part of the stand-in for the platform: the I/O providers of the device tree (a connector of a device
// that gives I/O channels), with the providers below it, as the I/O configuration walks them.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IIoProvider
    {
        /// <summary>The providers directly below this one.</summary>
        IIoProvider[] Children { get; }

        /// <summary>The provider above (the one whose Children hold this one), null at the top.</summary>
        IIoProvider Parent { get; }

        /// <summary>The module type of the provider.</summary>
        int TypeId { get; }

        /// <summary>The parameters of the provider (the connector's host parameters).</summary>
        IParameterSet ParameterSet { get; }

        /// <summary>The meta object of the device that the provider belongs to.</summary>
        IMetaObject GetMetaObject();

        /// <summary>The module type and instance under which the device addresses the provider's parameters.</summary>
        void GetModuleAddress(out uint uiModuleType, out uint uiInstance);
    }
}
