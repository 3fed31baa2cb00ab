// Part of the stand-in for the platform: reading a compiled HTML help file (.chm) through Debian's
// libchm1 (libchm.so.1): its objects by path, and the list of them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace PELTELOR.ElreVia.HtmlHelp
{
    internal sealed class ChmFile : IDisposable
    {
        // struct chmUnitInfo { LONGUINT64 start; LONGUINT64 length; int space; int flags; char path[513]; }
        private const int UNIT_INFO_SIZE = 544;
        private const int PATH_OFFSET = 24;
        private const int CHM_ENUMERATE_ALL = 31;

        private delegate int ChmEnumerator(IntPtr h, IntPtr ui, IntPtr context);

        [DllImport("libchm.so.1")]
        private static extern IntPtr chm_open(string stFile);

        [DllImport("libchm.so.1")]
        private static extern void chm_close(IntPtr h);

        [DllImport("libchm.so.1")]
        private static extern int chm_resolve_object(IntPtr h, string stPath, IntPtr ui);

        [DllImport("libchm.so.1")]
        private static extern long chm_retrieve_object(IntPtr h, IntPtr ui, byte[] buffer, ulong addr, long len);

        [DllImport("libchm.so.1")]
        private static extern int chm_enumerate(IntPtr h, int what, ChmEnumerator e, IntPtr context);

        private IntPtr _handle;

        internal ChmFile(string stFile)
        {
            FileName = stFile;
            _handle = chm_open(stFile);
            if (_handle == IntPtr.Zero)
                throw new System.IO.FileNotFoundException("The help file can't be opened.", stFile);
        }

        internal string FileName { get; private set; }

        /// <summary>The object's bytes ("/intro.htm"), or null where the file has no such object.</summary>
        internal byte[] Read(string stPath)
        {
            if (!stPath.StartsWith("/"))
                stPath = "/" + stPath;
            IntPtr ui = Marshal.AllocHGlobal(UNIT_INFO_SIZE);
            try
            {
                if (chm_resolve_object(_handle, stPath, ui) != 0)
                    return null;
                long nLength = Marshal.ReadInt64(ui, 8);
                byte[] data = new byte[nLength];
                long nRead = chm_retrieve_object(_handle, ui, data, 0, nLength);
                if (nRead != nLength)
                    Array.Resize(ref data, (int)Math.Max(0, nRead));
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(ui);
            }
        }

        /// <summary>The object's text (Windows-1252, as help files are written), or null.</summary>
        internal string ReadText(string stPath)
        {
            byte[] data = Read(stPath);
            return data == null ? null : Encoding.GetEncoding(1252).GetString(data);
        }

        /// <summary>The paths of all objects of the file.</summary>
        internal List<string> GetPaths()
        {
            List<string> paths = new List<string>();
            ChmEnumerator e = (h, ui, context) =>
            {
                paths.Add(Marshal.PtrToStringAnsi(new IntPtr(ui.ToInt64() + PATH_OFFSET)));
                return 1;
            };
            chm_enumerate(_handle, CHM_ENUMERATE_ALL, e, IntPtr.Zero);
            GC.KeepAlive(e);
            return paths;
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                chm_close(_handle);
            _handle = IntPtr.Zero;
        }
    }
}
