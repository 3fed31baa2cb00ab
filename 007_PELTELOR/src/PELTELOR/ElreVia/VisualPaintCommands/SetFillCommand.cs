#define DEBUG
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Sets the filling for all further draw actions.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+BrushSelect"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{45C0ABB3-F4F2-4B7F-B056-650E7E77C24E}")]
	public class SetFillCommand : CommandBase
	{
		#region Attributes
		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		SolidBrush m_Brush;
		#endregion

		#region Flags
		private enum FillFlags : uint
		{
			/// <summary>
			/// filling shows no fill pattern
			/// </summary>
			Hollow = 1,
		}
		#endregion

		#region Constructors
		public SetFillCommand()
		{
		}

		public SetFillCommand(ReadHelper rh)
		{
			// The stream holds the flags DWord first and then the color DWord, so these two reads
			// must stay in this order.
			uint flags = rh.ReadDWord();
			uint color = rh.ReadDWord();

			// Only a flags value of exactly Hollow (1) clears the top byte. Any other value,
			// including 1 combined with other bits, forces the top byte to 0xff. For example,
			// color 0x00123456 stays 0x00123456 with flags 1 and becomes 0xFF123456 with flags 0.
			if (flags == (uint)FillFlags.Hollow)
				color &= 0xffffff;
			else
				color |= 0xff000000;

			m_Brush = new SolidBrush(ReadHelper.FromDWord(color));
		}
		#endregion

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			// A plain fill also switches off any gradient set by SetGradientFillCommand. Renderers
			// whose state isn't IVisuState3 only receive the brush.
			rend.VisuState.FillState = m_Brush;        // Set default settings of visuState
            if (rend.VisuState as IVisuState3 != null)
            {
                ((IVisuState3)rend.VisuState).bUseGradient = false;
            }
		}

		#region Serialization
		/// <summary>
		/// Property reference that gets or sets the brush for all further draw actions.
		/// As long as this property isn't set, all drawn objects are filled in white.
		/// </summary>
		[DefaultSerialization("SetFillCommandBrush")]
		[StorageVersion("3.3.0.0")]
		protected SerializableBrush SafeableBrush
		{
			get
			{
				// m_Brush is null on an instance made by the default constructor until the setter
				// runs.
				return new SerializableBrush(this.m_Brush);
			}
			set
			{
				// The file defines DEBUG, so this assert is compiled in. The cast after it throws
				// for any non-null brush that isn't a SolidBrush.
				Debug.Assert(value.LoadedBrush is SolidBrush);
				this.m_Brush = (SolidBrush)value.LoadedBrush;
			}
		}

		#endregion

		public override string ToString()
		{
			// Requires m_Brush to be set, because m_Brush.Color is dereferenced.
			return "SetFillCommand:\n\tColor: " + m_Brush.Color.ToString();
		}
	}


	#region Gradient
	[StorageVersion("3.5.0.0")]
	[TypeGuid("{07E4EDAA-BD2D-453C-B6E7-136B05F03ABF}")]
	public class SetGradientFillCommand : CommandBase
	{
		private GradientInfo _gradient;

		#region Constructors
		public SetGradientFillCommand()
		{
		}

		/// <summary>
		/// Ten DWords are read in this fixed order and stored unchanged. The top-byte adjustment of
		/// the colors happens only in GradientInfo.CreateGradientBrush.
		/// </summary>
		public SetGradientFillCommand(ReadHelper rh)
		{
			uint Flags = rh.ReadDWord();
			uint Color1 = rh.ReadDWord();
			uint Color2 = rh.ReadDWord();
			uint Angle = rh.ReadDWord();
			uint CenterX = rh.ReadDWord();
			uint CenterY = rh.ReadDWord();
			uint GradientType = rh.ReadDWord();
			uint UseTwoColors = rh.ReadDWord();
			uint Brightness = rh.ReadDWord();
			uint ColorBright = rh.ReadDWord();
			_gradient = new GradientInfo(Flags, Color1, Color2, Angle, CenterX, CenterY, GradientType, UseTwoColors, Brightness, ColorBright);
		}
		#endregion

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			// States that aren't IVisuState3 ignore this command completely, so the previous fill
			// stays in effect.
			if (rend.VisuState is IVisuState3)
			{
				((IVisuState3)(rend.VisuState)).CurrentGradient = _gradient;
                ((IVisuState3)(rend.VisuState)).bUseGradient = true;
			}
		}
	}

	/// <summary>
	/// Keeps the raw gradient values from the stream and builds a GDI+ brush from them each time
	/// CreateGradientBrush is called.
	/// </summary>
	[StorageVersion("3.5.0.0")]
	[TypeGuid("{7E7E1100-647E-4841-A5DF-CA2877C34DAA}")]
	public class GradientInfo :IGradientInfo
	{
		#region local variables

		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		private uint m_curFlags;
		private uint m_curColor1;
		private uint m_curColor2;
		private uint m_curAngle;
		private uint m_curCenterX;
		private uint m_curCenterY;
		private uint m_curGradientType;
		private uint m_curUseTwoColors;
		private uint m_curBrightness;
		private uint m_curColorBright;
		/// <summary>
		/// GradientType 0 is linear, 1 is radial and 2 is axial. Any other value creates no new
		/// brush, and the last built brush (or null) is returned.
		/// </summary>
		private enum eGradientType:uint { linear, radial, axial }

		private LinearGradientBrush m_LinearBrush;
		private PathGradientBrush m_RadialBrush;
		private Brush m_bBrush;
		private Rectangle rect;
		#endregion

		#region Flags
		private enum FillFlags : uint
		{
			/// <summary>
			/// filling shows no fill pattern
			/// </summary>
			Hollow = 1,
		}

		#endregion

		#region Constructors
		public GradientInfo()
		{
		}

		public GradientInfo(uint Flags, uint Color1, uint Color2, uint Angle, uint CenterX, uint CenterY, uint GradientType, uint UseTwoColors, uint Brightness, uint ColorBright)
		{
			this.m_curFlags = Flags;
			this.m_curColor1 = Color1;
			this.m_curColor2 = Color2;
			this.m_curAngle = Angle;
			this.m_curCenterX = CenterX;
			this.m_curCenterY = CenterY;
			this.m_curGradientType = GradientType;
			this.m_curUseTwoColors = UseTwoColors;
			this.m_curBrightness = Brightness;
			this.m_curColorBright = ColorBright;
		}


		#endregion

		#region public Properties
		/// <summary>
		/// returns or sets the current flags from Gradient
		/// </summary>
		public uint Flags
		{
			get { return m_curFlags; }
			set { m_curFlags = value; }
		}

		/// <summary>
		/// returns or sets the first color from Gradient
		/// </summary>
		public uint Color1
		{
			get { return m_curColor1; }
			set { m_curColor1 = value; }
		}

		/// <summary>
		/// returns or sets the second color from Gradient
		/// </summary>
		public uint Color2
		{
			get { return m_curColor2; }
			set { m_curColor2 = value; }
		}

		/// <summary>
		/// returns or sets the current angle from Gradient
		/// </summary>
		public uint Angle
		{
			get { return m_curAngle; }
			set { m_curAngle = value; }
		}

		/// <summary>
		/// returns or sets the current x centerpoint from Gradient
		/// </summary>
		public uint CenterX
		{
			get { return m_curCenterX; }
			set { m_curCenterX = value; }
		}

		/// <summary>
		/// returns or sets the current y centerpoint from Gradient
		/// </summary>
		public uint CenterY
		{
			get { return m_curCenterY; }
			set { m_curCenterY = value; }
		}

		/// <summary>
		/// returns or sets the current type of Gradient
		/// </summary>
		public uint GradientType
		{
			get { return m_curGradientType; }
			set { m_curGradientType = value; }
		}

		/// <summary>
		/// returns or sets the current usage of two colors from gradient
		/// </summary>
		public uint UseTwoColors
		{
			get { return m_curUseTwoColors; }
			set { m_curUseTwoColors = value; }
		}

		/// <summary>
		/// returns or sets the brightness (not necessarily used)
		/// </summary>
		public uint Brightness
		{
			get { return m_curBrightness; }
			set { m_curBrightness = value; }
		}

		/// <summary>
		/// returns or sets the color of brightness from Gradient
		/// </summary>
		public uint Color_Brightness
		{
			get { return m_curColorBright; }
			set { m_curColorBright = value; }
		}

		#endregion
		
		#region Create Brush

		#region Fall 1: Die Klasse wird in einem Graphicspath benutzt, nimmt Rectangle
		/// <summary>
		/// Builds a brush covering the given rectangle. It overwrites rect and the cached brush
		/// fields on every call.
		/// </summary>
		public Brush CreateGradientBrush(Rectangle rectangle)
		{
			rect = rectangle;

			//Sicherstellen, dass Alpha-Wert Ei / Aus entsprechend FillFlags.Hollow
			if (m_curFlags == (uint)FillFlags.Hollow)
			{
				// The masks change the stored color fields themselves, so Color1, Color2 and
				// Color_Brightness read back afterwards carry the adjusted top byte. Repeating the
				// call gives the same result.
				m_curColor1 &= 0xffffff;
				m_curColor2 &= 0xffffff;
				m_curColorBright &= 0xffffff;
			}
			else
			{
				m_curColor1 |= 0xff000000;
				m_curColor2 |= 0xff000000;
				m_curColorBright |= 0xff000000;
			}

			Color color1 = new Color();
			color1 = ReadHelper.FromDWord(m_curColor1);
			Color color2 = new Color();
			color2 = ReadHelper.FromDWord(m_curColor2);
			Color cBr = new Color();
			cBr = ReadHelper.FromDWord(m_curColorBright);

			//Gradient linear
			if (m_curGradientType == (uint)eGradientType.linear)
			{
				// A UseTwoColors value of 0 blends Color1 into Color2. Any nonzero value blends
				// Color1 into Color_Brightness instead. Angle is passed through as the float angle
				// of LinearGradientBrush.
				if (m_curUseTwoColors == 0)
				{
					m_LinearBrush = new LinearGradientBrush(rect, color1, color2, (float)Angle);
					m_bBrush = m_LinearBrush;
				}
				else
				{
					m_LinearBrush = new LinearGradientBrush(rect, color1, cBr, (float)Angle);
					m_bBrush = m_LinearBrush;
				}
			}
				//Gradient radial
			else if (m_curGradientType == (uint)eGradientType.radial)
			{
				GraphicsPath gPath = new GraphicsPath();
				PointF center = new PointF();
				// CenterX and CenterY are percentages of the rectangle. For example, X=10,
				// Width=200 and CenterX=50 give 10 + 2*50 = 110. Values above 100 place the center
				// outside the rectangle.
				center.X = rect.X + (rect.Width/100f)*m_curCenterX;
				center.Y = rect.Y + (rect.Height/100f)*m_curCenterY;
				//Radius des Pinsels bestimmen
				float centerCornerDistance = (float)GetLongestDistanceToCorner(rect, center);
				// The radius is the distance to the farthest corner, so the ellipse covers the
				// whole rectangle from any center. A centered 200x100 rectangle gives
				// sqrt(100²+50²) ≈ 111.8.
				RectangleF pRect = RectangleF.FromLTRB(center.X-centerCornerDistance, center.Y-centerCornerDistance, center.X+centerCornerDistance, center.Y+centerCornerDistance);
				gPath.AddEllipse(pRect);
			
				PathGradientBrush pgb = new PathGradientBrush(gPath);
				gPath.Dispose();
			
				pgb.CenterColor = color1;
				pgb.CenterPoint = center;

				// For a PathGradientBrush, blend position 0 is the ellipse boundary and 1 is the
				// center. So the second color sits at the edge and Color1 at the center, matching
				// CenterColor.
				ColorBlend cb = new ColorBlend(2);
				if (m_curUseTwoColors == 0)
				{
					cb.Colors.SetValue(color2,0);
					cb.Colors.SetValue(color1,1);
					}
				else
				{
					cb.Colors.SetValue(cBr,0);
					cb.Colors.SetValue(color1,1);
				}
 
				cb.Positions.SetValue(0,0);
				cb.Positions.SetValue(1f,1);

				pgb.InterpolationColors = cb;

				m_RadialBrush = pgb;
				m_bBrush = m_RadialBrush;
			}
				//Gradient axial
			else if (m_curGradientType == (uint)eGradientType.axial)
			{
				// Axial uses four stops: Color1 at both ends and the second color held flat from
				// 0.45 to 0.55, which gives a band 10% of the length wide in the middle.
				// InterpolationColors replaces the two colors passed to the constructor.
				ColorBlend cb = new ColorBlend(4);
				if (m_curUseTwoColors == 0)
				{
					cb.Colors.SetValue(color1,0);
					cb.Colors.SetValue(color1,3);
					cb.Colors.SetValue(color2,1);
					cb.Colors.SetValue(color2,2);
				}
				else
				{
					cb.Colors.SetValue(color1,0);
					cb.Colors.SetValue(color1,3);
					cb.Colors.SetValue(cBr,1);
					cb.Colors.SetValue(cBr,2);
					
				}
 
				cb.Positions.SetValue(0,0);
				cb.Positions.SetValue(.45f,1);
				cb.Positions.SetValue(.55f,2);
				cb.Positions.SetValue(1f,3);
				if (m_curUseTwoColors == 0)
				{
					m_LinearBrush = new LinearGradientBrush(rect, color1, color2, (float)Angle);
					m_LinearBrush.InterpolationColors = cb;
					m_bBrush = m_LinearBrush;
				}
				else
				{
					m_LinearBrush = new LinearGradientBrush(rect, color1, cBr, (float)Angle);
					m_LinearBrush.InterpolationColors = cb;
					m_bBrush = m_LinearBrush;
				}
			}

			// Returns null only if no supported gradient type has been built on this instance yet.
			return m_bBrush;
		}

		/// <summary>
		/// takes the value thats the longest to any of the rectangles edges
		/// </summary>
		/// <param name="r">the rectangle</param>
		/// <param name="center">center point</param>
		private static double GetLongestDistanceToCorner(Rectangle r, PointF center)
		{
			// The squared distances are compared, and the square root is taken only once, for the
			// largest.
			double[] distances = new double[4];
			
			// get distance squares for all corners
			distances[0] = DistanceSquare(r.Location, center);
			distances[1] = DistanceSquare(new Point(r.Right, r.Top), center);
			distances[2] = DistanceSquare(new Point(r.Right, r.Bottom), center);
			distances[3] = DistanceSquare(new Point(r.Left, r.Bottom), center);
			
			// find the largest
			double maxDist = System.Math.Max(distances[0], System.Math.Max(distances[1], System.Math.Max(distances[2], distances[3])));
			
			// return distance
			return System.Math.Sqrt(maxDist);
		}
		#endregion

		#region Fall 2: Graphicspath zu fuell; Punktwerte sind gegeben, ohne das ein Rectangle sichtbar mitgeliefert wird
		/// <summary>
		/// created Brush zum fuellen automatisch
		/// </summary>
		/// <param name="points">die Punkte, die den Rahmen bilden</param>
		public Brush CreateGradientBrush(Point[] points)
		{
			// Fills the bounding box of the points. At least one point is required, because
			// points[0] is read unconditionally.
			Point highTop = new Point();
			Point lowBottom = new Point();
			Point lowLeft = new Point();
			Point highRight = new Point();

			int pointNumber = points.Length;
			highTop = points[0];
			lowBottom = points[0];
			lowLeft = points[0];
			highRight =points[0];

			for(int i=1;i<pointNumber;i++)
			{
				if(highTop.Y > points[i].Y)
					highTop = points[i];
				if(lowBottom.Y < points[i].Y)
					lowBottom = points[i];
				if(lowLeft.X > points[i].X)
					lowLeft = points[i];
				if(highRight.X < points[i].X)
					highRight = points[i];
			}
			rect.Height = lowBottom.Y-highTop.Y;
			rect.Width = highRight.X-lowLeft.X;
			rect.X = lowLeft.X;
			rect.Y = highTop.Y;
			//damit alle Ecken gefuellt werden
			rect.X = rect.X - 1;
			rect.Y = rect.Y - 1;
			rect.Height = rect.Height + 2;
			rect.Width = rect.Width + 2;

			m_bBrush = CreateGradientBrush(rect);
			return m_bBrush;
		}
	
			
		#endregion

		#region Distance between points - DistanceSquare
		/// <summary>
		/// Distance from Point to PointF. Return double
		/// </summary>
		/// <param name="pt1">left point</param>
		/// <param name="pt2">right point</param>
		private static double DistanceSquare(Point pt1, PointF pt2)
		{
			// The int and float mix is computed in float and then widened to double.
			return (pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y);
		}

		#endregion
		
		
		#endregion
	}

	#endregion
} // namespace
