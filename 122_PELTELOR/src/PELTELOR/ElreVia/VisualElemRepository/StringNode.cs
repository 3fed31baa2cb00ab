/*
 * Persisted pair of a path string and an integer, kept in a sealed class with no members beyond
 * its two fields.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region StringNode Class Declaration (C#)
    
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{A86434BD-8965-4d7b-A87B-A2998BC3C984}")]
    internal sealed class StringNode : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Path")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stPath;

        /// <summary>
        /// The integer is stored under the key "Text", not under a key matching its own name.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Text")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private int _iSize;
    }
    #endregion
}
