// Part of the stand-in for the platform: the access rights of a data source variable (part 005, 151).
using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>Stored with the items, hence its TypeGuid.</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{B88F8F48-42AD-46E2-8124-D1D667E0EFE3}")]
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
