// Part of the stand-in for the platform: the renderer that draws a cell's Color value as a colored
// box before the color's name (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ColorLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>A shared single-line instance (part 121's style editor).</summary>
        public static readonly ColorLabelTreeTableViewRenderer ColorLabel = new ColorLabelTreeTableViewRenderer(false);

        public ColorLabelTreeTableViewRenderer(bool bMultiLine)
            : base(bMultiLine)
        {
        }

        protected override string ConvertToString(object value)
        {
            return value is Color ? ((Color)value).Name : base.ConvertToString(value);
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            object value = node != null ? node.CellValues[nColumnIndex] : null;
            if (!(value is Color))
            {
                base.DrawCell(node, nColumnIndex, g);
                return;
            }
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
            Rectangle rcBox = new Rectangle(bounds.X + 2, bounds.Y + (bounds.Height - 12) / 2, 12, 12);
            using (Brush box = new SolidBrush((Color)value))
                g.FillRectangle(box, rcBox);
            g.DrawRectangle(Pens.Black, rcBox);
            bounds.X += 18;
            bounds.Width -= 18;
            using (Font font = CreateFont(node, nColumnIndex))
            using (Brush brush = GetForeColorBrush(node, nColumnIndex))
                g.DrawString(GetStringRepresentation(node, nColumnIndex), font, brush, bounds, GetStringFormat(node.View, nColumnIndex));
        }
    }
}
