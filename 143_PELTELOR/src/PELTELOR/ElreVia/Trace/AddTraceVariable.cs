/*
 * Command that asks the active trace editor to add a variable. It is shown when a trace is active
 * and is the editor view in front, or the active view for context menus.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{863FF542-AE52-4596-AFF3-3783F9D69685}")]
	[Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.ITraceEditor.Trace.chm::/add_variable.htm")]
	public sealed class AddTraceVariable : TraceBaseCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public AddTraceVariable() : base( Strings.Cmd_AddVariable_Name,
			Strings.Cmd_AddVariable_Description,
			0,
			null, null)
		{
		}
		
		public bool IsVisible(bool bContextMenu)
		{
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			return (trace != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
		}

		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				// Device traces make this false, so the command can stay visible but greyed out
				// for them.
				return (trace != null && !trace.IsDeviceTrace());
			}
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			trace.AddVariable();
		}
	}
}
