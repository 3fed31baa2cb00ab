using System;
using PELTELOR.ElreVia.Core.Printing;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Gives the print documents one painter interface: a plain painter gets the context's graphics
	/// and page rectangle, a context-based painter the context itself. A null painter gives a
	/// wrapper that prints one empty page.
	/// </summary>
	internal class PrintPainterWrapper : IPrintPainterEx
	{
		private readonly IPrintPainter _painter;
		private readonly IPrintPainterEx _painterEx;

		public PrintPainterWrapper(IPrintPainter painter)
		{
			_painter = painter;
		}

		public PrintPainterWrapper(IPrintPainterEx painter)
		{
			_painterEx = painter;
		}

		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			if (_painterEx != null)
				return _painterEx.PrintPage(ctx, out nConsumedHeight);
			if (_painter != null)
				return _painter.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight);
			nConsumedHeight = 0;
			return false;
		}
	}
}
