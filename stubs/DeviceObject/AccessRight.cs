// Part of the stand-in for the platform: the access rights of a device parameter (offline or online).
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    [Flags]
    public enum AccessRight
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
        Full = ReadWrite,
        // Further spellings used by the parts.
        READ = Read,
        WRITE = Write,
        ReadOnly = Read,
        WriteOnly = Write,
        NoAccess = None,
        NoRights = None,
        ReadAccess = Read,
        arWrite = Write,
        read_write = ReadWrite,
        /// <summary>The stand-in keeps no stored flag: as ReadWrite.</summary>
        ReadWriteAndStore = ReadWrite,
        // The CANopen bus editor's (part 032) spellings.
        read = Read, write = Write, readwrite = ReadWrite, readWrite = ReadWrite, noAccess = None,
        // The EtherCAT editors' (part 157) spelling: the default access, read and write.
        Default = ReadWrite
    }
}
