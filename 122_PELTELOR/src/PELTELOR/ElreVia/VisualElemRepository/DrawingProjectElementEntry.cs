/*
 * Persisted record for one application's offline test. It holds a run index, the application name,
 * string node data, offline expression strings, dynamic array patterns and a hashtable. Each field
 * is serialized under its own key and deep-duplicated.
 */
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region DrawingProjectElementEntry Class Declaration (C#)
    
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{68E038A0-FC25-4DC0-9918-7FCF2416A499}")]
    // Stores the offline-test-related data for one application.
    internal class DrawingProjectElementEntry : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("RunIndex")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private int _iRunIndex;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("AppName")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stApp;

        /// <summary>
        /// Has no initializer, so a new entry holds null here until a value is assigned or loaded,
        /// unlike the array and table fields.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("StringNodes")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private StringNodeData _stringNodes;

        /// <summary>
        /// Defaults to an empty array rather than null, so an entry with no expressions enumerates
        /// zero items.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Expressions")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string[] _stsOfflineExpressions = new string[0];

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DynamicArrayInfo")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private DynamicArrayInformation[] _DynamicArrayInformation = new DynamicArrayInformation[0];

        /// <summary>
        /// Starts as an empty table. It is kept under the key "DynamicPointers" with the same
        /// attributes as the other fields.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DynamicPointers")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Hashtable _REMOVEDynamicPointerMap = new Hashtable();
    }

    #endregion
}
