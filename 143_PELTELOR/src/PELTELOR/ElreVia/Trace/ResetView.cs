/*
 * A trace command that restores the scroll and zoom settings of the trace editor in front through
 * ResetViewSettings. It is enabled only when ViewSettingsEqualToConfig reports a difference, so it
 * greys out again once the view matches the configuration.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{296FD49A-40DA-42d6-8A78-E37A440C4CC2}")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/reset_view.htm")]
	public sealed class ResetView : TraceBaseCommand, IStandardCommand
	{		
		public ResetView() : base( Strings.ResetScrollAndZoom, Strings.ResetScrollAndZoomDescription, 0, LoadIcon("EditUndo.ico"), LoadIcon("EditUndo.ico") )
		{
		}

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;				
				// A missing editor also disables it.
				return (editor != null && !editor.ViewSettingsEqualToConfig());
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu( bContextMenu );
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null)
			{
				editor.ResetViewSettings();
			}
		}
	}
}
