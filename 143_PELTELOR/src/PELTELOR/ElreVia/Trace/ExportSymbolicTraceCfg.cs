/*
 * Implements the batch command "trace ExportSymbolicConfig", which writes the active trace's
 * symbolic configuration to a file. When run interactively, DoCreateBatchArguments shows a
 * settings dialog and then a save dialog, and it returns one path argument. An empty path means
 * the dialogs were cancelled or no trace was active, and DoExecuteBatch then does nothing. The
 * chosen path is stored in user options so that it prefills the next save dialog.
 */
using System;

using System.IO;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.Trace
{
	[Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.TraceEditor.Trace.chm::/export_symbolic_trace_config.htm")]
	[TypeGuid("{D704ADF2-6117-406E-8841-7C553CB078D9}")]
	public sealed class ExportSymbolicTraceCfg : TraceBaseCommand, Core.Commands.IStandardCommand
	{		
		public ExportSymbolicTraceCfg() : base
			(
				Strings.Cmd_ExportSymbolicTraceCfg_Name,
				Strings.Cmd_ExportSymbolicTraceCfg_Desc,
				1,
				null, null
			)
		{
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}

		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				// The command stays greyed out until the trace record holds at least one signal.
				return (trace != null && trace.Record.Signals.Count > 0);
			}
		}

		protected override string[] DoCreateBatchArguments()
		{
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			if(trace == null) return new string[] { String.Empty };
			
			//settings ...
			using(ExportSymbolicTraceConfig dlg = new ExportSymbolicTraceConfig())
			{
				// Only the OK/cancel result of the settings dialog is read in this method.
				if(dlg.ShowDialog(trace.Control) != DialogResult.OK)
					return new string[] { String.Empty };
			}

			//ask for file-path...
			string stFilePath = String.Empty;
			using(SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = Strings.FileFilterTraceConfig;
				dlg.Title = Strings.FileExportSymbolicTraceConfigTitle;
				dlg.DefaultExt = "traceconfig";
				dlg.CheckFileExists = false;

				string stTraceConfigFile = UserOptions.LastTraceConfigFilePath;
				// A remembered path ending in .traceconfig preselects that file. Any other valid
				// path only sets the starting folder, and an invalid or missing path falls back to
				// the Personal folder.
				if(CH.IsSyntacticallyValidPath(stTraceConfigFile))
				{
					string ext = Path.GetExtension(stTraceConfigFile);
					if(ext == ".traceconfig") dlg.FileName = stTraceConfigFile;
					else dlg.InitialDirectory = Path.GetDirectoryName(stTraceConfigFile);
				}
				else 
					dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				if(dlg.ShowDialog(trace.Control) == DialogResult.OK)
				{
					stFilePath = dlg.FileName;
					UserOptions.LastTraceConfigFilePath = stFilePath;
				}
			}

			return new string[] { stFilePath };
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			string stFilePath = arguments[0];
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			
			if( trace!=null && stFilePath != String.Empty)
			{
				try
				{
					trace.
						Control.Cursor = System.Windows.Forms.Cursors.WaitCursor;

					trace.ExportSymbolicTraceConfig(stFilePath);
				}
				finally
				{
					trace.Control.Cursor = System.Windows.Forms.Cursors.Default;
				}
			}
		}

		public override string[] BatchCommand
		{
			get { return new string[] { "trace", "ExportSymbolicConfig" }; }
		}
	}
}
