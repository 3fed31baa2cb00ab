/*
 * Draws condition cells as text and uses a gray default text when no choice has been made. Cell
 * values are cast to int, so the rows handled must hold a boxed integer in that cell. For a
 * ConversionTableNode only column 3 is examined, while a SwitchableConversionNode is handled in
 * any column. Every other case leaves the text null and draws _stDefault in dark gray.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    /// <summary>
    /// fixed choice tree table view renderer with default text
    /// </summary>
	public class OwnDefaultTextFixedChoiceRenderer : OwnFixedChoiceRenderer
    {
        private string _stDefault;

		public OwnDefaultTextFixedChoiceRenderer(ICollection items, int nPreferredWidth, string DefaultText)
            : base(items, nPreferredWidth)
        {
            _stDefault = DefaultText;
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
					string stText = null;

					SolidBrush foreBrush = new SolidBrush(view.ForeColor);

					// Example: a ConversionTableNode cell holding 2 takes its text from
					// ConvertToString; one holding -1 draws the default, which is "TRUE" for the
					// condition base column.
					if ((view.GetModelNode(node) is ConversionTableNode) && (nColumnIndex == 3))
					{
						int iabc = (int)node.CellValues[nColumnIndex];
						//--> display condition only if user has chosen
						if (iabc >= 0)
						{
							stText = ConvertToString(node.CellValues[nColumnIndex]);
						}
					}

					if (view.GetModelNode(node) is SwitchableConversionNode)
					{
						int iabc = (int)node.CellValues[nColumnIndex];
						//--> display condition only if user has chosen
						if (iabc >= 0)
						{
							stText = ConvertToString(node.CellValues[nColumnIndex]);
						}

						// On a switchable row, -1 shows the node's current name and swaps the
						// brush for red; values below -1 still fall back to the default.
						if (iabc == -1)
						{
							SwitchableConversionNode switchableNode = view.GetModelNode(node) as SwitchableConversionNode;
							stText = switchableNode.GetCurrentName;
							foreBrush.Dispose();
							foreBrush = new SolidBrush(System.Drawing.Color.Red);
						}
					}

					Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.ExcludingExpansionSupport);
                    StringFormat stringFormat = GetStringFormat(view, nColumnIndex);

                    if (stText == null)
                    {
                        SolidBrush emptySolidBrush = new SolidBrush(System.Drawing.Color.DarkGray);
						stText = _stDefault;
                        g.DrawString(stText, view.Font, emptySolidBrush, rect, stringFormat);
                        emptySolidBrush.Dispose();
                    }
                    else
                    {
                        g.DrawString(stText, view.Font, foreBrush, rect, stringFormat);
                    }
                    // The brush is disposed once here, whichever brush is in use after the swap
                    // above.
                    foreBrush.Dispose();
                }
            }
        }
    }
}
