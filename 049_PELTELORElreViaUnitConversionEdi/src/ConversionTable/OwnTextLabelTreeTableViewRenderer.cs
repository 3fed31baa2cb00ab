/*
 * Draws the name column: a filled name is shown followed by its implementation name, and an empty
 * name appears as gray placeholder text. It keeps the fixed empty-cell width of
 * OwnLabelTreeTableViewRenderer, which the model constructs with 200.
 */
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    //help class for columns with renderers that may have a fixed with
	public class OwnTextLabelTreeTableViewRenderer : OwnLabelTreeTableViewRenderer
    {
		public OwnTextLabelTreeTableViewRenderer(int nPreferredWidth)
            : base(nPreferredWidth)
        {
        }
        /// <summary>
        /// draw cell with new default text
        /// </summary>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if ((node != null) && (g != null))
            {
                TreeTableView view = node.View;
                if (view != null)
                {
                    string stText = ConvertToString(node.CellValues[nColumnIndex]);
                   Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.ExcludingExpansionSupport);
                    StringFormat stringFormat = GetStringFormat(view, nColumnIndex);

                    // Null and empty cell text both take this branch and show Strings.NameEmpty in
                    // dark gray.
                    if (string.IsNullOrEmpty(stText))
                    {
                     SolidBrush emptySolidBrush = new SolidBrush(System.Drawing.Color.DarkGray);
						stText = Strings.NameEmpty;
						g.DrawString(stText, view.Font, emptySolidBrush, rect, stringFormat);
						emptySolidBrush.Dispose();
                    }
                    else
                    {
						// Example: the name "Speed" is drawn as "Speed : Speed_Impl". Only the
						// drawn text changes; the cell value stays the bare name.
						string stConcat = stText + " : " + stText + "_Impl";
                        SolidBrush foreBrush = new SolidBrush(view.ForeColor);
                        g.DrawString(stConcat, view.Font, foreBrush, rect, stringFormat);
                        foreBrush.Dispose();
                    }
                }
            }
        }
    }
}
