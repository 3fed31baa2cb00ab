/*
 * A trace command that loads a trace from a file the user picks. DoCreateBatchArguments shows an
 * open dialog seeded from the last trace path and returns the chosen name as the single batch
 * argument, or an empty string on cancel. DoExecuteBatch then loads that path into the editor in
 * front and reports failures through the message service. The same load can run as the batch
 * command "trace load".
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
    [TypeGuid("{7169B8A8-AFF7-42f4-A23D-B86DE0BCA6D8}")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/load_trace.htm")]
	public sealed class LoadTrace : TraceBaseCommand, IStandardCommand
	{		
		/// <summary>
		/// One batch argument, the file path; ExecuteBatch in the base class enforces that count.
		/// </summary>
		public LoadTrace() : base(Strings.LoadTraceMenueName, Strings.LoadTraceDescription, 1, null, null)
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
			using (OpenFileDialog dlgFileOpen = new OpenFileDialog())
			{
				dlgFileOpen.Filter = Strings.FileFilterTrace + "|" + Strings.FileFilterCSV;
				dlgFileOpen.Title = Strings.FileOpenTitle;
				dlgFileOpen.DefaultExt = "trace";
				dlgFileOpen.CheckFileExists = true;
				string stPath = UserOptions.LastTraceFilePath;
				if (CH.IsSyntacticallyValidPath(stPath))
				{
					string stExt = Path.GetExtension(stPath);
					// A .csv path also selects the second filter so CSV files are listed; any
					// other extension only reuses the path's folder.
					if (stExt == ".trace" || stExt == ".csv")
					{
						if (stExt == ".csv")
							dlgFileOpen.FilterIndex = 2;
						dlgFileOpen.FileName = stPath;
					}
					else
					{
						dlgFileOpen.InitialDirectory = Path.GetDirectoryName(stPath);
					}
				}
				else
				{
					dlgFileOpen.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}

				ITraceEditor editor = ActiveTrace;
				if (dlgFileOpen.ShowDialog(editor.Control) == DialogResult.OK)
				{
					stFileName = dlgFileOpen.FileName;
					// Only a confirmed choice updates the remembered path; on cancel the empty
					// name is returned and execution does nothing.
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
					string error;
					// A false result carries its reason in error and is shown with the path, while
					// an exception gets the generic message below; finally restores the cursor
					// either way.
					if (!editor.LoadTrace(stPath, out error))
					{
						string stMessage = string.Format(Strings.TraceLoadFileInvalid_2, stPath, error);
						SystemInstances.Engine.MessageService.Error(stMessage);
					}
				}
				catch
				{
					SystemInstances.Engine.MessageService.Error(Strings.TraceLoadError);
				}
				finally
				{
					editor.Control.Cursor = Cursors.Default;
				}
			}
		}

		public override string[] BatchCommand
		{
			get { return new string[] { "trace", "load"}; }
		}
	}
}
