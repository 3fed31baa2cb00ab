/*
 * A radio-style toggle command that switches the mouse interaction mode of the trace editor in
 * front between Zoom and Scroll. Checked is true while the mode is Zoom, and the command is
 * disabled in multi-channel view.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{F0762521-CC64-46a7-8AF0-1BADAE2AC571}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/mouse_zooming.htm")]
	public sealed class ZoomByMouse : TraceBaseCommand, IToggleCommand
	{		
		public ZoomByMouse() : base( Strings.ZoomByMouse, Strings.ZoomByMouse, 0, LoadIcon("ZoomByMouseSmall.ico"), LoadIcon("ZoomByMouseLarge.ico") )
		{		
		}

		#region ICommand members
		
		public bool RadioCheck
		{
			get { return true; }
		}

		public bool Checked
		{
			get
			{
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.InteractionMode == Plotter.EMode.Zoom);
			}
		}

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;
                return (editor != null && !editor.MultiChannel);
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu( bContextMenu );
		}
		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null)
			{	
				// Any mode other than Zoom switches to Zoom, and Zoom always switches back to
				// Scroll, so a mode other than these two is not restored by a second run.
				if (editor.InteractionMode != Plotter.EMode.Zoom)
				{
					editor.InteractionMode = Plotter.EMode.Zoom;
				}
				else
				{
					editor.InteractionMode = Plotter.EMode.Scroll;
				}
			}
		}
	}
}
