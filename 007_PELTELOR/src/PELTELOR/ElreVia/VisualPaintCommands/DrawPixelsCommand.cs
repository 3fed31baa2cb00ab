/*
 * Represents a paint command that draws single pixels. It is read from the online stream as a
 * count followed by points and colours, and it stores the points flat as x, y pairs for
 * serialization. Execute fills one 1x1 rectangle per pixel, transformed when the renderer supports
 * it. The offline subclass hands the same point array to PolygonCommandUtils to bound, scale and
 * move it.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Sets single pixels: the number of pixels as a word, then each pixel as two shorts (x, y) and
	/// its colour as a DWord.
	/// </summary>
	[StorageVersion("3.5.0.0")]
	[TypeGuid("{095C022F-C793-4207-8DAF-9EF32F0221D5}")]
	public class DrawPixelsCommand : CommandBase
	{
		/// <summary>
		/// Both arrays start empty, so a command built with the parameterless constructor draws
		/// nothing.
		/// </summary>
		Point[] m_Points = new Point[0];
		uint[] m_Colors = new uint[0];

		public DrawPixelsCommand()
		{
		}

		public DrawPixelsCommand(ReadHelper rh)
		{
			// The count is a ushort, so one command holds at most 65535 pixels.
			ushort nCount = rh.ReadWord();
			m_Points = new Point[nCount];
			m_Colors = new uint[nCount];
			for (int i = 0; i < nCount; i++)
			{
				m_Points[i].X = rh.ReadShort();
				m_Points[i].Y = rh.ReadShort();
				// OR-ing with 0xff000000 sets the high byte, so 0x00123456 is stored as
				// 0xFF123456.
				m_Colors[i] = rh.ReadDWord() | 0xff000000;
			}
		}

		protected Point[] Points
		{
			get { return m_Points; }
		}

		[DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("DrawPixelsCommandColors"), StorageVersion("3.5.0.0")]
		protected uint[] Colors
		{
			get { return m_Colors; }
			// Null becomes an empty array, so Execute never sees a null Colors array.
			set { m_Colors = value ?? new uint[0]; }
		}

		/// <summary>
		/// The points stored as x0, y0, x1, y1, ...
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("DrawPixelsCommandPoints"), StorageVersion("3.5.0.0")]
		protected int[] StoredPoints
		{
			get
			{
				// Two points (1,2) and (3,4) give [1, 2, 3, 4].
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
				// Null gives no points, and an odd length drops the last value; 5 values give 2
				// points.
				m_Points = new Point[value == null ? 0 : value.Length / 2];
				for (int i = 0; i < m_Points.Length; i++)
					m_Points[i] = new Point(value[2 * i], value[2 * i + 1]);
			}
		}

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			ITransformingRenderer trans = rend as ITransformingRenderer;
			// Points and colours are deserialized separately and can differ in length, so only
			// pixels that have both are drawn.
			for (int i = 0; i < m_Points.Length && i < m_Colors.Length; i++)
			{
				Rectangle r = new Rectangle(m_Points[i], new Size(1, 1));
				if (trans != null)
					r = trans.TransformRectangle(r);
				// A brush is created and disposed for each pixel.
				using (SolidBrush brush = new SolidBrush(ReadHelper.FromDWord(m_Colors[i])))
				{
					g.FillRectangle(brush, r);
				}
			}
		}

		public override string ToString()
		{
			return string.Format("DrawPixelsCommand:\n\tPixels: {0}", m_Points.Length);
		}
	}

	/// <summary>
	/// Offline pixels command: positionable like the offline polygon.
	/// </summary>
	[StorageVersion("3.5.0.0")]
	[TypeGuid("{9463875F-F15F-4801-AAAA-BCC39541929D}")]
	public class OfflineDrawPixelsCommand : DrawPixelsCommand, IOfflinePositionablePaintCommand
	{
		public OfflineDrawPixelsCommand() {}

		public OfflineDrawPixelsCommand(ReadHelper rh) : base(rh) {}

		/// <summary>
		/// Points returns the command's own array, so scaling and offsetting act on the points that
		/// Execute draws.
		/// </summary>
		public Rectangle SurroundingRectangle { get { return PolygonCommandUtils.SurroundingRect(Points); } }

		public void Scale(Point ptRef, double x, double y)
		{
			PolygonCommandUtils.Scale(ptRef, x, y, Points);
		}

		public void Offset(int x, int y)
		{
			PolygonCommandUtils.Offset(x, y, Points);
		}

		public override string ToString()
		{
			return string.Format("OfflineDrawPixelsCommand:\n\t{0}", base.ToString());
		}
	}
}
