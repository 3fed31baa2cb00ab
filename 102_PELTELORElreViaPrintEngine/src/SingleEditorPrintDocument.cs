/*
 * Renders an editor view into one temporary page file per page for OurPrintDocument. The
 * constructor accepts only views that implement IPrintable or IPrintableEx. CreateEmfFiles gets a
 * painter for either the whole content or the current selection, labels every page with a chapter
 * name such as "TypeName: ObjectName" built from the edited object, and passes the chosen print
 * type to the painter. It then renders pages one by one, each against the measurement device
 * context, until the painter reports that it is done. No page is a title page.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PrintEngine
{
  internal class SingleEditorPrintDocument : OurPrintDocument
  {
    #region Construction

    public SingleEditorPrintDocument(IEditorView editorView, bool bSelectionOnly, PrintType printType,
      bool bAllowFallbackToDefaultPrinter) : base(bAllowFallbackToDefaultPrinter)
    {
      if (editorView == null)
        throw new ArgumentNullException("editorView");
      if (!(editorView is IPrintable) && !(editorView is IPrintableEx))
        throw new ArgumentException("The editor view is not printable.");
      _editorView = editorView;
      _bSelectionOnly = bSelectionOnly;
      _printType = printType;
    }

    #endregion
    #region Implementation

    protected override bool CreateEmfFiles()
    {
      // Without a selection, the painter receives start -1 and length 0.
      long lSelStart = -1;
      int nSelLength = 0;
      if (_bSelectionOnly)
        _editorView.GetSelection(out lSelStart, out nSelLength);
      IPrintPainterEx printPainter = null;
      // A view implementing both interfaces is handled through IPrintable, because that branch is
      // checked first.
      if (_editorView is IPrintable)
      {
#pragma warning disable 618
        printPainter = new PrintPainterWrapper(((IPrintable)_editorView).CreatePrintPainter(lSelStart, nSelLength));
#pragma warning restore 618
      }
      else if (_editorView is IPrintableEx)
      {
        printPainter = new PrintPainterWrapper(((IPrintableEx)_editorView).CreatePrintPainter(lSelStart, nSelLength));
      }
      if (printPainter == null)
        return true;
      int nDummy;
      bool bMorePages;
      bMorePages = true;
      // The same chapter name is used for every page of this view.
      string stChapter = GetChapterNameForObject(_editorView.Editor.ProjectHandle, _editorView.Editor.ObjectGuid);
      PrintContext printContext = new PrintContext();
      printContext.CurrentPage = 1;
      printContext.TypeOfPrint = _printType;
      // The body runs at least once, so at least one page file is always produced.
      while (bMorePages)
      {
        printContext.FullPageRect = _contentRect;
        printContext.ThisPageRect = _contentRect;
        // The device context is released once the page file is created, before drawing begins on
        // it.
        IntPtr hDC = _measurementGraphics.GetHdc();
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
            // The painter draws in tenths of a millimetre at a scale of 1. The second argument
            // says whether the page is a bitmap rather than a metafile.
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

    private IEditorView _editorView;
    private bool _bSelectionOnly;
    private PrintType _printType;

    #endregion
  }
}
