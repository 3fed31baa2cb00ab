// Part of the stand-in for the platform: the shell32 structure that SHGetFileInfo fills (the platform's
// PInvoke declarations); the call itself is the stand-in stubs/native/shell32.c.
using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.PInvoke
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
