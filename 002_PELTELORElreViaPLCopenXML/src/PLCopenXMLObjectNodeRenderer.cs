/*
 * Draws the single column of the import tree. From left to right it paints an optional checkbox
 * image, the object's icon, a 4-pixel gap, then the name. GetPreferredWidth adds the same widths
 * that DrawCell paints, and GetEditableArea subtracts them, so the measured width and the edit box
 * match the drawing. The string format and checkbox images are built once in the static
 * constructor and shared by every call.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLObjectNodeRenderer : ITreeTableViewRenderer
    {
        public static readonly PLCopenXMLObjectNodeRenderer Singleton;

        /// <summary>
        /// Single-line text, vertically centred and cut with an ellipsis when too wide. Trailing
        /// spaces are measured, and no ampersand hotkey prefixes are processed.
        /// </summary>
        private static readonly StringFormat STRING_FORMAT;

        private static readonly Image IMAGE_CHECKED;

        private static readonly Image IMAGE_UNCHECKED;

        static PLCopenXMLObjectNodeRenderer()
        {
            Singleton = new PLCopenXMLObjectNodeRenderer();
            STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            STRING_FORMAT.Alignment = StringAlignment.Near;
            STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            STRING_FORMAT.HotkeyPrefix = HotkeyPrefix.None;
            STRING_FORMAT.LineAlignment = StringAlignment.Center;
            STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
            // Layout uses only IMAGE_CHECKED's size, including when the unchecked image is drawn.
            IMAGE_CHECKED = Resources.Checked;
            IMAGE_UNCHECKED = Resources.Unchecked;
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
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
            PLCopenXMLObjectNodeData data = node.CellValues[nColumnIndex] as PLCopenXMLObjectNodeData;
            // Example: a 16-pixel icon, 60-pixel text and a 13-pixel checkbox give 16 + 4 + 60 +
            // 13 = 93. The cast truncates the measured float width.
            int width = data.Image.Width + 4;
            width += (int)g.MeasureString(data.Text, view.Font, -1, STRING_FORMAT).Width;
            if (data.Checkable)
            {
                width += IMAGE_CHECKED.Width;
            }
            return width;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            PLCopenXMLObjectNodeData data = node.CellValues[nColumnIndex] as PLCopenXMLObjectNodeData;
            // The editable area starts past the checkbox and icon, so the edit box covers only the
            // text.
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Indented);
            bounds.X += data.Image.Width + 4;
            bounds.Width -= data.Image.Width + 4;
            if (data.Checkable)
            {
                bounds.X += IMAGE_CHECKED.Width;
                bounds.Width -= IMAGE_CHECKED.Width;
            }
            return bounds;
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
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
            PLCopenXMLObjectNodeData data = node.CellValues[nColumnIndex] as PLCopenXMLObjectNodeData;
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Indented);
            // A cell without node data draws nothing.
            if (data != null)
            {
                Rectangle imageRect;
                if (data.Checkable)
                {
                    // Images are centred vertically with integer division. Example: a 20-pixel row
                    // and a 13-pixel image give a top offset of 3.
                    imageRect = new Rectangle(bounds.Left, bounds.Top + (bounds.Height - IMAGE_CHECKED.Height) / 2, IMAGE_CHECKED.Width, IMAGE_CHECKED.Height);
                    g.DrawImageUnscaled(data.Checked ? IMAGE_CHECKED : IMAGE_UNCHECKED, imageRect);
                    bounds.X += IMAGE_CHECKED.Width;
                    bounds.Width -= IMAGE_CHECKED.Width;
                }
                // The icon is drawn into a rectangle of its own size, then the bounds move past it
                // and the 4-pixel gap, as in GetPreferredWidth.
                imageRect = new Rectangle(bounds.Left, bounds.Top + (bounds.Height - data.Image.Height) / 2, data.Image.Width, data.Image.Height);
                g.DrawImage(data.Image, imageRect);
                bounds.X += data.Image.Width + 4;
                bounds.Width -= data.Image.Width + 4;
                // The brush uses the view's foreground colour and is disposed right after the text
                // is drawn.
                using (Brush brush = new SolidBrush(view.ForeColor))
                {
                    g.DrawString(data.Text, view.Font, brush, bounds, STRING_FORMAT);
                }
            }
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            PLCopenXMLObjectNodeData data = node.CellValues[nColumnIndex] as PLCopenXMLObjectNodeData;
            // Missing data gives an empty string instead of an exception.
            if (data == null)
            {
                return string.Empty;
            }
            return data.Text;
        }
    }
}
