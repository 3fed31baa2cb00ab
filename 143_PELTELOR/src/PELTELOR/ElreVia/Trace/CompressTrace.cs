/*
 * A trace command that calls Compress on the trace editor in front. Visibility depends only on
 * CH's check for the menu context. Enabling needs an editor that has data and answers CanCompress,
 * so the command can show greyed out on an empty trace.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{83CF72A4-F49B-471d-B729-E5848575A8B3}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/compress.htm")]
	public sealed class CompressTrace : TraceBaseCommand, IStandardCommand
	{		
		public CompressTrace() : base(Strings.CompressTraceName, Strings.CompressTraceDescription, 0, LoadIcon("CompressSmall.ico"), LoadIcon("CompressLarge.ico"))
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
				// Short-circuit order keeps HasData and CanCompress from being called on null.
				return (editor != null && editor.HasData() && editor.CanCompress());
			}
		}
		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if ( editor != null )
			{
				editor.Compress();
			}
		}
	}
}
