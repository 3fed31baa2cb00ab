/*
 * Persisted holder for a single hashtable stored under the key "TypeCountTable". The class adds no
 * members beyond that field.
 */
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region RepositoryDynamicArrayInformation Class Declaration (C#)
    
    /// <summary>
    /// Current upper counts for the repository dynamic arrays.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{6AFE236A-C80F-4165-A66F-6A6A0A6EF048}")]
    public class RepositoryDynamicArrayInformation : GenericObject2
    {
        /// <summary>
        /// Starts empty. Unlike the tables in the sibling classes, this field has no
        /// DefaultDuplication attribute.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("TypeCountTable")]
        private Hashtable _htInfo = new Hashtable();
    }

    #endregion
}
