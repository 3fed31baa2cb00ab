using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace PELTELOR.ElreVia.DeletePlugInCache
{
    class Program
    {
        [DllImport("kernel32.dll")]
        // Import the kernel32.LoadLibrary method.
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]
        // Import the kernel32 method to free the kernel32 import.
        private static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll")]
        // Import the kernel32.GetProcAddress method.
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// This signature matches the native function. Delegate strings marshal as ANSI by default,
        /// which fits the "A" export that is looked up.
        /// </summary>
        private delegate int GetFinalPathNameByHandle(SafeFileHandle hFile, StringBuilder lpszFilePath, int cchFilePath, int dwFlags);

        /// <summary>
        /// The exit code is 0 on success. It is 1 for a wrong argument count, a missing folder, or
        /// a failed deletion.
        /// </summary>
        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.SetShadowCopyFiles();

            Console.WriteLine("DeletePlugInCache");
            Console.WriteLine("Copyright © 1994-2013 by Northwind Labs. All rights reserved.");
            Console.WriteLine();
            // Exactly one argument, the root folder, is accepted.
            if (args.Length != 1)
            {
                Console.WriteLine("ERROR:");
                Console.WriteLine("Invalid command line specification.");
                Console.WriteLine();
                Console.WriteLine("USAGE:");
                Console.WriteLine("DeletePlugInCache <root-folder>");
                Console.WriteLine("   <root-folder>   The absolute path to the Automation Platform root folder.");
                Console.WriteLine();
                return 1;
            }

            string stRootFolder = args[0];

            // Do what the function ComponentManager.CalculatePlugInCacheFile does and get the beginning of the real path on this machine (starting
            // with the volume letter)
            stRootFolder = GetNonVirtualizedFolderName(stRootFolder);

            // If directory does not exist, we have a problem.
            if (!System.IO.Directory.Exists(stRootFolder))
            {
                Console.WriteLine("ERROR:");
                Console.WriteLine("The specified root folder does not exist.");
                Console.WriteLine();
                return 1;
            }

            bool bError = false;

            // We delete the cache of the Automation System
            int iReturn = DeletePluginCache(stRootFolder, ref bError);

            return iReturn;
        }

        private static int DeletePluginCache(string stRootFolder, ref bool bError)
        {
            try
            {                
                String cacheFile = ComponentManager.CalculatePlugInCacheFile(stRootFolder, false);
                Console.WriteLine("Trying to delete {0}", cacheFile);
                if (System.IO.File.Exists(cacheFile))
                {
                    System.IO.File.Delete(cacheFile);
                    Console.WriteLine("Deleted.");
                }
                else
                {
                    Console.WriteLine("Does not exist.");
                }
                Console.WriteLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR:");
                Console.WriteLine(e.Message);
                Console.WriteLine();
                bError = true;
            }
            // This block runs even when the first deletion failed, so both cache files are always
            // attempted.
            try
            {
                // For a root of "C:\Root", this is "C:\Root\PlugIns\plugin.cache".
                String localCacheFile = Path.Combine(Path.Combine(stRootFolder, "PlugIns"), "plugin.cache");
                Console.WriteLine("Trying to delete {0}", localCacheFile);
                if (System.IO.File.Exists(localCacheFile))
                {
                    System.IO.File.Delete(localCacheFile);
                    Console.WriteLine("Deleted.");
                }
                else
                {
                    Console.WriteLine("Does not exist.");
                }
                Console.WriteLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR:");
                Console.WriteLine(e.Message);
                Console.WriteLine();
                bError = true;
            }
            // The exit code is 0 only if neither block caught an exception. A file that is absent
            // counts as success.
            return bError == false ? 0 : 1;
        }

        /// <summary>
        /// Get the non virtualized folder name (in case we have a UAC)
        /// </summary>
        private static string GetNonVirtualizedFolderName(string stFolder)
        {
            // Get a handle to kernel32 so we can access the library's exported functions.
            IntPtr ptrKernel = LoadLibrary("kernel32.dll");

            // If we have a valid handle (i.e. the library has been successfully loaded), proceed.
            if (ptrKernel != IntPtr.Zero)
            {
                // GetProcAddress gives zero where kernel32 lacks this export, and the original
                // folder is then used unchanged.
                try
                {
                    // Get a pointer to the GetFinalPathNameByHandleA method's address in kernel32.dll
                    IntPtr ptrFunction = GetProcAddress(ptrKernel, "GetFinalPathNameByHandleA");

                    // If the function address is valid, call the method.
                    if (ptrFunction != IntPtr.Zero)
                    {
                        // Convert the function address into a .NET Framework delegate so we can call it.
                        if (Marshal.GetDelegateForFunctionPointer(ptrFunction, typeof(GetFinalPathNameByHandle)) is GetFinalPathNameByHandle MethodGetFinalPathNameByHandle)
                        {
                            // Create a temporary file so we can check for folder redirection.
                            string stFile = Path.Combine(stFolder, Guid.NewGuid().ToString());

                            // The temporary file is opened so that the real path can be read from
                            // its handle. Any failure falls through to returning the folder as
                            // given. The finally block deletes the file even after the early
                            // return.
                            try
                            {
                                // Get a handle to the file.
                                using (FileStream fsTemp = File.Create(stFile))
                                {
                                    // Invoke the function and obtain the folder path.
                                    StringBuilder sbPath = new StringBuilder(1024); // Path may have up to 32768 chars.
                                    // Flags 0 ask for a normalized path with a drive letter. The
                                    // return value is not checked, so the buffer's contents are
                                    // used as they are.
                                    MethodGetFinalPathNameByHandle(fsTemp.SafeFileHandle, sbPath, 1024, 0x0);

                                    // Strip the temporary filename to get the folder path. Remove the leading "\\?\" from the path.
                                    string stDir = Path.GetDirectoryName(sbPath.ToString());
                                    // The handle-based result carries the long-path prefix, which
                                    // is stripped so a plain drive-letter path is returned. For
                                    // example, "\\?\C:\Root\<guid>" becomes "\\?\C:\Root" after
                                    // GetDirectoryName, then "C:\Root".
                                    if (stDir.StartsWith(@"\\?\"))
                                        stDir = stDir.Substring(4);

                                    // Return actual folder path.
                                    return stDir;
                                }
                            }
                            // Return original folder path.
                            catch { }
                            finally
                            {
                                // Delete the temporary file since we're done with it.
                                if (File.Exists(stFile))
                                    File.Delete(stFile);
                            }
                        }
                    }
                }
                // Free the kernel32 library.
                finally
                {
                    // The library is freed only after the delegate's last call. It must not be
                    // freed earlier.
                    FreeLibrary(ptrKernel);
                }
            }

            // Return original folder path.
            return stFolder;
        }

    }
}
