/*
 * Measures and draws the single cell of an import row from the ImportObjectNodeData stored in the
 * cell: an optional check box image at the left, then the row icon, then the name. The editable
 * area is the part of the cell to the right of those images. The string format and both check box
 * bitmaps are static and loaded once in the static constructor; an instance only holds whether
 * check boxes are shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Provides rendering information for ImportObjectNodes.
    /// </summary>
    internal class ImportObjectNodeRenderer : ITreeTableViewRenderer
    {
        bool _showCheckboxes;
        /// <summary>
        /// Constructurs the renderer.
        /// </summary>
        public ImportObjectNodeRenderer(bool showCheckboxes)
        {
            _showCheckboxes = showCheckboxes;
        }

        /// <summary>
        /// Shared by every instance: single-line text, vertically centered, ending in an ellipsis
        /// when cut off, with no hotkey prefix handling.
        /// </summary>
        static readonly StringFormat STRING_FORMAT;
        static readonly Image IMAGE_CHECKED;
        static readonly Image IMAGE_UNCHECKED;

        static ImportObjectNodeRenderer()
        {
            STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            STRING_FORMAT.Alignment = StringAlignment.Near;
            STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            STRING_FORMAT.LineAlignment = StringAlignment.Center;
            STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;

            IMAGE_CHECKED = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(ImportObjectNodeRenderer), "PELTELOR.ElreVia.ObjectCommands.Resources.Checked.bmp");
            // Layout code uses only the checked bitmap's size, for either state.
            IMAGE_UNCHECKED = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(ImportObjectNodeRenderer), "PELTELOR.ElreVia.ObjectCommands.Resources.Unchecked.bmp");
        }

        #region ITreeTableViewRenderer Members

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            // The view's font is needed to measure the text, so a node not yet in a view is
            // rejected.
            TreeTableView view = node.View;
            if (view == null)
                // The node is not yet assigned to a view, so it is too early to calculate the width.
                throw new ArgumentException("The node is not associated with a view.");

            ImportObjectNodeData nodeData = node.CellValues[nColumnIndex] as ImportObjectNodeData;

            // Width is the icon plus a 6 px gap, plus the text, plus the checkbox if shown.
            // Example: a 16 px icon, 80 px of text and a 13 px checkbox give 115.
            int nWidth = nodeData.Image.Width + 6;
            nWidth += TextRenderer.MeasureText(nodeData.Text, view.Font).Width;
            nWidth += _showCheckboxes ? IMAGE_CHECKED.Width : 0;

            return nWidth;
        }

        /// <summary>
        /// Moves the cell's value rectangle right past the icon plus 4 px and, if shown, the check
        /// box. Example: a 100 px cell at X=10 with a 16 px icon and a 13 px check box gives X=43
        /// and width 67.
        /// </summary>
        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ImportObjectNodeData nodeData = node.CellValues[nColumnIndex] as ImportObjectNodeData;
            Rectangle rectBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);

            rectBounds.X += nodeData.Image.Width + 4;
            rectBounds.Width -= nodeData.Image.Width + 4;

            rectBounds.X += _showCheckboxes ? IMAGE_CHECKED.Width : 0;
            rectBounds.Width -= _showCheckboxes ? IMAGE_CHECKED.Width : 0;

            return rectBounds;
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView view = node.View;
            if (view == null)
                // The node is not yet assigned to a view, so it is too early to draw the cell.
                throw new ArgumentException("The node is not associated with a view.");

            ImportObjectNodeData nodeData = node.CellValues[nColumnIndex] as ImportObjectNodeData;

            Rectangle rectBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);

            // A cell without ImportObjectNodeData is left blank.
            if (nodeData != null)
            {
                if (_showCheckboxes)
                {
                    // Check box is vertically centered with integer division: a 20 px row and a 13
                    // px image give a top offset of 3.
                    Rectangle rectImage = new Rectangle(rectBounds.Left, rectBounds.Top + (rectBounds.Height - IMAGE_CHECKED.Height) / 2, IMAGE_CHECKED.Width, IMAGE_CHECKED.Height);

                    g.DrawImageUnscaled(nodeData.Checked ? IMAGE_CHECKED : IMAGE_UNCHECKED, rectImage);

                    rectBounds.X += IMAGE_CHECKED.Width;
                    rectBounds.Width -= IMAGE_CHECKED.Width;

                }
                // The icon is centered the same way and drawn at its own size.
                Rectangle rectIcon = new Rectangle(rectBounds.Left, rectBounds.Top + (rectBounds.Height - nodeData.Image.Height) / 2, nodeData.Image.Width, nodeData.Image.Height);

                g.DrawImage(nodeData.Image, rectIcon);

                // Text starts 6 px after the icon, matching the gap used by GetPreferredWidth.
                rectBounds.X += nodeData.Image.Width + 6;
                rectBounds.Width -= nodeData.Image.Width + 6;

                // A brush is created and disposed for each cell drawn.
                using (Brush br = new SolidBrush(view.ForeColor))
                {
                    g.DrawString(nodeData.Text, view.Font, br, rectBounds, STRING_FORMAT);
                }
            }
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ImportObjectNodeData nodeData = node.CellValues[nColumnIndex] as ImportObjectNodeData;
            // Cells holding other data yield an empty string rather than throwing.
            if (nodeData == null) { return string.Empty; }
            return nodeData.Text;
        }

        #endregion
    }
}
