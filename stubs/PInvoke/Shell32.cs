// Part of the stand-in for the platform: the platform's shell32 wrapper. shell32.dll doesn't exist
// here, so ShellExecute hands the file or address to the desktop's opener (xdg-open), which opens it
// with the application the desktop has for it.
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class Shell32
    {
        /// <summary>The return value below which ShellExecute reports an error.</summary>
        public const int SE_ERR_MAX = 32;
        public const int SE_ERR_FNF = 2;
        public const int SE_ERR_NOASSOC = 31;

        /// <summary>
        /// Starts "xdg-open lpFile" in lpDirectory (the verb picks nothing here: the desktop's
        /// default action is taken). Returns a value above 32 when the opener was started; SE_ERR_FNF
        /// where lpFile is a file that doesn't exist; SE_ERR_NOASSOC where no program opens it (no
        /// opener, or the opener gives up at once).
        /// </summary>
        public static int ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd)
        {
            if (string.IsNullOrEmpty(lpFile))
                return SE_ERR_FNF;
            // A file (no address with a scheme such as http://) must exist, as shell32 wants.
            string stLocal = System.IO.Path.Combine(lpDirectory ?? Environment.CurrentDirectory, lpFile);
            if (!lpFile.Contains("://") && !System.IO.File.Exists(stLocal) && !System.IO.Directory.Exists(stLocal))
                return SE_ERR_FNF;
            ProcessStartInfo info = new ProcessStartInfo("xdg-open", "\"" + lpFile.Replace("\"", "\\\"") + "\"");
            info.UseShellExecute = false;
            if (!string.IsNullOrEmpty(lpDirectory))
                info.WorkingDirectory = lpDirectory;
            try
            {
                using (Process process = Process.Start(info))
                    return process.WaitForExit(2000) && process.ExitCode != 0 ? SE_ERR_NOASSOC : SE_ERR_MAX + 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ShellExecute {0}: {1}", lpFile, e.Message);
                return SE_ERR_NOASSOC;
            }
        }
    }
}
