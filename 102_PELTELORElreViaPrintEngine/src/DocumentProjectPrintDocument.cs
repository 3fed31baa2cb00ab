using System;
using System.Drawing;
using System.Drawing.Imaging;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// The documentation of project objects: an optional title page (the page setup's title page
	/// layout, without header and footer), an optional table of contents, then each object under a
	/// heading of its tree level, printed by its printable editor view. Objects follow each other on
	/// a page unless the document settings ask for one page per object.
	/// </summary>
	internal class DocumentProjectPrintDocument : OurPrintDocument
	{
		#region Construction

		public DocumentProjectPrintDocument(Guid[] objectGuids, bool bTitlePage, bool bTableOfContents,
			PrintType printType, IProgressCallback progress, bool bAllowFallbackToDefaultPrinter)
			: base(bAllowFallbackToDefaultPrinter)
		{
			if (objectGuids == null)
				throw new ArgumentNullException("objectGuids");
			_objectGuids = objectGuids;
			_bTitlePage = bTitlePage;
			_bTableOfContents = bTableOfContents;
			_printType = printType;
			_progress = progress;
		}

		#endregion
		#region Implementation

		protected override bool CreateEmfFiles()
		{
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			LList<TocEntry> toc = new LList<TocEntry>();
			if (_progress != null)
				_progress.NextTask(Strings.DocumentTaskObjects, _objectGuids.Length, Strings.DocumentTaskObjectsUnit);
			try
			{
				foreach (Guid objectGuid in _objectGuids)
				{
					if (_progress != null && _progress.Aborting)
						return false;
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
					string stChapter = GetChapterNameForObject(nProjectHandle, objectGuid);
					if (_progress != null)
						_progress.TaskProgress(stChapter);
					object view = CreatePrintableView(mos);
					if (view == null)
						continue;
					try
					{
						int nLevel = GetLevel(mos);
						if (_page == null || _documentSettings.OnePagePerObject)
							NewPage();
						Font headingFont = _documentSettings.GetHeadingFont(nLevel);
						int nHeadingHeight = (int)Math.Ceiling(headingFont.GetHeight(_page.Graphics)) + HEADING_GAP;
						// A heading that does not fit with a line below it starts a new page.
						if (_page.Rest.Height < 2 * nHeadingHeight)
							NewPage();
						AddChapter(stChapter);
						toc.Add(new TocEntry(stChapter, nLevel, _metafilePaths.Count - 1));
						using (Brush brush = new SolidBrush(Color.Black))
							_page.Graphics.DrawString(mos.Name, headingFont, brush, _page.Rest.Location);
						Consume(nHeadingHeight);
						PrintView(view, stChapter);
					}
					finally
					{
						System.Windows.Forms.Control control = view is IModalEditorView ? ((IModalEditorView)view).Form : ((IEditorView)view).Control;
						if (control != null)
							control.Dispose();
					}
				}
			}
			finally
			{
				ClosePage();
			}

			// Title page and contents go in front of the object pages once their page numbers are
			// known.
			int nFront = 0;
			if (_bTitlePage)
			{
				_metafilePaths.Insert(nFront++, CreateTitlePage());
			}
			if (_bTableOfContents)
			{
				int nTocLines = 0;
				foreach (TocEntry entry in toc)
					if (entry.Level < _documentSettings.TocLevels)
						nTocLines++;
				int nLinesPerPage = Math.Max(1, _contentRect.Height / TocLineHeight - 2);
				int nTocPages = Math.Max(1, (nTocLines + nLinesPerPage - 1) / nLinesPerPage);
				int nFirstObjectPage = nFront + nTocPages;
				int nIndex = 0;
				for (int nPage = 0; nPage < nTocPages; nPage++)
				{
					LList<TocEntry> lines = new LList<TocEntry>();
					while (nIndex < toc.Count && lines.Count < nLinesPerPage)
					{
						if (toc[nIndex].Level < _documentSettings.TocLevels)
							lines.Add(toc[nIndex]);
						nIndex++;
					}
					_metafilePaths.Insert(nFront++, CreateTocPage(lines, nFirstObjectPage, nPage == 0));
				}
			}
			return true;
		}

		protected override bool IsTitlePage(int nCurrentPage)
		{
			return _bTitlePage && nCurrentPage == 0;
		}

		/// <summary>
		/// A view of the object's printable editor view factory (an editor view, or a modal editor
		/// view such as Project Information's), set to the object; null when the object has none.
		/// </summary>
		private static object CreatePrintableView(IMetaObjectStub mos)
		{
			Guid factoryGuid = Common.GetPrintableEditorViewFactory(mos);
			if (factoryGuid == Guid.Empty)
				return null;
			IEditorViewFactory factory = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(factoryGuid);
			if (factory is IModalEditorViewFactory)
			{
				IModalEditorView modal = ((IModalEditorViewFactory)factory).Create();
				modal.Editor.SetObject(mos.ProjectHandle, mos.ObjectGuid);
				modal.Editor.Reload();
				return modal;
			}
			if (!(factory is IModelessEditorViewFactory))
				return null;
			IEditorView view = ((IModelessEditorViewFactory)factory).Create();
			if (view == null)
				return null;
			if (!(view is IPrintable) && !(view is IPrintableEx))
			{
				if (view.Control != null)
					view.Control.Dispose();
				return null;
			}
			view.SetObject(mos.ProjectHandle, mos.ObjectGuid);
			view.Reload();
			return view;
		}

		/// <summary>
		/// The number of printed ancestors (chosen and printable): an object below none, such as a POU
		/// under Device > PLC Logic > Application, is level 0.
		/// </summary>
		private int GetLevel(IMetaObjectStub mos)
		{
			int nLevel = 0;
			while (mos.ParentObjectGuid != Guid.Empty)
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
				if (Array.IndexOf(_objectGuids, mos.ObjectGuid) >= 0 && Common.GetPrintableEditorViewFactory(mos) != Guid.Empty)
					nLevel++;
			}
			return nLevel;
		}

		private void PrintView(object view, string stChapter)
		{
			IPrintPainterEx printPainter;
			if (view is IPrintable)
				printPainter = new PrintPainterWrapper(((IPrintable)view).CreatePrintPainter(-1, 0));
			else
				printPainter = new PrintPainterWrapper(((IPrintableEx)view).CreatePrintPainter(-1, 0));
			bool bMorePages = true;
			while (bMorePages)
			{
				PrintContext printContext = new PrintContext();
				printContext.Graphics = _page.Graphics;
				printContext.FullPageRect = _contentRect;
				printContext.ThisPageRect = _page.Rest;
				printContext.CurrentPage = _metafilePaths.Count;
				printContext.TypeOfPrint = _printType;
				int nConsumedHeight;
				bMorePages = printPainter.PrintPage(printContext, out nConsumedHeight);
				if (bMorePages)
				{
					NewPage();
					AddChapter(stChapter);
				}
				else
					Consume(nConsumedHeight + HEADING_GAP);
			}
		}

		private void Consume(int nHeight)
		{
			Rectangle rest = _page.Rest;
			nHeight = Math.Min(Math.Max(0, nHeight), rest.Height);
			rest.Y += nHeight;
			rest.Height -= nHeight;
			_page.Rest = rest;
		}

		private void AddChapter(string stChapter)
		{
			if (!_metafilePathToFirstChapter.ContainsKey(_page.Path))
				_metafilePathToFirstChapter[_page.Path] = stChapter;
			_metafilePathToChapters[_page.Path].Add(stChapter);
		}

		private void NewPage()
		{
			ClosePage();
			_page = OpenPage();
			_metafilePaths.Add(_page.Path);
		}

		private void ClosePage()
		{
			if (_page != null)
			{
				_page.Dispose();
				_page = null;
			}
		}

		/// <summary>
		/// A new page metafile made on the printer's measurement context, drawn in tenths of a
		/// millimetre like the printed page. It is not yet in the page list.
		/// </summary>
		private Page OpenPage()
		{
			IntPtr hDC = _measurementGraphics.GetHdc();
			Rectangle contentRectHimetric = new Rectangle(
				_contentRect.X * 10, _contentRect.Y * 10, _contentRect.Width * 10, _contentRect.Height * 10);
			string stEmfFilePath = Common.GetTempEmfFileName();
			Image emf;
			try
			{
				emf = Common.CreatePage(stEmfFilePath, hDC, contentRectHimetric);
			}
			finally
			{
				_measurementGraphics.ReleaseHdc(hDC);
			}
			Graphics g = Common.GetPageGraphics(emf, contentRectHimetric);
			Common.SetTenthsOfMillimetre(g, emf is Bitmap, 1f);
			_metafilePathToChapters[stEmfFilePath] = new LList<string>();
			return new Page(stEmfFilePath, emf, g, _contentRect);
		}

		private string CreateTitlePage()
		{
			using (Page page = OpenPage())
			{
				Rectangle bounds = new Rectangle(_contentRect.X, _contentRect.Y, _contentRect.Width, _titlePage.CalculateTotalHeight());
				DrawHeaderFooter(_titlePage, page.Graphics, bounds, string.Empty);
				return page.Path;
			}
		}

		private string CreateTocPage(LList<TocEntry> lines, int nFirstObjectPage, bool bCaption)
		{
			using (Page page = OpenPage())
			using (Brush brush = new SolidBrush(Color.Black))
			using (StringFormat right = new StringFormat())
			{
				right.Alignment = StringAlignment.Far;
				int nY = _contentRect.Y;
				if (bCaption)
				{
					page.Graphics.DrawString(Strings.TableOfContents, _documentSettings.GetHeadingFont(0), brush, _contentRect.X, nY);
					nY += 2 * TocLineHeight;
				}
				foreach (TocEntry entry in lines)
				{
					int nIndent = entry.Level * TOC_INDENT;
					Rectangle line = new Rectangle(_contentRect.X + nIndent, nY, _contentRect.Width - nIndent, TocLineHeight);
					page.Graphics.DrawString(entry.Chapter, _documentSettings.TocFont, brush, line);
					page.Graphics.DrawString((entry.PageIndex + nFirstObjectPage + 1).ToString(), _documentSettings.TocFont, brush, line, right);
					nY += TocLineHeight;
				}
				return page.Path;
			}
		}

		/// <summary>
		/// One and a half lines of the contents font, in tenths of a millimetre (254 per inch, 72
		/// points per inch).
		/// </summary>
		private int TocLineHeight
		{
			get { return (int)Math.Ceiling(_documentSettings.TocFont.SizeInPoints * 254f / 72f * 1.5f); }
		}

		#endregion
		#region Nested types

		private class TocEntry
		{
			public readonly string Chapter;
			public readonly int Level;
			public readonly int PageIndex;

			public TocEntry(string stChapter, int nLevel, int nPageIndex)
			{
				Chapter = stChapter;
				Level = nLevel;
				PageIndex = nPageIndex;
			}
		}

		/// <summary>
		/// A page being drawn: its metafile, the graphics on it and the part of the content area
		/// still free.
		/// </summary>
		private class Page : IDisposable
		{
			public readonly string Path;
			public readonly Graphics Graphics;
			public Rectangle Rest;
			private readonly Image _emf;

			public Page(string stPath, Image emf, Graphics g, Rectangle rest)
			{
				Path = stPath;
				_emf = emf;
				Graphics = g;
				Rest = rest;
			}

			public void Dispose()
			{
				Graphics.Dispose();
				Common.SavePage(_emf, Path);
				_emf.Dispose();
			}
		}

		#endregion
		#region Members

		private const int HEADING_GAP = 50;
		private const int TOC_INDENT = 50;

		private readonly Guid[] _objectGuids;
		private readonly bool _bTitlePage;
		private readonly bool _bTableOfContents;
		private readonly PrintType _printType;
		private readonly IProgressCallback _progress;
		private Page _page;

		#endregion
	}
}
