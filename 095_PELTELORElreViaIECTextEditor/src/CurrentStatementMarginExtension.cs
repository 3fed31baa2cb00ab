/*
 * Draws a yellow arrow in the margin on the line where the application is halted, or on the last
 * buffer line when halted on an implicit return. The arrow appears only when the halt is in this
 * editor's project, object and instance path.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Core.Components;

	
	internal class CurrentStatementMarginExtension : CurrentStatementExtension
	{
		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine (g, nScreenLine, nPhysicalLine, nStart, nEnd, y);

			if(this._bHasCurrentStatement
				&& this._nCurrentProjectHandle == this._textEditor.ProjectHandle
				&& this._currentObjectGuid == this._textEditor.ObjectGuid
				&& this._stCurrentInstancePath == this._textEditor.OnlineState.InstancePath)
			{
				if(this._nCurrentLine == nPhysicalLine || (this._bImplicitReturn && nPhysicalLine == this._textEditor.SynEdControl.Buffer.LineCount - 1))
				{
					// The 8 by 8 arrow is centered in the slot. Its shaft runs from nLeft to
					// nLeft+4 between nTop+2 and nTop+6, and its head has the tip at (nLeft+8,
					// nTop+4). The last point repeats the first to close the outline.
					int nLeft = (nStart + nEnd) / 2 - 4;
					int nTop = y + this._textEditor.SynEdControl.TextArea.LineHeight / 2 - 4;
					Point[] points = new Point[8];
					points[0] = new Point(nLeft, nTop + 2);
					points[1] = new Point(nLeft + 4, nTop + 2);
					points[2] = new Point(nLeft + 4, nTop);
					points[3] = new Point(nLeft + 8, nTop + 4);
					points[4] = new Point(nLeft + 4, nTop + 8);
					points[5] = new Point(nLeft + 4, nTop + 6);
					points[6] = new Point(nLeft, nTop + 6);
					points[7] = new Point(nLeft, nTop + 2);
					g.FillPolygon(Brushes.Yellow, points);
					g.DrawPolygon(Pens.Black, points);
				}
			}
		}
	}
}
