/*
 * Highlights the source span of every active breakpoint on a painted line: filled light coral when
 * enabled, outlined in red when disabled.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System.Windows.Forms;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.TextDocument;

	/// <summary>
	/// Paints the TextEditor background for online breakpoints
	/// </summary>
	internal class BreakpointTextAreaExtension : BreakpointExtension
	{
		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine (g, nScreenLine, nPhysicalLine, nStart, nEnd, y);
			foreach(Breakpoints.IBP breakpoint in this.GetActiveBreakpoints(nPhysicalLine))
			{
				long textId;
				short nTextOffset;
				Utilities.PositionHelper.SplitPosition(breakpoint.Position, out textId, out nTextOffset);
				// The span starts at the offset split from the position and runs for the
				// breakpoint's Length. Both ends are converted to pixels on this line, so a Length
				// of 0 gives a zero-width rectangle.
				int nLeft = this._textEditor.SynEdControl.OffsetToXY(nPhysicalLine, nTextOffset).X;
				int nRight = this._textEditor.SynEdControl.OffsetToXY(nPhysicalLine, nTextOffset + breakpoint.Length).X;
						
				if(breakpoint.IsEnabled)
					g.FillRectangle(Brushes.LightCoral, nLeft, y, nRight-nLeft, this._textEditor.SynEdControl.TextArea.LineHeight);
				else
					g.DrawRectangle(Pens.Red, nLeft, y, nRight-nLeft, this._textEditor.SynEdControl.TextArea.LineHeight);
			}
		}
	}
}
