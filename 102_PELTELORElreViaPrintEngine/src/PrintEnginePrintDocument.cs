/*
 * Renders an IPrintableObject into one temporary page file per page for OurPrintDocument.
 * CreateEmfFiles gets a painter from the object, then for each page creates a file sized to the
 * content area against the measurement device context, lets the painter draw into it in tenths of
 * a millimetre, and saves it, until the painter reports no more pages. Every page is tagged with
 * the object's Caption as its chapter. No page is a title page.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PrintEngine
{
  internal class PrintEnginePrintDocument : OurPrintDocument
  {
    #region Construction

    public PrintEnginePrintDocument(IPrintableObject printableObject, bool bSelectionOnly,
      bool bAllowFallbackToDefaultPrinter) : base(bAllowFallbackToDefaultPrinter)
    {
      if (printableObject == null)
        throw new ArgumentNullException("printableObject");
      _printableObject = printableObject;
      _bSelectionOnly = bSelectionOnly;
    }

    #endregion
    #region Implementation

    protected override bool CreateEmfFiles()
    {
      IPrintPainterEx printPainter;
      printPainter = new PrintPainterWrapper(_printableObject.CreatePrintPainter(_bSelectionOnly));
      if (printPainter == null)
        return true;
      int nDummy;
      bool bMorePages;
      bMorePages = true;
      string stChapter = _printableObject.Caption;
      PrintContext printContext = new PrintContext();
      // Page numbers given to the painter start at 1.
      printContext.CurrentPage = 1;
      // The loop body runs at least once, so even an object with nothing to print yields one page.
      while (bMorePages)
      {
        printContext.FullPageRect = _contentRect;
        printContext.ThisPageRect = _contentRect;
        // The device context is released as soon as the page file exists and before any drawing on
        // the page's Graphics starts.
        IntPtr hDC = _measurementGraphics.GetHdc();
        // Times 10 converts tenths to hundredths of a millimetre. A width of 1651 becomes 16510.
        Rectangle contentRectHimetric = new Rectangle(
          _contentRect.X * 10, _contentRect.Y * 10, _contentRect.Width * 10, _contentRect.Height * 10);
        string stEmfFilePath = Common.GetTempEmfFileName();
        _metafilePaths.Add(stEmfFilePath);
        _metafilePathToFirstChapter[stEmfFilePath] = stChapter;
        _metafilePathToChapters[stEmfFilePath] = new LList<string>();
        _metafilePathToChapters[stEmfFilePath].Add(stChapter);
        using (Image emf = Common.CreatePage(stEmfFilePath, hDC, contentRectHimetric))
        {
          _measurementGraphics.ReleaseHdc(hDC);
          using (Graphics g = Common.GetPageGraphics(emf, contentRectHimetric))
          {
            Common.SetTenthsOfMillimetre(g, emf is Bitmap, 1f);
            printContext.Graphics = g;
            bMorePages = printPainter.PrintPage(printContext, out nDummy);
            printContext.CurrentPage++;
          }
          Common.SavePage(emf, stEmfFilePath);
        }
      }
      return true;
    }

    protected override bool IsTitlePage(int nCurrentPage)
    {
      return false;
    }

    #endregion
    #region Members

    private IPrintableObject _printableObject;
    private bool _bSelectionOnly;

    #endregion
  }
}
