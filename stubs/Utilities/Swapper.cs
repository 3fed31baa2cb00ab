// Part of the stand-in for the platform: turns values read least significant byte first into the
// byte order of the target.
using System;

namespace PELTELOR.ElreVia.Utilities
{
    public class Swapper
    {
        private bool _bSwap;

        /// <summary>With bSwap true, every value has its bytes reversed.</summary>
        public Swapper(bool bSwap)
        {
            _bSwap = bSwap;
        }

        public ushort Swap(ushort us)
        {
            return _bSwap ? (ushort)((us >> 8) | (us << 8)) : us;
        }

        public uint Swap(uint ui)
        {
            if (!_bSwap)
                return ui;
            return (ui >> 24) | ((ui >> 8) & 0xFF00) | ((ui << 8) & 0xFF0000) | (ui << 24);
        }

        public short Swap(short s)
        {
            return (short)Swap((ushort)s);
        }

        public int Swap(int n)
        {
            return (int)Swap((uint)n);
        }

        public ulong Swap(ulong ul)
        {
            if (!_bSwap)
                return ul;
            return ((ulong)Swap((uint)ul) << 32) | Swap((uint)(ul >> 32));
        }
    }
}
