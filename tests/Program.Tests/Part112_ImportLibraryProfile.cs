using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 112, the program bin/PELTELOR.ElreVia.ImportLibraryProfile.exe, run as a process: it merges a
    /// library profile into the file "profile" of a library repository folder.
    /// </summary>
    public class Part112_ImportLibraryProfile : IDisposable
    {
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part112_" + Guid.NewGuid().ToString("N"));

        public Part112_ImportLibraryProfile()
        {
            Directory.CreateDirectory(Path.Combine(_stRoot, "repos"));
        }

        public void Dispose()
        {
            Directory.Delete(_stRoot, true);
        }

        private static Platform.Run ImportLibraryProfile(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.ImportLibraryProfile.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(info))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(60000), "ImportLibraryProfile did not end");
                return new Platform.Run { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }

        [Fact]
        public void ImportStoresTheProfileEntriesInTheRepository()
        {
            string stProfile = Path.Combine(_stRoot, "my.profile.xml");
            File.WriteAllText(stProfile,
                "<LibraryProfile>" +
                "<Resolution PlaceholderName=\"Util\" CompilerVersion=\"3.5.4.0\">Util, 3.5.4.0 (System)</Resolution>" +
                "<DefaultResolution PlaceholderName=\"Standard\">Standard, * (System)</DefaultResolution>" +
                "<BlacklistEntry>Old, 1.0 (Vendor)</BlacklistEntry>" +
                "</LibraryProfile>");

            Platform.Run run = ImportLibraryProfile(Path.Combine(_stRoot, "repos"), stProfile);

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Successfully imported 2 profile entries:", run.Output);
            Assert.Contains("Placeholder name: Util", run.Output);
            Assert.Contains("Compiler version: 3.5.4.0", run.Output);
            Assert.Contains("(Default resolution)", run.Output);
            XElement stored = XDocument.Load(Path.Combine(_stRoot, "repos", "profile")).Root;
            Assert.Equal("Util, 3.5.4.0 (System)", stored.Elements("Resolution").Single(e => (string)e.Attribute("PlaceholderName") == "Util").Value);
            Assert.Equal("Standard, * (System)", stored.Elements("DefaultResolution").Single().Value);
            Assert.Equal("Old, 1.0 (Vendor)", stored.Elements("BlacklistEntry").Single().Value);
        }

        [Fact]
        public void AMissingProfileExitsWithOne()
        {
            Platform.Run run = ImportLibraryProfile(Path.Combine(_stRoot, "repos"), Path.Combine(_stRoot, "missing.xml"));

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Profile does not exist.", run.Output);
            Assert.False(File.Exists(Path.Combine(_stRoot, "repos", "profile")));
        }
    }
}
