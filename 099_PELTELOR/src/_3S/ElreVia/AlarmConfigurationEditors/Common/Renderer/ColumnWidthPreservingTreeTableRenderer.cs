using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer
{
	/// <summary>
	/// Serves as base class for tree table view renderer which preserve column widths.
	/// </summary>
	internal class ColumnWidthPreservingTreeTableRenderer : LabelTreeTableViewRenderer
	{
		internal ColumnWidthPreservingTreeTableRenderer(bool bPathEllipses)
		: base(bPathEllipses)
		{
		} // ColumnWidthPreservingTreeTableRenderer()

		/// <summary>
		/// Determines if stored column width available.
		/// </summary>
		/// <param name="node">The node for which we are to determine the stored column width.</param>
		/// <param name="nColumnIndex">The column index for which we are to determine the stored column width.</param>
		/// <returns>True, if a column width is available, false otherwise.</returns>
		protected bool IsStoredColumnWidthAvailable(TreeTableViewNode node, int nColumnIndex)
		{
			bool bIsAvailable = false;
			// Only views implementing IColumnWidthPreservingTreeTable hold stored widths; for any
			// other view no width is available.
			if (node.View is IColumnWidthPreservingTreeTable)
			{
				IColumnWidthPreservingTreeTable table = (IColumnWidthPreservingTreeTable) node.View;
				int nValue = table.GetColumnWidth(nColumnIndex);
				// A stored width of zero counts as available. Any negative width counts as not
				// stored.
				bIsAvailable = numberAvailable <= nValue;
			}
			return bIsAvailable;
		} // IsStoredColumnWidthAvailable()

		/// <summary>
		/// Gets the preferred width of the passed node's cell for the specified column index.
		/// </summary>
		/// <param name="node">The node whose the preferred width is to be determined.</param>
		/// <param name="nColumnIndex">The column index whose the preferred width is to be determined.</param>
		/// <param name="g">The <see cref="Graphics"/> object to be used to calculate the desired height.</param>
		/// <returns>
		/// The preferred width. Note that the value has to be innerMargin smaller then the actual column width, since
		/// we have to leave space for the tree's expand buttons. 
		/// </returns>
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node.View is IColumnWidthPreservingTreeTable)
			{
				IColumnWidthPreservingTreeTable table = (IColumnWidthPreservingTreeTable) node.View;
				int nStoredColumnWidth = table.GetColumnWidth(nColumnIndex);
				if (numberAvailable <= nStoredColumnWidth)
				{
					// The stored width includes the expand-button margin, so the margin is
					// subtracted. For example, a stored width of 116 yields a preferred width of
					// 100.
					return nStoredColumnWidth - COLUMN_WIDTH_INNER_MARGIN;
				}
			}

			// Without a usable stored width, the base renderer determines the width.
			return base.GetPreferredWidth(node, nColumnIndex, g);
		} // GetPreferredWidth()

		#region Constants

		/// <summary>
		/// The margin we are to leave within the column width for the tree's expand buttons.
		/// </summary> 
		private new const int COLUMN_WIDTH_INNER_MARGIN = 16;

		/// <summary>
		/// Number indicating that a number is available.
		/// </summary>
		private const int numberAvailable = 0; 
		#endregion
	} // ColumnWidthPreservingTreeTableRenderer
}
