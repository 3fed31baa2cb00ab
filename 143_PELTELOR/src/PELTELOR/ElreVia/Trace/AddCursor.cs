/*
 * A trace command that manages the FCursors of the trace editor in front. Each run adds one cursor
 * while fewer than two exist and otherwise calls RemoveFCursors, so repeated runs cycle add, add,
 * remove.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{F9EB11A8-6AFB-4b0c-B1DF-163281879CD7}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/cursor.htm")]
	public sealed class AddCursor : TraceBaseCommand, IStandardCommand
	{		
		public AddCursor() : base(Strings.FindValueByMouse, Strings.FindValueByMouse, 0, LoadIcon("MouseSmall.ico"), LoadIcon("MouseLarge.ico") )
		{		
		}

		#region ICommand members

		public bool Enabled
		{
			get 
			{
				return true;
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
				// With 0 or 1 cursors a run adds one; with 2 the next run takes the removal branch
				// instead of adding a third.
				if (editor.GetNumFCursors() < 2)
				{
					editor.AddFCursor();
				}
				else
				{
					editor.RemoveFCursors();
				}
			}
		}
	}
}
