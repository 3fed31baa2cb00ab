// Part of the stand-in for the platform: the platform's kernel32 wrapper. kernel32.dll doesn't exist
// here, and Linux file systems keep no 8.3 short names, so the short name of a path is the path itself
// (as Windows gives it where short names are off). Global memory is the process heap of
// Marshal.AllocHGlobal: its handles are fixed pointers, as GMEM_FIXED memory is on Windows.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class Kernel32
    {
        /// <summary>Copies the path into the buffer; returns its length, or the size needed (with the
        /// terminating zero) when the buffer is too small.</summary>
        public static uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer)
        {
            if (lpszLongPath == null)
                return 0;
            if (lpszShortPath == null || lpszLongPath.Length + 1 > cchBuffer)
                return (uint)lpszLongPath.Length + 1;
            lpszShortPath.Length = 0;
            lpszShortPath.Append(lpszLongPath);
            return (uint)lpszLongPath.Length;
        }

        /// <summary>Fixed memory: the handle is the pointer.</summary>
        public static IntPtr GlobalLock(IntPtr hMem)
        {
            return hMem;
        }

        /// <summary>Fixed memory holds no lock count: false, as Windows gives when the memory is unlocked.</summary>
        public static bool GlobalUnlock(IntPtr hMem)
        {
            return false;
        }

        /// <summary>Frees the memory; IntPtr.Zero on success.</summary>
        public static IntPtr GlobalFree(IntPtr hMem)
        {
            if (hMem != IntPtr.Zero)
                Marshal.FreeHGlobal(hMem);
            return IntPtr.Zero;
        }
    }
}
