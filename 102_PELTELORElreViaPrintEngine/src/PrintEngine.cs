/*
 * Prints an IPrintableObject after the user confirms the printer in a PrintDialog. The stored page
 * and printer settings seed the dialog, page ranges are not offered, and Selection is offered only
 * when the object allows it. Cancelling prints nothing. The document is disposed even if printing
 * throws.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Printing;

namespace PELTELOR.ElreVia.PrintEngine
{
  [TypeGuid("{6A26B555-F67E-4e21-B117-FABA5BCE1B79}")]
  internal class PrintEngine : IPrintEngine
  {
    #region IPrintEngine Members

    public void Print(IPrintableObject printableObject)
    {
      if (printableObject == null)
        throw new ArgumentNullException("printableObject");
      System.Drawing.Printing.PageSettings pageSettings;
      System.Drawing.Printing.PrinterSettings printerSettings;
      OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);
      using (PrintDialog printDialog = new PrintDialog())
      {
        printDialog.AllowPrintToFile = true;
        printDialog.AllowSelection = printableObject.AllowSelection();
        printDialog.AllowSomePages = false;
        printDialog.PrinterSettings = printerSettings;
        if (printDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
        {
          // Saved before the document is built, because its base constructor reads the page and
          // printer settings back from the options.
          OptionsHelper.SetPageAndPrinterSettings(pageSettings, printDialog.PrinterSettings);
          PrintEnginePrintDocument printDocument = new PrintEnginePrintDocument(printableObject,
            printDialog.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.Selection, false);
          try
          {
            printDocument.Print();
          }
          finally
          {
            printDocument.Dispose();
          }
        }
      }
    }

    #endregion
  }
}
