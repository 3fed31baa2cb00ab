/*
 * Paints a preview of a GradientView into a rectangle of this control. The caller passes the
 * gradient to UpdateGradientData and may resize the area with SetSize. PaintGradient then builds a
 * brush for the gradient's type, disposes the brush it replaces, and fills the rectangle through a
 * Graphics from CreateGraphics. Paint events route to PaintGradient, so a gradient must be set
 * before the control first paints outside design mode. The latest brush is kept in a field and
 * disposed with the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using Drawing2D = System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.PropertyView
{
	public class GradientControl : System.Windows.Forms.UserControl
	{
		#region Members

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Brush of the latest paint. It is replaced on each PaintGradient and disposed either then
		/// or in Dispose.
		/// </summary>
		private System.Drawing.Brush gradientBrush;
		private GradientView _gradient;
		/// <summary>
		/// Area filled by the preview, in control coordinates; it defaults to 330x160 at the
		/// origin.
		/// </summary>
		private Rectangle rect = new Rectangle();

		#endregion

		#region Konstruktoren

		public GradientControl()
		{
			//
			// Erforderlich für die Unterstützung des Windows Forms-Designer
			//
			InitializeComponent();

			rect.Y = 0;
			rect.X = 0;
			rect.Width = 330;
			rect.Height = 160;
		}

		/// <summary>
		/// Only stores the reference; nothing is redrawn until the next Paint event or
		/// PaintGradient call.
		/// </summary>
		public void UpdateGradientData(GradientView gradient)
		{
			_gradient = gradient;
		}

		/// <summary>
		/// Changes only the size and keeps the location set in the constructor.
		/// </summary>
		public void SetSize(Size rectSize)
		{
			rect.Size = rectSize;
		}

		#endregion

		#region Implementierung

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The brush is not a designer component, so it is disposed here separately.
				if(gradientBrush != null)
				{
					gradientBrush.Dispose();
					gradientBrush = null;
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Komponentendesigner generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientControl));
			this.SuspendLayout();
			// 
			// GradientControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "GradientControl";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.GradientControl_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void GradientControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			PaintGradient();
		}

		public void PaintGradient() {
			// Skipped in the designer, where no gradient has been set.
			if (this.DesignMode) return;
			// The brush bounds are one pixel larger on every side than the filled area. For
			// example, 330x160 at 0,0 gives -1,-1 with size 332x162, so the gradient runs slightly
			// past each edge of the fill.
			Rectangle r = new Rectangle(rect.X - 1, rect.Y - 1, rect.Width + 2, rect.Height + 2);
			System.Drawing.Brush previousBrush = gradientBrush;

			if(_gradient.GradientType.Equals(GradientLookType.Horizontal))
			{
				// A UseTwoColors value of 0 blends Color_1 into Color_2; any other value blends
				// Color_1 into Color_Brightness. Angle is passed to LinearGradientBrush in
				// degrees.
				if (_gradient.UseTwoColors == 0)
				{
					Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
							Utilities.GetColorOrNamedColor(_gradient.Color_1),
							Utilities.GetColorOrNamedColor(_gradient.Color_2),
							(float)_gradient.Angle);
					gradientBrush = myBrush;
				}
				else
				{
					Drawing2D.LinearGradientBrush myBrush = new Drawing2D.LinearGradientBrush(r,
							Utilities.GetColorOrNamedColor(_gradient.Color_1),
							Utilities.GetColorOrNamedColor(_gradient.Color_Brightness),
							(float)_gradient.Angle);
					gradientBrush = myBrush;
				}
			}
			else if(_gradient.GradientType.Equals(GradientLookType.Circular))
			{
				Drawing2D.GraphicsPath pfGradientPath = new Drawing2D.GraphicsPath();
				PointF  pfPoint = new PointF();
				// Center is given in percent of the rectangle. For example, Center.X 50 on a width
				// of 330 gives X 165.
				pfPoint.X = (rect.X + ((rect.Width / 100.0f) * _gradient.Center.X));
				pfPoint.Y = (rect.Y + ((rect.Height / 100.0f) * _gradient.Center.Y));

				// The circle reaches the corner farthest from the center, so the whole rectangle
				// lies inside the path brush. For example, center 165,80 in 330x160 gives radius
				// sqrt(165²+80²) ≈ 183.4.
				float  fRadius = (float)GetLongestDistanceToCorner(rect, pfPoint);
				RectangleF  rectEllipse = RectangleF.FromLTRB(pfPoint.X - fRadius, pfPoint.Y - fRadius, pfPoint.X + fRadius, pfPoint.Y + fRadius);
				
				pfGradientPath.AddEllipse(rectEllipse);
				Drawing2D.PathGradientBrush  pthGradientBrush = new Drawing2D.PathGradientBrush (pfGradientPath);
				pfGradientPath.Dispose();
				pthGradientBrush.CenterColor = Utilities.GetColorOrNamedColor(_gradient.Color_1);
				pthGradientBrush.CenterPoint = pfPoint;

				// For a path brush, position 0 is the ellipse border and 1.0 the center point. The
				// blend therefore runs from the second color at the edge to Color_1 in the middle.
				Drawing2D.ColorBlend clrGradient = new Drawing2D.ColorBlend(2);

				if (_gradient.UseTwoColors == 0)
				{
					clrGradient.Colors.SetValue(Utilities.GetColorOrNamedColor(_gradient.Color_2), 0);
					clrGradient.Colors.SetValue(Utilities.GetColorOrNamedColor(_gradient.Color_1), 1);
				}
				else
				{
					clrGradient.Colors.SetValue(Utilities.GetColorOrNamedColor(_gradient.Color_Brightness), 0);
					clrGradient.Colors.SetValue(Utilities.GetColorOrNamedColor(_gradient.Color_1), 1);
				}

				clrGradient.Positions.SetValue(0, 0);
				clrGradient.Positions.SetValue(1.0f, 1);
				pthGradientBrush.InterpolationColors = clrGradient;

				gradientBrush = pthGradientBrush;
			}
			else if(_gradient.GradientType.Equals(GradientLookType.Intense))
			{
				// Four stops put Color_1 at both ends and the second color across the band from
				// 0.45 to 0.55. This gives a stripe through the middle along the angle.
				Drawing2D.ColorBlend clrGradient = new Drawing2D.ColorBlend(4);

				if (_gradient.UseTwoColors == 0)
				{
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_1), 0);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_1), 3);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_2), 1);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_2), 2);
				}
				else
				{
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_1), 0);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_1), 3);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_Brightness), 1);
					clrGradient.Colors.SetValue((Color)Utilities.GetColorOrNamedColor(_gradient.Color_Brightness), 2);
				}

				clrGradient.Positions.SetValue(0, 0);
				clrGradient.Positions.SetValue(0.45f, 1);
				clrGradient.Positions.SetValue(0.55f, 2);
				clrGradient.Positions.SetValue(1.0f, 3);

				if (_gradient.UseTwoColors == 0)
				{
					System.Drawing.Drawing2D.LinearGradientBrush myBrush = new System.Drawing.Drawing2D.LinearGradientBrush(r,
							Utilities.GetColorOrNamedColor(_gradient.Color_1),
							Utilities.GetColorOrNamedColor(_gradient.Color_2),
							(float)_gradient.Angle);
					myBrush.InterpolationColors = clrGradient;
					gradientBrush = myBrush;
				}
				else
				{
					System.Drawing.Drawing2D.LinearGradientBrush myBrush = new System.Drawing.Drawing2D.LinearGradientBrush(r,
							Utilities.GetColorOrNamedColor(_gradient.Color_1),
							Utilities.GetColorOrNamedColor(_gradient.Color_Brightness),
							(float)_gradient.Angle);
					myBrush.InterpolationColors = clrGradient;
					gradientBrush = myBrush;
				}
			}
			// The old brush is disposed only after the new one exists. If the type matched none of
			// the branches, the field still holds the old brush, and the inequality check keeps it
			// from being disposed.
			if (previousBrush != null && previousBrush != gradientBrush)
			{
				previousBrush.Dispose();
			}
			// Draws through its own Graphics rather than the Paint event's, so PaintGradient can
			// also be called directly to redraw the preview.
			using (System.Drawing.Graphics equipedGraphics = this.CreateGraphics())
			{
				equipedGraphics.FillRectangle(gradientBrush, rect);
			}
		}

		/// <summary>
		/// Compares squared distances to the four corners and takes a single square root of the
		/// largest at the end.
		/// </summary>
		private static double GetLongestDistanceToCorner(Rectangle  r, PointF  center)
		{
			double  dblDistance;
			double[] dblDistances = new double[4];

			dblDistances[0] = DistanceSquare(r.Location, center);
			dblDistances[1] = DistanceSquare(new Point(r.Right, r.Top), center);
			dblDistances[2] = DistanceSquare(new Point(r.Right, r.Bottom), center);
			dblDistances[3] = DistanceSquare(new Point(r.Left, r.Bottom), center);

			dblDistance = Math.Max(dblDistances[0], Math.Max(dblDistances[1], Math.Max(dblDistances[2], dblDistances[3])));

			return Math.Sqrt(dblDistance);
		}

		/// <summary>
		/// Squared Euclidean distance between an integer and a float point.
		/// </summary>
		private static double DistanceSquare(Point pt1, PointF pt2)
		{
			return (pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y);
		}

		#endregion

	}
}
