// Part of the stand-in for the platform: the adapters of a connector, which hold the devices plugged
// into it (the fixed slots of a slot adapter, the free list of a var adapter).
using System;
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IAdapter
    {
        /// <summary>The objects of the devices in the adapter, in slot order (Guid.Empty for an empty slot).</summary>
        Guid[] Modules { get; }
    }

    /// <summary>An adapter with a fixed number of slots.</summary>
    public interface ISlotAdapter : IAdapter
    {
    }

    /// <summary>An adapter to which any number of devices may be added.</summary>
    public interface IVarAdapter : IAdapter
    {
    }

    /// <summary>The IAdapter entries of a connector.</summary>
    public interface IAdapterList : IEnumerable
    {
    }
}
