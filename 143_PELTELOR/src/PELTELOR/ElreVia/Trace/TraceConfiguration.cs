/*
 * Command that opens the active trace editor's configuration with no specific edit action. It is
 * enabled whenever a trace is active. It is visible only when that trace is also the editor view
 * in front, or the active view for context menus.
 */
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{AAD586D7-8313-431D-A91C-052E5310B96F}")]
	public sealed class TraceConfiguration : TraceBaseCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public TraceConfiguration() : base(Strings.Cmd_Configuration_Name,
			Strings.Cmd_Configuration_Description,
			0,
			null, null)
		{
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (TraceBaseCommand.ActiveTrace != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
		}

		public bool Enabled
		{
			get { return (TraceBaseCommand.ActiveTrace != null); }
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			trace.OpenConfiguration(EditAction.None);
		}
	}
}
