// Part of the stand-in for the platform: the access rights of a data source variable (part 005, 151).
using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public enum DataSourceAccessRights
    {
        None,
        Read,
        WriteOnly,
        ReadWrite,
        /// <summary>The item has no access right (it is no variable).</summary>
        NotAvailable,
        AR_NONE = None,
        NotSet = None,
        ReadOnly = Read
    }
}
