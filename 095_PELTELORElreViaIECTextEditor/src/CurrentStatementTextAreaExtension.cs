/*
 * Fills the halted statement's span with yellow behind the text, on the halted line of this
 * editor's project, object and instance path.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;	

	internal class CurrentStatementTextAreaExtension : CurrentStatementExtension
	{
		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine (g, nScreenLine, nPhysicalLine, nStart, nEnd, y);

			if(this._bHasCurrentStatement
				&& this._nCurrentProjectHandle == this._textEditor.ProjectHandle
				&& this._currentObjectGuid == this._textEditor.ObjectGuid
				&& this._stCurrentInstancePath == this._textEditor.OnlineState.InstancePath
				&& this._nCurrentLine == nPhysicalLine)
			{
				int nLeft, nRight;
				// The span runs from the statement's offset for its reported length. An implicit
				// return is not matched here, because only _nCurrentLine is compared.
				nLeft = this._textEditor.SynEdControl.OffsetToXY(nPhysicalLine, this._nCurrentOffset).X;
				nRight = this._textEditor.SynEdControl.OffsetToXY(nPhysicalLine, this._nCurrentOffset + this._nCurrentLength).X;
				g.FillRectangle(Brushes.Yellow, nLeft, y, nRight-nLeft, this._textEditor.SynEdControl.TextArea.LineHeight);
			}
		}
	}
}
