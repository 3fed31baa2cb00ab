using System;
using System.Diagnostics;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Starts the program's joining once in the test process, as the start does: the component
    /// manager with the parts in bin/, the "Standard" profile, the system instances and the engine.
    /// Also runs bin/ElreVia.exe as a process for the tests of the start itself.
    /// </summary>
    public static class Platform
    {
        private static readonly object s_lock = new object();

        public static string BinFolder
        {
            get { return Path.GetDirectoryName(typeof(ComponentManager).Assembly.Location); }
        }

        public static void Start()
        {
            lock (s_lock)
            {
                if (ComponentManager.Singleton != null)
                    return;
                new ComponentManager5();
                bool bExit;
                ComponentManager.Singleton.InitializePlugInCache(null, null, out bExit);
                ComponentManager.Singleton.ActiveProfileName = "Standard";
                ComponentManager.Singleton.CreateSystemInstances(null);
                SystemInstances.Engine.Initialize();
                // A test answers no message box: the messages are kept, as a start without a window keeps them.
                ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            }
        }

        public class Run
        {
            public int ExitCode;
            public string Output;
            public string Error;
        }

        /// <summary>Runs the program with the arguments; it is killed after the timeout.</summary>
        public static Run RunProgram(int nTimeoutMs, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "ElreVia.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = BinFolder
            };
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(nTimeoutMs))
                {
                    p.Kill();
                    p.WaitForExit();
                    throw new TimeoutException("ElreVia.exe " + string.Join(" ", args) + " did not end: " + stdout.Result + stderr.Result);
                }
                return new Run { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }
    }
}
