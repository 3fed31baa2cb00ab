/*
 * Flattens a library dependency tree into indented text once, when the object is built, and then
 * prints that text one page at a time. The constructor walks every library and its dependencies
 * depth-first into a single string held by a reader. Each PrintPage call draws lines from where
 * the previous call stopped and reports whether lines remain. Printing therefore has to run
 * forward from the first page on one instance.
 */
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Drawing.Text;
using System.IO;
using System.Drawing;
using System.Diagnostics;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal class LibManPrintPainter: IPrintPainter
	{
		/// <summary>
		/// The reader's position is the only state shared between PrintPage calls, and it marks the
		/// first line of the next page.
		/// </summary>
		private StringReader _reader;

		internal LibManPrintPainter(ILibManObject lmo)
		{
			if (lmo == null)
				throw new ArgumentNullException("lmo");

			LStringBuilder sb = new LStringBuilder();
			LStack<string> stackNames = new LStack<string>();
			BuildString(sb, lmo.GetAllLibraries(false), stackNames);
			_reader = new StringReader(sb.ToString());
		}

		/// <summary>
		/// Indents five spaces for each ancestor on nameStack. A name already on the stack gets a
		/// "(recursive reference)" line one level deeper instead of being descended into, which
		/// ends cycles. For example, if A depends on B and B depends on A, the output is "A", then
		/// B at 5 spaces, A at 10, and the marker at 15.
		/// </summary>
		private static void BuildString(LStringBuilder sb, ILibManItem[] items, LStack<string> nameStack)
		{
			Debug.Assert(sb != null);

			if (items != null)
			{
				foreach (ILibManItem item in items)
				{
					// indent:
					for (int i = 0; i < nameStack.Count; i++)
						sb.Append("     ");

					// item:
					sb.AppendLine(item.Name);
					if (nameStack.Contains(item.Name))
					{
						// recursive reference:
						for (int i = 0; i < nameStack.Count + 1; i++)
							sb.Append("     ");
						sb.AppendLine("(recursive reference)");
					}
					else
					{
						nameStack.Push(item.Name);
						BuildString(sb, item.GetDependencies(), nameStack);
						nameStack.Pop();
					}
				}
			}
		}

		#region IPrintPainter Members

		/// <summary>
		/// Line height is the measured sample height plus one. A line is drawn only if it fits
		/// completely: with a 100-pixel page and 14-pixel lines, seven lines are drawn, and the
		/// call returns true with 98 consumed.
		/// </summary>
		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
		{
			using (Font font = new Font(FontFamily.GenericSansSerif, 8.25f))
			{
				// determine height of each line:
				string strLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_";
				int nLineHeight = g.MeasureString(strLetters, font).ToSize().Height + 1;

				int y = pageRect.Top;
				string strLine;
				// Peek is checked before the fit test, so a text that ends exactly at the page
				// bottom returns false rather than asking for an empty page.
				while (_reader.Peek() != -1)
				{
					if (y + nLineHeight > pageRect.Bottom)
					{
						nConsumedHeight = y - pageRect.Top;
						return true;
					}
					strLine = _reader.ReadLine();
					g.DrawString(strLine, font, Brushes.Black, pageRect.Left, y);
					y += nLineHeight;
				}

				// page end reached:
				nConsumedHeight = y - pageRect.Top;
				return false;
			}
		}

		#endregion
	}
}
