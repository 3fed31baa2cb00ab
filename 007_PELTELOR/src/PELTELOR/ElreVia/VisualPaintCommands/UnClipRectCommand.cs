using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// This command removes an active clippingrectangle from the clippingstack, ie, restores the situation before a previous ClipRect command.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+UnClipRect"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{B0224D71-1222-4DE7-BEBF-7F011D789CCB}")]
	public class UnClipRectCommand : RectangleCommandBase
	{
		#region Constructors
		public UnClipRectCommand()
		{
		}
		public UnClipRectCommand(ReadHelper rh)
		{
			int x1 = rh.ReadShort();
			int y1 = rh.ReadShort();
			int x2 = rh.ReadShort();
			int y2 = rh.ReadShort();

			Rectangle r = GetRectangle(x1, y1, x2, y2);
			r.Width += 1;
			r.Height += 1;
			this.Rectangle = r;
		}
		#endregion

		/// <summary>
		/// Restores the region saved by the most recent unmatched ClipRectCommand, regardless of
		/// this command's rectangle. Replace discards the current clip instead of intersecting with
		/// it.
		/// </summary>
		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
            VisuStateData state = VisuStateData.FromExisting(rend.Data);
			g.SetClip(state.ClippingStack.Pop(), CombineMode.Replace);
		}

		public override string ToString()
		{
			return string.Format("UnClipRectCommand:\n\t{0}",base.ToString());
		}
	}
} // namespace
