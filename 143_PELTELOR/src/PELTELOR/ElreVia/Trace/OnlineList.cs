/*
 * A trace command that opens the online list dialog for the trace editor in front. It is visible
 * only when that editor has a Manager and CH allows it for the menu context. It is enabled only
 * when the editor is also online.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{29A319FE-0FD4-4858-89F8-DF002919EE6F}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/online_list.htm")]
    public sealed class OnlineList : TraceBaseCommand, IStandardCommand
    {
        public OnlineList() : base(Strings.OnlineListName, Strings.OnlineListDescription, 0, null, null)
		{
		}

		#region ICommand members

		public bool IsVisible(bool bContextMenu)
		{
			ITraceEditor editor = ActiveTrace;
			return (editor != null && editor.Manager != null && CH.TraceInFrontOrActiveForContextMenu( bContextMenu ));
		}

		public bool Enabled
		{
			get
			{
				ITraceEditor editor = ActiveTrace;
				return (editor != null && editor.Manager != null && editor.IsOnline());
			}
		}
		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null)
			{
				// The dialog is modal over the editor's control and is disposed by the using block
				// once it closes.
				using (OnlineListDialog dlg = new OnlineListDialog(editor))
				{
					dlg.ShowDialog(editor.Control);
				}
			}
		}
	}
}
