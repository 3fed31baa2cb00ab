/*
 * Sorts data source items by Name with an ordinal, case-insensitive comparison.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.DataSourceObject
{
    class SymbolPathEntryComparer : IComparer
    {
        #region I Comparer Members
        public int Compare(object x, object y)
        {
            IDataSourceItem item1 = x as IDataSourceItem;
            IDataSourceItem item2 = y as IDataSourceItem;
            // A null or non-IDataSourceItem argument throws, so the collections being sorted must
            // not contain such entries.
            if (item1 == null || item2 == null)
            {
                throw new InvalidOperationException("Cannot compare objects that are not of type IDataSourceItem");
            }
            return string.Compare(item1.Name, item2.Name, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
