// Part of the stand-in for the platform: the renderer that draws a cell value made of fractions (a
// list of numbers from 0 to 1) as bars over each other, the largest first; other values as text
// (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ValueBarTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public static readonly ValueBarTreeTableViewRenderer ValueBar = new ValueBarTreeTableViewRenderer();

        private static readonly Brush[] s_brushes = { Brushes.SteelBlue, Brushes.LightSkyBlue, Brushes.LightGreen };

        public ValueBarTreeTableViewRenderer()
            : base(false)
        {
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            IList fractions = node.CellValues[nColumnIndex] as IList;
            if (fractions == null)
            {
                base.DrawCell(node, nColumnIndex, g);
                return;
            }
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
            int nWidth = bounds.Width - 4;
            int nHeight = node.View.Font.Height;
            double[] values = fractions.Cast<object>().Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).OrderByDescending(v => v).ToArray();
            for (int i = 0; i < values.Length; i++)
                g.FillRectangle(s_brushes[i % s_brushes.Length], bounds.X + 2, bounds.Y + 1, (float)(Math.Min(1.0, Math.Max(0.0, values[i])) * nWidth), nHeight);
        }

        /// <summary>The fractions as percentages, e.g. "50% 30% 20%".</summary>
        public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            IList fractions = node.CellValues[nColumnIndex] as IList;
            if (fractions == null)
                return base.GetStringRepresentation(node, nColumnIndex);
            return string.Join(" ", fractions.Cast<object>().Select(v => Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture) * 100) + "%"));
        }
    }
}
