// Part of the stand-in for the platform: the unions of the code generators, which view one 16, 32 or
// 64 bit value as its signed, unsigned, floating point, half, word and byte parts (low part first,
// as on the little-endian hosts the program runs on).
using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.Utilities
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Int16Union
    {
        [FieldOffset(0)] public short m_short;
        [FieldOffset(0)] public ushort m_ushort;
        [FieldOffset(0)] public byte m_byte0;
        [FieldOffset(1)] public byte m_byte1;

        public static Int16Union Empty()
        {
            return new Int16Union();
        }

        /// <summary>Writes the value into aby from nOffset on, low byte first.</summary>
        public void ToArray(int nOffset, byte[] aby)
        {
            ulong ul = ToUInt64();
            for (int i = 0; i < 2; i++)
                aby[nOffset + i] = (byte)(ul >> (8 * i));
        }

        private ulong ToUInt64()
        {
            return m_ushort;
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct Int32Union
    {
        [FieldOffset(0)] public int m_int;
        [FieldOffset(0)] public uint m_uint;
        [FieldOffset(0)] public float m_float;
        [FieldOffset(0)] public short m_short0;
        [FieldOffset(2)] public short m_short1;
        [FieldOffset(0)] public ushort m_ushort0;
        [FieldOffset(2)] public ushort m_ushort1;
        [FieldOffset(0)] public byte m_byte0;
        [FieldOffset(1)] public byte m_byte1;
        [FieldOffset(2)] public byte m_byte2;
        [FieldOffset(3)] public byte m_byte3;

        public static Int32Union Empty()
        {
            return new Int32Union();
        }

        /// <summary>Takes the value from the first 4 bytes of aby, low byte first.</summary>
        public void SetBytes(byte[] aby)
        {
            m_uint = (uint)(aby[0] | aby[1] << 8 | aby[2] << 16 | aby[3] << 24);
        }

        /// <summary>Writes the value into the first 4 bytes of aby, low byte first.</summary>
        public void GetBytes(byte[] aby)
        {
            ToArray(0, aby);
        }

        /// <summary>Writes the value into aby from nOffset on, low byte first.</summary>
        public void ToArray(int nOffset, byte[] aby)
        {
            ulong ul = ToUInt64();
            for (int i = 0; i < 4; i++)
                aby[nOffset + i] = (byte)(ul >> (8 * i));
        }

        private ulong ToUInt64()
        {
            return m_uint;
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct Int64Union
    {
        [FieldOffset(0)] public long m_long;
        [FieldOffset(0)] public ulong m_ulong;
        [FieldOffset(0)] public double m_double;
        [FieldOffset(0)] public int m_int0;
        [FieldOffset(4)] public int m_int1;
        [FieldOffset(0)] public uint m_uint0;
        [FieldOffset(4)] public uint m_uint1;
        [FieldOffset(0)] public float m_float;
        [FieldOffset(0)] public float m_float0;
        [FieldOffset(4)] public float m_float1;
        [FieldOffset(0)] public short m_short0;
        [FieldOffset(2)] public short m_short1;
        [FieldOffset(4)] public short m_short2;
        [FieldOffset(6)] public short m_short3;
        [FieldOffset(0)] public ushort m_ushort0;
        [FieldOffset(2)] public ushort m_ushort1;
        [FieldOffset(4)] public ushort m_ushort2;
        [FieldOffset(6)] public ushort m_ushort3;
        [FieldOffset(0)] public byte m_byte0;
        [FieldOffset(1)] public byte m_byte1;
        [FieldOffset(2)] public byte m_byte2;
        [FieldOffset(3)] public byte m_byte3;
        [FieldOffset(4)] public byte m_byte4;
        [FieldOffset(5)] public byte m_byte5;
        [FieldOffset(6)] public byte m_byte6;
        [FieldOffset(7)] public byte m_byte7;

        public static Int64Union Empty()
        {
            return new Int64Union();
        }

        /// <summary>Writes the value into aby from nOffset on, low byte first.</summary>
        public void ToArray(int nOffset, byte[] aby)
        {
            ulong ul = ToUInt64();
            for (int i = 0; i < 8; i++)
                aby[nOffset + i] = (byte)(ul >> (8 * i));
        }

        private ulong ToUInt64()
        {
            return m_ulong;
        }
    }
}
