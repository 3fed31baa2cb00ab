/*
 * Offers the documentation printing of DocumentCommand as a service. Callers pass the object GUIDs
 * and the title-page and table-of-contents flags directly, so no selection dialog is shown.
 * Document prints after a printer dialog seeded from the stored settings, while PreviewDocument
 * builds the same kind of document and shows it in a preview dialog instead.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{688BAB36-A415-4322-9734-AC580C921B73}")]
	public class DocumentService : IDocumentService2
	{
		#region IDocumentService Members

		public void Document(Guid[] guidObjectsToDocument, bool bTitlePage, bool bTableOfContents)
		{
			System.Drawing.Printing.PageSettings pageSettings;
			System.Drawing.Printing.PrinterSettings printerSettings;
			OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);

			using PrintDialog pdialog = new PrintDialog();
			pdialog.AllowPrintToFile = true;
			pdialog.AllowSelection = false;
			pdialog.AllowSomePages = false;
			pdialog.PrinterSettings = printerSettings;
			
			if(pdialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
				return;

			// The new printer choice is persisted before printing starts, so it is kept even if
			// printing fails.
			OptionsHelper.SetPageAndPrinterSettings(pageSettings, pdialog.PrinterSettings);
			IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();

			try
			{
				using(DocumentProjectPrintDocument document = new DocumentProjectPrintDocument(guidObjectsToDocument, bTitlePage, bTableOfContents, PrintType.DocumentProject, progress, false))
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
				if(progress != null)
					progress.Finish();
			}
		}

		/// <summary>
		/// Progress is reported through the preview dialog rather than the engine, and the dialog
		/// is shown modally over parentWindow.
		/// </summary>
		public void PreviewDocument(IWin32Window parentWindow, Guid[] guidObjectsToDocument, bool bTitlePage, bool bTableOfContents)
		{
			OurPrintPreviewDialog printDlg = new OurPrintPreviewDialog();
			IProgressCallback progress = printDlg.StartLengthyOperation();

			// document stays null if its constructor throws, which is why the finally block checks
			// it before disposing.
			DocumentProjectPrintDocument document = null;
			try
			{
				document = new DocumentProjectPrintDocument(guidObjectsToDocument, bTitlePage, bTableOfContents, PrintType.DocumentProject, progress, false);

				printDlg.Document = document;
				printDlg.ShowDialog(parentWindow);
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				if(progress != null)
					progress.Finish();
				if(document != null)
					document.Dispose();
				printDlg.Dispose();
			}
		}

		#endregion
	}
}
