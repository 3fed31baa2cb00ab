// Part of the stand-in for the platform: a source position of an object combined with the offset of
// an embedded object in one long (the offset in the upper 16 bits, the position in the lower 48).
namespace PELTELOR.ElreVia.Utilities
{
    public static class PositionHelper
    {
        private const long POSITION_MASK = 0x0000FFFFFFFFFFFFL;

        public static long CombinePosition(long lPosition, short nOffset)
        {
            if (lPosition < 0)
                return lPosition;
            return ((long)(ushort)nOffset << 48) | (lPosition & POSITION_MASK);
        }

        public static void SplitPosition(long lCombined, out long lPosition, out short nOffset)
        {
            if (lCombined < 0)
            {
                lPosition = lCombined;
                nOffset = 0;
                return;
            }
            lPosition = lCombined & POSITION_MASK;
            nOffset = (short)(ushort)((ulong)lCombined >> 48);
        }
    }
}
