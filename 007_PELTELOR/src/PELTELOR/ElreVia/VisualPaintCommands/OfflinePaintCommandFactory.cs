/*
 * Builds offline paint commands from tagged byte buffers and can also assemble such a buffer for a
 * bitmap draw. CreateCommand reads the leading tag DWord and passes the ReadHelper to a
 * constructor that reads the rest. Drawing and clipping tags get Offline subclasses that can
 * report, scale and move their position, while state and native-control tags get the online
 * classes. CreateDrawBitmap writes its buffer little-endian, with the same padding that ReadHelper
 * skips, and then parses it through CreateCommand.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Offline/Simulation factory.
	/// Overwrites all native commands with needed offline commands.
	/// </summary>
    [Core.Components.TypeGuid("{906C5EBD-1B6B-41DB-A24A-380CE6CB62B1}")]
    public class OfflinePaintCommandFactory : IOfflinePaintCommandFactoryEx2
	{
        #region private methods

        /// <summary>
        /// Writes least significant byte first after padding to a four-byte boundary, which matches
        /// ReadHelper.ReadDWord when the buffer is parsed in Intel byte order.
        /// </summary>
        private void WriteDWord(List<byte> cmd, uint val)
		{
			Align(cmd, 4);			
			cmd.Add((byte)(val & 0x000000FF)); 
			cmd.Add((byte) ((val & 0x0000FF00) >>  8));
			cmd.Add((byte) ((val & 0x00FF0000) >> 16));
			cmd.Add((byte) ((val & 0xFF000000) >> 24));
		}

		private void WriteWord(List<byte> cmd, ushort val)
		{
			Align(cmd, 2);			
			cmd.Add((byte) (val & 0x00FF)); 
			cmd.Add((byte) ((val & 0xFF00) >> 8));
		}

		/// <summary>
		/// Appends zero bytes until the buffer length is a multiple of alignBase, mirroring
		/// ReadHelper.AlignCorrectly. For a 7-byte buffer and base 4 one zero byte is added, and
		/// for 8 bytes none.
		/// </summary>
		private void Align(List<byte> cmd, int alignBase)
		{
			int cbPadding = cmd.Count % alignBase == 0 ? 0 : alignBase - cmd.Count % alignBase;
			for (int i = 0; i < cbPadding; ++i)
			{
				cmd.Add(0);
			}
		}
		#endregion

        #region IVisualPaintCommandFactoryEx2 implementation
        /// <summary>
        /// <see cref="IVisualPaintCommandFactoryEx2.CreateDrawBitmap(string, Rectangle, uint, uint, byte[], byte[])" />
        /// </summary>
        public IVisualPaintCommand CreateDrawBitmap(string stBitmapId, System.Drawing.Rectangle rect, uint dwImageFlags, uint dwTransparentColor, byte[] horiFact, byte[] vertFact)
        {
            System.Drawing.Rectangle rOrig = rect;

            byte[] bitmapIdBytes = new byte[System.Text.Encoding.Default.GetByteCount(stBitmapId)];
            System.Text.Encoding.Default.GetBytes(stBitmapId, 0, stBitmapId.Length, bitmapIdBytes, 0);

            List<byte> cmd = new List<byte>();
			// The leading DWord is the tag that CreateCommand switches on. With a 3-byte bitmap ID
			// the layout is: tag at 0, copy mode at 4, ID length at 6, ID bytes at 8 to 10, one
			// pad byte, then the first corner word at 12.
			WriteDWord(cmd, 19);
			WriteWord(cmd, 0);										// copy mode
			WriteWord(cmd, (ushort)bitmapIdBytes.Length);				// bitmap id length
			cmd.AddRange(bitmapIdBytes);										// bitmap id (ansi)
			
			// The four corners are written top-left, top-right, bottom-right, bottom-left as
			// 16-bit words, so each coordinate is kept modulo 65536 and an X of -1 is stored as
			// 65535.
			WriteWord(cmd, (ushort)rOrig.X);
			WriteWord(cmd, (ushort)rOrig.Y);
			WriteWord(cmd, (ushort)(rOrig.X + rOrig.Width));
			WriteWord(cmd, (ushort)rOrig.Y);
			WriteWord(cmd, (ushort)(rOrig.X + rOrig.Width));
			WriteWord(cmd, (ushort)(rOrig.Y + rOrig.Height));
			WriteWord(cmd, (ushort)rOrig.X);
			WriteWord(cmd, (ushort)(rOrig.Y + rOrig.Height));
			WriteDWord(cmd, dwImageFlags);
            WriteDWord(cmd, dwTransparentColor);
			// The factor arrays are appended as raw bytes without alignment, and a null array is
			// simply left out.
			if (horiFact != null)
			{
				cmd.AddRange(horiFact);
			}
			if (vertFact != null)
			{
				cmd.AddRange(vertFact);
			}

            // Passes true for Intel byte order because the writers above emit the least
            // significant byte first.
            return CreateCommand(cmd.ToArray(), true, (uint)cmd.Count);
        }

        /// <summary>
        /// <see cref="IVisualPaintCommandFactoryEx.CreateCommand(byte[], bool, uint)" />
        /// </summary>
        public IVisualPaintCommand CreateCommand(byte[] data, bool bIntelByteOrder, uint dwLen)
        {
            ReadHelper rh = new ReadHelper(data, bIntelByteOrder, dwLen);
            CommandTag cmdTag = (CommandTag)rh.ReadDWord();

            switch (cmdTag)
            {
                case CommandTag.DrawRect:                   return new OfflineDrawRectCommand(rh);
                case CommandTag.DrawBitmap:                 return new OfflineDrawBitmapCommand(rh);
                case CommandTag.DrawImage:                  return new OfflineDrawImageCommand(rh);
                case CommandTag.DrawPolygon:                return new OfflineDrawPolygonCommand(rh);
                case CommandTag.DrawTextA:                  return new OfflineDrawTextCommand(rh, false);
                case CommandTag.DrawTextW:                  return new OfflineDrawTextCommand(rh, true);
                case CommandTag.SetFill:                    return new SetFillCommand(rh);
                case CommandTag.SetLine:                    return new SetLineCommand(rh);
                case CommandTag.SetFont:                    return new SetFontCommand(rh);
                case CommandTag.InvalidateRect:             return new OfflineInvalidateRectCommand(rh);
                case CommandTag.DrawButtonOnClient:         return new OfflineDrawButtonOnClientCommand(rh);
                case CommandTag.ClipRect:                   return new OfflineClipRectCommand(rh);
                case CommandTag.UnClipRect:                 return new OfflineUnClipRectCommand(rh);
                case CommandTag.CreateNativeControl:        return new CreateNativeControlCommand(rh);
                case CommandTag.CallNativeControlMethod:    return new CallNativeControlMethodCommand(rh);
                case CommandTag.MoveNativeControl:          return new MoveNativeControlCommand(rh);
                case CommandTag.ShowNativeControl:          return new ShowNativeControlCommand(rh);
                case CommandTag.SetGradientFill:            return new SetGradientFillCommand(rh);
                case CommandTag.DrawPie:                    return new OfflineDrawPieCommand(rh);
                case CommandTag.DrawPixels:                 return new OfflineDrawPixelsCommand(rh);
                // Tags not listed here, including measure-string and tooltip tags that the online
                // factory handles, yield a DummyPaintCommand instead of an exception.
                default:                                    return new DummyPaintCommand();
            }
        }
		#endregion
	}
}
