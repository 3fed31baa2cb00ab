using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics.CodeAnalysis;

namespace ElreVia
{
    /// <summary>
    /// Used to import goodies from native code
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Copied from MSDN")]
    internal static class Kernel32
    {
        /// <summary>
        /// Attaches to the console of the process with the given ID
        /// </summary>
        /// <param name="dwProcessId">ID of the process to attach to.</param>
        /// <returns>True if succesful.  If this fails, a GetLastError code can be retrieved</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Allocates a console to the current process.
        /// </summary>
        /// <returns>True if succesful.  If this fails, a GetLastError code can be retrieved</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern bool AllocConsole();

        /// <summary>
        /// Gets a handle to the Standard Input - Output - Error stream
        /// </summary>
        /// <param name="nStdHandle">The Standard handle type</param>
        /// <returns>The handle.  If this fails, a GetLastError code can be retrieved</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern Microsoft.Win32.SafeHandles.SafeFileHandle GetStdHandle(StdHandleType nStdHandle);

        /// <summary>
        /// Overrides the standard handle for IO
        /// </summary>
        /// <param name="nStdHandle">Which handle do you wish to override</param>
        /// <param name="hHandle">The new handle to be used</param>
        /// <returns>True if succesful.  If this fails, a GetLastError code can be retrieved</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern bool SetStdHandle(StdHandleType nStdHandle, Microsoft.Win32.SafeHandles.SafeFileHandle hHandle);

        /// <summary>
        /// Expands a path that may hold 8.3 short names into its long form. cchBuffer is the
        /// capacity of lpszLongPath in characters, including the terminating null. On success the
        /// return is the number of characters copied, not counting the null. If the buffer is too
        /// small, the return is the size needed including the null, so call again with that
        /// capacity. Zero means failure; because SetLastError is true, the code can be read with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

    }

    /// <summary>
    /// Constants that identify various standard Input/Output device handles
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Formatting matches what's on MSDN")]
    internal enum StdHandleType
    {
        /// <summary>
        /// Handle for the standard input device, e.g. the keyboard
        /// </summary>
        STD_INPUT_HANDLE = -10,
        /// <summary>
        /// Handle for the standard output device, e.g. the monitor
        /// </summary>
        STD_OUTPUT_HANDLE = -11,
        /// <summary>
        /// Handle for the standard error output device, e.g. also the monitor (typically)
        /// </summary>
        STD_ERROR_HANDLE = -12
    }

}
