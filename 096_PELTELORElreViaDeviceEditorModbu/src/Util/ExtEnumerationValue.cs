using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util
{
    /// <summary>
    /// Copies the identifier, name and description when it is built. Later changes to the source
    /// item do not show up here.
    /// </summary>
    public class ExtEnumerationValue<T> : IEnumerationValue
    {
        private string _identifier;
        private string _visibleName;
        private string _description;

        private T _value;

        /// <summary>
        /// iEnum must not be null.
        /// </summary>
        public ExtEnumerationValue(IEnumerationValue iEnum, T value)
        {
            _identifier = iEnum.Identifier;
            _visibleName = iEnum.VisibleName;
            _description = iEnum.Description;
            _value = value;
        }

        /// <summary>
        /// Value of the enumeration item.
        /// </summary>
        public T Value { get { return _value; } }

        #region IEnumerationValue
        /// <summary>
        /// Identifier of the enumeration item.
        /// </summary>
        public string Identifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// Name of the enumeration item.
        /// </summary>
        public string VisibleName
        {
            get { return _visibleName; }
        }

        /// <summary>
        /// Some descriptive or explanatory text of the enumeration item.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        #endregion
    }
}
