/*
 * Draws a round breakpoint marker centered in the line's margin slot. Only the first active
 * breakpoint on the line is drawn. With no active breakpoint, a plain gray dot marks a line that
 * accepts a breakpoint while online. When the manager supports IBPManager3, its helper paints the
 * active marker; otherwise an enabled one is dark red and a disabled one is gray with a dark red
 * rim.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	/// Paints the TextEditor background for online breakpoints
	/// </summary>
	internal class BreakpointMarginExtension : BreakpointExtension
	{
		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine (g, nScreenLine, nPhysicalLine, nStart, nEnd, y);

			Breakpoints.IBP activeBreakpoint = null;
			foreach(Breakpoints.IBP bp in this.GetActiveBreakpoints(nPhysicalLine))
			{
				activeBreakpoint = bp;
				break;
			}

			// Example: nStart 0, nEnd 20 and LineHeight 16 give the center (10, y+8), nSize 5, and
			// a 10 by 10 square at (5, y+3).
			Point standardizedMarkerPosition = new Point((nStart + nEnd) / 2, y + this._textEditor.SynEdControl.TextArea.LineHeight / 2);
			int nSize = this._textEditor.SynEdControl.TextArea.LineHeight / 2 - 3;
			Rectangle breakpointMarkerArea = new Rectangle(standardizedMarkerPosition.X - nSize, standardizedMarkerPosition.Y - nSize, 2*nSize, 2*nSize);

			Breakpoints.IBPHelper bpHelper = null;
			if (BreakpointExtension.BPMgr is Breakpoints.IBPManager3)
			{
				// A new helper is created for every painted line.
				bpHelper = (BreakpointExtension.BPMgr as Breakpoints.IBPManager3).CreateBreakpointHelper();
			}

			if(activeBreakpoint != null)
			{
				if (bpHelper != null)
				{
					bpHelper.PaintBreakpoint(activeBreakpoint, g, breakpointMarkerArea);
				}
				else
				{
					if(activeBreakpoint.IsEnabled)
					{
						g.FillEllipse(Brushes.DarkRed, breakpointMarkerArea);
						g.DrawEllipse(Pens.DarkRed, breakpointMarkerArea);
					}
					else
					{
						g.FillEllipse(Brushes.LightGray, breakpointMarkerArea);
						g.DrawEllipse(Pens.DarkRed, breakpointMarkerArea);
					}
				}
			}
			else if(this._textEditor.OnlineState.OnlineApplication != Guid.Empty && this.IsValidBreakpointLine(nPhysicalLine))
			{
				g.FillEllipse(Brushes.LightGray, breakpointMarkerArea);
			}
		}
	}
}
