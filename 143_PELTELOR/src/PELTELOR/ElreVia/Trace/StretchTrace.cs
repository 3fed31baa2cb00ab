/*
 * A trace command that calls Stretch on the trace editor in front, built the same way as
 * CompressTrace. Visibility comes from CH's menu-context check, and enabling needs an editor that
 * has data and answers CanStretch.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{14B3A241-26E3-449f-95B7-C23A64508063}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/stretch.htm")]
	public sealed class StretchTrace : TraceBaseCommand, IStandardCommand
	{		
		public StretchTrace() : base(Strings.StretchTraceName, Strings.StretchTraceDescription, 0, LoadIcon("StretchSmall.ico"), LoadIcon("StretchLarge.ico"))
		{
		}
		#region ICommand members

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu( bContextMenu );
		}

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.HasData() && editor.CanStretch());
			}
		}
		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null)
			{
				editor.Stretch();
			}
		}
	}
}
