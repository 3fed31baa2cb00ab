using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// This class represents the command for activating clipping outside a rectangle.
	/// All future drawing operations only shows there effect on the area inside this rectangle.
	/// This clipping is stored on an internal clipping stack and may be deactivated by UnClipRectCommand.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+ClipRect"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{1D504091-9CDF-41CD-AB95-84AE8F924AB6}")]
	public class ClipRectCommand : RectangleCommandBase
	{
		#region Constructors
		public ClipRectCommand()
		{
		}
		
		public ClipRectCommand(ReadHelper rh)
		{
			int x1 = rh.ReadShort();
			int y1 = rh.ReadShort();
			int x2 = rh.ReadShort();
			int y2 = rh.ReadShort();

			// Each dimension gains one pixel over GetRectangle's result. UnClipRectCommand reads
			// its rectangle the same way.
			Rectangle r = GetRectangle(x1, y1, x2, y2);
			r.Width += 1;
			r.Height += 1;
			this.Rectangle = r;
		}
		#endregion

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			Rectangle r = this.TransformedRectangle(rend);
			VisuStateData state = (VisuStateData)VisuStateData.AssureAvailable(rend);

			// The current clip must be saved before it is intersected, otherwise the saved region
			// would already be narrowed. Nested clips only ever shrink the area, and each push
			// expects a matching UnClipRectCommand.
			state.ClippingStack.Push(g.Clip);
			g.IntersectClip(r);
		}

		public override string ToString()
		{
			return string.Format("ClipRectCommand:\n\t{0}",base.ToString());
		}
	}
} // namespace
