/*
 * Paints a trace packet cell as an icon followed by the packet name. GetStringRepresentation takes
 * the name from an ElementPacketBundle value and falls back to ToString for any other value.
 * DrawCell draws the icon at the cell's left edge, moves the text past it, and shortens the text
 * with GetTruncatedText until it fits.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Trace
{
    /// <summary>
    /// This class renders a trace packet in a PropertyView.
    /// </summary>
    internal sealed class TraceRenderer : IPropertyViewRenderer
    {
        private Icon _icon;

        internal TraceRenderer()
        {
            // The icon is loaded once per renderer; a null icon makes DrawCell give the full cell
            // width to the text.
            _icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.TraceSmall.ico");            
        }

        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            if (nodeDescription.Value != null)
            {
                string stText = GetStringRepresentation(nodeDescription, nColumnIndex);

                // A bundle without a packet yields an empty string, so the cell is left blank,
                // with no icon drawn either.
                if (!string.IsNullOrEmpty(stText))
                {
                    // determine bounds, where the text is drawn
                    Rectangle boundsText = nodeDescription.Bounds;

                    if (_icon != null)
                    {
                        // The icon sits 1 px from the top-left corner. The text starts the icon
                        // width plus 2 px to the right and 2 px lower, and its width is reduced by
                        // the same amount.
                        Rectangle boundsIcon = nodeDescription.Bounds;
                        boundsIcon.X = boundsIcon.X + 1;
                        boundsIcon.Y = boundsIcon.Y + 1;
                        boundsIcon.Width = _icon.Width;
                        boundsIcon.Height = _icon.Height;
                        g.DrawIcon(_icon, boundsIcon);
                        boundsText.X += _icon.Width + 2;
                        boundsText.Y += 2;
                        boundsText.Width -= _icon.Width + 2;
                    }

                    //Truncate text if necessary (MS0000031590)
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

            ElementPacketBundle epb = nodeDescription.Value as ElementPacketBundle;
            if (epb != null)
            {
                ITraceMgrPacket packet = epb.Packet;
                // A bundle with no packet, or one whose assigned packet was not a TraceMgrPacket,
                // gives an empty string.
                if (packet == null)
                {
                    return string.Empty;
                }

                return packet.PacketName;
            }

            // Values that are not bundles are shown through their own ToString.
            return nodeDescription.Value.ToString();
        }

        internal string GetTruncatedText(string stText, int iColWidth, Font font)
        {
            Size sizeText = TextRenderer.MeasureText(stText, font);

            int iTextWidth = sizeText.Width;

            if (iTextWidth > iColWidth)
            {
                StringBuilder sb = new StringBuilder();
                // This keeps "..." at the end and removes one character of the original text per
                // pass, from its end, measuring after each removal until the text fits or only
                // "..." remains. For example, "Packet1" becomes "Packet...", then "Packe...".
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
