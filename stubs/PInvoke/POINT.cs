// Part of the stand-in for the platform: the POINT structure of the user32 calls.
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.PInvoke
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
