/*
 * Prints a POU as two consecutive parts, its declaration view followed by its implementation view,
 * each through an IPrintPainterEx created for the same position and length. PrintPage is called
 * once per page, and the _bInterfacePrinted flag switches output from the first part to the
 * second. On the page where the declaration part ends, a gray separator line is drawn and the
 * implementation starts below it on that same page.
 */
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.POUEditor
{
	class POUPrintPainter: IPrintPainterEx
	{
		public POUPrintPainter(IEditorView interfaceEditorView, IEditorView implementationEditorView, long nPosition, int nLength)
		{
			// Views implementing IPrintable are adapted through PrintPainterWrapper; a view
			// supporting neither interface leaves its painter null, which PrintPage reports with a
			// one-line message.
			if ( interfaceEditorView is IPrintable )
				_interfacePrintPainter = new PrintPainterWrapper(((IPrintable) interfaceEditorView).CreatePrintPainter(nPosition, nLength));
			else if ( interfaceEditorView is IPrintableEx )
				_interfacePrintPainter = ((IPrintableEx) interfaceEditorView).CreatePrintPainter(nPosition, nLength);

			if ( implementationEditorView is IPrintable )
				_implementationPrintPainter = new PrintPainterWrapper(((IPrintable) implementationEditorView).CreatePrintPainter(nPosition, nLength));
			else if ( implementationEditorView is IPrintableEx )
				_implementationPrintPainter = ((IPrintableEx) implementationEditorView).CreatePrintPainter(nPosition, nLength);
		}

		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			if ( _bInterfacePrinted )	// print the implementation part
			{
				if ( _implementationPrintPainter == null )
				{
					ctx.Graphics.DrawString("Cannot print the implementation part.", _font, Brushes.Black, ctx.ThisPageRect.Left, ctx.ThisPageRect.Top);
					nConsumedHeight = (int) _font.GetHeight(ctx.Graphics) + 1;
					return false;
				}

				return _implementationPrintPainter.PrintPage(ctx, out nConsumedHeight);
			}

			// print the interface part
			if ( _interfacePrintPainter == null )
			{
				ctx.Graphics.DrawString("Cannot print the declaration part.", _font, Brushes.Black, ctx.ThisPageRect.Left, ctx.ThisPageRect.Top);
				nConsumedHeight = (int) _font.GetHeight(ctx.Graphics) + 1;
				_bInterfacePrinted = true;
			}
			else
			{
				if ( _interfacePrintPainter.PrintPage(ctx, out nConsumedHeight) )
					return true;

				_bInterfacePrinted = true;
			}

			if ( _bInterfacePrinted )
			{
				ctx.Graphics.DrawLine(Pens.Gray, ctx.ThisPageRect.Left, ctx.ThisPageRect.Top + nConsumedHeight + _font.GetHeight(ctx.Graphics), 
					ctx.ThisPageRect.Right, ctx.ThisPageRect.Top + nConsumedHeight + _font.GetHeight(ctx.Graphics));
				// The separator gap takes two font lines plus one pixel; the page rectangle is
				// then shrunk by the total so the recursive call, now on the implementation
				// branch, draws below it and its height is added.
				nConsumedHeight += 2 * (int)_font.GetHeight(ctx.Graphics) + 1;

				Rectangle rc = ctx.ThisPageRect;
				rc.Y += nConsumedHeight;
				rc.Height -= nConsumedHeight;
				ctx.ThisPageRect = rc;

				int nIHeight;
				bool bMore = PrintPage(ctx, out nIHeight);
				nConsumedHeight += nIHeight;

				return bMore;
			}

			Debug.Fail("Should never come here.");
			nConsumedHeight = 0;
			return false;
		}

		IPrintPainterEx _interfacePrintPainter;
		IPrintPainterEx _implementationPrintPainter;

		static readonly Font _font = new Font(FontFamily.GenericSansSerif, 12.0f);
		bool _bInterfacePrinted;
	}
}
