/*
 * Tests of decoding and drawing visualization paint commands. The nested Stream builds a command's
 * bytes, a tag followed by words and DWords, in the device's alignment and in either byte order.
 * It then decodes them through the paint-command factory or the offline factory. Draw runs decoded
 * commands in order on a white 60 by 50 bitmap with a single Renderer whose State holds the fill,
 * line and font. The tests compare the decoded forms of both byte orders and check chosen pixels
 * of the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualPaintCommands;
using Xunit;

namespace Program.Tests
{
    // Part 007 VisualPaintCommands: the paint-command factory {C6449597-...} decodes the command
    // stream of a visualization (either byte order) into commands that draw on a Graphics.
    public class Part007_VisualPaintCommands
    {
        static readonly Guid PaintCommandFactory = new Guid("{C6449597-27C0-4DBA-8193-859707482397}");

        /// <summary>Writes a command as the device does: words aligned to 2, DWords to 4.</summary>
        class Stream
        {
            readonly List<byte> _bytes = new List<byte>();
            readonly bool _bIntel;

            /// <summary>
            /// Every command begins with its tag as a DWord at offset 0.
            /// </summary>
            public Stream(bool bIntel, uint dwTag)
            {
                _bIntel = bIntel;
                DWord(dwTag);
            }

            /// <summary>
            /// Pads with zero bytes until the length is a multiple of nBytes, then writes the value
            /// low byte first when _bIntel is set, high byte first otherwise. For example, a DWord
            /// after a tag and nine words (22 bytes) gets two padding bytes and starts at 24;
            /// 0x00FF0000 is written as 00 00 FF 00 in Intel order and 00 FF 00 00 otherwise.
            /// </summary>
            void Add(ulong value, int nBytes)
            {
                while (_bytes.Count % nBytes != 0)
                    _bytes.Add(0);
                for (int i = 0; i < nBytes; i++)
                    _bytes.Add((byte)(value >> (8 * (_bIntel ? i : nBytes - 1 - i))));
            }

            public Stream Word(int value) { Add((ushort)value, 2); return this; }
            public Stream DWord(uint value) { Add(value, 4); return this; }

            public IVisualPaintCommand Decode()
            {
                Platform.Start();
                IVisualPaintCommandFactoryEx factory = (IVisualPaintCommandFactoryEx)ComponentManager.Singleton.CreateInstance(PaintCommandFactory);
                // The byte order flag and the buffer length are passed together with the bytes, so
                // the factory reads the stream in the order it was written.
                return factory.CreateCommand(_bytes.ToArray(), _bIntel, (uint)_bytes.Count);
            }

            public IVisualPaintCommand DecodeOffline()
            {
                // The offline factory is constructed directly rather than through the component
                // manager.
                return new OfflinePaintCommandFactory().CreateCommand(_bytes.ToArray(), _bIntel, (uint)_bytes.Count);
            }
        }

        /// <summary>SetFill, not hollow, in red.</summary>
        static IVisualPaintCommand SetFill(bool bIntel)
        {
            return new Stream(bIntel, 4).DWord(0).DWord(0x00FF0000).Decode();
        }

        /// <summary>DrawRect of a plain rectangle by its four corners (10,10) (40,10) (40,30) (10,30).</summary>
        static IVisualPaintCommand DrawRect(bool bIntel)
        {
            // The corners (10,10) to (40,30) make the rectangle X=10, Y=10, Width=30, Height=20
            // that the first test looks for in ToString.
            return new Stream(bIntel, 1).Word(0).Word(10).Word(10).Word(40).Word(10).Word(40).Word(30).Word(10).Word(30).Decode();
        }

        class State : IVisuState
        {
            /// <summary>
            /// Fill starts white and the line black, so a rectangle drawn before any SetFill would
            /// be white with a black frame.
            /// </summary>
            public Brush FillState { get; set; } = Brushes.White;
            public Pen LineState { get; set; } = Pens.Black;
            public Font FontState { get; set; }
            public Brush FontBrush { get; set; }
        }

        class Renderer : IVisualEditorRenderer
        {
            /// <summary>
            /// One State per renderer: state that one command changes, such as SetFill's brush,
            /// applies to the commands run after it on the same renderer.
            /// </summary>
            readonly State _state = new State();
            public IVisuState VisuState { get { return _state; } }
            public IVisuStateData Data { get; set; }
            /// <summary>
            /// Invalidated rectangles are ignored, since the tests only look at the bitmap.
            /// </summary>
            public void AddInvalidRect(Rectangle rect) { }
        }

        static Bitmap Draw(params IVisualPaintCommand[] commands)
        {
            // The bitmap is 60 by 50 and cleared to white, so any pixel no command touches reads
            // white.
            Bitmap bmp = new Bitmap(60, 50);
            Renderer rend = new Renderer();
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                foreach (IVisualPaintCommand cmd in commands)
                    cmd.Execute(g, rend);
            }
            return bmp;
        }

        [Fact]
        public void SetFillAndDrawRectDecodeAlikeInBothByteOrders()
        {
            // Equal ToString results in both byte orders show the decoder reads Intel and the
            // other order into the same command.
            Assert.Equal(SetFill(true).ToString(), SetFill(false).ToString());
            Assert.Equal(DrawRect(true).ToString(), DrawRect(false).ToString());
            Assert.Contains("X=10,Y=10,Width=30,Height=20", DrawRect(false).ToString());
            // The image caches are the part's system service, created at the start.
            Assert.NotNull(ImageCaches.Singleton);
        }

        [Fact]
        public void DrawnRectangleIsFilledAndFramedOnTheBitmap()
        {
            // SetFill is decoded in one byte order and DrawRect in the other; the red fill from
            // the first command applies to the second through the shared renderer.
            using (Bitmap bmp = Draw(SetFill(false), DrawRect(true)))
            {
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(25, 20).ToArgb());
                // (10,20) lies on the left edge at x = 10, so it shows the frame in the State's
                // default black pen; (25,20) lies inside and shows the fill.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(10, 20).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(45, 35).ToArgb());
            }
        }

        [Fact]
        public void ARaisedWhiteButtonHasAWhiteHighlight()
        {
            // DrawButtonOnClient (10,10)-(50,30), not pressed, raised (1), one shade ring, base colour white
            IVisualPaintCommand button = new Stream(true, 23).Word(10).Word(10).Word(50).Word(10).Word(50).Word(30).Word(10).Word(30)
                .Word(0x0100).Word(1).DWord(0x00FFFFFF).Decode();
            using (Bitmap bmp = Draw(button))
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(10, 20).ToArgb());
        }

        [Fact]
        public void AnOfflineRectangleScaledByMinusOneIsMirroredAboutTheReferencePoint()
        {
            // DrawRect (10,10)-(40,30) through the offline factory, mirrored about x = 50
            IOfflinePositionablePaintCommand cmd = (IOfflinePositionablePaintCommand)new Stream(true, 1).Word(0).Word(10).Word(10).Word(40).Word(10).Word(40).Word(30).Word(10).Word(30).DecodeOffline();
            // Scaling x by -1 about x = 50 maps x to 100 - x: 10 becomes 90 and 40 becomes 60, so
            // the rectangle spans 60 to 90 with width 30 while y stays 10 to 30.
            cmd.Scale(new Point(50, 0), -1, 1);
            Assert.Equal(new Rectangle(60, 10, 30, 20), cmd.SurroundingRectangle);
        }

        [Fact]
        public void TextWithTheWrapBitMayWrap()
        {
            // The format is built from flag 0x10 alone, and the NoWrap bit must be clear in it.
            using (StringFormat sf = TextPropertiesService.DetermineStringFormatStatic(0x10))
                Assert.Equal((StringFormatFlags)0, sf.FormatFlags & StringFormatFlags.NoWrap);
        }

        [Fact]
        public void APieOfAFullTurnOnAWideRectangleIsFilledWhole()
        {
            // DrawPie (10,10) (50,10) (50,30) (10,30), start 45, sweep 360, type pie
            IVisualPaintCommand pie = new Stream(false, 36).Word(10).Word(10).Word(50).Word(10).Word(50).Word(30).Word(10).Word(30)
                .Word(45).Word(360).Word(1).Decode();
            using (Bitmap bmp = Draw(SetFill(false), pie))
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
        }

        [Fact]
        public void UnknownTagGivesCommandThatDrawsNothing()
        {
            IVisualPaintCommand cmd = new Stream(true, 99).DWord(0x00FF0000).Decode();

            // An unknown tag still yields a command, of type DummyPaintCommand.
            Assert.IsType<DummyPaintCommand>(cmd);
            using (Bitmap bmp = Draw(SetFill(true), cmd))
            {
                // Every pixel is checked: SetFill only sets state and the dummy draws nothing, so
                // the whole bitmap stays white.
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(x, y).ToArgb());
            }
        }
    }
}
