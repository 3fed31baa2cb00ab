using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region DynamicArrayInformation Class Declaration (C#)
    
    /// <summary>
    /// Strings stay null and the default size stays 0 until values are assigned. Every field is
    /// deep-duplicated.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{71E49860-8427-40B2-B03E-1992FC5ADE54}")]
    // An information on the 'patterns' for dynamically allocated arrays: Each needs a base type
    // name and the expression that should be allocated.
    internal class DynamicArrayInformation : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("BaseType")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stBaseType;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Expression")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stExpression;

        /// <summary>
        /// A plain int with no range check on the stored value.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DefaultSize")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private int _iDefaultSize;
    }

    #endregion


}
