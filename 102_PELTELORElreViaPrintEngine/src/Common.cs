/*
 * Shared drawing and page helpers for the print engine: they turn a font into a readable
 * description, draw rotated text or images inside a cell's bounds, and pick a printable editor
 * view factory for an object. A page is created as a metafile or, under Mono, a bitmap. It then
 * gets graphics in printed-page coordinates and scaled to tenths of a millimetre, and only a
 * bitmap is saved explicitly. Two static caches, printability per factory and loaded selector
 * plug-ins, are filled on first use and kept for the process.
 */
namespace PELTELOR.ElreVia.PrintEngine
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Diagnostics;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Printing;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Views;

	internal static class Common
	{
		public static string GetFontString(Font font)
		{
			if (font == null)
				throw new ArgumentNullException("font");
			LStringBuilder sb = new LStringBuilder();
			// The size is rounded to whole points with banker's rounding, so an Arial 10.5pt bold
			// italic font reads "Arial; 10pt; Bold; Italic".
			sb.AppendFormat("{0}; {1}pt", font.Name, Math.Round(font.SizeInPoints, 0));
			if (font.Style != FontStyle.Regular)
			{
				// FontStyle.Regular is zero, so each test checks whether that style bit is set;
				// styles always append in this fixed order.
				if ((font.Style & FontStyle.Bold) != FontStyle.Regular)
					sb.Append("; Bold");
				if ((font.Style & FontStyle.Italic) != FontStyle.Regular)
					sb.Append("; Italic");
				if ((font.Style & FontStyle.Strikeout) != FontStyle.Regular)
					sb.Append("; Strikeout");
				if ((font.Style & FontStyle.Underline) != FontStyle.Regular)
					sb.Append("; Underline");
			}
			return sb.ToString();
		}

		public static void DrawText(
			Graphics g,
			StringAlignment horizontalAlignment,
			StringAlignment verticalAlignment,
			bool bWrapLines, bool bClipText, float fOrientation,
			Font font, Color foreColor, string stText, Rectangle bounds)
		{
            StringFormat stringFormat = CreateStringFormatForCell(
				horizontalAlignment, verticalAlignment, bWrapLines, bClipText);
			Debug.Assert(stringFormat != null);
			// The text area is a copy of the bounds shrunk by 10 units on every side: bounds
			// (0,0,200,100) give (10,10,180,80).
			Rectangle textArea = new Rectangle(bounds.Location, bounds.Size);
			textArea.Inflate(-10, -10);
			using (Brush brush = new SolidBrush(foreColor))
			{
				PointF origin = new PointF();

				// The origin is the anchor matching the alignment and serves only as the rotation
				// centre; integer halving means centre of the area above is (100,50).
				switch (horizontalAlignment)
				{
					case StringAlignment.Near:
						origin.X = textArea.X;
						break;
					case StringAlignment.Center:
						origin.X = textArea.X + textArea.Width / 2;
						break;
					case StringAlignment.Far:
						origin.X = textArea.X + textArea.Width;
						break;
				}

				switch (verticalAlignment)
				{
					case StringAlignment.Near:
						origin.Y = textArea.Y;
						break;
					case StringAlignment.Center:
						origin.Y = textArea.Y + textArea.Height / 2;
						break;
					case StringAlignment.Far:
						origin.Y = textArea.Y + textArea.Height;
						break;
				}

				System.Drawing.Drawing2D.Matrix mOld = g.Transform;
				System.Drawing.Drawing2D.Matrix mNew = mOld.Clone();
				// The angle is negated, so on the y-down page a positive fOrientation turns the
				// text counter-clockwise about the origin.
				mNew.RotateAt(-fOrientation, origin);
				g.Transform = mNew;

				g.DrawString(stText, font, brush, textArea, stringFormat);

				// The caller's transform is put back so later drawing on the same graphics is not
				// rotated.
				g.Transform = mOld;
				stringFormat.Dispose();
			}
		}

		public static void DrawImage(Graphics g,
           StringAlignment horizontalAlignment,
            StringAlignment verticalAlignment, 
			float fOrientation, Image image, Rectangle bounds)
		{
			// The image's natural size in inches (pixels over dpi), later scaled to fit the bounds
			// while keeping its aspect ratio. For example, 300×150 px at 100 dpi gives 3×1.5, and
			// in 600×200 bounds the scale is min(200, 133.3) = 133.3, giving 400×200.
			SizeF size = new SizeF(image.Width / image.HorizontalResolution, image.Height / image.VerticalResolution);
			float scale = Math.Min(bounds.Width / size.Width, bounds.Height / size.Height);
			size.Width *= scale;
			size.Height *= scale;

			PointF origin = new PointF();
			PointF pos = new PointF();
			switch (horizontalAlignment)
			{
				case StringAlignment.Near:
					origin.X = bounds.X;
					pos.X = bounds.X;
					break;
				case StringAlignment.Center:
					origin.X = bounds.X + bounds.Width / 2;
					pos.X = bounds.X + (bounds.Width - size.Width) / 2;
					break;
				case StringAlignment.Far:
					origin.X = bounds.X + bounds.Width;
					pos.X = bounds.X + bounds.Width - size.Width;
					break;
			}

			switch (verticalAlignment)
			{
				case StringAlignment.Near:
					origin.Y = bounds.Y;
					pos.Y = bounds.Y;
					break;
				case StringAlignment.Center:
					origin.Y = bounds.Y + bounds.Height / 2;
					pos.Y = bounds.Y + (bounds.Height - size.Height) / 2;
					break;
				case StringAlignment.Far:
					origin.Y = bounds.Y + bounds.Height;
					pos.Y = bounds.Y + bounds.Height - size.Height;
					break;
			}

			System.Drawing.Drawing2D.Matrix mOld = g.Transform;
			System.Drawing.Drawing2D.Matrix mNew = mOld.Clone();
			mNew.RotateAt(-fOrientation, origin);
			g.Transform = mNew;

			// The image is drawn centred in the bounds, rotated about the alignment-dependent
			// origin.
			g.DrawImage(image, bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height);

			g.Transform = mOld;
		}

		private static StringFormat CreateStringFormatForCell(StringAlignment horizontalAlignment,
			StringAlignment verticalAlignment,
			bool bWrapLines, bool bClipText)
		{
			// Starting from GenericTypographic avoids its default padding. Right-to-left, no-wrap
			// and no-clip are cleared first, so only the two arguments decide wrapping and
			// clipping.
			StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
			stringFormat.Alignment = horizontalAlignment;
			stringFormat.FormatFlags = stringFormat.FormatFlags &
				~(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
			if (!bWrapLines)
				stringFormat.FormatFlags = stringFormat.FormatFlags | StringFormatFlags.NoWrap;
			if (!bClipText)
				stringFormat.FormatFlags = stringFormat.FormatFlags | StringFormatFlags.NoClip;
			// With no hotkey prefix, an '&' in cell text is drawn as itself instead of underlining
			// the next character.
			stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			stringFormat.LineAlignment = verticalAlignment;
			stringFormat.Trimming = StringTrimming.Character;
			return stringFormat;
		}

		/// <summary>
		/// Caches whether each editor view factory's view is printable, because testing requires
		/// creating a view.
		/// </summary>
		private static LDictionary<Guid, bool> s_isFactoryPrintable = new LDictionary<Guid, bool>();

		/// <summary>
		/// Selector plug-ins are loaded once, on the first call of GetPrintableEditorViewFactory.
		/// </summary>
		private static LList<ICustomizedEditorViewFactorySelector> _customizedEditorViewFactorySelectors = null;

		public static Guid GetPrintableEditorViewFactory(IMetaObjectStub mos)
		{
			if (_customizedEditorViewFactorySelectors == null)
			{
				_customizedEditorViewFactorySelectors = new LList<ICustomizedEditorViewFactorySelector>();
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
					typeof(ICustomizedEditorViewFactorySelector).FullName, null))
				{
					// A plug-in that fails to instantiate or cast is skipped silently; the rest
					// still load.
					try
					{
						ICustomizedEditorViewFactorySelector customizedEditorViewFactorySelector = 
							(ICustomizedEditorViewFactorySelector)ComponentManager.Singleton.CreateInstance(guid);
						_customizedEditorViewFactorySelectors.Add(customizedEditorViewFactorySelector);
					}
					catch { }
				}
			}

			LList<Guid> editorViewFactories = new LList<Guid>();
			foreach (Guid editorViewFactoryGuid in SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactories(mos.ObjectType,
				mos.EmbeddedObjectTypes))
				if (IsPrintable(editorViewFactoryGuid))
					editorViewFactories.Add(editorViewFactoryGuid);

			foreach (ICustomizedEditorViewFactorySelector selector in _customizedEditorViewFactorySelectors)
			{
				// Selectors may add, remove or reorder entries for the object's type and embedded
				// types.
				selector.EditEditorViewFactoryList(editorViewFactories, mos.ObjectType,
					mos.EmbeddedObjectTypes);
			}
			// Filtering runs again because selectors can add factories that are not printable. It
			// walks backwards so RemoveAt does not shift entries still to be checked.
			for (Int32 i = editorViewFactories.Count - 1; i >= 0; i--)
				if (!IsPrintable(editorViewFactories[i]))
					editorViewFactories.RemoveAt(i);
			Guid editorViewFactoryGuidDefault = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
			// The default factory wins if it survived; otherwise the first remaining entry is
			// used. Guid.Empty means no printable factory.
			if (editorViewFactories.Contains(editorViewFactoryGuidDefault))
				return editorViewFactoryGuidDefault;
			else if (editorViewFactories.Count > 0)
				return editorViewFactories[0];
			return Guid.Empty;
		}

		/// <summary>
		/// Answers from the cache when it can. Otherwise it creates a view from the factory and
		/// records whether it implements IPrintable or IPrintableEx. Unknown factories and
		/// factories of other kinds count as not printable.
		/// </summary>
		private static bool IsPrintable(Guid editorViewFactoryGuid)
		{
			if (s_isFactoryPrintable.ContainsKey(editorViewFactoryGuid))
				return s_isFactoryPrintable[editorViewFactoryGuid];
			IEditorViewFactory factory = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(editorViewFactoryGuid);
			bool bRes;
			if (factory == null)
			{
				bRes = false;
			}
			else if (factory is IModelessEditorViewFactory)
			{
				IEditorView view = ((IModelessEditorViewFactory)factory).Create();
				bRes = view is IPrintable || view is IPrintableEx;
				// The throw-away modeless view's control is disposed so the test does not leak a
				// window handle.
				if (view != null && view.Control != null)
					view.Control.Dispose();
			}
			else if (factory is IModalEditorViewFactory)
			{
				IModalEditorView view = ((IModalEditorViewFactory)factory).Create();
				bRes = view is IPrintable || view is IPrintableEx;
			}
			else
				bRes = false;
			s_isFactoryPrintable[editorViewFactoryGuid] = bRes;
			return bRes;
		}

		/// <summary>
		/// Mono's System.Drawing (libgdiplus) records nothing into a metafile and its printer
		/// settings make no measurement graphics: there a page is drawn into a bitmap of the frame
		/// instead, a pixel a tenth of a millimetre (254 dpi), kept in the page's file as PNG.
		/// </summary>
		public static readonly bool PagesAsBitmaps = Type.GetType("Mono.Runtime") != null;

		/// <summary>A new page for the frame (hundredths of a millimetre): a metafile recorded into
		/// the file, or the bitmap of PagesAsBitmaps.</summary>
		public static Image CreatePage(string stPath, IntPtr hDC, Rectangle frameHimetric)
		{
			if (!PagesAsBitmaps)
				return new Metafile(stPath, hDC, frameHimetric, MetafileFrameUnit.GdiCompatible, EmfType.EmfOnly);
			// The frame is in hundredths of a millimetre, so dividing by 10 gives one pixel per
			// tenth of a millimetre: a 21000×29700 frame becomes 2100×2970 px.
			Bitmap page = new Bitmap(frameHimetric.Width / 10, frameHimetric.Height / 10);
			// 254 dpi is ten pixels per millimetre, which keeps the bitmap's physical size equal
			// to the frame's.
			page.SetResolution(254f, 254f);
			return page;
		}

		/// <summary>The graphics of a page, in the coordinates of the printed page: a bitmap page
		/// starts at the frame's corner.</summary>
		public static Graphics GetPageGraphics(Image page, Rectangle frameHimetric)
		{
			Graphics g = Graphics.FromImage(page);
			if (page is Bitmap)
				g.TranslateTransform(-frameHimetric.X / 10f, -frameHimetric.Y / 10f);
			return g;
		}

		/// <summary>
		/// Puts a page's graphics into tenths of a millimetre. On a bitmap libgdiplus ignores
		/// PageScale, and places and sizes text in pixels whatever the page unit: there (under
		/// Mono) the unit stays the pixel and a world transform scales, fPixelsPerTenth being 1 on
		/// the bitmap pages of PagesAsBitmaps and 100 / 254 on Mono's preview and printer pages (a
		/// unit a hundredth of an inch). Text keeps its size in screen pixels (96 dpi) then, smaller than
		/// on paper.
		/// </summary>
		public static void SetTenthsOfMillimetre(Graphics g, bool bBitmap, float fPixelsPerTenth)
		{
			// Only the bitmap pages under Mono use a world scale; everywhere else the page unit
			// does the work.
			if (PagesAsBitmaps && bBitmap)
			{
				g.ScaleTransform(fPixelsPerTenth, fPixelsPerTenth);
				return;
			}
			g.PageUnit = GraphicsUnit.Millimeter;
			g.PageScale = 0.1f;
		}

		/// <summary>Keeps a drawn bitmap page in its file; a metafile has written itself.</summary>
		public static void SavePage(Image page, string stPath)
		{
			// A metafile was already written to its path while being recorded, so only bitmaps
			// need an explicit PNG save.
			if (page is Bitmap)
				page.Save(stPath, ImageFormat.Png);
		}

		/// <summary>
		/// The fallback temp folder, resolved and created on first use and reused afterwards.
		/// </summary>
		static string s_tempDir;

		public static string GetTempEmfFileName()
		{
			// An engine offering the temporary file service supplies the name. Otherwise a
			// GUID-named .emf file goes in a shared subfolder of the system temp path.
			if (SystemInstances.Engine is IEngine8)
				return ((IEngine8)SystemInstances.Engine).TemporaryFileService.GetTempFile("PrintEngine", "emf");
			else
			{
				if (s_tempDir == null)
				{
					s_tempDir = Path.GetTempPath();
					s_tempDir = Path.Combine(s_tempDir, "__ap_print__");
					if (!Directory.Exists(s_tempDir))
						Directory.CreateDirectory(s_tempDir);
				}
				return Path.Combine(s_tempDir, Guid.NewGuid().ToString() + ".emf");
			}
		}
	}
}
