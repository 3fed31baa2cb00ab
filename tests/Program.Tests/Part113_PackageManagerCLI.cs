using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PackageManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 113, the program bin/PELTELOR.ElreVia.PackageManagerCLI.exe, run as a process on the
    /// program folder: it installs and uninstalls a package made by the test (a file and a profile)
    /// through the package engine of part 063, whose installed packages the package manager lists.
    /// </summary>
    public class Part113_PackageManagerCLI : IDisposable
    {
        private const string CLI = "PELTELOR.ElreVia.PackageManagerCLI.exe";
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part113_" + Guid.NewGuid().ToString("N"));
        private readonly TestPackage _package;
        private readonly string _stProfile;

        public Part113_PackageManagerCLI()
        {
            _package = new TestPackage(Path.Combine(_stRoot, "pkg"));
            _stProfile = "Part113_" + _package.Id.ToString("N");
            _package.File("readme.txt", "installed by the package", Path.Combine(_stRoot, "target"))
                .Profile(_stProfile, "PELTELOR.ElreVia.MessageStorage", "PELTELOR.ElreVia.OptionStorage")
                .WriteManifest();
        }

        public void Dispose()
        {
            ConsoleProgram.Run(CLI, "--profile=Standard", "--uninstall=" + _package.UninstallArgument);
            Directory.Delete(_stRoot, true);
        }

        private string ProfileFile
        {
            get { return Path.Combine(Platform.BinFolder, "Profiles", _stProfile + ".profile"); }
        }

        private bool Listed()
        {
            Platform.Start();
            return SystemInstances.Get<IPackageEngine>().GetInstalledPackages().Any(p => p.Id == _package.Id);
        }

        [Fact]
        public void InstallPutsTheFileAndProfileInPlaceAndUninstallRemovesBoth()
        {
            Platform.Run install = ConsoleProgram.Run(CLI, "--profile=Standard", "--install=" + _package.Pack());

            Assert.True(install.ExitCode == 0, install.Output + install.Error);
            Assert.Equal("installed by the package", File.ReadAllText(Path.Combine(_stRoot, "target", "readme.txt")));
            Assert.True(File.Exists(ProfileFile));
            Assert.True(Listed());

            Platform.Run uninstall = ConsoleProgram.Run(CLI, "--profile=Standard", "--uninstall=" + _package.UninstallArgument);

            Assert.True(uninstall.ExitCode == 0, uninstall.Output + uninstall.Error);
            Assert.False(File.Exists(Path.Combine(_stRoot, "target", "readme.txt")));
            Assert.False(File.Exists(ProfileFile));
            Assert.False(Listed());
        }

        [Fact]
        public void ThePackageArchiveOfItsFolderHoldsTheSameItems()
        {
            string stArchive = Path.Combine(_stRoot, "archive.package");

            Platform.Run run = ConsoleProgram.Run(CLI, "--profile=Standard", "--createPackageArchive=" + _package.Folder + ";" + stArchive);

            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            using (ZipArchive zip = ZipFile.OpenRead(stArchive))
                Assert.Equal(Directory.GetFiles(_package.Folder).Select(Path.GetFileName).OrderBy(s => s), zip.Entries.Select(e => e.FullName).OrderBy(s => s));
        }

        [Fact]
        public void APackageInstalledInThisVersionIsNotInstalledAgain()
        {
            string stFile = _package.Pack();
            Assert.Equal(0, ConsoleProgram.Run(CLI, "--profile=Standard", "--install=" + stFile).ExitCode);

            Platform.Run again = ConsoleProgram.Run(CLI, "--profile=Standard", "--install=" + stFile);

            Assert.Equal(1, again.ExitCode);
            Assert.Contains("already has been installed", again.Output);
        }

        [Fact]
        public void WithoutAnActionItPrintsTheUsage()
        {
            Platform.Run run = ConsoleProgram.Run(CLI, "--profile=Standard");

            Assert.Equal(255, run.ExitCode);
            Assert.Contains("--uninstall=<Application_package_GUID>;<Application_package_version>", run.Error);
        }
    }
}
