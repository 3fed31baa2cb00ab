// Part of the stand-in for the platform: a process data object of an EtherCAT modular device.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public interface IPDO : IDictionaryObject
    {
        void CreateEntry(uint index, ushort subindex, string name, Type dataType);
        List<IDictionaryObject> Entries { get; set; }
        EthercatPDOType IOType { get; set; }
    }

    public interface IPDO2 : IPDO
    {
        /// <summary>Whether the PDO's entries may not be changed.</summary>
        bool IsFixed { get; set; }

        /// <summary>Whether the PDO must stay assigned.</summary>
        bool IsMandatory { get; set; }
    }
}
