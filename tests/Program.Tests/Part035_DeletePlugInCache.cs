/*
 * Runs the DeletePlugInCache console program as a separate process against a fresh temporary root
 * folder, then checks its exit code, which cache files it removed and the usage text it prints
 * without an argument.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 035, the program bin/PELTELOR.ElreVia.DeletePlugInCache.exe, run as a process.</summary>
    public class Part035_DeletePlugInCache : IDisposable
    {
        /// <summary>
        /// Unique for each test instance, so that runs never share files; Dispose removes it.
        /// </summary>
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part035_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete also removes the PlugIns folder and any leftover cache files;
            // Directory.Delete throws if the folder does not exist.
            Directory.Delete(_stRoot, true);
        }

        [Fact]
        public void BothCacheFilesAreDeleted()
        {
            Directory.CreateDirectory(Path.Combine(_stRoot, "PlugIns"));
            string stLocal = Path.Combine(_stRoot, "PlugIns", "plugin.cache");
            // The second cache path is computed by ComponentManager for the same root.
            string stUser = ComponentManager.CalculatePlugInCacheFile(_stRoot, true);
            File.WriteAllText(stLocal, "cache");
            File.WriteAllText(stUser, "cache");

            Platform.Run run = ConsoleProgram.Run("PELTELOR.ElreVia.DeletePlugInCache.exe", _stRoot);

            Assert.Equal(0, run.ExitCode);
            Assert.False(File.Exists(stLocal));
            Assert.False(File.Exists(stUser));
        }

        [Fact]
        public void WithoutTheRootFolderItPrintsTheUsage()
        {
            // Created only so that Dispose has a folder to delete, because the program itself gets
            // no argument here.
            Directory.CreateDirectory(_stRoot);
            Platform.Run run = ConsoleProgram.Run("PELTELOR.ElreVia.DeletePlugInCache.exe");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("DeletePlugInCache <root-folder>", run.Output);
        }
    }
}
