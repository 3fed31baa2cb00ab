/*
 * Runs the IPMCLI console program as a process to add, check and remove plug-ins in a profile
 * file, install a plug-in, dump the loaded types and print its usage. Each test instance works on
 * a profile with a unique name in the bin folder's Profiles directory, and Dispose deletes that
 * profile. Plug-in GUIDs come either from the plug-in cache or, for a plug-in listed in no
 * profile, from an MD5 hash of its name.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 038, the plug-in and profile manager bin/PELTELOR.ElreVia.IPMCLI.exe, run as a process.</summary>
    public class Part038_IPMCLI : IDisposable
    {
        private const string Exe = "PELTELOR.ElreVia.IPMCLI.exe";
        /// <summary>
        /// Unique per test instance, so separate runs never write the same profile file.
        /// </summary>
        private readonly string _stProfile = "Part038_" + Guid.NewGuid().ToString("N");

        private string ProfileFile
        {
            // A profile name maps to a .profile file of that name under the bin folder.
            get { return Path.Combine(Platform.BinFolder, "Profiles", _stProfile + ".profile"); }
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so tests that never write the
            // profile also pass.
            File.Delete(ProfileFile);
        }

        [Fact]
        public void APlugInIsAddedToAProfileCheckedAndRemoved()
        {
            // Starts the platform in this process so that the plug-in cache can be read here.
            Platform.Start();
            // The common icons (part 107) as the plug-in: its GUID and version as the plug-in cache has them.
            PlugInName plugIn = ((OwningPlugInComponent)ComponentManager.Singleton.PlugInCache.GetTypeInformation(new Guid("{dfc507ec-a172-4d74-806c-991cb526148b}")).OwningComponent).PlugInName;
            // The profile starts with one plug-in; the remove step expects exactly that line back.
            File.WriteAllText(ProfileFile, "PELTELOR.ElreVia.MessageStorage\n");

            // The argument is profile, GUID in braces and version, separated by semicolons.
            Platform.Run add = ConsoleProgram.Run(Exe, "--addplugin=" + _stProfile + ";" + plugIn.Guid.ToString("B") + ";" + plugIn.Version);
            Assert.Equal(0, add.ExitCode);
            // The profile lists the plug-in by its name, not by its GUID.
            Assert.Contains("PELTELOR.ElreVia.CommonIcons", File.ReadAllLines(ProfileFile));

            Platform.Run check = ConsoleProgram.Run(Exe, "--checkprofile=" + _stProfile);
            Assert.Equal(0, check.ExitCode);
            // The check prints each plug-in with its status in a padded column, then a count of
            // errors.
            Assert.Contains("OK      PELTELOR.ElreVia.CommonIcons", check.Output);
            Assert.Contains("0 error(s) found.", check.Output);

            // Removal needs only the profile and the GUID.
            Platform.Run remove = ConsoleProgram.Run(Exe, "--removeplugin=" + _stProfile + ";" + plugIn.Guid.ToString("B"));
            Assert.Equal(0, remove.ExitCode);
            Assert.Equal(new[] { "PELTELOR.ElreVia.MessageStorage" }, File.ReadAllLines(ProfileFile));
        }

        [Fact]
        public void APlugInWhoseReferencesLoadIsInstalled()
        {
            Platform.Run run = ConsoleProgram.Run(Exe, "--install=PELTELOR.ElreVia.VisuGenerated.dll");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("The plug-in was installed.", run.Output);
        }

        [Fact]
        public void APlugInThatNoProfileListsIsAddedToAProfile()
        {
            // Part 047's interfaces: in bin/, in no profile; its GUID is the MD5 of its name (Directory.Build.props).
            Guid plugIn = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("PELTELOR.ElreVia.VisuGenerated")));
            File.WriteAllText(ProfileFile, "PELTELOR.ElreVia.MessageStorage\n");

            Assert.Equal(0, ConsoleProgram.Run(Exe, "--addplugin=" + _stProfile + ";" + plugIn.ToString("B") + ";3.5.4.0").ExitCode);
            Assert.Contains("PELTELOR.ElreVia.VisuGenerated", File.ReadAllLines(ProfileFile));
        }

        [Fact]
        public void APlugInThatIsNotInstalledIsListedMissing()
        {
            // The second name belongs to no installed plug-in.
            File.WriteAllText(ProfileFile, "PELTELOR.ElreVia.MessageStorage\nPart038.NotInstalled\n");

            Platform.Run check = ConsoleProgram.Run(Exe, "--checkprofile=" + _stProfile);

            // A failed check exits with 1 and counts one error.
            Assert.Equal(1, check.ExitCode);
            Assert.Contains("MISSING ", check.Output);
            Assert.Contains("1 error(s) found.", check.Output);
        }

        [Fact]
        public void DumpTypesWritesTheLoadedTypes()
        {
            // The output file goes into the temp folder and is deleted in the finally block, even
            // when an assertion fails.
            string stFile = Path.Combine(Path.GetTempPath(), _stProfile + ".txt");
            try
            {
                Platform.Run run = ConsoleProgram.Run(Exe, "--dumptypes=" + stFile);

                Assert.Equal(0, run.ExitCode);
                string stTypes = File.ReadAllText(stFile);
                // Each type is written as labelled lines; the common icons type appears together
                // with its GUID.
                Assert.Contains("Type name:        PELTELOR.ElreVia.CommonIcons.CommonIconsImplementation", stTypes);
                Assert.Contains("Type GUID:        {dfc507ec-a172-4d74-806c-991cb526148b}", stTypes);
            }
            finally
            {
                File.Delete(stFile);
            }
        }

        [Fact]
        public void WithoutArgumentsItPrintsTheUsage()
        {
            // Without arguments the program exits with 1 and prints the usage, including the
            // option names.
            Platform.Run run = ConsoleProgram.Run(Exe);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("--addplugin=", run.Output);
        }
    }
}
