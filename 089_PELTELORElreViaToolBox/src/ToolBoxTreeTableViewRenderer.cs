using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ToolBox
{
	/// <summary>
	/// Renders TreeTableViewNodes with ToolBoxItems/-Categories stored
	/// as cell values.
	/// </summary>
	internal class ToolBoxTreeTableViewRenderer : ITreeTableViewRenderer2, ITreeTableViewRenderer
	{
		/// <summary>
		/// The one singleton instance for this class. 
		/// Use this to create views populated with ToolBoxItems/-Categories.
		/// </summary>
		internal static readonly ITreeTableViewRenderer Singleton = new ToolBoxTreeTableViewRenderer();
		
		/// <summary>
		/// The format of text in cells.
		/// </summary>
		private static readonly StringFormat STRING_FORMAT;
		
		static ToolBoxTreeTableViewRenderer()
		{
			// This one format is shared by all cells. NoWrap and EllipsisCharacter keep text on
			// one line with a trailing ellipsis. HotkeyPrefix.None makes an '&' in a name draw as
			// itself.
			STRING_FORMAT = new StringFormat();
			STRING_FORMAT.Alignment = StringAlignment.Near;
			STRING_FORMAT.FormatFlags = StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = StringAlignment.Center;
			STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
		}
		
		/// <summary>
		/// Only the static field Singleton creates an instance.
		/// </summary>
		private ToolBoxTreeTableViewRenderer()
		{}
		
		#region ITreeTableViewRenderer Members

		/// <summary>
		/// Verifies if a cell needs a tooltip.
		/// </summary>
		/// <param name="node">The node whose cell tooltip presence shall be tested.</param>
		/// <param name="nColumnIndex">The index of the column in <paramref name="node"/> to test.</param>
		/// <returns>
		/// Always <see langword="true"/>.
		/// </returns>
		public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
		{
			// Every cell reports that it needs a tooltip, including cells whose text is empty.
			return true;
		}		
		
		/// <summary>
		/// Draws the contents of a node's cell.
		/// </summary>
		/// <param name="node">The TreeTableViewNode whose cell shall be drawn.</param>
		/// <param name="nColumnIndex">The index of the column in <paramref name="node"/>'s CellValues or'
		/// Cells collection representing the cell to draw.</param>
		/// <param name="g">The graphics object used for drawing. This object is created by the TreeTableView and has
		/// its clipping rectangle set to match the bounds of the View.CellArea
		/// of the view the node belongs to.</param>
		/// <exception cref="ArgumentNullException"><para>
		/// <paramref name="node"/> is a <see langword="null"/> reference</para>
		/// <para>-or-</para>
		/// <para>
		/// <paramref name="g"/> is a <see langword="null"/> reference.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="node"/>'s <see cref="TreeTableViewNode.View"/> is a <see langword="null"/> reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="nColumnIndex"/> is not a valid index in <paramref name="node"/>'s CellValues collection.</exception>
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");
			
			// The view is checked before the cell value is read. A detached node therefore throws
			// ArgumentException even when the column index is also out of range.
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			// A value that is neither a category nor an item draws nothing, not even the
			// background. GetStringRepresentation returns an empty string for such a value.
			object item = node.CellValues[nColumnIndex];
			if (item is IToolBoxCategory)
				DrawCategoryCell((IToolBoxCategory)item, g, node.GetBounds(nColumnIndex, CellBoundsPortion.Item), node.Selected, view);
			else if (item is IToolBoxItem)
				DrawItemCell((IToolBoxItem)item, g, node.GetBounds(nColumnIndex, CellBoundsPortion.Item), node.Selected, view);
		}
		
		/// <summary>
		/// Draws a ToolBoxCategory cell.
		/// </summary>
		/// <param name="category">The ToolBoxCategory to draw in the cell.</param>
		/// <param name="g">The graphics object used for drawing.</param>
		/// <param name="bounds">The bounds of the cell to draw.</param>
		/// <param name="selected">Whether the owning node is selected.</param>
		/// <param name="view">The owning TreeTableView.</param>
		private void DrawCategoryCell(IToolBoxCategory category, Graphics g, Rectangle bounds, bool selected, TreeTableView view)
		{
			// The background is filled first so the text is drawn onto a fresh surface. Selection
			// is shown only by the outline; the text colour does not change.
			g.FillRectangle(SystemBrushes.Control, bounds);
			if (selected)
				g.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			
			// The bold font is built from the view's font on each call and disposed right after
			// drawing.
			using (Font font = new Font(view.Font, FontStyle.Bold))
				g.DrawString(category.Text, font, Brushes.Black, bounds, STRING_FORMAT);
		}
		
		/// <summary>
		/// Draws a ToolBoxItem cell.
		/// </summary>
		/// <param name="item">The ToolBoxItem to draw in the cell.</param>
		/// <param name="g">The graphics object used for drawing.</param>
		/// <param name="bounds">The bounds of the cell to draw.</param>
		/// <param name="selected">Whether the owning node is selected.</param>
		/// <param name="view">The owning TreeTableView.</param>
		private void DrawItemCell(IToolBoxItem item, Graphics g, Rectangle bounds, bool selected, TreeTableView view)
		{
			g.FillRectangle(SystemBrushes.Control, bounds);
			if (selected)
				g.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			
			// Centres the 16×16 icon vertically in the cell, e.g. a 20 px high cell at Y 40 puts
			// the icon at Y 42. A cell lower than 16 px gives a negative offset, so the icon
			// sticks out above and below the bounds.
			Rectangle icon_rect = new Rectangle(bounds.X, bounds.Y + (bounds.Height - 16) / 2, 16, 16);
			// The text starts 20 px right of the cell: 16 px of icon plus a 4 px gap.
			// GetPreferredWidth adds the same 20 px, so both must change together.
			Rectangle text_rect = new Rectangle(bounds.X + 20, bounds.Y, bounds.Width - 20, bounds.Height);
			
			// With no icon, the icon area stays blank and the text keeps its 20 px offset.
			if (item.SmallIcon != null)
				g.DrawIcon((Icon)item.SmallIcon, icon_rect);
			
			// Only items are greyed when disabled; category text is always black.
			g.DrawString(item.Name, view.Font, item.Enabled ? Brushes.Black : Brushes.Gray, text_rect, STRING_FORMAT);
		}

		/// <summary>
		/// Retrieves the bounds, relative to the TreeTableView that the specified node is
		/// associated with, that bound the editable area when the cell of this node is put
		/// into edit mode. This will always be the item bounds of the cell.
		/// </summary>
		/// <param name="node">The TreeTableViewNode whose edit bounds shall be calculated.</param>
		/// <param name="nColumnIndex">The index of the column in <paramref name="node"/> whose editing bounds shall be calculated.</param>
		/// <returns>
		/// A <see cref="Rectangle"/> structure representing the bounds in which the Editor
		/// shall be displayed.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is a
		/// <see langword="null"/> reference.</exception>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return node.GetBounds(nColumnIndex, CellBoundsPortion.Item);
		}
		
		/// <summary>
		/// Gets the preferred width for a TreeTableViewNode when both are associated with an
		/// instance of TreeTableView and are using this renderer for paint operations.
		/// </summary>
		/// <param name="node">The TreeTableViewNode whose preferred width will be returned.</param>
		/// <param name="nColumnIndex">The index of the column in <paramref name="node"/>'s CellValues or'
		/// Cells collection representing the cell whose preferred width to determine.</param>
		/// <param name="g">The graphics object used for drawing. This object is created by the TreeTableView and has
		/// its clipping rectangle set to match the bounds of the View.CellArea
		/// of the view the node belongs to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is a
		/// <see langword="null"/> reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="nColumnIndex"/> is not a valid index in <paramref name="node"/>'s CellValues collection.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> is not associated
		/// with a TreeTableView.</exception>
		/// <returns>The preferred width of the specified node, in pixels.</returns>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			string value = GetStringRepresentation(node, nColumnIndex);
			int width;
			using (Font font = new Font(view.Font, FontStyle.Bold))
				width = TextRenderer.MeasureText(value, font).Width + 20;
			
			return width;
		}
		
		/// <summary>
		/// Retrieves the string representation of the specified node cell's value as it would
		/// be displayed.
		/// </summary>
		/// <param name="node">The TreeTableViewNode from which the string representation shall be calculated.</param>
		/// <param name="nColumnIndex">The index of the column in <paramref name="node"/>'s CellValues or'
		/// Cells collection from which the string representation shall be calculated.</param>
		/// <returns>The string representation of <paramref name="node"/>'s <paramref name="nColumnIndex"/>
		/// cell.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is a
		/// <see langword="null"/> reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="nColumnIndex"/> is not a valid index in <paramref name="node"/>'s CellValues collection.</exception>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			object item = node.CellValues[nColumnIndex];
			if (item is IToolBoxCategory)
				return ((IToolBoxCategory)item).Text;
			else if (item is IToolBoxItem)
				return ((IToolBoxItem)item).Name;
			else
				return string.Empty;
		}
		#endregion
	}
}
