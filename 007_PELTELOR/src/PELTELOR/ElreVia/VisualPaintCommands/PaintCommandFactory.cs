/*
 * Turns a tagged byte buffer into the online paint command it describes. The ReadHelper reads the
 * leading tag DWord and, already advanced past it, is passed to the chosen command's constructor.
 * That constructor reads the command's own fields from there in the given byte order.
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Basic factory that can convert byte array in commands
	/// </summary>
    [Core.Components.TypeGuid("{C6449597-27C0-4DBA-8193-859707482397}")]
	public class PaintCommandFactory : IOnlinePaintCommandFactoryEx
	{
        #region IPaintCommandFactory implementation
        /// <summary>
        /// See IPaintCommandFactory.CreateCommand for documentation
        /// </summary>
        public IVisualPaintCommand CreateCommand(byte[] data, bool bIntelByteOrder, uint dwLen)
        {
            // ReadHelper only stores dwLen as CommandLen. Reads are bounded by the array itself,
            // so a buffer shorter than a command's fields makes reading throw.
            ReadHelper rh = new ReadHelper(data, bIntelByteOrder, dwLen);
            // The tag is read from index 0, so it always occupies the first four bytes. In Intel
            // byte order the bytes 01 00 00 00 give the tag value 1.
            CommandTag cmdTag = (CommandTag)rh.ReadDWord();

            // Paired A and W tags share one class and differ only in bWstring, which is false for
            // narrow text and true for wide text. StartMeasureString and the MeasureString tags
            // map to commands that cooperate through the renderer's VisuStateData, so their order
            // in the stream matters.
            switch (cmdTag)
            {
                case CommandTag.DrawRect:                   return new DrawRectCommand(rh);
                case CommandTag.DrawBitmap:                 return new DrawBitmapCommand(rh);
                case CommandTag.DrawImage:                  return new DrawImageCommand(rh);
                case CommandTag.DrawPolygon:                return new DrawPolygonCommand(rh);
                case CommandTag.DrawTextA:                  return new DrawTextCommand(rh, false);
                case CommandTag.DrawTextW:                  return new DrawTextCommand(rh, true);
                case CommandTag.SetFill:                    return new SetFillCommand(rh);
                case CommandTag.SetLine:                    return new SetLineCommand(rh);
                case CommandTag.SetFont:                    return new SetFontCommand(rh);
                case CommandTag.InvalidateRect:             return new InvalidateRectCommand(rh);
                case CommandTag.ClipRect:                   return new ClipRectCommand(rh);
                case CommandTag.UnClipRect:                 return new UnClipRectCommand(rh);
                case CommandTag.OpenEditControl:            return new OpenEditControlCommand(rh);
                case CommandTag.EditControlResponse:        return new EditBoxResponseCommand(rh);
                case CommandTag.DrawTooltipA:               return new DrawTooltipCommand(rh, false);
                case CommandTag.DrawTooltipW:               return new DrawTooltipCommand(rh, true);
                case CommandTag.ExecuteCommand:             return new ExecuteCommandCommand(rh);
                case CommandTag.SetRenderLocation:          return new SetRenderLocationCommand(rh);
                case CommandTag.ExecuteClientProgram:       return new ExecuteClientProgramCommand(rh);
                case CommandTag.DrawButtonOnClient:         return new DrawButtonOnClientCommand(rh);
                case CommandTag.SetCursor:                  return new SetCursorCommand(rh);
                case CommandTag.OpenEditControl2:           return new OpenEditControlWithFlagsCommand(rh);
                case CommandTag.CreateNativeControl:        return new CreateNativeControlCommand(rh);
                case CommandTag.CallNativeControlMethod:    return new CallNativeControlMethodCommand(rh);
                case CommandTag.MoveNativeControl:          return new MoveNativeControlCommand(rh);
                case CommandTag.ShowNativeControl:          return new ShowNativeControlCommand(rh);
                case CommandTag.SetGradientFill:            return new SetGradientFillCommand(rh);
                case CommandTag.DrawRectRelative:           return new DrawRectRelativeCommand(rh);
                case CommandTag.StartMeasureString:         return new StartMeasureStringCommand(rh);
                case CommandTag.MeasureStringA:             return new MeasureStringCommand(rh, false);
                case CommandTag.MeasureStringW:             return new MeasureStringCommand(rh, true);
                case CommandTag.EndMeasureString:           return new EndMeasureStringCommand(rh);
                case CommandTag.DrawPie:                    return new DrawPieCommand(rh);
                case CommandTag.SetVisualizationName:       return new SetVisualizationName(rh);
                case CommandTag.DrawPixels:                 return new DrawPixelsCommand(rh);
                // An unknown tag yields a DummyPaintCommand rather than an exception, so every
                // buffer still produces exactly one command object.
                default:                                    return new DummyPaintCommand();
            }
        }
        #endregion
	}
}
