/*
 * Provides the user command that prints a documentation set for the primary project. ExecuteBatch
 * first asks, through DocumentProjectDialog, which objects to include and whether to add a title
 * page and a table of contents. It then shows a print dialog preloaded from the stored page and
 * printer settings, writes the chosen printer settings back, and prints a
 * DocumentProjectPrintDocument while a lengthy-operation progress callback runs. Cancelling either
 * dialog ends the command without printing, and print errors are shown as messages instead of
 * propagating.
 */
using System;
using System.Drawing; // Icon

using System.Windows.Forms;
using System.Drawing.Printing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects; // IEditor
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{06AF8574-32BA-4ef2-A9FA-DA024E0A9311}")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Document.htm")]
	[AssociatedOnlineHelpTopicAttribute("core.PrintEngine.Print.chm::/Document....htm")]
	public class DocumentCommand : IStandardCommand
	{
		/// <summary>
		/// Two-word name under which the command is reached in batch mode; it is also passed to the
		/// batch exceptions so they can name the command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"print", "document"};

		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		/// <summary>
		/// Shown in menus and toolbars but never in context menus.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DocumentCommandDescription");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DocumentCommandName");
			}
		}

		/// <summary>
		/// Available only while a primary project is open, since the printed document is built from
		/// that project's objects.
		/// </summary>
		public bool Enabled
		{
            get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// A null Frame means there is no interactive UI, and this command depends on modal
			// dialogs, so it refuses to run.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			DocumentProjectDialog dlg = new DocumentProjectDialog();
			// dlg is not in a using block, so every exit path disposes it by hand: this one, the
			// print-dialog cancel and the finally block below.
			if (dlg.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
			{
				dlg.Dispose();
				return;
			}

			
            System.Drawing.Printing.PageSettings pageSettings;
            System.Drawing.Printing.PrinterSettings printerSettings;
			OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);

			using PrintDialog pdialog = new PrintDialog();
			pdialog.AllowPrintToFile = true;
			pdialog.AllowSelection = false;
			pdialog.AllowSomePages = false;
			pdialog.PrinterSettings = printerSettings;
			
			if(pdialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
			{
				dlg.Dispose();
				return;
			}

			// Only the printer settings came from the dialog; the page settings are written back
			// as they were loaded.
			OptionsHelper.SetPageAndPrinterSettings(pageSettings, pdialog.PrinterSettings);
			IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();

			try
			{
				using (DocumentProjectPrintDocument document = new DocumentProjectPrintDocument(dlg.SelectedObjects, dlg.TitlePage, dlg.Toc, PrintType.DocumentProject, progress, false))
				{
					document.Print();
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				dlg.Dispose();
				if(progress != null)
					progress.Finish();
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PrintEngine.Resources.PrintSmall.ico");
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		public Guid Category
		{
			get { return PrintCommandsCategory.TypeGuid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}
}
