/*
 * A paint command carrying a rectangle read from two corners; it draws nothing, and
 * ExecuteInvalidate hands its transformed rectangle to the renderer as an area to repaint.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Marks a rectangle (two corners, four shorts) as to be repainted; it draws nothing.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F1FF9A75-7644-4CF0-9F54-DA2B99784161}")]
	public class InvalidateRectCommand : RectangleCommandBase, IVisualInvalidateCommand
	{
		public InvalidateRectCommand()
		{
		}

		public InvalidateRectCommand(ReadHelper rh)
		{
			// The stream holds the corners as four shorts in the order x1, y1, x2, y2.
			int x1 = rh.ReadShort();
			int y1 = rh.ReadShort();
			int x2 = rh.ReadShort();
			int y2 = rh.ReadShort();
			Rectangle = GetRectangle(x1, y1, x2, y2);
		}

		/// <summary>
		/// Left empty, so running it among the drawing commands paints nothing.
		/// </summary>
		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
		}

		public void ExecuteInvalidate(IVisualEditorRenderer rend)
		{
			rend.AddInvalidRect(TransformedRectangle(rend));
		}

		public override string ToString()
		{
			return string.Format("InvalidateRectCommand:\n\t{0}", base.ToString());
		}
	}
}
