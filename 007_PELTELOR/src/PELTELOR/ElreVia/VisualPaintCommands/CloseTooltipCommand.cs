/*
 * A paint command that carries no data and does nothing: its reading constructor consumes nothing
 * from the ReadHelper, and both Execute and ExecuteInvalidate have empty bodies, so running it
 * leaves the Graphics object and the renderer untouched.
 */
using System.Drawing;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{0A2BCCA8-1916-43DB-9326-C789E69A2CC6}")]
	[StorageVersion("3.3.0.0")]
	public class CloseTooltipCommand : CommandBase, IVisualInvalidateCommand
	{
		#region construction
		public CloseTooltipCommand()
		{
		}

		/// <param name="rh"></param>
		public CloseTooltipCommand(ReadHelper rh)
		{
		}
		#endregion construction

		#region methods
		public override string ToString()
		{
			// ToString returns a fixed name because the command holds no state to show.
			return "CloseTooltipCommand";
		}

		/// <param name="g"></param>
		/// <param name="rend"></param>
		public override void Execute(Graphics g, PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
		{
		}

		/// <param name="rend"></param>
		public void ExecuteInvalidate(PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
		{
		}
		#endregion methods
	}
}
