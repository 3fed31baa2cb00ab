/*
 * A trace command with two paths. For a device trace it connects through SharedConnectDeviceTrace
 * and, once online, opens the online list dialog; for any other trace it calls UploadTrace. It is
 * visible only when the editor has a Manager, and enabled when the editor is a device trace or
 * online.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{9E374088-6236-44fc-B420-2597CC030BB8}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/upload_trace.htm")]
	public sealed class UploadTrace : TraceBaseCommand, IStandardCommand
	{		
		public UploadTrace() : base(Strings.UploadTraceConfigurationName, Strings.UploadTraceConfigurationDescription, 0, null, null)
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
				return (editor != null && editor.Manager != null && (editor.IsDeviceTrace() || editor.IsOnline()));
			}
		}
		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null && editor.IsDeviceTrace())
			{
				editor.SharedConnectDeviceTrace();
				// The dialog opens only if the connect left the editor online.
				if (editor.IsOnline())
				{
					using (OnlineListDialog dlg = new OnlineListDialog(editor))
					{
						dlg.ShowDialog(editor.Control);
					}
				}
			}
			else if (editor != null)
			{
				editor.UploadTrace();
			}
		}
	}
}
