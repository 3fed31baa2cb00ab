/*
 * A Windows Forms control that previews a PrintDocument as a grid of pages. The first paint with
 * no page list queues GeneratePreview. GeneratePreview swaps in a PreviewPrintController and
 * prints the document. Each finished page is stored as a zipped byte array, holding either
 * enhanced-metafile bits or PNG bytes. OnPaint unzips the start page to size the grid cells, then
 * draws up to Columns × Rows pages from StartPage. Keys, Ctrl+wheel and the public properties move
 * StartPage or change the zoom, always within clamped ranges.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Compression.Zip;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.PrintEngine
{
	#region -------------------------- OurPrintPreviewControl--------------------------

	/// <summary>
	/// A custom version of PrintPreviewControl with more advanced user interface.
	/// </summary>
	public class OurPrintPreviewControl : UserControl
	{
		/// <summary>
		/// Updating and Updated bracket each GeneratePreview run; the Changed events fire only when
		/// the value actually changes.
		/// </summary>
		public event EventHandler PreviewUpdating;
		public event EventHandler PreviewUpdated;
		public event EventHandler StartPageChanged;
		public event EventHandler NumPagesChanged;
		public event EventHandler ZoomFactorChanged;

		/// <summary>
		/// Gap between page cells. Auto zoom subtracts it as raw pixels, but layout converts it
		/// from hundredths of an inch, so it is 9 px at 96 dpi (10·96/100 = 9.6, truncated).
		/// </summary>
		private const int nBorder = 10;

		private PrintDocument _document;
		private int _nColumns = 1;
		private int _nRows = 1;
		private int _nStartPage;
		private float _fZoomFactor = 1f;
		private bool _bAutoZoom = true;
		private bool _bCancel;
		private bool _bErrorCreatePreview;
		private bool _bInGeneratePreview;
		/// <summary>
		/// Zipped image bytes, one per page. Null means no preview has been built yet, and OnPaint
		/// uses that to start generation. A null entry is a page whose capture failed.
		/// </summary>
		private LList<byte[]> _pageInfo;
		/// <summary>
		/// Pages collected while printing is still running; moved into _pageInfo when
		/// GeneratePreview finishes.
		/// </summary>
		private LList<byte[]> _pageInfoTmp = new LList<byte[]>();
		private string _stCurrentTask;
		private string _stTaskProgress;

		public OurPrintPreviewControl()
		{
			InitializeComponent();
			// All drawing happens in OnPaint into a back buffer; ResizeRedraw is off because
			// OnResize invalidates by itself.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, false);
		}

		#region -------------------------- Overrides ---------------------------

		protected override bool IsInputKey(Keys keyData)
		{
			// Without this, arrow and paging keys would go to focus navigation and never reach
			// OnKeyDown.
			if (keyData == Keys.Home ||
				keyData == Keys.End ||
				keyData == Keys.Prior ||
				keyData == Keys.Next ||
				keyData == Keys.Left ||
				keyData == Keys.Right ||
				keyData == Keys.Up ||
				keyData == Keys.Down)
				return true;
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;
			// The page list is null or still growing during generation, so navigation is ignored.
			if (_bInGeneratePreview)
				return;
			if (e.KeyCode == Keys.Home)
			{
				// Every key only proposes a page; the StartPage setter clamps it. With 2 columns ×
				// 3 rows, PageDown moves 6 pages and Down moves 2 (one row).
				StartPage = 0;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.End)
			{
				StartPage = NumPages - 1;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Prior)
			{
				StartPage = StartPage - _nColumns * _nRows;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Next)
			{
				StartPage = StartPage + _nColumns * _nRows;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Left)
			{
				StartPage = StartPage - 1;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Right)
			{
				StartPage = StartPage + 1;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Up)
			{
				StartPage = StartPage - _nColumns;
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Down)
			{
				StartPage = StartPage + _nColumns;
				e.Handled = true;
				return;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if ((ModifierKeys & Keys.Control) != 0 && !_bInGeneratePreview)
			{
				// Rounding to one decimal keeps float drift after repeated 0.1 steps from blocking
				// the 4.0 and 0.1 limits.
				double d = Math.Round((double) ZoomFactor, 1);
				PELTELOR.ElreVia.Controls.Controls.ZoomDirection zoom;
				if (Math.Sign(e.Delta) < 0)
					zoom = PELTELOR.ElreVia.Controls.Controls.ZoomDirection.Out;
				else if (Math.Sign(e.Delta) > 0)
					zoom = PELTELOR.ElreVia.Controls.Controls.ZoomDirection.In;
				else
					zoom = PELTELOR.ElreVia.Controls.Controls.ZoomDirection.Normal;
				
				switch (zoom)
				{
					case PELTELOR.ElreVia.Controls.Controls.ZoomDirection.In:
						// Setting ZoomFactor also turns auto zoom off, so the first Ctrl+wheel
						// step starts from the last auto-fitted value.
						if (d < 4.0)
							ZoomFactor += .1f;
						break;
					case PELTELOR.ElreVia.Controls.Controls.ZoomDirection.Out:
						if (d > .1f)
							ZoomFactor -= .1f;
						break;
					default:
						break;
				}
				if (ZoomFactor > 4)
					ZoomFactor = 4;
				if (ZoomFactor < .1f)
					ZoomFactor = .1f;
			}
			else
				base.OnMouseWheel(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// No pages to draw: either generation has not started, is running, failed, or produced
			// nothing.
			if (_pageInfo == null || _pageInfo.Count < 1)
			{
				using (System.Drawing.Brush brush = new SolidBrush(BackColor))
					e.Graphics.FillRectangle(brush, ClientRectangle);
				string stText = string.Empty;
				// When _pageInfo is null with no error and no run in progress, the else branch
				// below starts generation.
				if (_pageInfo != null || _bErrorCreatePreview || _bInGeneratePreview)
				{
					if (_bErrorCreatePreview)
						stText = Strings.PreviewErrorOccured;
					else if (_bInGeneratePreview)
					{
						// OnPaint runs here through the DoEvents call in OnDocumentPrintPage, so
						// the count shows the pages captured so far.
						if (_pageInfoTmp.Count > 0)
							stText = string.Format(Strings.PreviewProgress2, _pageInfoTmp.Count, _document.DocumentName);
						else if (string.IsNullOrEmpty(_stCurrentTask) && string.IsNullOrEmpty(_stTaskProgress))
							stText = Strings.PreviewProgress1;
						else if (!string.IsNullOrEmpty(_stCurrentTask) && !string.IsNullOrEmpty(_stTaskProgress))
							stText = string.Format("{0}: {1}", _stCurrentTask, _stTaskProgress);
						else if (!string.IsNullOrEmpty(_stCurrentTask))
							stText = _stCurrentTask;
						else
							stText = Strings.PreviewProgress1;
					}
					else
						stText = Strings.PreviewNoPages;
					using (Brush brush = new SolidBrush(this.ForeColor))
					using (StringFormat format = new StringFormat())
					{
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						e.Graphics.DrawString(stText, Font, brush, ClientRectangle, format);
					}
				}
				else
				{
					using (Brush brush = new SolidBrush(this.ForeColor))
					using (StringFormat format = new StringFormat())
					{
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						e.Graphics.DrawString(Strings.PreviewProgress1, Font, brush, ClientRectangle, format);
					}
					// Queued rather than called so this paint finishes first. GeneratePreview then
					// runs later on the UI thread.
					BeginInvoke(new System.Windows.Forms.MethodInvoker(GeneratePreview));
				}

			}
			else
			{
				Size originalImageSize;

				// Only the start page is decoded for sizing, or the document's default page size is
				// used when it has no data; every cell in the grid is laid out with its size.
				if (_pageInfo[_nStartPage] == null || _pageInfo[_nStartPage].Length == 0)
					originalImageSize = PhysicalToPixels(_document.DefaultPageSettings.Bounds.Size, new Point((int) e.Graphics.DpiX, (int) e.Graphics.DpiY));
				else
				using (MemoryStream mem = new MemoryStream(_pageInfo[_nStartPage]))
				using (ZipInputStream zipStream = new ZipInputStream(mem))
				using (ChunkedMemoryStream decompressedStream = new ChunkedMemoryStream())
				{
					// GetImageBytes writes exactly one entry, so the stream is positioned on it.
					zipStream.GetNextEntry();
					
					// this is to prevent a memoryStream with huge amount of memory, when
					// the stream puts the stream in its own buffer while reading,
					// the example is we use image from .bmp (this is stupid, in print 
					// converter we do generate imagereference to build image, but this time 
					// we try to load a real .bmp, it could be an extremely big file.)
					var writeBuffer = new byte[65536];
					int size;
					while ((size = zipStream.Read(writeBuffer, 0, writeBuffer.Length)) > 0)
					{
						decompressedStream.Write(writeBuffer, 0, size);
					}					

					// Writing left the position at the end; Image.FromStream must read from the
					// start, and the stream stays open for the image's lifetime.
					decompressedStream.Position = 0;
					using (Image image = Image.FromStream(decompressedStream))
					{
						originalImageSize = GetImageSizeInPixels(image, new Point((int) e.Graphics.DpiX, (int) e.Graphics.DpiY));
					}
				}
				if (_bAutoZoom)
				{
					// Fits the whole grid in the client area. Example: 800 px wide, 2 columns, 816
					// px pages gives (800 − 30) / 1632 ≈ 0.47. At 600 px high with 1 row of 1056
					// px pages it is (600 − 20) / 1056 ≈ 0.55, so 0.47 is used.
					float zoomX = ((float) Size.Width - nBorder * (_nColumns + 1)) / (originalImageSize.Width * _nColumns);
					float zoomY = ((float) Size.Height - nBorder * (_nRows + 1)) / (originalImageSize.Height * _nRows);
					// Written to the field directly, so no clamp and no ZoomFactorChanged event,
					// and auto zoom stays on.
					_fZoomFactor = (float) Math.Min(zoomX, zoomY);
				}
				
				Size imageSize = new Size((int) (originalImageSize.Width * _fZoomFactor), (int) (originalImageSize.Height * _fZoomFactor));
				
				int nHorizBorder = PhysicalToPixels(nBorder, (int) e.Graphics.DpiX);
				int nVertBorder = PhysicalToPixels(nBorder, (int) e.Graphics.DpiY);
				int nWidth = imageSize.Width * _nColumns + nHorizBorder * (_nColumns + 1);
				int nHeight = imageSize.Height * _nRows + nVertBorder * (_nRows + 1);

				// Scroll bars appear once the grid is larger than the client area.
				AutoScrollMinSize = new Size(nWidth, nHeight);

				// The grid is centred when it fits and pinned to the left or top edge when it
				// doesn't. AutoScrollPosition, zero or negative, then shifts it by the scroll
				// offset.
				int nStartX = Math.Max(0, (Size.Width - nWidth) / 2) + nHorizBorder;
				int nStartY = Math.Max(0, (Size.Height - nHeight) / 2) + nVertBorder;

				nStartX += AutoScrollPosition.X;
				nStartY += AutoScrollPosition.Y;

				// One cell per page still left. Example: 10 pages, start 8, 2×2 grid gives 2
				// cells.
				Rectangle[] allPageRect = new Rectangle[Math.Min(_nColumns * _nRows, _pageInfo.Count - _nStartPage)];// the preview page "screen"
				
				Region oldClip = e.Graphics.Clip;
				try
				{
					uint clipIndex = 0;
					int sX = nStartX;
					int sY = nStartY;

					for (int i = 1; i <= _nRows; ++i)
					{
						for (int j = 1; j <= _nColumns; ++j)
						{
							// Stops laying out cells once the remaining pages run out; the same
							// test at the row end leaves the outer loop.
							if (clipIndex > _pageInfo.Count - _nStartPage - 1)
								break;
							allPageRect[clipIndex] = new Rectangle(sX, sY, imageSize.Width, imageSize.Height);
							// Excluding the page cells lets the background fill below paint only
							// the gaps, so pages are not drawn twice and do not flicker.
							e.Graphics.ExcludeClip(allPageRect[clipIndex]);
							clipIndex++;
							if (j < _nColumns)
								sX += imageSize.Width + nHorizBorder;
							else
							{
								sX = nStartX;
								sY += imageSize.Height + nVertBorder;
							}
						}
						if (clipIndex > _pageInfo.Count - _nStartPage - 1)
							break;
					}
					using (System.Drawing.Brush brush = new SolidBrush(BackColor))
						e.Graphics.FillRectangle(brush, ClientRectangle);
				}
				finally
				{
					// The clip is restored before the pages themselves are drawn.
					e.Graphics.Clip = oldClip;
					oldClip.Dispose();
				}

				using (System.Drawing.Brush brush = new SolidBrush(ForeColor))
				{
					for (int i = 0; i < allPageRect.Length; i++)
					{
						e.Graphics.FillRectangle(brush, allPageRect[i]);// the device display Color of the paper
						// A page whose capture returned null keeps only the plain fill and the
						// outline.
						if (_pageInfo[_nStartPage + i] != null && _pageInfo[_nStartPage + i].Length > 0)
						{
							using (MemoryStream mem = new MemoryStream(_pageInfo[_nStartPage + i]))
							using (ZipInputStream zipStream = new ZipInputStream(mem))
							using (ChunkedMemoryStream decompressedStream = new ChunkedMemoryStream())
							{
								zipStream.GetNextEntry();

								// this is to prevent a memoryStream with huge amount of memory, when
								// the stream puts the stream in its own buffer while reading,
								// the example is we use image from .bmp (this is stupid, in print 
								// converter we do generate imagereference to build image, but this time 
								// we try to load a real .bmp, it could be an extremely big file.)
								var writeBuffer = new byte[65536];
								int size;
								while ((size = zipStream.Read(writeBuffer, 0, writeBuffer.Length)) > 0)
								{
									decompressedStream.Write(writeBuffer, 0, size);
								}

								decompressedStream.Position = 0;
								using (Image image = Image.FromStream(decompressedStream))
								{
									e.Graphics.DrawImage(image, allPageRect[i]);// draw the output page
								}
							}
						}
						// black edge around the page
						e.Graphics.DrawRectangle(System.Drawing.Pens.Black, allPageRect[i]);
					}
				}
			}
		}

		/// <summary>
		/// Needed because ResizeRedraw is off, and auto zoom and centring depend on the control
		/// size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}
		
		#endregion

		#region -------------------------- Public members ------------------------------

		[Browsable(false)]
		public PrintDocument Document
		{
			get { return _document; }
			set { _document = value; }
		}
		
		[Browsable(false)]
		public int NumPages
		{
			// Zero both before generation and while a run is in progress.
			get { return _pageInfo == null ? 0 : _pageInfo.Count; }
		}
		
		[Browsable(false)]
		public int StartPage
		{
			get { return _nStartPage; }
			set
			{
				// Clamped to 0 … Count − 1; an empty or null list gives 0 (Min(x, −1) = −1, then
				// Max(0, −1) = 0).
				int nNewStartPage = Math.Max(0, value);
				if (_pageInfo != null)
					nNewStartPage = Math.Max(0, Math.Min(nNewStartPage, _pageInfo.Count - 1));
				else
					nNewStartPage = 0;
				if (_nStartPage != nNewStartPage)
				{
					_nStartPage = nNewStartPage;
					Invalidate();
					OnStartPageChanged();
				}
			}
		}
		
		[Browsable(false)]
		public int Columns
		{
			get { return _nColumns; }
			set
			{
				// Values below 1 are rejected, which keeps the auto-zoom divisors and grid size
				// non-zero.
				if (value < 1)
					throw new ArgumentOutOfRangeException("Columns");
				if (_nColumns != value)
				{
					_nColumns = value;
					Invalidate();
				}
			}
		}
		
		[Browsable(false)]
		public int Rows
		{
			get { return _nRows; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("Rows");
				if (_nRows != value)
				{
					_nRows = value;
					Invalidate();
				}
			}
		}
		
		[Browsable(false)]
		public float ZoomFactor
		{
			get { return _fZoomFactor; }
			set
			{
				// Clamped to 0.1 … 4, so 5 becomes 4. Any explicit zoom switches auto zoom off.
				float fNewValue = Math.Min(4f, Math.Max(.1f, value));
				if (_fZoomFactor != fNewValue)
				{
					_fZoomFactor = fNewValue;
					_bAutoZoom = false;
					Invalidate();
					OnZoomFactorChanged();
				}
			}
		}
		
		[Browsable(false)]
		public bool AutoZoom
		{
			get { return _bAutoZoom; }
			set
			{
				if (_bAutoZoom != value)
				{
					_bAutoZoom = value;
					Invalidate();
					// Raised because the effective zoom changes on the next paint, even though
					// _fZoomFactor has not changed yet.
					OnZoomFactorChanged();
				}
			}
		}
		
		public void CancelPreview()
		{
			// The flag is read in OnDocumentPrintPage, which cancels printing at the next page.
			if (_bInGeneratePreview)
				_bCancel = true;
		}

		public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
		{
			// Shown by OnPaint as the progress text during generation, as "task: item" when a
			// progress item is also set.
			_stCurrentTask = stTask;
			Invalidate();
		}
		
		public void TaskProgress(string stItem)
		{
			_stTaskProgress = stItem;
			Invalidate();
		}

		#endregion

		#region -------------------------- Protected members ---------------------------

		private void OnPreviewUpdating()
		{
			if (PreviewUpdating != null)
				PreviewUpdating(this, EventArgs.Empty);
		}

		private void OnPreviewUpdated()
		{
			if (PreviewUpdated != null)
				PreviewUpdated(this, EventArgs.Empty);
		}

		private void OnStartPageChanged()
		{
			if (StartPageChanged != null)
				StartPageChanged(this, EventArgs.Empty);
		}
		
		private void OnNumPagesChanged()
		{
			if (NumPagesChanged != null)
				NumPagesChanged(this, EventArgs.Empty);
		}
		
		private void OnZoomFactorChanged()
		{
			if (ZoomFactorChanged != null)
				ZoomFactorChanged(this, EventArgs.Empty);
		}

		#region -------------------------- Preview generation --------------------------

		private void GeneratePreview()
		{
			// DoEvents during printing can dispatch another queued call; this guard stops a nested
			// print.
			if (_bInGeneratePreview)
				return;

			// Kept so NumPagesChanged is raised only when the count differs afterwards.
			int nSavedNumPages = _pageInfo != null ? _pageInfo.Count : 0;
			try
			{
				_bInGeneratePreview = true;
				Cursor = Cursors.WaitCursor;
				OnPreviewUpdating();
				
				if (_document == null)
				{
					_pageInfo = new LList<byte[]>();
				}
				else
				{
					PrintController realController = _document.PrintController;
					// Makes Print render pages into images instead of sending them to the printer.
					PreviewPrintController printController = new PreviewPrintController();
					try
					{
						_document.PrintPage += OnDocumentPrintPage;
						_document.EndPrint += OnDocumentEndPrint;
						_document.PrintController = printController;
						// While null, NumPages is 0 and OnPaint shows progress taken from
						// _pageInfoTmp.
						_pageInfo = null;
						_pageInfoTmp.Clear();
						_stCurrentTask = null;
						_stTaskProgress = null;
						_document.Print();
					}
					finally
					{
						// Runs even if Print throws, so the document gets its controller back and
						// keeps whatever pages were captured.
						_document.PrintController = realController;
						_document.PrintPage -= OnDocumentPrintPage;
						_document.EndPrint -= OnDocumentEndPrint;
						_pageInfo = new LList<byte[]>();
						_pageInfo.AddRange(_pageInfoTmp.ToArray());
						_pageInfoTmp.Clear();
					}
				}
			}
			catch
			{
				// The error message is shown only while the page list is empty.
				_bErrorCreatePreview = true;
			}
			finally
			{
				_bInGeneratePreview = false;
				Cursor = Cursors.Default;
				// Re-applies the clamp against the new page count.
				StartPage = _nStartPage;
				int nNumPages = _pageInfo != null ? _pageInfo.Count : 0;
				if (nSavedNumPages != nNumPages)
					OnNumPagesChanged();
				OnPreviewUpdated();
				Invalidate();
			}
		}

		private void OnDocumentPrintPage(object sender, PrintPageEventArgs e)
		{
			// Pages already finished are stored as printing goes on, so memory holds compressed
			// bytes rather than every metafile.
			SynchronizePageInfo(false);
			Invalidate();
			// Pumps messages so the progress text repaints and a cancel request can be handled
			// mid-print.
			System.Windows.Forms.Application.DoEvents();

			// cancel printing
			e.Cancel = _bCancel;		
		}

		private void OnDocumentEndPrint(object sender, PrintEventArgs e)
		{
			SynchronizePageInfo(true);
			Invalidate();
		}

		private void SynchronizePageInfo(bool bPrintFinished)
		{
			// The cast relies on GeneratePreview having set the PreviewPrintController.
			PreviewPageInfo[] aInfo = ((PreviewPrintController) _document.PrintController).GetPreviewPageInfo();
			// Starts after the pages already stored, so each page is converted once and then its
			// image is disposed.
			for (int i = _pageInfoTmp.Count; i < aInfo.Length; i++)
			{
				if (!bPrintFinished && i == aInfo.Length - 1)
					return;	// Last metafile may be incomplete
				_pageInfoTmp.Add(GetImageBytes(aInfo[i].Image));
				aInfo[i].Image.Dispose();
			}
		}

		#endregion
		
		#region -------------------------- Unit conversion -----------------------------

		/// <summary>
		/// Physical units are hundredths of an inch, as in PrintDocument page bounds. Example:
		/// Letter 850 × 1100 at 96 dpi gives 816 × 1056 px.
		/// </summary>
		private static int PhysicalToPixels(int physicalSize, int dpi)
		{
			return (int) (physicalSize * dpi / 100.0);
		}

		private static Point PhysicalToPixels(Point physical, Point dpi)
		{
			return new Point(PhysicalToPixels(physical.X, dpi.X), PhysicalToPixels(physical.Y, dpi.Y));
		}

		private static Size PhysicalToPixels(Size physicalSize, Point dpi)
		{
			return new Size(PhysicalToPixels(physicalSize.Width, dpi.X), PhysicalToPixels(physicalSize.Height, dpi.Y));
		}

		/// <summary>
		/// Inverse of PhysicalToPixels: 816 px at 96 dpi gives 850.
		/// </summary>
		private static int PixelsToPhysical(int pixels, int dpi)
		{
			return (int) (pixels * 100.0 / dpi);
		}

		private static Point PixelsToPhysical(Point pixels, Point dpi)
		{
			return new Point(PixelsToPhysical(pixels.X, dpi.X), PixelsToPhysical(pixels.Y, dpi.Y));
		}

		private static Size PixelsToPhysical(Size pixels, Point dpi)
		{
			return new Size(PixelsToPhysical(pixels.Width, dpi.X), PixelsToPhysical(pixels.Height, dpi.Y));
		}

		private static Size GetImageSizeInPixels(Image image, Point dpi)
		{
			// For a metafile this is in hundredths of a millimetre, 2540 per inch; for a bitmap it
			// is used as is. Example: 21590 × 27940 at 96 dpi gives 816 × 1056.
			SizeF imageSizeF = image.PhysicalDimension;
			if (image is System.Drawing.Imaging.Metafile)
			{
				imageSizeF.Width *= dpi.X / 2540.0F;
				imageSizeF.Height *= dpi.Y / 2540.0F;
			}
			return Size.Truncate(imageSizeF);
		}
		
		
		#endregion
		#region -------------------------- Image serialization -------------------------

		private static byte[] GetImageBytes(Image image)
		{
			byte[] arrayImage;

			// the compression level of Image seems not important. (setting Level from 0 - 9 has no impact on the output size)
			// we cannot do best, cause we need to give control back to MainThread!!
			const int compresslevel = 5;

			// GetHenhmetafile leaves a Metafile unusable, so the handle is taken from a clone and
			// the caller can still dispose the original. A non-metafile gives null here: Mono's
			// preview controller draws each page into a bitmap, whose PNG bytes are taken.
			using (System.Drawing.Imaging.Metafile memImage = image.Clone() as System.Drawing.Imaging.Metafile)
			{
				IntPtr hEnhancedMetafile = IntPtr.Zero;
				try
				{
					if (memImage == null)
					{
						using (MemoryStream png = new MemoryStream())
						{
							image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
							arrayImage = png.ToArray();
						}
					}
					else
					{
						hEnhancedMetafile = memImage.GetHenhmetafile();
						// First call with a null buffer returns the size; the second fills the
						// buffer.
						uint nFileLength = Gdi32.GetEnhMetaFileBits(hEnhancedMetafile, 0, null);
						arrayImage = new byte[nFileLength];
						Gdi32.GetEnhMetaFileBits(hEnhancedMetafile, nFileLength, arrayImage);
					}

					using (MemoryStream mem = new MemoryStream())
					using (var stream = new ZipOutputStream(mem))
					{
						stream.SetLevel(compresslevel);
						// A single unnamed entry, which OnPaint reads back with GetNextEntry.
						ZipEntry entry = new ZipEntry("");

						stream.PutNextEntry(entry);
						stream.Write(arrayImage, 0, arrayImage.Length);
						// Finish writes the zip trailer before the bytes are taken from the memory
						// stream.
						stream.Finish();
						stream.Flush();
						arrayImage = mem.ToArray();
					}
				}
				catch
				{
					// Any failure stores null, and OnPaint then draws that page blank.
					arrayImage = null;
				}
				finally
				{
					// The handle from GetHenhmetafile must be freed here.
					if (hEnhancedMetafile != IntPtr.Zero)
						Gdi32.DeleteEnhMetaFile(hEnhancedMetafile);
				}
			}

			return arrayImage;
		}

		#endregion

		#endregion

		#region -------------------------- Designer generated code ---------------------

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.PrintEngine.OurPrintPreviewControl));
			this.SuspendLayout();
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.ForeColor = System.Drawing.Color.Black;
			this.Name = "OurPrintPreviewControl";
			this.ResumeLayout(false);
		}

		#endregion
	}

	#endregion
}
