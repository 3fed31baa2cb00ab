/*
 * Reads a render location code and, when executed, stores it in the renderer's state data so later
 * commands see the chosen target. If the renderer has no state data yet, a new VisuStateData is
 * created and attached first.
 */
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{D82C9BF2-BF28-4687-B0AC-5C6F546FB189}")]
	public class SetRenderLocationCommand : CommandBase
	{
		#region fields
		RenderLocation _rendLoc;
		#endregion fields

		#region construction
		public SetRenderLocationCommand()
		{
		}

		/// <param name="rh"></param>
		public SetRenderLocationCommand(ReadHelper rh)
		{
			ushort uShort = rh.ReadWord();
			// The value 1 selects Screen; every other value, including 0, selects OffScreenBmp.
			if( uShort == 1 )
				_rendLoc = RenderLocation.Screen;
			else
				_rendLoc = RenderLocation.OffScreenBmp;
		}
		#endregion construction

		#region methods
		/// <param name="g"></param>
		/// <param name="rend"></param>
		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			IVisuStateData rendData = null;

			// Existing state data is reused, so other settings kept there, such as the previous
			// tooltip rectangle, survive this command.
			if( rend.Data != null )
				rendData = rend.Data;
			else
			{
				rendData = new VisuStateData();
				rend.Data = rendData;
			}
			Debug.Assert(rendData != null);
			rendData.RenderLocation = _rendLoc;
		}
		#endregion methods
	}
}
