/*
 * A trace command that stops the running trace of the editor in front. Enabling needs a logged-in
 * editor whose trace runs and whose trigger state is not Triggered, so at most one of StartTrace
 * and StopTrace is enabled at a time. In the Triggered state neither is, and ResetTrigger can be
 * enabled instead.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{33E0E114-0372-4AE2-B97F-2049C5F7B9E6}")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/start_stop_trace.htm")]
	public sealed class StopTrace : TraceBaseCommand, IStandardCommand
	{
        public StopTrace()
            : base(Strings.Cmd_StopTrace, Strings.Cmd_StopTrace, 0, LoadIcon("PauseSmall.ico"), LoadIcon("PauseSmall.ico"))
		{
		}

        public bool Enabled
        {
            get 
            {
				ITraceEditor editor = ActiveTrace;
                return (editor != null && editor.IsLoggedIn() && editor.IsRunning() && editor.Record.Status.tsTriggerState != TriggerState.Triggered);
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
			ITraceEditor editor = ActiveTrace;
            // The IsRunning check is repeated here, so a call on a trace that is not running does
            // nothing.
            if (editor != null && editor.IsRunning())
            {
                editor.Stop();
            }
        }
	}
}
