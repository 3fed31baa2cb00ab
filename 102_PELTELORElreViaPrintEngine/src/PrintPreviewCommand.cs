/*
 * Shows a print preview of the editor view in front. When that view implements IPrintable or
 * IPrintableEx, a SingleEditorPrintDocument is built for it and shown in a modal preview dialog
 * whose progress callback runs during the preview. Errors are reported as messages, and the
 * progress, document and dialog are released afterwards. A view that cannot be printed only
 * produces an error message.
 */
using System;
using System.Drawing; // Icon

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects; // IEditor
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{4DAE020B-79A4-4CDE-AF3D-0FD1D276E887}")]
	public class PrintPreviewCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] {"print", "printpreview"};

		#region Interface

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		/// <summary>
		/// Visible everywhere except context menus.
		/// </summary>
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
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintPreviewCommandDescription");
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintPreviewCommandName");
			}
		}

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

			// The same printability test as PrintCommand, but no print dialog or stored settings
			// are involved.
			if (SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.Core.Printing.IPrintable
			    || SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.Core.Printing.IPrintableEx)
			{
				OurPrintPreviewDialog printDlg = new OurPrintPreviewDialog();

				Core.IProgressCallback progress = printDlg.StartLengthyOperation();

				// Declared outside the try block so finally can dispose it; it stays null if
				// construction fails.
				SingleEditorPrintDocument document = null;
				try
				{
					// Selection is passed as false, matching an all-pages print in PrintCommand.
					document = new SingleEditorPrintDocument(SystemInstances.Engine.Frame.EditorViewInFront, false, PELTELOR.ElreVia.Core.Printing.PrintType.SingleEditor, false);
					printDlg.Document = document;
					printDlg.ShowDialog(SystemInstances.FrameForm);
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
				finally
				{
					// The progress callback is finished before the document and the dialog are
					// disposed.
					if (progress != null)
						progress.Finish();
					if (document != null)
						document.Dispose();
					printDlg.Dispose();
				}
			}
			else
			{
				string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotPrintThisEditorView");
				SystemInstances.Engine.MessageService.Error(message);
			}
		}

		public void AddedToUI()
		{
		}
		   
		/// <summary>
		/// Returns no icon, so LargeIcon, which forwards here, is null as well.
		/// </summary>
		public System.Drawing.Icon SmallIcon 
		{
			get
			{
				return null;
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
