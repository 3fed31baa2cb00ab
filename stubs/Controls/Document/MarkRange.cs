// Part of the stand-in for the platform: a marked range of the buffer of the syntax editor
// SynEdControl (drawn with a coloured background; it moves with edits before it).
namespace PELTELOR.ElreVia.Controls.Document
{
    public class MarkRange
    {
        public MarkRange(int nOffset, int nLength)
        {
            Offset = nOffset;
            Length = nLength;
        }

        public int Offset { get; internal set; }

        public int Length { get; internal set; }
    }
}
