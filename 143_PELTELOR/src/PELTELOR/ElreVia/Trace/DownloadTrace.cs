/*
 * A trace command that asks the trace editor in front to download its trace. It is enabled only
 * for an editor that is not a device trace, is online and has at least one signal in its record.
 * Execution itself only checks that an editor is present.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{1781907e-cf91-424e-a5b3-8a5b34a10194}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/download.htm")]
	public sealed class DownloadTrace : TraceBaseCommand, IStandardCommand
	{	
		public DownloadTrace() : base( Strings.DownloadTraceName, Strings.DownloadTraceDescription, 0, LoadIcon("DownloadTraceSmall.ico"), LoadIcon("DownloadTraceLarge.ico") )
		{
		}

        public bool IsVisible(bool bContextMenu)
        {
            return CH.TraceInFrontOrActiveForContextMenu( bContextMenu );
        }

		public bool Enabled
		{
			get
			{
				ITraceEditor editor = (SystemInstances.Engine.Frame.EditorViewInFront as ITraceEditor);
				// An empty signal list disables the command even while online, and so does a
				// device trace.
				return (editor != null && !editor.IsDeviceTrace() && editor.IsOnline() && editor.Record.Signals.Count != 0);
			}
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null) editor.DownloadTrace();
		}
	}
}	
