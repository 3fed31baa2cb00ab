/*
 * Colors whole lines by their compare state, asking the callback about each painted line.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.ProjectCompare;

	/// <summary>
	/// Highlight lines that have changed or need to be accepted.
	/// </summary>
	class DiffTextAreaExtension : TextAreaExtension
	{
		private SynEdControl _synEdControl;
		private TextDiffCallbackHandler _textDiffCallback;

		internal DiffTextAreaExtension(SynEdControl synEdControl, TextDiffCallbackHandler textDiffCallback)
		{
			if(synEdControl == null)
				throw new ArgumentNullException("synEdControl");
			if(textDiffCallback == null)
				throw new ArgumentNullException("textDiffCallback");
			
			this._synEdControl = synEdControl;
			this._textDiffCallback = textDiffCallback;
		}

		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine(g, nScreenLine, nPhysicalLine, nStart, nEnd, y);
			DiffState diffState;
			AcceptState acceptState;
			// The callback reports both states for the physical line. Nothing is cached, so each
			// repaint asks again.
			this._textDiffCallback(nPhysicalLine, out diffState, out acceptState);
			
			// The accept state takes precedence: a line that needs acceptance is gold even if it
			// also differs. A differing line that needs no acceptance is light gray, and other
			// lines stay unpainted.
			if( acceptState != AcceptState.NotNeeded )
			{
				// The band spans from x 0 to the control width and ignores nStart and nEnd.
				g.FillRectangle(Brushes.Gold, 0, y, this._synEdControl.Width, this._synEdControl.TextArea.LineHeight);
			}
			else if( diffState != DiffState.None )
			{
				g.FillRectangle(Brushes.LightGray, 0, y, this._synEdControl.Width, this._synEdControl.TextArea.LineHeight);
			}
		}
	}
}
