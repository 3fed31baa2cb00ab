using System;
using System.IO;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 060, the program bin/PELTELOR.ElreVia.CoreInstallerSupport.exe, run as a process.</summary>
    public class Part060_CoreInstallerSupport
    {
        [Fact]
        public void ItPrintsTheTypeOfItsAppDomainManager()
        {
            Platform.Run run = ConsoleProgram.Run("PELTELOR.ElreVia.CoreInstallerSupport.exe", "-getAppDomainManagerType");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("PELTELOR.ElreVia.Utilities.InstallerAppDomainManager", run.Output);
        }

        [Fact]
        public void UnderMonoTheDumpEndsInTheResultFilesError()
        {
            // Mono ignores the AppDomain manager of the program's config: the new AppDomain has none.
            string stResult = Path.Combine(Path.GetTempPath(), "Part060_" + Guid.NewGuid().ToString("N"));
            Platform.Run run = ConsoleProgram.Run("PELTELOR.ElreVia.CoreInstallerSupport.exe", "job", stResult + ".out", "PELTELOR.ElreVia.CommonIcons.dll", stResult);

            Assert.Equal(1, run.ExitCode);
            Assert.True(File.Exists(stResult));
            File.Delete(stResult);
        }
    }
}
