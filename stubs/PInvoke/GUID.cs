// Part of the stand-in for the platform: the Windows GUID structure as native libraries pass it.
using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.PInvoke
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }
}
