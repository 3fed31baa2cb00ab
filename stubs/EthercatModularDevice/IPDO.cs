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
}
