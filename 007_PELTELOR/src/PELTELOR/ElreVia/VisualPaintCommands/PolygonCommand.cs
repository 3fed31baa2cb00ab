using System;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Draws a polygon (filled and framed), a polyline or a Bezier curve through its points.
	/// The stream holds the kind as a word, the number of points as a word, then each point as two
	/// shorts (x, y).
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{0E59AA1A-D588-44BB-B573-73D26E448DEA}")]
	public class DrawPolygonCommand : CommandBase
	{
		protected enum PolygonType : ushort
		{
			Polygon = 0,
			Polyline = 1,
			Bezier = 2
		}

		PolygonType m_Type;
		Point[] m_Points = new Point[0];

		public DrawPolygonCommand()
		{
		}

		public DrawPolygonCommand(ReadHelper rh)
		{
			m_Type = (PolygonType)rh.ReadWord();
			ushort nCount = rh.ReadWord();
			m_Points = new Point[nCount];
			for (int i = 0; i < nCount; i++)
			{
				m_Points[i].X = rh.ReadShort();
				m_Points[i].Y = rh.ReadShort();
			}
		}

		/// <summary>
		/// The points themselves; the offline command moves and scales them in place.
		/// </summary>
		protected Point[] Points
		{
			get { return m_Points; }
		}

		[DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawPolygonCommandType"), StorageVersion("3.3.0.0")]
		protected ushort Type
		{
			get { return (ushort)m_Type; }
			set { m_Type = (PolygonType)value; }
		}

		/// <summary>
		/// The points stored as x0, y0, x1, y1, ...
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("DrawPolygonCommandPoints"), StorageVersion("3.3.0.0")]
		protected int[] StoredPoints
		{
			get
			{
				int[] arr = new int[m_Points.Length * 2];
				for (int i = 0; i < m_Points.Length; i++)
				{
					arr[2 * i] = m_Points[i].X;
					arr[2 * i + 1] = m_Points[i].Y;
				}
				return arr;
			}
			set
			{
				m_Points = new Point[value == null ? 0 : value.Length / 2];
				for (int i = 0; i < m_Points.Length; i++)
					m_Points[i] = new Point(value[2 * i], value[2 * i + 1]);
			}
		}

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			Point[] pts = TransformedPoints(rend);
			if (pts.Length < 2)
				return;
			Pen pen = rend.VisuState.LineState;
			switch (m_Type)
			{
				case PolygonType.Polygon:
					Brush brush = rend.VisuState.FillState;
					IVisuState3 state3 = rend.VisuState as IVisuState3;
					if (state3 != null && state3.CurrentGradient != null && state3.bUseGradient)
						brush = state3.CurrentGradient.CreateGradientBrush(pts);
					if (brush != null)
						g.FillPolygon(brush, pts);
					if (pen != null)
						g.DrawPolygon(pen, pts);
					if (state3 != null && state3.bUseGradient)
						state3.bUseGradient = false;
					break;
				case PolygonType.Polyline:
					if (pen != null)
						g.DrawLines(pen, pts);
					break;
				case PolygonType.Bezier:
					// A Bezier curve needs 3n+1 points; surplus points are left out.
					int nUsed = ((pts.Length - 1) / 3) * 3 + 1;
					if (pen != null && nUsed >= 4)
					{
						Point[] used = new Point[nUsed];
						Array.Copy(pts, used, nUsed);
						g.DrawBeziers(pen, used);
					}
					break;
			}
		}

		Point[] TransformedPoints(IVisualEditorRenderer rend)
		{
			ITransformingRenderer trans = rend as ITransformingRenderer;
			if (trans == null)
				return m_Points;
			Point[] res = new Point[m_Points.Length];
			for (int i = 0; i < m_Points.Length; i++)
				res[i] = new Point(trans.TransformInt(m_Points[i].X), trans.TransformInt(m_Points[i].Y));
			return res;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("DrawPolygonCommand:\n\tType: {0}, Points:", m_Type);
			foreach (Point pt in m_Points)
				sb.AppendFormat(" {0}/{1}", pt.X, pt.Y);
			return sb.ToString();
		}
	}

	/// <summary>
	/// Moving, scaling and bounding of the point lists of the offline polygon and pixel commands.
	/// </summary>
	internal static class PolygonCommandUtils
	{
		public static Rectangle SurroundingRect(Point[] points)
		{
			if (points == null || points.Length == 0)
				return Rectangle.Empty;
			int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
			foreach (Point pt in points)
			{
				left = Math.Min(left, pt.X);
				top = Math.Min(top, pt.Y);
				right = Math.Max(right, pt.X);
				bottom = Math.Max(bottom, pt.Y);
			}
			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// Scales each point's distance from ptRef by the factors, rounded to whole pixels.
		/// </summary>
		public static void Scale(Point ptRef, double x, double y, Point[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X = (int)Math.Round((points[i].X - ptRef.X) * x + ptRef.X);
				points[i].Y = (int)Math.Round((points[i].Y - ptRef.Y) * y + ptRef.Y);
			}
		}

		public static void Offset(int x, int y, Point[] points)
		{
			for (int i = 0; i < points.Length; i++)
				points[i].Offset(x, y);
		}
	}
}
