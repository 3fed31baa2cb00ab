// Part of the stand-in for the platform: bit and byte helpers of the code generators and disassemblers.
namespace PELTELOR.ElreVia.Utilities
{
    public static class BitHelper
    {
        /// <summary>The bit at position nBit (0 = lowest) of ui, as 0 or 1.</summary>
        public static uint GetBit(uint ui, int nBit)
        {
            return (ui >> nBit) & 1u;
        }

        /// <summary>The bit at position nBit (0 = lowest) of by, as 0 or 1.</summary>
        public static byte GetBit(byte by, int nBit)
        {
            return (byte)((by >> nBit) & 1);
        }

        public static sbyte GetBit(sbyte sby, int nBit)
        {
            return (sbyte)((sby >> nBit) & 1);
        }

        public static short GetBit(short s, int nBit)
        {
            return (short)((s >> nBit) & 1);
        }

        public static ushort GetBit(ushort us, int nBit)
        {
            return (ushort)((us >> nBit) & 1);
        }

        public static int GetBit(int n, int nBit)
        {
            return (n >> nBit) & 1;
        }

        public static long GetBit(long l, int nBit)
        {
            return (l >> nBit) & 1L;
        }

        public static ulong GetBit(ulong ul, int nBit)
        {
            return (ul >> nBit) & 1UL;
        }

        /// <summary>nCount bits of ui from position nStart upwards, shifted down to bit 0.</summary>
        public static uint GetBits(uint ui, int nStart, int nCount)
        {
            return (ui >> nStart) & Mask(nCount);
        }

        public static void SetBit(ref uint ui, int nBit, bool bValue)
        {
            if (bValue)
                ui |= 1u << nBit;
            else
                ui &= ~(1u << nBit);
        }

        /// <summary>Replaces nCount bits of ui from position nStart with the low bits of uiValue.</summary>
        public static void SetBits(ref uint ui, int nStart, int nCount, uint uiValue)
        {
            uint uiMask = Mask(nCount) << nStart;
            ui = (ui & ~uiMask) | ((uiValue << nStart) & uiMask);
        }

        /// <summary>Whether n fits into a signed field of nBits bits.</summary>
        public static bool FitsInSigned(int n, int nBits)
        {
            long lMin = -(1L << (nBits - 1));
            long lMax = (1L << (nBits - 1)) - 1;
            return n >= lMin && n <= lMax;
        }

        /// <summary>Whether the 32 bit value, read as signed, fits into a signed field of nBits bits.</summary>
        public static bool FitsInSigned(uint ui, int nBits)
        {
            return FitsInSigned((int)ui, nBits);
        }

        public static byte LoByte(ushort us) { return (byte)us; }
        public static byte HiByte(ushort us) { return (byte)(us >> 8); }
        public static ushort LoWord(uint ui) { return (ushort)ui; }
        public static ushort HiWord(uint ui) { return (ushort)(ui >> 16); }

        /// <summary>Reverses the byte order.</summary>
        public static void Swap(ref ushort us) { us = (ushort)((us << 8) | (us >> 8)); }
        public static ushort Swap(ushort us) { Swap(ref us); return us; }
        public static void Swap(ref short s) { ushort us = (ushort)s; Swap(ref us); s = (short)us; }
        public static void Swap(ref uint ui)
        {
            ui = (ui << 24) | ((ui & 0xFF00u) << 8) | ((ui >> 8) & 0xFF00u) | (ui >> 24);
        }
        public static uint Swap(uint ui) { Swap(ref ui); return ui; }
        public static ulong Swap(ulong ul) { return ((ulong)Swap((uint)ul) << 32) | Swap((uint)(ul >> 32)); }
        public static void Swap(ref int n) { uint ui = (uint)n; Swap(ref ui); n = (int)ui; }
        public static int Swap(int n) { Swap(ref n); return n; }
        public static void Swap(ref ulong ul) { ul = Swap(ul); }

        private static uint Mask(int nCount)
        {
            return nCount >= 32 ? 0xFFFFFFFFu : (1u << nCount) - 1;
        }
    }
}
