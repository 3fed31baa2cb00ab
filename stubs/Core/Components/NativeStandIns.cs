// Part of the stand-in for the platform: the program folder as the place where the plug-ins' native
// libraries are found. The program shadow-copies the plug-ins, so Mono looks for a plug-in's native
// library (its <dllmap> target, e.g. libGWClient.so) beside the copy and then by its bare name; the
// native stand-ins of stubs/native (bin/lib*.so, each named by its soname) are loaded from the program
// folder at the start, which makes them found by that name, as Windows finds a DLL in the program folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.Core.Components
{
    internal static class NativeStandIns
    {
        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string stFile, int nMode);

        internal static void Load(string stFolder)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || !Directory.Exists(stFolder))
                return;
            foreach (string stLibrary in Directory.GetFiles(stFolder, "lib*.so"))
                dlopen(stLibrary, RTLD_NOW);
        }
    }
}
