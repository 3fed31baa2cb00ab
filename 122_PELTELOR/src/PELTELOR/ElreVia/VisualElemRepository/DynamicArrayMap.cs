/*
 * Persisted container for dynamic array entries, holding a single table under the key "Entries".
 */
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region DynamicArrayMap Class Declaration (C#)
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{6509DDDB-E987-4601-AFB3-76664B7AAC5E}")]
    // Stores the entries registered for dynamic arrays, looked up by array name.
    internal class DynamicArrayMap : GenericObject2
    {
        /// <summary>
        /// The field is declared as Hashtable, but the instance is a CaseInsensitiveHashtable. Code
        /// using the field sees only Hashtable members.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Entries")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Hashtable m_htKnownEntries = new CaseInsensitiveHashtable();
    }

    #endregion
}
