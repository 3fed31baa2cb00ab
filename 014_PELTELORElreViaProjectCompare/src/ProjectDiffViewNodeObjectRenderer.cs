/*
 * Draws a diff-view cell from a ProjectDiffViewNodeObjectData held in the node's cell values. It
 * fills the background, then draws an optional image centred vertically, then the name in the
 * view's font with the cell's style. GetIndent adds a per-depth left offset both when drawing and
 * when measuring the preferred width, so the two agree. The two shared instances differ only in
 * whether that offset is applied.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Renderer for the object columns: the image and name of a <see cref="ProjectDiffViewNodeObjectData"/>, in
	/// its colours and font style; with Indent the cell is indented by the node's depth like the tree column.
	/// </summary>
	internal class ProjectDiffViewNodeObjectRenderer : ITreeTableViewRenderer
	{
		/// <summary>
		/// The constructor is private, so this instance and NoIndent are the only ones; pick Indent
		/// for a column that should line up with the tree column.
		/// </summary>
		public static readonly ProjectDiffViewNodeObjectRenderer Indent = new ProjectDiffViewNodeObjectRenderer(true);

		public static readonly ProjectDiffViewNodeObjectRenderer NoIndent = new ProjectDiffViewNodeObjectRenderer(false);

		/// <summary>
		/// Pixels added per ancestor level, e.g. a node with two ancestors starts 32 pixels to the
		/// right of the drawing bounds.
		/// </summary>
		private const int INDENT_WIDTH = 16;

		private readonly bool _bIndent;

		private ProjectDiffViewNodeObjectRenderer(bool bIndent)
		{
			_bIndent = bIndent;
		}

		private int GetIndent(TreeTableViewNode node)
		{
			if (!_bIndent)
				return 0;
			int nDepth = 0;
			// Counts ancestors by following Parent until it is null, so a root node has depth 0
			// and gets no indent.
			for (TreeTableViewNode parent = node.Parent; parent != null; parent = parent.Parent)
				nDepth++;
			return nDepth * INDENT_WIDTH;
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");

			ProjectDiffViewNodeObjectData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeObjectData;
			Rectangle drawingBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.DrawingBounds);
			// A cell whose value is not a ProjectDiffViewNodeObjectData, including a null one,
			// draws nothing, not even its background.
			if (cellValue == null)
				return;

			using (Brush backBrush = new SolidBrush(cellValue.BackColor))
				g.FillRectangle(backBrush, node.GetBounds(nColumnIndex, CellBoundsPortion.BackgroundBounds));

			int x = drawingBounds.X + GetIndent(node);
			if (cellValue.Image != null)
			{
				// The image is centred vertically, e.g. a 16-pixel image in a 20-pixel-high cell
				// is drawn 2 pixels below the top. The text then starts 2 pixels past the image's
				// right edge.
				g.DrawImage(cellValue.Image, new Rectangle(x, drawingBounds.Top + (drawingBounds.Height - cellValue.Image.Height) / 2, cellValue.Image.Width, cellValue.Image.Height));
				x += cellValue.Image.Width + 2;
			}

			Font font = node.View != null ? node.View.Font : SystemFonts.DefaultFont;
			// The styled font is derived from the view font and disposed after drawing. The text
			// width is clamped at 0 when the indent and image push x past the right edge.
			using (Font styled = new Font(font, cellValue.FontStyle))
			using (Brush foreBrush = new SolidBrush(cellValue.ForeColor))
				g.DrawString(cellValue.Name ?? string.Empty, styled, foreBrush, new RectangleF(x, drawingBounds.Top, Math.Max(0, drawingBounds.Right - x), drawingBounds.Height));
		}

		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			return node.GetBounds(nColumnIndex, CellBoundsPortion.DrawingBounds);
		}

		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			ProjectDiffViewNodeObjectData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeObjectData;
			if (cellValue == null)
				return 0;
			Font font = node.View != null ? node.View.Font : SystemFonts.DefaultFont;
			// Sums the indent, the measured name width rounded up, and the image width plus the
			// 2-pixel gap, following the layout DrawCell uses.
			int nWidth = GetIndent(node) + (int)Math.Ceiling(g.MeasureString(cellValue.Name ?? string.Empty, font).Width);
			if (cellValue.Image != null)
				nWidth += cellValue.Image.Width + 2;
			return nWidth;
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			ProjectDiffViewNodeObjectData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeObjectData;
			// Returns the name itself, which may be null, or an empty string when the cell holds
			// no such data.
			return cellValue != null ? cellValue.Name : string.Empty;
		}
	}
}
