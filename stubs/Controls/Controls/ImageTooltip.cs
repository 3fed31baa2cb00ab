// Part of the stand-in for the platform: a tooltip that shows a bitmap below its text
// (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ImageTooltip : ToolTip
    {
        public ImageTooltip()
        {
            OwnerDraw = true;
            Popup += OnImagePopup;
            Draw += OnImageDraw;
        }

        /// <summary>The bitmap shown below the text; none where null.</summary>
        public Bitmap Bitmap { get; set; }

        /// <summary>The text shown where a control's own tooltip text is empty.</summary>
        public string ToolTipText { get; set; }

        private string TextOf(Control control)
        {
            string stText = GetToolTip(control);
            return string.IsNullOrEmpty(stText) ? ToolTipText ?? string.Empty : stText;
        }

        private void OnImagePopup(object sender, PopupEventArgs e)
        {
            Size text = TextRenderer.MeasureText(TextOf(e.AssociatedControl), SystemFonts.DefaultFont);
            int nWidth = text.Width + 6;
            int nHeight = text.Height + 6;
            if (Bitmap != null)
            {
                nWidth = System.Math.Max(nWidth, Bitmap.Width + 6);
                nHeight += Bitmap.Height + 3;
            }
            e.ToolTipSize = new Size(nWidth, nHeight);
        }

        private void OnImageDraw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();
            TextRenderer.DrawText(e.Graphics, TextOf(e.AssociatedControl), SystemFonts.DefaultFont, new Point(e.Bounds.X + 3, e.Bounds.Y + 3), SystemColors.InfoText);
            if (Bitmap != null)
            {
                int nTextHeight = TextRenderer.MeasureText(TextOf(e.AssociatedControl), SystemFonts.DefaultFont).Height;
                e.Graphics.DrawImage(Bitmap, e.Bounds.X + 3, e.Bounds.Y + nTextHeight + 6);
            }
        }
    }
}
