/*
 * Prints the editor view currently in front. After the usual batch checks it shows a print dialog
 * preloaded from the stored page and printer settings and saves the chosen printer settings. If
 * the front view implements IPrintable or IPrintableEx, it prints that view through a
 * SingleEditorPrintDocument; otherwise it reports that the view cannot be printed. Unlike the
 * documentation command, this dialog allows printing only the selection.
 */
using System;
using System.Drawing; // Icon

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects; // IEditor
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{7D2665C9-3F4A-4df1-A514-899FB70DF440}")]
	[AssociatedOnlineHelpTopicAttribute("core.PrintEngine.Print.chm::/Print....htm")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Print.htm")]
	public class PrintCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] {"print", "print"};

		#region Interface

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}
		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description 
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintCommandDescription");
			}
		}
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintCommandName");
			}
		}

		/// <summary>
		/// Requires both a frame and a front editor view, which is the same object ExecuteBatch
		/// prints.
		/// </summary>
		public bool Enabled
		{
			get { return SystemInstances.Engine.Frame != null && SystemInstances.Engine.Frame.EditorViewInFront != null; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

            System.Drawing.Printing.PageSettings pageSettings;
            System.Drawing.Printing.PrinterSettings printerSettings;
			OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);

			using System.Windows.Forms.PrintDialog dialog = new System.Windows.Forms.PrintDialog();
			dialog.AllowPrintToFile = true;
			// Selection is offered here, and the resulting PrintRange becomes the selection flag
			// for the print document below.
			dialog.AllowSelection = true;
			dialog.AllowSomePages = false;
			dialog.PrinterSettings = printerSettings;
			
			// Cancelling the dialog leaves the method with no printing, no message and no change
			// to the settings.
			if (dialog.ShowDialog(SystemInstances.FrameForm) == System.Windows.Forms.DialogResult.OK)
			{
				// Settings are persisted before the printability check, so they are kept even when
				// the error message below is shown.
				OptionsHelper.SetPageAndPrinterSettings(pageSettings, dialog.PrinterSettings);
				if (SystemInstances.Engine.Frame.EditorViewInFront is Core.Printing.IPrintable
				    || SystemInstances.Engine.Frame.EditorViewInFront is Core.Printing.IPrintableEx)
				{
					// The second argument is true only when the user picked Selection in the
					// dialog; for example, PrintRange.AllPages gives false.
					SingleEditorPrintDocument document = new SingleEditorPrintDocument(SystemInstances.Engine.Frame.EditorViewInFront, dialog.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.Selection, PELTELOR.ElreVia.Core.Printing.PrintType.SingleEditor, false);
					// try/finally disposes the document even when Print throws; the exception
					// itself is not caught here and propagates to the caller.
					try
					{
						document.Print();
					}
					finally
					{
						document.Dispose();
					}
					return;
				}

				string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotPrintThisEditorView");
				SystemInstances.Engine.MessageService.Error(message);
				return;
			}
		}

		public void AddedToUI()
		{
		}

		public System.Drawing.Icon SmallIcon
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

		public Guid Category
		{
			get { return PrintCommandsCategory.TypeGuid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
}
