// Part of the stand-in for the platform: packs an edit position inside a control (offset and selection length) into one long (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public static class ControlPositionHelper
    {
        /// <summary>The offset in the high 32 bits, the length in the low 32 bits.</summary>
        public static long CombinePosition(int nOffset, int nLength)
        {
            return ((long)nOffset << 32) | (uint)nLength;
        }

        public static void SplitPosition(long lPosition, out int nOffset, out int nLength)
        {
            nOffset = (int)(lPosition >> 32);
            nLength = (int)(lPosition & 0xFFFFFFFFL);
        }
    }
}
