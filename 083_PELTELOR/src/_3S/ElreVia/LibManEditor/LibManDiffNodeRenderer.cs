/*
 * Draws the diff cells of a tree-table view from the LibManDiffNodeData held in each cell value.
 * It fills the background, draws the icon centred vertically at the left, and writes the name in a
 * single line after a 4-pixel gap. Preferred width and the editable area use the same
 * icon-plus-gap offset, so measurement and drawing agree. A single shared instance and one shared
 * StringFormat serve every cell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.LibManEditor
{
    class LibManDiffNodeRenderer : ITreeTableViewRenderer
    {
        internal static readonly LibManDiffNodeRenderer Singleton = new LibManDiffNodeRenderer();

        static readonly StringFormat STRING_FORMAT;

        static LibManDiffNodeRenderer()
        {
            // NoWrap with ellipsis trimming keeps each name on one line and cuts it with "..."
            // when too long; HotkeyPrefix.None draws '&' as a literal character.
            STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            STRING_FORMAT.Alignment = StringAlignment.Near;
            STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            STRING_FORMAT.LineAlignment = StringAlignment.Center;
            STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
        }

        #region ITreeTableViewRenderer Members

        public void DrawCell(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }
            LibManDiffNodeData data = node.CellValues[nColumnIndex] as LibManDiffNodeData;
            Rectangle rectCell = node.GetBounds(nColumnIndex, CellBoundsPortion.Internal);

			// Cells whose value is not LibManDiffNodeData are left undrawn, not even their
			// background.
			if (data != null)
			{
	            using (Brush brush = new SolidBrush(data.BackColor))
	            {
	                g.FillRectangle(brush, rectCell);
	            }

				{
	            // The icon is centred vertically: a 20 pixel cell and a 16 pixel icon give a top
	            // offset of 2. The text then starts 4 pixels to the right of the icon.
	            Rectangle rectBitmap = new Rectangle(rectCell.Left, rectCell.Top + (rectCell.Height - data.Image.Height) / 2, data.Image.Width, data.Image.Height);
	            g.DrawImage(data.Image, rectBitmap);
	            rectCell.X += data.Image.Width + 4;
	            rectCell.Width -= data.Image.Width + 4;

	            // A styled copy of the view font is built for each draw and disposed straight
	            // away, so bold and regular rows share the view's font family and size.
	            using (Brush brush = new SolidBrush(data.ForeColor))
	            {
	                using (Font font = new Font(view.Font, data.FontStyle))
	                {
						g.DrawString(data.Name, font, brush, rectCell, STRING_FORMAT);
	                }
	            }
				}
			}
        }

        public Rectangle GetEditableArea(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            LibManDiffNodeData nodeData = node.CellValues[nColumnIndex] as LibManDiffNodeData;
            Rectangle rectCell = node.GetBounds(nColumnIndex, CellBoundsPortion.Internal);
            // Same icon-plus-4 offset as DrawCell, so the returned area covers just the text
            // portion of the cell.
            rectCell.X += nodeData.Image.Width + 4;
            rectCell.Width -= nodeData.Image.Width + 4;
            return rectCell;
        }

        public int GetPreferredWidth(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            LibManDiffNodeData nodeData = node.CellValues[nColumnIndex] as LibManDiffNodeData;
            if (nodeData == null)
            {
                return 0;
            }
            // Width is icon width plus the 4-pixel gap plus the measured text width, cut down to
            // whole pixels; a cell without data reports 0.
            int nWidth = nodeData.Image.Width + 4;
            using (Font font = new Font(view.Font, nodeData.FontStyle))
            {
                nWidth += (int)g.MeasureString(nodeData.Name, font, -1, STRING_FORMAT).Width;
            }
            return nWidth;
        }

        public string GetStringRepresentation(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            LibManDiffNodeData nodeData = node.CellValues[nColumnIndex] as LibManDiffNodeData;
            if (nodeData == null)
            {
                return string.Empty;
            }
            else
            {
                // Gives the plain name for text uses of the cell; a blank side yields an empty
                // string, as GetValue sets for the blank cells.
                return nodeData.Name;
            }
        }

        #endregion
    }
}
