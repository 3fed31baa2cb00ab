/*
 * Prints an accessor across pages in two phases. First the declaration's painter runs until it
 * reports no more pages. Then a gray separator and the implementation's painter follow on the same
 * page, and later pages hold only the implementation. CreatePainter adapts each view and wraps a
 * plain IPrintable painter in PlainPainter. A view that can't print yields null: for the
 * declaration a notice is printed instead, and for the implementation printing ends after the
 * declaration. _bInterfacePrinted records which phase PrintPage is in.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PropertyEditor
{
	/// <summary>
	/// Prints the declaration of an accessor, a gray line, then its implementation (where it has one).
	/// </summary>
	class AccessorPrintPainter : IPrintPainterEx
	{
		public AccessorPrintPainter(IEditorView interfaceEditorView, IEditorView implementationEditorView, long nPosition, int nLength)
		{
			_interfacePrintPainter = CreatePainter(interfaceEditorView, nPosition, nLength);
			_implementationPrintPainter = CreatePainter(implementationEditorView, nPosition, nLength);
		}

		/// <summary>
		/// Returns true while more pages follow; nConsumedHeight is the height this call used on
		/// the current page.
		/// </summary>
		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			if ( _bInterfacePrinted )
			{
				if ( _implementationPrintPainter == null )
				{
					nConsumedHeight = 0;
					return false;
				}
				return _implementationPrintPainter.PrintPage(ctx, out nConsumedHeight);
			}

			if ( _interfacePrintPainter == null )
			{
				ctx.Graphics.DrawString("Cannot print the declaration part.", _font, Brushes.Black, ctx.ThisPageRect.Left, ctx.ThisPageRect.Top);
				nConsumedHeight = (int) _font.GetHeight(ctx.Graphics) + 1;
			}
			else if ( _interfacePrintPainter.PrintPage(ctx, out nConsumedHeight) )
				return true;
			// Set before the implementation check, so later calls never print the declaration
			// again.
			_bInterfacePrinted = true;
			if ( _implementationPrintPainter == null )
				return false;

			// The separator sits one font height below the declaration, and two font heights plus
			// one are reserved. With a font height of 19 and 100 consumed, the line lands at
			// top+119 and the consumed height becomes 139.
			float fLineY = ctx.ThisPageRect.Top + nConsumedHeight + _font.GetHeight(ctx.Graphics);
			ctx.Graphics.DrawLine(Pens.Gray, ctx.ThisPageRect.Left, fLineY, ctx.ThisPageRect.Right, fLineY);
			nConsumedHeight += 2 * (int) _font.GetHeight(ctx.Graphics) + 1;

			// The page rectangle is narrowed to the space left, so the implementation starts below
			// the separator.
			Rectangle rc = ctx.ThisPageRect;
			rc.Y += nConsumedHeight;
			rc.Height -= nConsumedHeight;
			ctx.ThisPageRect = rc;

			int nImplementationHeight;
			bool bMore = _implementationPrintPainter.PrintPage(ctx, out nImplementationHeight);
			nConsumedHeight += nImplementationHeight;
			return bMore;
		}

		static IPrintPainterEx CreatePainter(IEditorView view, long nPosition, int nLength)
		{
			if ( view is IPrintableEx )
				return ((IPrintableEx) view).CreatePrintPainter(nPosition, nLength);
			if ( view is IPrintable )
				return new PlainPainter(((IPrintable) view).CreatePrintPainter(nPosition, nLength));
			return null;
		}

		/// <summary>A plain painter printing into the context's page rectangle.</summary>
		class PlainPainter : IPrintPainterEx
		{
			public PlainPainter(IPrintPainter pp)
			{
				_pp = pp;
			}

			public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
			{
				return _pp.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight);
			}

			IPrintPainter _pp;
		}

		IPrintPainterEx _interfacePrintPainter;
		IPrintPainterEx _implementationPrintPainter;
		static readonly Font _font = new Font(FontFamily.GenericSansSerif, 12.0f);
		bool _bInterfacePrinted;
	}
}
