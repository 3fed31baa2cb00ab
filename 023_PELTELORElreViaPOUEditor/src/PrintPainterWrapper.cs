/*
 * Adapts an IPrintPainter to IPrintPainterEx by passing along the print context's graphics and
 * current page rectangle; a null painter is rejected at construction.
 */
using System;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.POUEditor
{
	class PrintPainterWrapper: IPrintPainterEx
	{
		public PrintPainterWrapper(IPrintPainter pp)
		{
			if ( pp == null )
				throw new ArgumentNullException("pp");

			_pp = pp;
		}

		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			return _pp.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight);
		}

		IPrintPainter _pp;
	}
}
