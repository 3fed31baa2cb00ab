namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    /// <summary>
    ///     Interface for a tree table with bindable column widths.
    /// </summary>
    internal interface IColumnWidthPreservingTreeTable
    {
        /// <summary>
        /// Lets column widths be read back so that they can be preserved.
        /// </summary>
        int GetColumnWidth( int nColumnIndex );
    }
}
