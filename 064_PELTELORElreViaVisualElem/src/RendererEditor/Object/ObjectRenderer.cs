/*
 * Draws a property view cell as an optional icon followed by the value's text, truncated with
 * "..." to fit. DrawCell measures, shortens and paints the text in the node's font and fore color,
 * and shows the localized all text in place of the "__All" marker. The editable area and the
 * preferred width are both the current cell bounds.
 */
using PELTELOR.ElreVia.PropertyView;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Object
{
    /// <summary>
    /// The renderer that gets the cells in the property view drawn.
    /// </summary>
    internal sealed class ObjectRenderer : IPropertyViewRenderer
    {
        private Icon _icon;

        internal ObjectRenderer(Icon icon)
        {
            _icon = icon;
        }

        #region IPropertyViewRenderer Members

        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            // A null value or an empty string form leaves the cell blank, with no icon drawn.
            if (nodeDescription.Value != null)
            {
                string stValue = GetStringRepresentation(nodeDescription, nColumnIndex);
                if (!string.IsNullOrEmpty(stValue))
                {
                    Rectangle bounds = nodeDescription.Bounds;

                    // The icon is drawn at its own size, one pixel in from the top left; the text
                    // then starts two pixels right of the icon and two pixels lower.
                    if (_icon != null)
                    {
                        Rectangle iconBounds = nodeDescription.Bounds;
                        iconBounds.X++;
                        iconBounds.Y++;
                        iconBounds.Width = _icon.Width;
                        iconBounds.Height = _icon.Height;

                        g.DrawIcon(_icon, iconBounds);

                        bounds.X += _icon.Width + 2;
                        bounds.Y += 2;
                        bounds.Width -= _icon.Width + 2;
                    }

                    // Same literal as MultiSelectionDialogEditor.ALL_VALUE, so a stored all choice
                    // reads as text rather than as the marker.
                    if ("__All".Equals(stValue))
                    {
                        stValue = Strings.All_Text;
                    }
                    // Truncation uses the width left after the icon offset.
                    stValue = GetTruncatedText(stValue, bounds.Width, nodeDescription.Font);
                    using (SolidBrush brush = new SolidBrush(nodeDescription.ForeColor))
                    {
                        g.DrawString(stValue, nodeDescription.Font, brush, bounds);
                    }
                }
            }
        }

        public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            return nodeDescription.Bounds;
        }
        public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            Rectangle bounds = nodeDescription.Bounds;
            return bounds.Width;
        }
        #endregion

        public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            if (nodeDescription.Value == null)
            {
                return string.Empty;
            }
            else
            {
                return nodeDescription.Value.ToString();
            }
        }

        /// <summary>
        /// Returns the text unchanged when it fits; otherwise it appends "..." and removes
        /// characters from the end of the original text until the measured width fits.
        /// </summary>
        internal string GetTruncatedText(string stText, int iColWidth, Font font)
        {
            int iColumnWidth;

            Size availableSize = TextRenderer.MeasureText(stText, font);
            iColumnWidth = availableSize.Width;

            if (iColumnWidth > iColWidth)
            {
                // Adds "..." at the end of the original text, which is shortened afterwards.
                System.Text.StringBuilder sbTemp = new System.Text.StringBuilder();
                sbTemp.Append(stText).Append("...");

                // "Hello" that is too wide becomes "Hello...", then "Hell...", "Hel..." and so on;
                // if nothing fits, only "..." remains. Each step measures again.
                for (int iInd = stText.Length - 1; (iColumnWidth > iColWidth) && (0 <= iInd); iInd--)
                {
                    // Removes the character from the already extended text.
                    sbTemp.Remove(iInd, 1);

                    // Recalculates the width of the new text.
                    stText = sbTemp.ToString();
                    iColumnWidth = TextRenderer.MeasureText(stText, font).Width;
                }
            }

            return stText;
        }
    }
}
