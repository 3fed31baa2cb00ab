/*
 * A trace command that calls ResetTrace on the trace editor in front. It is enabled only while the
 * editor is online and its record's trigger state is Triggered, the same state in which StartTrace
 * and StopTrace are disabled.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{F8DD345D-8324-432d-9243-5E4506BD20D2}")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/reset_trigger.htm")]
	public sealed class ResetTrigger : TraceBaseCommand, IStandardCommand
	{
		public ResetTrigger() : base( Strings.ResetTrigger, Strings.ResetTrigger, 0, LoadIcon("ResetTraceSmall.ico"), LoadIcon("ResetTraceSmall.ico")  )
		{
		}

		#region ICommand Members

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.IsOnline() && editor.Record.Status.tsTriggerState == TriggerState.Triggered);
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
                // Only the editor's presence is checked here; the online and trigger conditions
                // live in Enabled.
                editor.ResetTrace();
			}
		}
		
	}
}
