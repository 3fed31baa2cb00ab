/*
 * Reads a tooltip text, a position and a flag word from a ReadHelper. When executed against an
 * online renderer, it draws the text in a bordered box placed near that position and kept inside
 * the renderer's area. The last drawn box is recorded in the renderer's VisuStateData, so drawing
 * the same box again is not invalidated or posted a second time. A set new-tooltip flag clears
 * that record first. Other renderers get nothing drawn.
 */
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{42941FA5-6858-419F-AEC6-FABCFF1AFEB6}")]
	public class DrawTooltipCommand : CommandBase
	{
		#region fields
		string _stTooltip;
		Point _ptPosition;
		bool _bIntelByteorder;
		bool _newTooltip;
		#endregion fields

		#region construction
		public DrawTooltipCommand()
		{
		}

		/// <param name="rh"></param>
		/// <param name="bWstring"></param>
		public DrawTooltipCommand(ReadHelper rh, bool bWstring)
		{
			// The word is a character count. For wide strings it is doubled to a byte count, so 5
			// characters become 10 bytes; a count above 32767 wraps when doubled, because the
			// result stays a ushort.
			ushort nChars = rh.ReadWord();
			if( bWstring )
				nChars *= 2;

			// Wide text is decoded as UTF-16 in the reader's byte order, and narrow text with
			// Encoding.Default.
			Encoding enc =	bWstring ?	(rh.IntelByteOrder ? Encoding.Unicode : Encoding.BigEndianUnicode) :
										Encoding.Default;

			_stTooltip = rh.ReadString(nChars, enc);
			// The arguments are evaluated left to right, so X is read before Y, each as a signed
			// short.
			_ptPosition = new Point(rh.ReadShort(), rh.ReadShort());
			_bIntelByteorder = rh.IntelByteOrder;
			uint dwFlags = rh.ReadDWord();
			// Only bit 0 of the flag word is examined.
			_newTooltip = ((dwFlags & 1) == 1);
		}
		#endregion construction

		#region methods
		/// <summary>
		/// Performs a drawing operation.
		/// </summary>
		/// <param name="g">Graphics object where to output to.</param>
		public override void Execute(Graphics g, PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
		{
			IOnlineEditorRenderer onlineRend = rend as IOnlineEditorRenderer;
			if( onlineRend != null )
			{
				Font fontToolTip = new Font("Arial", 9);
				// Adding 4 gives a 2-pixel margin on each side, which matches the 2,2 text offset
				// below.
				SizeF szText = g.MeasureString(_stTooltip, fontToolTip);
				szText.Width += 4;
				szText.Height += 4;

				Rectangle rDest = GetTooltipRect(onlineRend.Size, _ptPosition, szText.ToSize());

				// Resetting the clip lets the box be drawn even where earlier commands restricted
				// the clip region.
				g.ResetClip();
				using (SolidBrush brushBack = new SolidBrush(Color.FromArgb(255, 255, 225)))
					g.FillRectangle(brushBack, rDest);
				using (Pen penBorder = new Pen(Color.Black))
					g.DrawRectangle(penBorder, rDest);

				Point ptText = rDest.Location;
				ptText.Offset(2, 2);
				using (SolidBrush brushText = new SolidBrush(Color.Black))
					g.DrawString(_stTooltip, fontToolTip, brushText, ptText);
				fontToolTip.Dispose();

				// The state data is per renderer and outlives this command, so the previous
				// tooltip rectangle carries over between executions.
				VisuStateData rendData = VisuStateData.AssureAvailable(rend);

				if( _newTooltip )	// new tooltip => clear previous tooltip rect
					rendData.PreviousTooltipRect = Rectangle.Empty;

				// Rectangle equality compares location and size, so only a moved or resized box is
				// invalidated and reported.
				if( rDest != rendData.PreviousTooltipRect )
				{
					rend.AddInvalidRect(rDest);
					onlineRend.PostEvent(513, 0, 0, Rectangle.Empty, GetRectangleAsBytes(rDest, _bIntelByteorder));
					// remember rectangle to avoid flickering of tooltips
					rendData.PreviousTooltipRect = rDest;
				}
			}
		}

		/// <summary>
		/// Formats a human readable representation of 'this' to a string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			return string.Format("DrawTooltipCommand:\n\t{0}\n\tat {1}/{2}", _stTooltip, _ptPosition.X, _ptPosition.Y);
		}

		/// <param name="r"></param>
		/// <param name="bIntelByteorder"></param>
		private byte[] GetRectangleAsBytes(Rectangle r, bool bIntelByteorder)
		{
			// Left, top, right and bottom are packed as 16-bit values, low byte first; for
			// example, Left = 300 gives 0x2C, 0x01. Bits above 16 are dropped.
			byte[] abInvRect = new byte[8];
			abInvRect[0] = (byte)(r.Left & 0xff);
			abInvRect[1] = (byte)((r.Left >> 8) & 0xff);
			abInvRect[2] = (byte)(r.Top & 0xff);
			abInvRect[3] = (byte)((r.Top >> 8) & 0xff);
			abInvRect[4] = (byte)(r.Right & 0xff);
			abInvRect[5] = (byte)((r.Right >> 8) & 0xff);
			abInvRect[6] = (byte)(r.Bottom & 0xff);
			abInvRect[7] = (byte)((r.Bottom >> 8) & 0xff);
			
			return abInvRect;
		}

		/// <summary>
		/// Keeps the tooltip near the mouse pointer and inside the client area.
		/// </summary>
		/// <param name="edSize">the size of the client area</param>
		/// <param name="ptMouse"></param>
		/// <param name="szText"></param>
		private Rectangle GetTooltipRect(Size edSize, Point ptMouse, Size szText )
		{
			int nLeft;
			// Example: with width 800, mouse X 700 and text width 120, the sum 700+20+120 = 840 is
			// not below 800, so the box flips to the left at 700-120-20 = 560.
			if( ptMouse.X + 20 + szText.Width < edSize.Width )
				nLeft = ptMouse.X + 20;
			else
				// outside
				nLeft = ptMouse.X - szText.Width - 20;

			int nTop;
			if( ptMouse.Y + 20 + szText.Height < edSize.Height )
				nTop = ptMouse.Y + 20;
			else
				// outside
				nTop = ptMouse.Y - szText.Height - 20;

			// If flipping made the position negative, it is pinned at 10, or at 0 when the text is
			// within 10 pixels of filling the area (width 795 in an area of 800 gives 0).
			if( nLeft < 0 )
				nLeft = (szText.Width >= (edSize.Width - 10)) ? 0 : 10;

			if( nTop < 0 )
				nTop = (szText.Height >= (edSize.Height - 10)) ? 0 : 10;

			return new Rectangle(nLeft, nTop, szText.Width, szText.Height);
		}
		#endregion methods
	}
}
