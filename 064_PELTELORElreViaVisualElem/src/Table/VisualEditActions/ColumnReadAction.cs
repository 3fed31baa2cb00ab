using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions
{
    /// <summary>
    /// Reads the configuration of one column of the table element, with paths relative to the
    /// column's root node.
    /// </summary>
    sealed class ColumnReadAction : AbstractColumnAction
    {
        private int _iColumnIndex;

        public ColumnReadAction(int iColumnIndex)
        {
            _iColumnIndex = iColumnIndex;
        }

        /// <summary>
        /// The given configuration is not used; a column without a type node gives an empty one.
        /// </summary>
        public override ColumnConfiguration Execute(GenericVisualElem owner, ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements)
        {
            ColumnConfiguration retVal = new ColumnConfiguration(_iColumnIndex);
            ITypeNode typeNodeColumn = GetColumnRootNode(owner, _iColumnIndex);
            if (typeNodeColumn != null)
            {
                ReadConfiguration(typeNodeColumn, owner, retVal, typeNodeColumn.CompletePath.Length);
            }
            return retVal;
        }

        public override string ToString()
        {
            return "ColumnReadAction";
        }
    }
}
