/*
 * Draws a property cell whose value is a GradientView: a small preview swatch with a black frame
 * at the left, then the value's ToString text. The brush is chosen by gradient type and
 * UseTwoColors as in GradientControl, but sized to the cell row and with its own blend stops for
 * the circular look. The latest brush is kept in an instance field and disposed when the next one
 * replaces it. Because GradientLabel hands out one shared instance, that field carries over from
 * cell to cell.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.PropertyView
{
    public class GradientViewRenderer : LabelTreeTableViewRenderer
    {
		#region Members

		/// <summary>
		/// Shared instance returned by GradientLabel and chosen by GenericPropertyViewRenderer for
		/// GradientView items.
		/// </summary>
		private static ITreeTableViewRenderer s_GradientLabel = new GradientViewRenderer();
		private static Brush blackBrush = new SolidBrush(Color.Black);
		/// <summary>
		/// Brush of the last drawn cell. Each DrawCell replaces it and disposes the older one.
		/// </summary>
		private Brush gradientBrush;

        #endregion

		#region ctors

		public GradientViewRenderer()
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
			// Direct cast, so this renderer fits only cells holding a GradientView.
			GradientView value = (GradientView)node.CellValues[nColumnIndex];

			StringFormat sf = _leftFormat;

			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
			// Saved so that the clip narrowed to the cell is restored, and the saved region
			// disposed, even when drawing throws.
			Region g_oldClip = g.Clip;
			try
			{
				g.IntersectClip(rc);
				using (Brush br = new SolidBrush(tv.ForeColor))
				{
					// The swatch is as wide as the row is high and 9 pixels shorter. For example,
					// rc.Height 20 at 0,0 gives a 20x11 swatch at 5,5. The brush area r adds one
					// pixel on each side, giving 22x13 at 4,4.
					Rectangle rectGradient = new Rectangle(rc.X + 5, rc.Y + 5, rc.Height, rc.Height - 9);
					Rectangle r = new Rectangle(rectGradient.X - 1, rectGradient.Y - 1, rectGradient.Width + 2, rectGradient.Height + 2);
					Brush previousBrush = gradientBrush;

					if (value.GradientType.Equals(GradientLookType.Horizontal))
					{
						// UseTwoColors 0 takes Color_2 as the second color; any other value takes
						// Color_Brightness.
						if (value.UseTwoColors == 0)
						{
							Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
									Utilities.GetColorOrNamedColor(value.Color_1),
									Utilities.GetColorOrNamedColor(value.Color_2),
									(float)value.Angle);
							gradientBrush = myBrush;
						}
						else
						{
							Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
									Utilities.GetColorOrNamedColor(value.Color_1),
									Utilities.GetColorOrNamedColor(value.Color_Brightness),
									(float)value.Angle);
							gradientBrush = myBrush;
						}
					}
					else if (value.GradientType.Equals(GradientLookType.Circular))
					{
						Drawing2D.GraphicsPath pfGradientPath = new Drawing2D.GraphicsPath();
						Rectangle rectGradientRect = r;
						// Grows the ellipse well beyond the swatch. For example, with a 20x11
						// swatch, r (22x13) is inflated by 5 left and right and by 10 top and
						// bottom to 32x33. That ellipse encloses all swatch corners.
						if ((rectGradient.Height < rectGradient.Width) || (rectGradient.Height > rectGradient.Width))
						{
							rectGradientRect.Inflate(rectGradient.Height / 2, rectGradient.Width / 2);
						}
						else if(rectGradient.Height == rectGradient.Width)
						{
							rectGradientRect.Inflate(rectGradient.Width / 2, rectGradient.Height / 2);
						}
						pfGradientPath.AddEllipse(rectGradientRect);

						Drawing2D.PathGradientBrush pthGradientBrush = new Drawing2D.PathGradientBrush(pfGradientPath);
						pfGradientPath.Dispose();
						pthGradientBrush.CenterColor = Utilities.GetColorOrNamedColor(value.Color_1);
						System.Drawing.PointF pfPoint = new PointF();
						// Center is in percent of the swatch. For example, 50,50 on a 20x11 swatch
						// at 5,5 gives 15,10.5.
						pfPoint.X = (rectGradient.X + ((rectGradient.Width / 100.0f) * value.Center.X));
						pfPoint.Y = (rectGradient.Y + ((rectGradient.Height / 100.0f) * value.Center.Y));
						pthGradientBrush.CenterPoint = pfPoint;

						// The second color holds from the ellipse border (position 0) to 0.3, then
						// blends into Color_1 by 0.95. Color_1 fills the rest up to the center
						// point.
						Drawing2D.ColorBlend clrGradient = new Drawing2D.ColorBlend(4);

						if (value.UseTwoColors == 0)
						{
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_2), 0);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_2), 1);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 2);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 3);
						}
						else
						{
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_Brightness), 0);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_Brightness), 1);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 2);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 3);
						}
						clrGradient.Positions.SetValue(0, 0);
						clrGradient.Positions.SetValue(0.3f, 1);
						clrGradient.Positions.SetValue(0.95f, 2);
						clrGradient.Positions.SetValue(1.0f, 3);

						pthGradientBrush.InterpolationColors = clrGradient;
						gradientBrush = pthGradientBrush;
					}
					else if(value.GradientType.Equals(GradientLookType.Intense))
					{
						// Uses the same banded blend as GradientControl: Color_1 at both ends and
						// the second color between 0.45 and 0.55.
						Drawing2D.ColorBlend clrGradient = new Drawing2D.ColorBlend(4);
						if (value.UseTwoColors == 0)
						{
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 0);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 3);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_2), 1);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_2), 2);
						}
						else
						{
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 0);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_1), 3);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_Brightness), 1);
							clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(value.Color_Brightness), 2);
						}
						clrGradient.Positions.SetValue(0, 0);
						clrGradient.Positions.SetValue(0.45f, 1);
						clrGradient.Positions.SetValue(0.55f, 2);
						clrGradient.Positions.SetValue(1.0f, 3);

						if (value.UseTwoColors == 0)
						{
							Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
									Utilities.GetColorOrNamedColor(value.Color_1),
									Utilities.GetColorOrNamedColor(value.Color_2),
									 (float)value.Angle);
							myBrush.InterpolationColors = clrGradient;
							gradientBrush = myBrush;
						}
						else
						{
							Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
									Utilities.GetColorOrNamedColor(value.Color_1),
									Utilities.GetColorOrNamedColor(value.Color_Brightness),
									(float)value.Angle);
							myBrush.InterpolationColors = clrGradient;
							gradientBrush = myBrush;
						}
					}
					// The black frame is drawn first and is one pixel larger on each side than the
					// swatch (22x13 against 20x11 in the example). The swatch painted over it
					// leaves a one-pixel border.
					g.FillRectangle(blackBrush, rc.X + 4, rc.Y + 4, rc.Height + 2, rc.Height - 7);

					g.FillRectangle(gradientBrush, rc.X + 5, rc.Y + 5, rc.Height, rc.Height - 9);
					// The old brush is released only after the swatch is filled with the new one.
					// If no gradient type matched, the field still holds the previous brush, and
					// the inequality check keeps it alive.
					if (previousBrush != null && previousBrush != gradientBrush)
						previousBrush.Dispose();
					// The text starts 9 pixels past rc.X plus the swatch width, which is 4 pixels
					// beyond the swatch's right edge. The width shrinks by the same amount.
					rc.X += rc.Height + 9;
 
					rc.Width -= rc.Height + 9;
					string strValue = value.ToString();
					g.DrawString(strValue, tv.Font, br, rc, sf);
				}
			}
			finally
			{ 
				g.Clip = g_oldClip;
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

        public static ITreeTableViewRenderer GradientLabel
        {
            get
            {
                return s_GradientLabel;
            }
        }
    }
}
