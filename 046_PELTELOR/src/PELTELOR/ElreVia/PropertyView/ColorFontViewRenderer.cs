/*
 * Draws a property cell whose value is a ColorFontView: a small color swatch with a black border
 * at the left, then a text description of the font. The cell value is cast directly, so this
 * renderer fits only cells holding that type. GenericPropertyViewRenderer uses the shared
 * ColorLabel instance for ColorFont items whose Tag is not a list of named fonts.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PropertyView
{
    public class ColorFontViewRenderer : LabelTreeTableViewRenderer
    {
		#region Members

		/// <summary>
		/// Shared instance with path ellipses off, handed out by ColorLabel.
		/// </summary>
		private static ITreeTableViewRenderer s_colorLabel = new ColorFontViewRenderer(false);
		private static Brush blackBrush = new SolidBrush(Color.Black);

        #endregion

		#region ctors

		public ColorFontViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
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
			// The cast throws InvalidCastException when the cell holds another type.
			PELTELOR.ElreVia.PropertyView.ColorFontView fontAndColor = (PELTELOR.ElreVia.PropertyView.ColorFontView)node.CellValues[nColumnIndex];
			// A separate point-sized font is built from the stored font's name, size and style so
			// that ConvertToString can describe it. It is disposed in the finally block.
			Font font = new Font(fontAndColor.Font.Name, fontAndColor.Font.SizeInPoints, fontAndColor.Font.Style, GraphicsUnit.Point);
			StringFormat sf = _leftFormat;

			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
			// The clip is saved so that the IntersectClip below can be undone even if drawing
			// throws.
			Region g_oldClip = g.Clip;
			try
			{
				g.IntersectClip(rc);
				using (Brush br = new SolidBrush(tv.ForeColor))
				{
					using (Brush brColor = new SolidBrush(fontAndColor.Color))
					{
						// The swatch is a square sized from the row height. For example, rc.Height
						// 20 gives a 13x13 black square at offset 4 and an 11x11 color square at
						// offset 5, which leaves a one-pixel black frame.
						g.FillRectangle(blackBrush, rc.X + 4, rc.Y + 4, rc.Height-7, rc.Height-7);
						g.FillRectangle(brColor, rc.X + 5, rc.Y + 5, rc.Height-9, rc.Height-9);
					}
					// Moves the text area past the swatch plus a 5-pixel gap and shrinks the width
					// by the same amount, so the text starts after the swatch.
					rc.X += rc.Height + 5;
					rc.Width -= rc.Height + 5;
					{
						string value = ConvertToString(font);
						// When a display name is set, it replaces the font's real name inside the
						// description. The text is drawn in the view's own font, not in the
						// described font.
						if (!String.IsNullOrEmpty(fontAndColor.FontName))
						{
							value = value.Replace(fontAndColor.Font.Name, fontAndColor.FontName);
						}
						g.DrawString(value, tv.Font, br, rc, sf);
					}
				}
			}
			finally
			{ 
				g.Clip = g_oldClip;
				font.Dispose();
				g_oldClip.Dispose();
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

        public static ITreeTableViewRenderer ColorLabel
        {
            get
            {
                return s_colorLabel;
            }
        }
    }
}
