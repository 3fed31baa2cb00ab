/*
 * A trace command that starts the trace of the editor in front. It is enabled only when the editor
 * is logged in, not running and not in the Triggered state, which makes it the complement of
 * StopTrace for the running flag. Execution checks IsRunning again and does nothing if the trace
 * already runs.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;




namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{32F81DC9-4D2D-4059-AA2F-FA56E4A0E3AB}")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/start_stop_trace.htm")]
	public sealed class StartTrace : TraceBaseCommand, IStandardCommand
	{
        public StartTrace()
            : base(Strings.Cmd_StartTrace, Strings.Cmd_StartTrace, 0, LoadIcon("StartStopSmall.ico"), LoadIcon("StartStopSmall.ico"))
		{
		}

        public bool Enabled
        {
            get
            {
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.IsLoggedIn() && !editor.IsRunning() && !(editor.Record.Status.tsTriggerState == TriggerState.Triggered));
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
			ITraceEditor editor = ActiveTrace;
			if (editor != null && !editor.IsRunning())
			{
				editor.Start();
			}
        }
	}
}
