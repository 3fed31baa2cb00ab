using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 026, the repository tool bin/PELTELOR.ElreVia.RepTool.exe: its device actions, run as a
    /// process. Each test gives the tool a program folder of its own (links to the files of bin/),
    /// so that the device repository (the program folder's Devices) and the options (the
    /// application data folder) are the test's, and the tests don't change each other's devices.
    /// </summary>
    public class Part026_RepTool : IDisposable
    {
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part026_" + Guid.NewGuid().ToString("N"));

        /// <summary>Where set, the folder the tool runs in (else the test's root).</summary>
        private string _stWorkingDirectory;

        public Part026_RepTool()
        {
            Directory.CreateDirectory(Path.Combine(_stRoot, "bin"));
            foreach (string stEntry in Directory.GetFileSystemEntries(Platform.BinFolder))
            {
                string stName = Path.GetFileName(stEntry);
                if (stName != "Devices" && stName != "Settings")
                    Link(stEntry, Path.Combine(_stRoot, "bin", stName));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_stRoot, true);
        }

        private static void Link(string stTarget, string stLink)
        {
            using (Process p = Process.Start(new ProcessStartInfo("ln", "-s \"" + stTarget + "\" \"" + stLink + "\"") { UseShellExecute = false }))
                p.WaitForExit();
        }

        private string DevicesFolder
        {
            get { return Path.Combine(_stRoot, "bin", "Devices"); }
        }

        private static string TestDevice(string stName)
        {
            return Path.Combine(Platform.BinFolder, "Data", "Devices", stName + ".devdesc.xml");
        }

        /// <summary>The ids of the devices that the repository lists: the descriptions (device.xml) kept in its folder.</summary>
        private string[] InstalledDevices()
        {
            if (!Directory.Exists(DevicesFolder))
                return new string[0];
            return Directory.GetFiles(DevicesFolder, "*device.xml", SearchOption.AllDirectories)
                .Select(f => XDocument.Load(f).Descendants("DeviceIdentification").First().Element("Id").Value).OrderBy(s => s).ToArray();
        }

        private Platform.Run RepTool(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(_stRoot, "bin", "PELTELOR.ElreVia.RepTool.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = _stWorkingDirectory ?? _stRoot
            };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_stRoot, "config");
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    p.WaitForExit();
                    throw new TimeoutException("RepTool " + string.Join(" ", args) + " did not end: " + stdout.Result + stderr.Result);
                }
                return new Platform.Run { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }

        [Fact]
        public void InstallDeviceInstallsTheDescription()
        {
            string stFile = TestDevice("TestModbusTcpMaster");
            Platform.Run run = RepTool("--profile=Standard", "--installDevice", "\"" + stFile + "\"");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Contains("Device installed: " + stFile, run.Output);
            Assert.Equal(new[] { "0000 0088" }, InstalledDevices());
        }

        [Fact]
        public void UninstallDeviceRemovesTheInstalledDescription()
        {
            Assert.Equal(0, RepTool("--profile=Standard", "--installDevice", "\"" + TestDevice("TestModbusTcpMaster") + "\"", "\"" + TestDevice("TestPlc") + "\"").ExitCode);
            Platform.Run run = RepTool("--profile=Standard", "--uninstallDevice", "88", "\"0000 0088\"", "1.0.0.0");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Equal(new[] { "1000 0001" }, InstalledDevices());
        }

        [Fact]
        public void InstallDevicesRecursInstallsEveryDescriptionOfTheFolder()
        {
            string stFolder = Path.Combine(_stRoot, "descriptions", "sub");
            Directory.CreateDirectory(stFolder);
            File.Copy(TestDevice("TestPlc"), Path.Combine(_stRoot, "descriptions", "TestPlc.devdesc.xml"));
            File.Copy(TestDevice("TestModbusTcpMaster"), Path.Combine(stFolder, "TestModbusTcpMaster.devdesc.xml"));
            Platform.Run run = RepTool("--profile=Standard", "--installDevicesRecurs", "\"" + Path.Combine(_stRoot, "descriptions") + "\"");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Equal(new[] { "0000 0088", "1000 0001" }, InstalledDevices());
        }

        /// <summary>A GSD imported by a path relative to bin/ (as the README names the files) is kept beside its
        /// descriptions in the repository, as one imported by its full path.</summary>
        [Fact]
        public void ImportDeviceByARelativePathKeepsTheGsdFile()
        {
            _stWorkingDirectory = Path.Combine(_stRoot, "bin");
            Platform.Run run = RepTool("--profile=Standard", "--importDevice", "Data/Gsd/Part069Master.gsd", "--converter={bc118cc4-7273-4ba0-ad4c-07eb2b94f315}");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            string stDescription = Directory.GetFiles(DevicesFolder, "device.xml", SearchOption.AllDirectories).Single();
            Assert.Equal(File.ReadAllText(Path.Combine(Platform.BinFolder, "Data", "Gsd", "Part069Master.gsd")),
                File.ReadAllText(Path.Combine(Path.GetDirectoryName(stDescription), "Part069Master.gsd")));
        }

        /// <summary>The README's step for the sample EtherCAT slave, run in bin/ as written, installs the slave (the one
        /// the stand-in gateway's EtherCAT master finds), so that Scan for Devices can copy it.</summary>
        [Fact]
        public void TheReadmeStepInstallsTheSampleEtherCATSlave()
        {
            string stStep = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Platform.BinFolder), "README.md"))
                .Single(l => l.Contains("RepTool.exe") && l.Contains("Data/EtherCAT/Part157Slave.xml"));
            _stWorkingDirectory = Path.Combine(_stRoot, "bin");
            Platform.Run run = RepTool(stStep.Substring(stStep.IndexOf("RepTool.exe") + "RepTool.exe".Length).Trim().Split(' '));
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Equal(new[] { "157_0000123400010002" }, InstalledDevices());
        }

        /// <summary>The README's repository tool step for the sample IODD, run in bin/ as written, installs the sensor
        /// through part 140's converter factory (--converter names a factory, not the converter itself).</summary>
        [Fact]
        public void TheReadmeStepInstallsTheSampleIodd()
        {
            string stStep = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Platform.BinFolder), "README.md"))
                .Single(l => l.Contains("RepTool.exe") && l.Contains("Data/IODD/Part140-TestSensor-20261213-IODD1.1.xml"));
            _stWorkingDirectory = Path.Combine(_stRoot, "bin");
            Platform.Run run = RepTool(stStep.Substring(stStep.IndexOf("RepTool.exe") + "RepTool.exe".Length).Trim().Split(' '));
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.True(File.Exists(Path.Combine(DevicesFolder, "163", "01a2001092", "V1.0", "device.xml")), run.Output);
        }

        [Fact]
        public void CategoryFilesThatIncludeEachOtherByAPathUpAndBackAreReadOnce()
        {
            string stLibs = Path.Combine(_stRoot, "Libs");
            Directory.CreateDirectory(stLibs);
            string stCategory = "<LibraryCategory><Id>{{{0}}}</Id><Version>1.0.0.0</Version><ParentCategory><Id>{{{1}}}</Id>"
                + "<Path>../Libs/{2}</Path></ParentCategory><DefaultName>{3}</DefaultName></LibraryCategory>";
            string stBase = "11111111-0000-0000-0000-000000000001", stMore = "11111111-0000-0000-0000-000000000002";
            File.WriteAllText(Path.Combine(stLibs, "LibraryCategoryBase.libcat.xml"), "<LibraryCategories><LibraryCategory><Id>{" + stBase
                + "}</Id><Version>1.0.0.0</Version><DefaultName>Base</DefaultName></LibraryCategory>"
                + string.Format(stCategory, "11111111-0000-0000-0000-000000000003", stMore, "More.libcat.xml", "Util") + "</LibraryCategories>");
            File.WriteAllText(Path.Combine(stLibs, "More.libcat.xml"), "<LibraryCategories>"
                + string.Format(stCategory, stMore, stBase, "LibraryCategoryBase.libcat.xml", "More") + "</LibraryCategories>");
            File.WriteAllText(Path.Combine(stLibs, "LibraryCategoryBase.libcatmap.xml"), "<LibraryCategoryMappings />");

            Platform.Run run = RepTool("--profile=Standard", "--adaptLibsRecurs", "\"" + stLibs + "\"");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
        }

        [Fact]
        public void WithoutProfileTheToolEndsWithOne()
        {
            Platform.Run run = RepTool("--installDevice", "\"" + TestDevice("TestPlc") + "\"");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("No profile name specified.", run.Output);
            Assert.Empty(InstalledDevices());
        }

        [Fact]
        public void AFileThatFailsEndsWithOneAndTheOthersAreStillInstalled()
        {
            string stMissing = Path.Combine(_stRoot, "Missing.devdesc.xml");
            Platform.Run run = RepTool("--profile=Standard", "--installDevice", "\"" + stMissing + "\"", "\"" + TestDevice("TestPlc") + "\"");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Could not import device " + stMissing, run.Output);
            Assert.Equal(new[] { "1000 0001" }, InstalledDevices());
        }

        [Fact]
        public void UninstallWithATypeThatIsNoNumberEndsWithOne()
        {
            Platform.Run run = RepTool("--profile=Standard", "--uninstallDevice", "Modbus", "\"0000 0088\"", "1.0.0.0");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Could not uninstall device 0000 0088", run.Output);
        }

        [Fact]
        public void AReducedListOfAMissingListOfLibrariesLeavesNoTemporaryRepositoryInTheOptions()
        {
            Platform.Run run = RepTool("--profile=Standard", "--calculateReducedListOfLibraries", "\"" + Path.Combine(_stRoot, "Missing.txt") + "\"",
                "\"" + _stRoot + "\"", "\"" + Path.Combine(_stRoot, "Placeholder.xml") + "\"", "\"" + Path.Combine(_stRoot, "Reduced.txt") + "\"");
            Assert.Equal(255, run.ExitCode);
            Assert.DoesNotContain("Temporary repository", File.ReadAllText(Path.Combine(_stRoot, "config", "ElreVia", "root.opt")));
        }

        [Fact]
        public void AReducedListWithoutALogReadsADevicesPlaceholderLibrary()
        {
            Directory.CreateDirectory(Path.Combine(_stRoot, "Repos", "D"));
            File.WriteAllText(Path.Combine(_stRoot, "Repos", "D", "device.xml"), "<DeviceDescription><RequiredLib libname=\"L\" vendor=\"V\" version=\"1.0.0.0\" placeholderlib=\"P\"/></DeviceDescription>");
            File.WriteAllText(Path.Combine(_stRoot, "List.txt"), "");
            Platform.Run run = RepTool("--profile=Standard", "--calculateReducedListOfLibraries", "\"" + Path.Combine(_stRoot, "List.txt") + "\"", "\"" + _stRoot + "\"", "\"\"", "\"\"",
                "\"" + Path.Combine(_stRoot, "Reduced.txt") + "\"", "\"" + Path.Combine(_stRoot, "Repos") + "\"", "\"\"");
            Assert.True(run.ExitCode == 0, run.Output);
        }

        [Fact]
        public void TwoActionsEndWithOne()
        {
            Platform.Run run = RepTool("--profile=Standard", "--installDevice", "--installDevicesRecurs", "\"" + TestDevice("TestPlc") + "\"");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("More than one action specified.", run.Output);
            Assert.Empty(InstalledDevices());
        }
    }
}
