using PELTELOR.ElreVia.VisualElem.Table.VisualEditActions;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem.Table.Merge
{
    /// <summary>
    /// Represents an action to execute a clearing of column configuration settings in
    /// the GenericVisualElem.
    /// </summary>
    sealed class ColumnClearAction : VisualElem.Table.VisualEditActions.AbstractColumnAction
    {
        #region Fields
        private int _iColumnIndex;
        #endregion

        #region Construction
        /// <summary>
        /// Zero-based index of the column whose settings are removed.
        /// </summary>
        internal ColumnClearAction(int iColumnIndex)
        {
            _iColumnIndex = iColumnIndex;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the clear action by deleting the column configuration in the
        /// target.
        /// </summary>
        /// <param name="owner">The owner of the column configuration.</param>
        /// <param name="columnConfiguration">The column configuration.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        /// <returns>Always null.</returns>
        public override VisualEditActions.ColumnConfiguration Execute(GenericVisualElem owner, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements)
        {
            // Removes every member found below the column's type node. If the owner has no such
            // node, nothing changes.
            DeleteExistingConfiguration(owner, _iColumnIndex);
            return null;
        }

        public override string ToString()
        {
            return string.Format("ColumnClearAction: Clear column {0}", _iColumnIndex);
        }
        #endregion

    }
}
