/*
 * Label renderer for the icon type column that asks for a fixed width when the cell has no text.
 * OwnDefaultTextIconFixedChoiceRenderer derives from it and does the drawing.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    //help class for columns with renderers that may have a fixed with
    public class OwnIconFixedChoiceViewRenderer : LabelTreeTableViewRenderer
    {
		private int _nPreferredWidth;
		public OwnIconFixedChoiceViewRenderer(int nPreferredWidth)
            : base(false)
        {
			_nPreferredWidth = nPreferredWidth;
		}

        /// <summary>
        /// never fils the entire width
        /// </summary>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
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
            string text = ConvertToString(node.CellValues[nColumnIndex]);
			// Example: with width 230, the value the model uses, an empty cell asks for 230
			// pixels. A cell with text, or a negative width, uses the base width.
			if (string.IsNullOrEmpty(text) && _nPreferredWidth >= 0)
				return _nPreferredWidth;
            return base.GetPreferredWidth(node, nColumnIndex, g);
        }
    }
}
