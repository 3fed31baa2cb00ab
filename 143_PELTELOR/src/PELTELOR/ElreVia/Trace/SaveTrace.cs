/*
 * A trace command that saves the trace of the editor in front to a file the user picks.
 * DoCreateBatchArguments shows a save dialog seeded from the last trace path and returns the
 * chosen name as the single batch argument, or an empty string on cancel. DoExecuteBatch writes to
 * that path under a wait cursor. The batch form is "trace save".
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.IO;


namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{28015CFA-91CB-47ad-9E91-22FAD58BD53B}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/save_trace.htm")]
	public sealed class SaveTrace : TraceBaseCommand, IStandardCommand
	{		
		public SaveTrace() : base(Strings.SaveTraceMenueName, Strings.SaveTraceDescription, 1, null, null)
		{
		}

		#region ICommand members
		
		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu( bContextMenu );
		}

		public bool Enabled
		{
			get { return ActiveTrace != null; }
		}
		#endregion

		protected override string[] DoCreateBatchArguments()
		{
			string stFileName = "";
			using (SaveFileDialog dlgFileSave = new SaveFileDialog())
			{
				dlgFileSave.Filter = Strings.FileFilterTrace + "|" + Strings.FileFilterTxt;
				dlgFileSave.Title = Strings.FileSaveTitle;
				dlgFileSave.DefaultExt = "trace";
				// False so that a new, not yet existing file name can be entered.
				dlgFileSave.CheckFileExists = false;
				string stPath = UserOptions.LastTraceFilePath;
				if (CH.IsSyntacticallyValidPath(stPath))
				{
					string stExt = Path.GetExtension(stPath);
					if (stExt == ".trace")
					{
						dlgFileSave.FileName = stPath;
					}
					else if (stExt == ".txt")
					{
						dlgFileSave.FileName = stPath;
						dlgFileSave.DefaultExt = "txt";
						dlgFileSave.FilterIndex = 2;
					}
					else
					{
						// For any other extension, only the folder of the last path is reused.
						dlgFileSave.InitialDirectory = Path.GetDirectoryName(stPath);
					}
				}
				else
				{
					dlgFileSave.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}
				ITraceEditor editor = ActiveTrace;
				if (dlgFileSave.ShowDialog(editor.Control) == DialogResult.OK)
				{
					stFileName = dlgFileSave.FileName;
					UserOptions.LastTraceFilePath = stFileName;
				}
			}
			return new string[] { stFileName };
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			string stPath = arguments[0];
			ITraceEditor editor = ActiveTrace;
			if (editor != null && stPath != "")
			{
				try
				{
					editor.Control.Cursor = Cursors.WaitCursor;
					// There is no catch here, so exceptions from SaveTrace reach the caller;
					// finally still resets the cursor.
					editor.SaveTrace(stPath);
				}
				finally
				{
					editor.Control.Cursor = Cursors.Default;
				}
			}
		}

		public override string[] BatchCommand
		{
			get { return new string[] { "trace", "save" }; }
		}
	}
}
