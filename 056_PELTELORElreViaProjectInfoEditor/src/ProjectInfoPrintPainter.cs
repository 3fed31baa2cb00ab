using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Printing;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// Prints the rows of the Project Information dialog as a two-column table: the label, then the
	/// value. A row whose second cell is null is a section heading (the tab's name), printed bold.
	/// The row index is kept between PrintPage calls, so each page continues where the last stopped.
	/// </summary>
	internal class ProjectInfoPrintPainter : IPrintPainter
	{
		private readonly string[][] _items;
		private int _nNextItem;

		internal ProjectInfoPrintPainter(string[][] items)
		{
			if (items == null)
				throw new ArgumentNullException("items");
			_items = items;
		}

		#region IPrintPainter Members

		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
		{
			using (Font font = new Font(FontFamily.GenericSansSerif, 8.25f))
			using (Font headingFont = new Font(font, FontStyle.Bold))
			{
				int nValueLeft = pageRect.Left + pageRect.Width / 3;
				int y = pageRect.Top;
				while (_nNextItem < _items.Length)
				{
					string[] item = _items[_nNextItem];
					bool bHeading = item[1] == null;
					Font rowFont = bHeading ? headingFont : font;
					// A value may span several lines; the row is as high as its taller cell.
					SizeF keySize = g.MeasureString(item[0] ?? string.Empty, rowFont, nValueLeft - pageRect.Left);
					SizeF valueSize = bHeading ? SizeF.Empty : g.MeasureString(item[1], font, pageRect.Right - nValueLeft);
					int nRowHeight = (int)Math.Ceiling(Math.Max(keySize.Height, valueSize.Height)) + (bHeading ? 6 : 1);
					// A row that does not fit goes to the next page, unless it is the first of the page.
					if (y + nRowHeight > pageRect.Bottom && y > pageRect.Top)
					{
						nConsumedHeight = y - pageRect.Top;
						return true;
					}
					if (bHeading)
					{
						g.DrawString(item[0], headingFont, Brushes.Black, new RectangleF(pageRect.Left, y + 5, pageRect.Width, nRowHeight));
					}
					else
					{
						g.DrawString(item[0], font, Brushes.Black, new RectangleF(pageRect.Left, y, nValueLeft - pageRect.Left, nRowHeight));
						g.DrawString(item[1], font, Brushes.Black, new RectangleF(nValueLeft, y, pageRect.Right - nValueLeft, nRowHeight));
					}
					y += nRowHeight;
					_nNextItem++;
				}
				nConsumedHeight = y - pageRect.Top;
				return false;
			}
		}

		#endregion
	}
}
