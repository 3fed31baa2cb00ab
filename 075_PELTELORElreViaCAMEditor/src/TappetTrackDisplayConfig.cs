using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// One row of the tappet panel: the box with the track ID at the left, right of it the row in
	/// which the track's tappets are drawn (PanelRect). A tappet sits at its master position, its
	/// centre selects it; the toggles at its corners show its actions: right the positive pass,
	/// left the negative pass, top the reset bit, bottom the ignore bit. The empty row offers the
	/// ID of a new track.
	/// </summary>
	public class TappetTrackDisplayConfig
	{
		public NumericUpDown _tbTrackID;
		private int _iTrackID;
		private CAMEditor _editor;
		private Rectangle _paintArea;
		private bool _bEmptyTrack;

		public TappetTrackDisplayConfig(Rectangle paintArea, int iTrackID, ICAMObject2 cam, CAMEditor editor)
		{
			_iTrackID = iTrackID;
			_editor = editor;
			_tbTrackID = new NumericUpDown();
			_tbTrackID.Minimum = 1;
			_tbTrackID.Maximum = CAMTappetWindow.MAXIMUMTAPPETIDS;
			_tbTrackID.Value = Math.Max(1, Math.Min(CAMTappetWindow.MAXIMUMTAPPETIDS, iTrackID));
			_tbTrackID.Width = Common.TAPPETTEXTWIDTH;
			PaintArea = paintArea;
		}

		/// <summary>The whole row; setting it moves the ID box into the row.</summary>
		public Rectangle PaintArea
		{
			get { return _paintArea; }
			set
			{
				_paintArea = value;
				_tbTrackID.Location = new Point(value.X + 2, value.Y + (value.Height - _tbTrackID.Height) / 2);
			}
		}

		/// <summary>The part of the row right of the ID box, where the tappets are.</summary>
		public Rectangle PanelRect
		{
			get
			{
				return new Rectangle(_paintArea.X + Common.TAPPETTEXTWIDTH + 5, _paintArea.Y,
					_paintArea.Width - Common.TAPPETTEXTWIDTH - 10, _paintArea.Height);
			}
		}

		/// <summary>Only the empty row's ID can be changed, as the ID of the track a click adds.</summary>
		public bool EmptyTrack
		{
			get { return _bEmptyTrack; }
			set
			{
				_bEmptyTrack = value;
				_tbTrackID.Enabled = value;
			}
		}

		/// <summary>The track of the row in the cam the editor shows; null for the empty row.</summary>
		public ICAMTappetTrack CAMTappetTrack
		{
			get
			{
				ICAMObject2 cam = _editor.GetCAMObject(false) as ICAMObject2;
				if (_bEmptyTrack || cam == null)
					return null;
				return cam.GetTappetTrackByID(_iTrackID);
			}
		}

		public void Paint(PaintEventArgs e)
		{
			Rectangle panel = PanelRect;
			e.Graphics.DrawLine(Pens.LightGray, _paintArea.Left, _paintArea.Bottom - 1, _paintArea.Right, _paintArea.Bottom - 1);
			ICAMTappetTrack track = CAMTappetTrack;
			ICAMObject2 cam = _editor.GetCAMObject(false) as ICAMObject2;
			if (track == null || cam == null)
				return;
			int iY = panel.Y + panel.Height / 2;
			int iLeft = panel.X + Common.TAPPETSIZE;
			int iWidth = panel.Width - 2 * Common.TAPPETSIZE;
			e.Graphics.DrawLine(Pens.Gray, iLeft, iY, iLeft + iWidth, iY);
			double dRange = cam.Dimension.dMasterEnd - cam.Dimension.dMasterStart;
			int iOffset = Common.TAPPETSIZE - Common.TAPPETARROWSIZE / 2;
			int iHalf = Common.TAPPETARROWSIZE / 2;
			for (int i = 0; i < track.NumberOfTappets; i++)
			{
				ICAMTappet tappet = track.GetTappet(i);
				int iX = iLeft + (int)(iWidth * (tappet.X - cam.Dimension.dMasterStart) / dRange);
				Pen pen = tappet.Equals(_editor.Selection) ? Pens.Red : Pens.Black;
				e.Graphics.DrawRectangle(pen, iX - iHalf, iY - iHalf, Common.TAPPETARROWSIZE, Common.TAPPETARROWSIZE);
				Toggle(e.Graphics, pen, iX + iOffset, iY - iOffset, (tappet.PositivePass.ActionType & CAMTappetActionType.reset) != 0);
				Toggle(e.Graphics, pen, iX + iOffset, iY + iOffset, (tappet.PositivePass.ActionType & CAMTappetActionType.ignore) != 0);
				Toggle(e.Graphics, pen, iX - iOffset, iY - iOffset, (tappet.NegativePass.ActionType & CAMTappetActionType.reset) != 0);
				Toggle(e.Graphics, pen, iX - iOffset, iY + iOffset, (tappet.NegativePass.ActionType & CAMTappetActionType.ignore) != 0);
			}
		}

		private static void Toggle(Graphics g, Pen pen, int iX, int iY, bool bSet)
		{
			Rectangle r = new Rectangle(iX - Common.TAPPETARROWSIZE / 2, iY - Common.TAPPETARROWSIZE / 2, Common.TAPPETARROWSIZE, Common.TAPPETARROWSIZE);
			if (bSet)
				g.FillRectangle(pen.Brush, r);
			g.DrawRectangle(pen, r);
		}
	}
}
