/*
 * A toggle command that switches the trace editor in front between single and multi-channel
 * display by flipping its MultiChannel flag. Checked mirrors that flag, and RadioCheck is false.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{18C941C5-11E9-4efa-8E91-22925D890194}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/multi_channel.htm")]
	public sealed class MultiChannel : TraceBaseCommand, IToggleCommand
	{		
		public MultiChannel() : base(Strings.MultiChannel, Strings.MultiChannel, 0, null, null)
		{		
		}


		#region ICommand members
		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			get
			{
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.MultiChannel);
			}
		}

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;
				// Turning it on needs more than one visible signal: two visible out of five
				// enables it, one does not. Once on, it stays enabled so it can always be switched
				// back off.
				return (editor != null && (editor.MultiChannel || Fun.Count( Fun.Filter( sig => sig.Visible, editor.Record.Signals ) ) > 1));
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
				editor.MultiChannel = !editor.MultiChannel;
			}
		}
	}
}
