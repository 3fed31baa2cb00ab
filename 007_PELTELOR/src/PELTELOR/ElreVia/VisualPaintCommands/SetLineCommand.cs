#define TRACE
using System.Drawing;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// This class represents the draw command, that sets the drawing pen - setlinestate.
	/// An instance of this command class stores the pen information.
	/// After executing this command, all 2D drawing commands draws with the new settings.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+PenSelect"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{FA87E8E8-262E-4182-B456-3AC2142BDE7B}")]
	public class SetLineCommand : CommandBase
	{
		#region Attributes
		/// <summary>
		/// Saves the logical pen.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		Pen m_Pen;
		#endregion

		#region Flags

		/// <summary>
		/// The possible line styles.
		/// </summary>
		public enum LineFlags : ushort
		{
			/// <summary>
			/// Solid - line
			/// </summary>
			Solid = 0,
			/// <summary>
			/// Dash - line
			/// </summary>
			Dash,
			/// <summary>
			/// Dot - line
			/// </summary>
			Dot,
			/// <summary>
			/// Dash-Dot - line
			/// </summary>
			DashDot,
			/// <summary>
			/// Dash-Dot-Dot - line
			/// </summary>
			DashDotDot,
			/// <summary>
			/// No - line
			/// </summary>
			Null
		};

		/// <summary>
		/// The possible options for line cap style.
		/// </summary>
		public enum LineCapFlags : ushort
		{
			/// <summary>
			/// Flat line caps.
			/// </summary>
			Cap_Flat = 0,
			/// <summary>
			/// Square line caps that include the endpoints.
			/// </summary>
			Cap_Square,
			/// <summary>
			/// Round line caps.
			/// </summary>
			Cap_Round
		};

		/// <summary>
		/// the possible options for line join style.
		/// </summary>
		public enum LineJoinFlags : ushort
		{
			/// <summary>
			/// Miter joins.
			/// </summary>
			LineJoin_Miter = 0,
			/// <summary>
			/// Bevel joins.
			/// </summary>
			LineJoin_Bevel,
			/// <summary>
			/// Round joins.
			/// </summary>
			LineJoin_Round
		};
		#endregion

		#region Constructors
		public SetLineCommand()
		{
		}

		public SetLineCommand(ReadHelper rh)
		{
			// Remembers the start position, so the number of bytes consumed so far can be compared
			// with CommandLen.
			int iStartIndex = rh.ReadIndex;
			uint style = rh.ReadDWord();
			uint color = rh.ReadDWord();
			ushort thickness = rh.ReadWord();
			ushort capStyle = 0, joinStyle = 0;
			ushort miterLimit = 1;

			// Cap, join and miter fields are read only when CommandLen exceeds the bytes consumed
			// plus 11. Otherwise cap and join stay 0 and the miter limit stays 1.
			if(rh.CommandLen > (rh.ReadIndex - iStartIndex) + 11) // is line_ex command
			{
				capStyle = rh.ReadWord();
				joinStyle = rh.ReadWord();
				miterLimit = rh.ReadByte();
			}

			if (style == (uint)LineFlags.Null)
				color &= 0xffffff;
			else
				color |= 0xff000000;
			Color c = ReadHelper.FromDWord(color);
			this.m_Pen = new Pen(c, (float)thickness);

			// The miter limit scales with the line width. For example, 3 with thickness 2 gives 6,
			// and thickness 0 gives 0.
			this.m_Pen.MiterLimit = miterLimit * thickness;
			
			// Only styles 1 to 4 change the dash style. A value of 0, 5 (Null) or anything higher
			// leaves the pen solid.
			if(style > (uint)LineFlags.Solid && style < (uint)LineFlags.Null)
			{
				switch(style)
				{
					case (uint)LineFlags.Dash:
						this.m_Pen.DashStyle = DashStyle.Dash;
						break;
					case (uint)LineFlags.Dot:
						this.m_Pen.DashStyle = DashStyle.Dot;
						break;
					case (uint)LineFlags.DashDot:
						this.m_Pen.DashStyle = DashStyle.DashDot;
						break;
					case (uint)LineFlags.DashDotDot:
						this.m_Pen.DashStyle = DashStyle.DashDotDot;
						break;
				}
			}

			if(capStyle > 0)
			{
				// Cap values are tested as bits: Square is 1 and Round is 2. A value of 3 ends up
				// Square because Square is applied last. A value of 0 keeps the GDI+ default caps.
				if((capStyle & (ushort)LineCapFlags.Cap_Round) != 0)
				{
					this.m_Pen.EndCap = LineCap.Round;
					this.m_Pen.StartCap = LineCap.Round;
				}

				if((capStyle & (ushort)LineCapFlags.Cap_Square) != 0)
				{
					this.m_Pen.EndCap = LineCap.Square;
					this.m_Pen.StartCap = LineCap.Square;
				}
			}

			// Join values are also tested as bits. Bevel wins when both bits are set, and 0 keeps
			// the default miter join.
			if((joinStyle & (ushort)LineJoinFlags.LineJoin_Bevel) != 0)
			{
				this.m_Pen.LineJoin = LineJoin.Bevel;
				return;
			}

			if((joinStyle & (ushort)LineJoinFlags.LineJoin_Round) != 0)
			{
				this.m_Pen.LineJoin = LineJoin.Round;
				return;
			}
		}

		#endregion

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			IRendererExtension ext = rend as IRendererExtension;

			if (ext != null)
			{
				// SmoothingMode is set on the shared Graphics and stays in effect for all later
				// drawing. Dashed pens are always drawn unsmoothed. Renderers without
				// IRendererExtension keep their current mode.
				if(m_Pen.DashStyle == DashStyle.Solid && ext.AntialiasedDrawing)
				{
					g.SmoothingMode = SmoothingMode.HighQuality;
				}
				else
				{
					g.SmoothingMode = SmoothingMode.None;
				}
			}

            rend.VisuState.LineState = TransformedPen(rend);	// Set default settings of visuState
		}

		#region Transformation
		private Pen TransformedPen(IVisualEditorRenderer renderer)
		{
			if (renderer is ITransformingRenderer)
			{
				// The returned pen is a copy of the pen with the scaled width.
				Pen scaled = (Pen)m_Pen.Clone();
				scaled.Width = (float)((ITransformingRenderer)renderer).TransformDouble(m_Pen.Width);
				return scaled;
			}

			return m_Pen;
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Property reference that gets or sets the used logical pen.
		/// Line width, color, dash style and start and end caps of the pen must be set.
		/// Must not be null.
		/// </summary>
		[DefaultSerialization("SetLineCommandPen")]
		[StorageVersion("3.3.0.0")]
		protected SerializablePen SafeablePen
		{
			get
			{
				return new SerializablePen(this.m_Pen);
			}
			set
			{
				this.m_Pen = value.LoadedPen;
			}
		}
		
		#endregion

		public override string ToString()
		{
			return string.Format("SetLineCommand:\n\tColor: {0}, Width: {1}", this.m_Pen.Color, this.m_Pen.Width);
		}
	}
} // namespace
