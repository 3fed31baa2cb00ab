using System.Collections;

namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions
{
    /// <summary>
    /// The configuration values of one table column, by member path (below the column's root when
    /// the reader cut the root off).
    /// </summary>
    internal sealed class ColumnConfiguration
    {
        private int _iColumnIndex;
        private Hashtable _htValues = new Hashtable();

        public ColumnConfiguration(int iColumnIndex)
        {
            _iColumnIndex = iColumnIndex;
        }

        public int ColumnIndex
        {
            get { return _iColumnIndex; }
        }

        /// <summary>
        /// A path given again keeps the last value.
        /// </summary>
        public void AddConfigurationItem(string stPath, object value)
        {
            _htValues[stPath] = value;
        }

        public ICollection GetPaths()
        {
            return _htValues.Keys;
        }

        public object GetValue(string stPath)
        {
            return _htValues[stPath];
        }

        /// <summary>
        /// True when the column's "UseTemplate" setting is on.
        /// </summary>
        public bool IsTemplateSelected()
        {
            foreach (DictionaryEntry de in _htValues)
            {
                if (((string)de.Key).EndsWith("UseTemplate") && de.Value is bool)
                {
                    return (bool)de.Value;
                }
            }
            return false;
        }
    }
}
