using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Specifies information about the bounds of a single array
    /// </summary>
    [TypeGuid("{EF0FABCA-C7D4-4F23-8350-10FA7B208AC1}")]
    [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
    public sealed class ArrayBound : GenericObject2, IArrayBoundDescription
    {
        /// <summary>
        /// Only the identifier is marked for copying on duplication.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("Identifier")]
        [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
        private string _stBoundIdentifier;

        /// <summary>
        /// The value is marked DuplicationMethod.None, unlike the identifier.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.None)]
        [DefaultSerialization("Value")]
        [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
        private int _iBoundValue;

        /// <summary>
        /// Ctor for deserialization
        /// </summary>
        public ArrayBound()
        { }

        /// <summary>
        /// Identifier containing the information about the array bounds
        /// </summary>
        public string BoundIdentifier
        {
            get { return _stBoundIdentifier; }
            set { _stBoundIdentifier = value; }
        }

        /// <summary>
        /// Value of the lower/upper bound
        /// </summary>
        public int BoundValue
        {
            get { return _iBoundValue; }
            set { _iBoundValue = value; }
        }
    }
}
