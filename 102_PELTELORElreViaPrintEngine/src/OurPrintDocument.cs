/*
 * Prints a project document in two passes: every page is first rendered into a temporary file, and
 * those files are then replayed one per PrintPage event inside the page's content area, with a
 * header and footer drawn around them. OnBeginPrint resets the shared page lists and the
 * measurement graphics, then calls the subclass's CreateEmfFiles, which must add one file path per
 * page to _metafilePaths in page order, plus chapter entries. OnPrintPage walks that list with
 * _nCurrentPage, and OnEndPrint hands the files to CleanUp. The constructor reads page, printer,
 * header and footer options and the primary project's file facts once, and ResolvePlaceholders
 * puts those facts into header and footer text. Every layout length here is in tenths of a
 * millimetre.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PrintEngine
{
  /// <summary>
  /// Subclasses supply the page rendering (CreateEmfFiles) and decide which pages are title pages,
  /// which get no header or footer.
  /// </summary>
  internal abstract class OurPrintDocument : PrintDocument
  {
    #region Construction

    public OurPrintDocument(bool bAllowFallbackToDefaultPrinter)
    {
      OptionsHelper.GetPageAndPrinterSettings(out _pageSettings, out _printerSettings);
      // When fallback is allowed, an invalid stored printer is replaced by a fresh
      // PrinterSettings, which refers to the system default printer.
      if (bAllowFallbackToDefaultPrinter && !_printerSettings.IsValid)
        _printerSettings = new PrinterSettings();
      _header = OptionsHelper.GetHeader();
      _footer = OptionsHelper.GetFooter();
      _titlePage = OptionsHelper.GetTitlePage();
      _documentSettings = OptionsHelper.DocumentSettings;
      DefaultPageSettings = _pageSettings;
      DocumentName = Path.GetFileName(SystemInstances.Engine.Projects.PrimaryProject.Path);
      PrinterSettings = _printerSettings;
      PrintController = new StandardPrintController();
      // Margins and paper size are in hundredths of an inch, and multiplying by 2.54 gives tenths
      // of a millimetre. For example, Letter paper 850 wide with 100 margins on each side gives X
      // = 254 and Width = (850 - 200) * 2.54 = 1651.
      _contentRect = new Rectangle((int)(_pageSettings.Margins.Left * 2.54f), (int)(_pageSettings.Margins.Top * 2.54f),
        (int)((PageSize.Width - _pageSettings.Margins.Left - _pageSettings.Margins.Right) * 2.54f),
        (int)((PageSize.Height - _pageSettings.Margins.Top - _pageSettings.Margins.Bottom) * 2.54f));
      // The content starts below the header plus a 100-unit (10 mm) gap, and its height loses the
      // header, the footer and both gaps. With a header of 300 and a footer of 200, Y grows by 400
      // and Height shrinks by 700.
      _contentRect.Y += _header.CalculateTotalHeight() + 100;
      _contentRect.Height -= _header.CalculateTotalHeight() + _footer.CalculateTotalHeight() + 200;
      // If anything below fails, such as a missing project file, every file placeholder becomes
      // "?" and project info stays null, so printing still goes ahead.
      try
      {
        FileInfo fileInfo = new FileInfo(SystemInstances.Engine.Projects.PrimaryProject.Path);
        _stSize = GetFileSizeText(fileInfo.Length);
        // The short 8.3 form of the path is written into a 261-character buffer, and the same
        // capacity is passed to the call.
        StringBuilder lpszLongPath = new StringBuilder(261);
        Kernel32.GetShortPathName(fileInfo.FullName, lpszLongPath, 261u);
        _stMsdosName = lpszLongPath.ToString();
        // Dates and times use the current culture's short formats.
        _stCreated = fileInfo.CreationTime.ToShortDateString() + " " + fileInfo.CreationTime.ToShortTimeString();
        _stChanged = fileInfo.LastWriteTime.ToShortDateString() + " " + fileInfo.LastWriteTime.ToShortTimeString();
        _stLastAccess = fileInfo.LastAccessTime.ToShortDateString() + " " + fileInfo.LastAccessTime.ToShortTimeString();
        _stAttributes = GetFileAttributesString(fileInfo);
        _stProfile = GetProfileString();
        //project information object
        if (SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle,
          GUID_PROJECTINFOOBJECT))
        {
          // The project info object is read only when the object manager reports that it exists in
          // the primary project.
          IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle,
            GUID_PROJECTINFOOBJECT);
          Debug.Assert(metaObject != null);
          // If the object is not an IProjectInfoObject, the cast yields null, and the project
          // placeholders such as {Title} stay unreplaced in the text.
          _projectInfo = metaObject.Object as IProjectInfoObject;
        }
      }
      catch
      {
        _stSize = "?";
        _stMsdosName = "?";
        _stCreated = "?";
        _stChanged = "?";
        _stLastAccess = "?";
        _stAttributes = "?";
        _stProfile = "?";
        _projectInfo = null;
      }
    }

    /// <summary>
    /// Picks the largest binary unit below the next threshold. The KB, MB and GB patterns get the
    /// scaled value as {0} and the raw byte count as {1}, while the B pattern gets only the count.
    /// For example, 1536 bytes selects KB_Pattern with 1.5 and 1536.
    /// </summary>
    private static string GetFileSizeText(long nFileSize)
    {
      if (nFileSize < 1024)
        return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "B_Pattern"), nFileSize);
      if (nFileSize < 1048576)
        return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "KB_Pattern"), (float)nFileSize / 1024.0f, nFileSize);
      if (nFileSize < 1073741824)
        return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MB_Pattern"), (float)nFileSize / 1048576.0f, nFileSize);
      return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GB_Pattern"), (float)nFileSize / 1073741824.0f, nFileSize);
    }

    /// <summary>
    /// Builds the letters in the fixed order R, H, A, S, leaving out any unset flag. A read-only
    /// archived file gives "RA", and a file with none of these flags gives an empty string.
    /// </summary>
    private static string GetFileAttributesString(FileInfo fileInfo)
    {
      Debug.Assert(fileInfo != null);
      string attributes = string.Empty;
      if ((fileInfo.Attributes & FileAttributes.ReadOnly) != 0)
        attributes += "R";
      if ((fileInfo.Attributes & FileAttributes.Hidden) != 0)
        attributes += "H";
      if ((fileInfo.Attributes & FileAttributes.Archive) != 0)
        attributes += "A";
      if ((fileInfo.Attributes & FileAttributes.System) != 0)
        attributes += "S";
      return attributes;
    }

    /// <summary>
    /// Returns "?" when there is no primary project, when GetProfile fails, or when it gives no
    /// name.
    /// </summary>
    private static string GetProfileString()
    {
      IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
      Profile profile = null;
      string profileName = null;
      if (primaryProject != null && primaryProject.GetProfile(ref profile, ref profileName) && profileName != null)
        return profileName;
      return "?";
    }

    #endregion
    #region Implementation

    /// <summary>
    /// Called once per print run from OnBeginPrint, after the lists and _measurementGraphics are
    /// ready. Returning false cancels the run.
    /// </summary>
    protected abstract bool CreateEmfFiles();

    /// <summary>
    /// The collected files are deleted on a new thread so that ending the print does not wait on
    /// the disk, and each delete error is ignored. The thread gets the list object before the field
    /// is cleared, so clearing the field does not affect it.
    /// </summary>
    protected void CleanUp()
    {
      new Thread(new ParameterizedThreadStart((object paths) =>
      {
        foreach (string path in paths as LList<string>)
        {
          try
          {
            File.Delete(path);
          }
          catch { }
        }
      })).Start(_metafilePaths);
      _metafilePaths = null;
      _metafilePathToFirstChapter = null;
      _metafilePathToChapters = null;
      if (_measurementGraphics != null)
      {
        _measurementGraphics.Dispose();
        _measurementGraphics = null;
      }
    }

    /// <summary>
    /// nCurrentPage is zero-based, the same index used into _metafilePaths.
    /// </summary>
    protected abstract bool IsTitlePage(int nCurrentPage);

    #endregion
    #region OurPrintDocument Members

    protected override void OnBeginPrint(PrintEventArgs e)
    {
      // Print to file: on Windows the spooler asks for the output file. Mono's printing service
      // writes to PrintFileName and, with none, ends the program, so under Mono it is asked here.
      if (Common.PagesAsBitmaps && !PrintController.IsPreview && PrinterSettings.PrintToFile)
      {
        using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
        {
          dialog.FileName = PrinterSettings.PrintFileName;
          if (dialog.ShowDialog(SystemInstances.FrameForm) != System.Windows.Forms.DialogResult.OK)
          {
            e.Cancel = true;
            return;
          }
          PrinterSettings.PrintFileName = dialog.FileName;
        }
      }
      base.OnBeginPrint(e);
      // Fresh collections for each run, so printing the same document again (for example after a
      // preview) starts with no pages.
      _metafilePaths = new LList<string>();
      _metafilePathToFirstChapter = new LDictionary<string, string>();
      _metafilePathToChapters = new LDictionary<string, LList<string>>();
      // With pages as bitmaps (Mono, see Common.PagesAsBitmaps) a bitmap's graphics stands in.
      _measurementGraphics = Common.PagesAsBitmaps ? Graphics.FromImage(new Bitmap(1, 1)) : _printerSettings.CreateMeasurementGraphics();
      // Reset because OnPrintPage uses this counter as its index into _metafilePaths.
      _nCurrentPage = 0;
      // All pages are rendered here, before the first PrintPage event.
      e.Cancel = !CreateEmfFiles();
    }

    protected override void OnEndPrint(PrintEventArgs e)
    {
      base.OnEndPrint(e);
      // Runs after every run, preview included, so the files of one run are never reused by the
      // next.
      CleanUp();
    }

    /// <summary>The page's size in hundredths of an inch, from its paper as turned: Mono's
    /// PageSettings.Bounds leaves the margins out, and the content came out narrower by them.</summary>
    private Size PageSize
    {
      // Landscape swaps the paper's sides, so Letter (850 × 1100) becomes 1100 × 850.
      get { return _pageSettings.Landscape ? new Size(_pageSettings.PaperSize.Height, _pageSettings.PaperSize.Width) : new Size(_pageSettings.PaperSize.Width, _pageSettings.PaperSize.Height); }
    }

    protected override void OnPrintPage(PrintPageEventArgs e)
    {
      base.OnPrintPage(e);
      // Mono's printer hands the same Graphics to every page: its state is put back after the page.
      System.Drawing.Drawing2D.GraphicsState pageState = e.Graphics.Save();
      // Mono's preview draws each page into a bitmap, a pixel a hundredth of an inch. Its printer
      // page (PostScript) is in points under the unit Display, which libgdiplus converts for lines
      // but not for text (text landed 100/72 too far right and down, the footer's off the page):
      // there the unit is the point, and like a bitmap it ignores PageScale.
      if (Common.PagesAsBitmaps && !PrintController.IsPreview)
        e.Graphics.PageUnit = GraphicsUnit.Point;
      // The ratio passed is a tenth of a millimetre in the current page unit: 72/254 of a point,
      // or 100/254 of a hundredth of an inch. After this call, the rectangles below are in tenths
      // of a millimetre.
      Common.SetTenthsOfMillimetre(e.Graphics, true, e.Graphics.PageUnit == GraphicsUnit.Point ? 72f / 254f : 100f / 254f);
      if (!IsTitlePage(_nCurrentPage))
      {
        string stChapter;
        // The header shows the page's first chapter. A page with no entry gets an empty string,
        // because ResolvePlaceholders asserts a non-null chapter.
        _metafilePathToFirstChapter.TryGetValue(_metafilePaths[_nCurrentPage], out stChapter);
        if (stChapter == null)
          stChapter = string.Empty;
        Rectangle headerRectangle = new Rectangle(
          (int)(_pageSettings.Margins.Left * 2.54f),
          (int)(_pageSettings.Margins.Top * 2.54f),
          _contentRect.Width,
          _header.CalculateTotalHeight());
        // The footer band ends at the bottom margin. With paper height 1100, bottom margin 100 and
        // footer height 200, Y = 1000 * 2.54 - 200 = 2340.
        Rectangle footerRectangle = new Rectangle(
          (int)(_pageSettings.Margins.Left * 2.54f),
          (int)((PageSize.Height - _pageSettings.Margins.Bottom) * 2.54f) - _footer.CalculateTotalHeight(),
          _contentRect.Width,
          _footer.CalculateTotalHeight());
        DrawHeaderFooter(_header, e.Graphics, headerRectangle, stChapter);
        DrawHeaderFooter(_footer, e.Graphics, footerRectangle, stChapter);
      }
      // Clipping keeps anything the page file draws beyond the content area off the header and
      // footer.
      e.Graphics.SetClip(_contentRect);
      // Each file is opened only for its own page and disposed straight after, which releases it
      // so that CleanUp can delete it.
      using (Image metafile = Image.FromFile(_metafilePaths[_nCurrentPage]))
      {
        e.Graphics.DrawImage(metafile, _contentRect.X, _contentRect.Y);
      }
      e.Graphics.Restore(pageState);
      _nCurrentPage++;
      // After the last file the counter equals Count, which ends the job.
      e.HasMorePages = (_nCurrentPage < _metafilePaths.Count);
    }

    /// <summary>
    /// Produces "TypeName: ObjectName", taking the type name from the first factory registered for
    /// the object's type. With no factory the result starts with ": ".
    /// </summary>
    protected static string GetChapterNameForObject(int nProjectHandle, Guid objectGuid)
    {
      IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
      Debug.Assert(stub != null);
      string stObjectTypeName = string.Empty;
      IObjectFactory[] afactoryInfos = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(stub.ObjectType);
      Debug.Assert(afactoryInfos != null);
      if (afactoryInfos.Length > 0)
        stObjectTypeName = afactoryInfos[0].Name;
      return string.Format("{0}: {1}", stObjectTypeName, stub.Name);
    }

    /// <summary>
    /// Draws each cell's background, then its left and top borders. The bottom border is drawn only
    /// for the last row and the right border only for the last column, so inner edges are drawn
    /// once, by the neighbouring cell's left or top border. Cell bounds are relative to the band
    /// and are shifted by the rectangle's origin.
    /// </summary>
    public void DrawHeaderFooter(HeaderFooter headerFooter, Graphics g, Rectangle rectangle, string stChapter)
    {
      Debug.Assert(headerFooter != null);
      Debug.Assert(g != null);
      int[] anWidths = headerFooter.CalculateColumnWidths(rectangle.Width);
      Debug.Assert(anWidths != null);
      for (int nRow = 0; nRow < headerFooter.Rows; nRow++)
      {
        for (int nCol = 0; nCol < headerFooter.Columns; nCol++)
        {
          Rectangle bounds = headerFooter.CalculateBounds(nRow, nCol, anWidths);
          // A cell whose computed bounds are Rectangle.Empty draws nothing.
          if (bounds == Rectangle.Empty)
            continue;
          bounds.X += rectangle.X;
          bounds.Y += rectangle.Y;

          CellInterior interior = headerFooter.GetInterior(nRow, nCol);
          using (Brush brush = CreateBrushForCellInterior(interior))
          {
            g.FillRectangle(brush, bounds);
          }

          CellBorder border;

          border = headerFooter.GetLeftBorder(nRow, nCol);
          using (Pen pen = CreatePenForCellBorder(border))
          {
            g.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
          }

          border = headerFooter.GetTopBorder(nRow, nCol);
          using (Pen pen = CreatePenForCellBorder(border))
          {
            g.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right, bounds.Top);
          }

          if (nRow == headerFooter.Rows - 1)
          {
            border = headerFooter.GetBottomBorder(nRow, nCol);
            using (Pen pen = CreatePenForCellBorder(border))
            {
              g.DrawLine(pen, bounds.Left, bounds.Bottom, bounds.Right, bounds.Bottom);
            }
          }

          if (nCol == headerFooter.Columns - 1)
          {
            border = headerFooter.GetRightBorder(nRow, nCol);
            using (Pen pen = CreatePenForCellBorder(border))
            {
              g.DrawLine(pen, bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
            }
          }

          CellContent content = headerFooter.GetContent(nRow, nCol);
          Debug.Assert(content != null);
          if (content is TextCellContent)
          {
            string stText = ((TextCellContent)content).Text;
            // Placeholders are resolved for every cell on every page, so {Page}, {Date} and {Time}
            // reflect the page being drawn.
            stText = ResolvePlaceholders(stText, stChapter);
            Common.DrawText(g, headerFooter.GetHorizontalAlignment(nRow, nCol), headerFooter.GetVerticalAlignment(nRow, nCol),
              headerFooter.GetWrapLines(nRow, nCol), headerFooter.GetClipText(nRow, nCol), headerFooter.GetOrientation(nRow, nCol),
              headerFooter.GetFont(nRow, nCol), headerFooter.GetForeColor(nRow, nCol), stText, bounds);
          }
          else if ((content is PictureCellContent) && (((PictureCellContent)content).Image != null))
          {
            Common.DrawImage(g, headerFooter.GetHorizontalAlignment(nRow, nCol), headerFooter.GetVerticalAlignment(nRow, nCol),
              headerFooter.GetOrientation(nRow, nCol), ((PictureCellContent)content).Image, bounds);
          }
        }
      }
    }

    private static Pen CreatePenForCellBorder(CellBorder border)
    {
      Debug.Assert(border != null);
      Color color = border.Color;
      // A border that is turned off still gets a pen, but a transparent one, so the drawing call
      // leaves no mark.
      if (!border.Draw)
        color = Color.Transparent;
      // Border thickness is in points and is converted to tenths of a millimetre: 1 pt × 254 / 72
      // ≈ 3.53.
      float fWidth = border.Thickness * 254.0f / 72.0f;
      return new Pen(color, fWidth);
    }

    private static Brush CreateBrushForCellInterior(CellInterior interior)
    {
      Debug.Assert(interior != null);
      Color color = interior.Color;
      if (!interior.Draw)
        color = Color.Transparent;
      return new SolidBrush(color);
    }

    private static StringFormat CreateStringFormatForCell(StringAlignment horizontalAlignment,
      StringAlignment verticalAlignment, bool bWrapLines, bool bClipText)
    {
      StringFormat format = new StringFormat(StringFormat.GenericTypographic);
      format.Alignment = horizontalAlignment;
      // Both flags are cleared first, so only the two arguments decide wrapping and clipping.
      format.FormatFlags &= ~StringFormatFlags.NoWrap & ~StringFormatFlags.NoClip;
      if (!bWrapLines)
        format.FormatFlags |= StringFormatFlags.NoWrap;
      if (!bClipText)
        format.FormatFlags |= StringFormatFlags.NoClip;
      // No hotkey prefix, so an '&' in the text prints literally.
      format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
      format.LineAlignment = verticalAlignment;
      format.Trimming = StringTrimming.Character;
      return format;
    }

    /// <summary>
    /// Replaces each known token by plain string replacement. {Page} is 1-based (index 0 gives
    /// "1"), and {Pages} is the number of rendered page files. "{Page}" never matches inside
    /// "{Pages}" because of the closing brace. Project-info tokens are replaced only when a project
    /// info object was found. A null project value removes its token.
    /// </summary>
    private string ResolvePlaceholders(string stText, string stChapter)
    {
      Debug.Assert(stText != null);
      Debug.Assert(stChapter != null);
      stText = stText.Replace("{Page}", (_nCurrentPage + 1).ToString());
      stText = stText.Replace("{Pages}", _metafilePaths.Count.ToString());
      stText = stText.Replace("{Date}", DateTime.Now.ToShortDateString());
      stText = stText.Replace("{Time}", DateTime.Now.ToShortTimeString());
      stText = stText.Replace("{Path}", Path.GetDirectoryName(SystemInstances.Engine.Projects.PrimaryProject.Path));
      stText = stText.Replace("{File}", Path.GetFileName(SystemInstances.Engine.Projects.PrimaryProject.Path));
      stText = stText.Replace("{Chapter}", stChapter);
      stText = stText.Replace("{Size}", _stSize);
      stText = stText.Replace("{MSDOSName}", _stMsdosName);
      stText = stText.Replace("{Created}", _stCreated);
      stText = stText.Replace("{Changed}", _stChanged);
      stText = stText.Replace("{LastAccess}", _stLastAccess);
      stText = stText.Replace("{Attributes}", _stAttributes);
      stText = stText.Replace("{Profile}", _stProfile);
      if (_projectInfo != null)
      {
        IVersion version = (IVersion)_projectInfo.GetValue("Version");
        stText = stText.Replace("{Company}", (string)_projectInfo.GetValue("Company"));
        stText = stText.Replace("{Title}", (string)_projectInfo.GetValue("Title"));
        stText = stText.Replace("{Version}", version != null ? version.ToString() : string.Empty);
        stText = stText.Replace("{DefaultNamespace}", (string)_projectInfo.GetValue("DefaultNamespace"));
        stText = stText.Replace("{Author}", (string)_projectInfo.GetValue("Author"));
        stText = stText.Replace("{Description}", (string)_projectInfo.GetValue("Description"));
      }
      return stText;
    }

    #endregion
    #region Constants

    /// <summary>
    /// Identifies the project info object inside the primary project.
    /// </summary>
    private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

    #endregion
    #region Members

    protected PageSettings _pageSettings;
    protected PrinterSettings _printerSettings;
    protected HeaderFooter _header;
    protected HeaderFooter _footer;
    protected HeaderFooter _titlePage;
    protected DocumentSettings _documentSettings;

    /// <summary>
    /// The content area in tenths of a millimetre, on the page, between the header and footer
    /// bands.
    /// </summary>
    protected Rectangle _contentRect;
    /// <summary>
    /// One temporary file per page, in print order. Its indices match _nCurrentPage.
    /// </summary>
    protected LList<string> _metafilePaths;
    protected LDictionary<string, string> _metafilePathToFirstChapter;
    /// <summary>
    /// Every chapter on each page. The subclasses shown add one per page.
    /// </summary>
    protected LDictionary<string, LList<string>> _metafilePathToChapters;
    /// <summary>
    /// Supplies the reference device context when the subclasses create page files. It is disposed
    /// in CleanUp.
    /// </summary>
    protected Graphics _measurementGraphics;

    /// <summary>
    /// Zero-based index of the next page OnPrintPage will print.
    /// </summary>
    protected int _nCurrentPage;

    private string _stSize;
    private string _stMsdosName;
    private string _stCreated;
    private string _stChanged;
    private string _stLastAccess;
    private string _stAttributes;
    private string _stProfile;
    private IProjectInfoObject _projectInfo;

    #endregion
  }
}
