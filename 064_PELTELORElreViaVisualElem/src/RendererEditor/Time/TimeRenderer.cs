/*
 * Paints a time value in a property-view cell, with a small icon before the text.
 * GetStringRepresentation formats Int64 values through this renderer's TimeFormatter and falls
 * back to ToString for any other value. DrawCell takes that string, places it to the right of the
 * icon and shortens it with GetTruncatedText until it fits the remaining width.
 */
namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
    using System.Drawing;
    using System.Windows.Forms;

	using PELTELOR.ElreVia.PropertyView;
    using System;

    /// <summary>
    /// This class renders a high-resolution time in a PropertyView.
    /// </summary>
    internal sealed class TimeRenderer : IPropertyViewRenderer
    {
        private Icon            _icon;
        private TimeFormatter   _timeFormatter;

        internal TimeRenderer(bool bMicroseconds)
        {
            _timeFormatter = new TimeFormatter(bMicroseconds);
            // The icon is loaded once per renderer; if the resource lookup yields null, DrawCell
            // gives the full bounds to the text.
            _icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.TimeSmall.ico");            
        }

        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            if (nodeDescription.Value != null)
            {
                string stText = GetStringRepresentation(nodeDescription, nColumnIndex);

                // An empty string, which the formatter returns for a value of 0, draws neither the
                // icon nor any text.
                if (!String.IsNullOrEmpty(stText))
                {
                    // determine bounds, where the text is drawn
                    Rectangle boundsText = nodeDescription.Bounds;

                    if (_icon != null)
                    {
                        Rectangle boundsIcon = nodeDescription.Bounds;
                        // The icon sits 1 px inside the top-left corner. The text is shifted right
                        // by the icon width plus 2 px and down by 2 px, and it loses the same
                        // width so it does not run past the cell.
                        boundsIcon.X = boundsIcon.X + 1;
                        boundsIcon.Y = boundsIcon.Y + 1;
                        boundsIcon.Width = _icon.Width;
                        boundsIcon.Height = _icon.Height;
                        g.DrawIcon(_icon, boundsIcon);
                        boundsText.X += _icon.Width + 2;
                        boundsText.Y += 2;
                        boundsText.Width -= _icon.Width + 2;
                    }

                    //Truncate time text if necessary (MS0000031590)
                    stText = GetTruncatedText(stText, boundsText.Width, nodeDescription.Font);
                    
                    using (SolidBrush brush = new SolidBrush(nodeDescription.ForeColor))
                    {
                        g.DrawString(stText, nodeDescription.Font, brush, boundsText);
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

        public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            if (nodeDescription.Value == null)
            {
                return string.Empty;
            }

            if (nodeDescription.Value is Int64)
            {
                Int64 liTime = (Int64)nodeDescription.Value;
                return _timeFormatter.GetTimeString(liTime);
            }

            // Non-Int64 values, an Int32 for example, are shown as their ToString text without any
            // unit formatting.
            return nodeDescription.Value.ToString();
        }

        internal string GetTruncatedText(string stText, int iColWidth, Font font)
        {
            Size sizeText = TextRenderer.MeasureText(stText, font);

            int iTextWidth = sizeText.Width;

            // Text that already fits is returned unchanged.
            if (iTextWidth > iColWidth)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The ellipsis stays at the end while characters of the original text are removed
                // from its end one at a time, with a new measurement after each removal.
                // "10h30m40s" becomes "10h30m40...", then "10h30m4...", until it fits; if no
                // prefix fits, the loop ends with "..." alone, even when that is still too wide.
                sb.Append(stText).Append("...");

                for (int i = stText.Length - 1; iTextWidth > iColWidth && i >= 0; i--)
                {
                    sb.Remove(i, 1);
                    stText = sb.ToString();
                    iTextWidth = TextRenderer.MeasureText(stText, font).Width;
                }
            }
            return stText;
        }
    }
}
