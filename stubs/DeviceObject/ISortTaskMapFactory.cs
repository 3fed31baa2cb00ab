// Part of the stand-in for the platform: the task mappings of the I/O configuration (the channels of a
// provider that a task reads or writes) and the factories (found by TypeGuid) that may sort and merge
// them before code is generated.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ITaskMapping
    {
        /// <summary>The parameter of the channel.</summary>
        long ParameterId { get; }

        /// <summary>The bit offset of the entry within its parameter.</summary>
        int ParameterBitOffset { get; }

        int BitSize { get; set; }

        /// <summary>The bit offset of the entry's target.</summary>
        int BitOffset { get; }

        /// <summary>The bit offset of the IEC address that the target lies at.</summary>
        int IecAddrBitOffset { get; }

        /// <summary>Whether the entry maps to an existing variable (at MappedAddress).</summary>
        bool MapToExisiting { get; }

        string MappedAddress { get; }

        string DataType { get; set; }
    }

    public interface ITaskMappingInfo
    {
        /// <summary>The provider whose channels the mappings are.</summary>
        IIoProvider IoProvider { get; }
    }

    public interface ISortTaskMapFactory
    {
        /// <summary>Sorts (and may merge) the mappings of the task below the root device, in the lists given.</summary>
        void SortTaskMappings(IDeviceObject rootDevice, Dictionary<ITaskMappingInfo, List<ITaskMapping>> taskmapList, bool bIsInput, Guid taskGuid);
    }
}
