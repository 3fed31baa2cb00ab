using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// ************************************************************************
	/// <summary>
	/// Print painter for Sequential Function Charts.</summary>
	/// <seealso cref="IPrintPainterEx"/>
	/// ************************************************************************
	internal class SFCPrintPainter : IPrintPainterEx
	{
		private SFCGfxAdapter _adapter;
		private SFCEditor _editor;
		private GfxEdPrint _print;
		private bool _bAdjusted;
		private int _nPage;
		private int _nHorzPages;
		private int _nVertPages;

		// Constructors /////////////////////////////////////////////////////
		#region constructors
		/// <summary>
		/// Sole ctor.</summary>
		/// <param name="adapter">SFC object adapter (may not be <see langword="null"/>).</param>
		/// <param name="editor">Editor object.</param>
		public SFCPrintPainter(SFCGfxAdapter adapter, SFCEditor editor)
		{
			if(adapter == null)
				throw new ArgumentNullException("adapter");
			_adapter = adapter;
			_editor = editor;
			_print = new GfxEdPrint(adapter.Control);
		} // ctor()
		#endregion
		// IPrintPainter ////////////////////////////////////////////////////
		public bool PrintPage(IPrintContext ctx, 
			out int nConsumedHeight)
		{
			// The layout is built on the first page only; all later pages print from it.
			Adjust(ctx);
			bool bResult = _print.PrintPage((Graphics)ctx.Graphics, 
				ctx.ThisPageRect, out nConsumedHeight);
			// Counts printed pages. Nothing here resets it.
			++_nPage;
			return bResult;
		} // PrintPage()
		private void Adjust(IPrintContext ctx)
		{
			if(!_bAdjusted)
			{
				ISFCImplementationObject implementation = _adapter.Implementation;
				SFCCellGenerator sfcCreator = 
					new SFCCellGenerator(_adapter, null, null);
				// Any cells the adapter held are discarded and regenerated before the print layout
				// is applied.
				_adapter.ClearCells();
				implementation.Root.Accept(sfcCreator);
				// Macro titles come from the generator and are read before the layouter runs.
				LDictionary<long, SFCTextInfoCell> macroTitles = sfcCreator.MacroTitles;
				SFCCellLayouter sfcLayouter = new SFCCellLayouter(_editor.ProjectHandle,
					_editor.ObjectGuid, _adapter, ctx, true);
				implementation.Root.Accept(sfcLayouter);
				PrintMacros(sfcLayouter, macroTitles);
				// Since printing changes the bounds of cells, the new page count value have to be calculated now.
				_print.GetPageCount(ctx.ThisPageRect, ctx.FullPageRect, 
					out _nHorzPages, out _nVertPages);
				// Set only after every layout step, so an exception on the way makes the next page
				// try the layout again.
				_bAdjusted = true;
			}
		} // Adjust()
		/// <summary>
		/// Auxiliary method to print the expanded Macros.
		/// </summary>
		private void PrintMacros(SFCCellLayouter sfcLayouter, LDictionary<long, SFCTextInfoCell> macroTitles)
		{
			System.Diagnostics.Debug.Assert(sfcLayouter != null);

			// Print macros
			ISFCMacro[] macros = sfcLayouter.Macros;
			if (macros != null)
			{
				System.Diagnostics.Debug.Assert(macroTitles != null);
				SFCTextInfoCell subTitle;
				// The loop walks the array taken before any expansion. The recursion picks up the
				// macros the layouter reports after each expansion.
				foreach (ISFCMacro macro in macros)
				{
					// Every macro the layouter reports needs a title collected by the generator
					// under the same id.
					subTitle = macroTitles[macro.Id];
					// Expansion of the macro causes a new call of the layouter for the rest of the diagram
					sfcLayouter.ExpandMacro(macro, subTitle); 
					// recursive call, because more than one macro may be expanded
					// At least one expanded macro has to start before the bottom of the last 
					// previously expanded macro
					if (sfcLayouter.Macros != null)
					{
						PrintMacros(sfcLayouter, macroTitles);
					}
				}
			}
		}
	} // SFCPrintPainter
}
