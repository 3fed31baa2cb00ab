/*
 * Draws a font-description cell as text set in the described font itself. Named descriptions show
 * their localized name; other descriptions show the font's converted string.
 * GenericPropertyViewRenderer uses the shared Singleton for ColorFont items whose Tag lists named
 * fonts.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PropertyView
{
    public class NamedFontRenderer : LabelTreeTableViewRenderer
    {
		#region Members

		private static NamedFontRenderer s_Singleton = new NamedFontRenderer();

        #endregion

		#region ctors

        public NamedFontRenderer()
            : base(false)
        {
        }

		#endregion
		#region ITreeTableViewRenderer Member

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");
			TreeTableView tv = node.View;
			if (tv == null)
				throw new ArgumentException("The node is not associated with a view.");
            // Direct cast, so the cell must hold an IFontDescription.
            PELTELOR.ElreVia.VisualElem.IFontDescription nameAndFont = (VisualElem.IFontDescription)node.CellValues[nColumnIndex];
            StringFormat sf = _leftFormat;

			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
            // The description's Size is converted from pixels to points for the Font. Both the
            // brush and the font are disposed when the using block ends.
            using (Brush br = new SolidBrush(tv.ForeColor))
            using (Font font = new Font(nameAndFont.Name, Utilities.FontSizePx2Pt(nameAndFont.Size), nameAndFont.Style, GraphicsUnit.Point))
            {
                VisualElem.INamedFontDescription nf = nameAndFont as VisualElem.INamedFontDescription;
                string value;
                if (nf != null)
                    value = nf.LocalizedName;
                else
                    value = ConvertToString(font);
                // The returned font may be the original or a different instance. Only a different
                // instance is disposed after drawing, because the using block owns the original.
                Font displayFont = Utilities.LimitFontHeightToRectangle(font.Name, font, g, rc);

                // Two-pixel left indent for the text.
                rc.X += 2;
                rc.Width -= 2;
                g.DrawString(value, displayFont, br, rc, sf);

                if (displayFont != font) displayFont.Dispose();
            }
		}

        public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetEditableArea(node, nColumnIndex, g);
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetPreferredWidth(node, nColumnIndex, g);
        }

        #endregion

        public static ITreeTableViewRenderer Singleton
        {
            get
            {
                return s_Singleton;
            }
        }
    }
}
