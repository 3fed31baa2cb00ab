// Part of the stand-in for the platform: the renderer that draws a ColorFont cell as its font's name,
// in that font and color (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ColoredFontViewRenderer : LabelTreeTableViewRenderer
    {
        public ColoredFontViewRenderer(bool bMultiLine)
            : base(bMultiLine)
        {
        }

        /// <summary>Part 121's form; what its second switch selects is not known: drawn as the one above.</summary>
        public ColoredFontViewRenderer(bool bMultiLine, bool bSecond)
            : base(bMultiLine)
        {
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            ColorFont value = node != null ? node.CellValues[nColumnIndex] as ColorFont : null;
            if (value == null || value.Font == null)
            {
                base.DrawCell(node, nColumnIndex, g);
                return;
            }
            using (Brush brush = new SolidBrush(value.Color))
                g.DrawString(GetStringRepresentation(node, nColumnIndex), value.Font, brush, node.GetBounds(nColumnIndex, CellBoundsPortion.Content), GetStringFormat(node.View, nColumnIndex));
        }
    }
}
