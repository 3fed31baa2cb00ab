/*
 * Persisted record for one dynamically allocated array. It stores an instance string, a type
 * string and a current count, each with its own key and deep duplication.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{07E7BE8B-636A-4C9D-A051-17FE2BB2288D}")]
    // For dynamically allocated arrays there are entries with these informations.
    internal class DynamicArrayEntry : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Instance")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stInstance;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Type")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stType;

        /// <summary>
        /// Stored under the key "Count". The field has no initializer, so it is 0 on a new entry.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Count")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private int _iCurrentCount;
    }
}
