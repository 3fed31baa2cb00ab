/*
 * Exercises the visualization styles part through its services, its Options page, its command-line
 * repository tool and script-driven project archives. The constructor starts the platform and
 * makes a temporary folder, which the tests use for style locations, configuration and projects;
 * Dispose closes open projects and deletes the folder. Tests that add a repository location remove
 * it again in finally, and tests that set user options delete the SUB_KEY key afterwards, because
 * the repository and the option storage are system instances that outlive a single test. RepTool
 * starts the tool as a separate mono process with XDG_CONFIG_HOME inside the test folder, so the
 * options it saves stay there and a later run finds them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 121, the visualization styles: the repository (a system instance) installs a style file into
    /// a location, lists it by name and version and uninstalls it; its dialog opens by the batch words
    /// "installation visualizationstylesrepository"; Tools > Options sets the default style; the repository
    /// tool (026) creates locations and installs styles; a project archive carries the styles the project uses.
    /// </summary>
    public class Part121_VisualStyles : IDisposable
    {
        /// <summary>
        /// The GUID suffix makes the folder unique for each test instance, so locations and option
        /// files from different runs do not mix.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part121_" + Guid.NewGuid().ToString("N"));

        public Part121_VisualStyles()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>The key under the user's options where the part keeps its values (OptionsHelper.SUB_KEY).</summary>
        private const string SUB_KEY = "{5A544FB7-B807-448a-AF2B-E87654D367AB}";

        /// <summary>
        /// This is the component id handed to CreateInstance to get the IStyleUtilities that
        /// DefaultStyleName asks for the derived style.
        /// </summary>
        private static readonly Guid StyleUtilitiesGuid = new Guid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}");

        private static string TestStyleFile
        {
            get { return Path.Combine(Platform.BinFolder, "Data", "VisualStyles", "TestStyle.visustyle.xml"); }
        }

        private static IVisualizationStylesRepository Repository
        {
            // The repository is looked up again on each access rather than cached in a field.
            get { return (IVisualizationStylesRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationStylesRepository).FullName); }
        }

        [Fact]
        public void RepositoryCommandIsRegisteredUnderItsBatchWords()
        {
            // The command is found by its sequence of batch words; null would mean that nothing is
            // registered under them.
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "visualizationstylesrepository" });

            Assert.NotNull(command);
            Assert.Equal(new[] { "installation", "visualizationstylesrepository" }, command.BatchCommand);
        }

        [Fact]
        public void RepositoryDialogOpensFromItsCommandAndListsTheLocations()
        {
            // The Standard profile turns on the repository dialog (visualization-styles/enable-repository-dialog).
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "visualizationstylesrepository" });
            // The command's display name is checked as well, before the command is executed.
            Assert.Equal("Manage Visu Styles..", command.Name);
            string[] listed = null;
            using (EditorFrame frame = new EditorFrame())
            using (Timer timer = new Timer { Interval = 300 })
            {
                // The timer ticks every 300 ms on the UI thread while the command runs. Once the
                // dialog is open, the handler stops the timer, copies the location names and
                // closes the dialog, which lets ExecuteBatch return.
                timer.Tick += (s, e) =>
                {
                    RepositoryDialog dialog = Application.OpenForms.OfType<RepositoryDialog>().FirstOrDefault();
                    // Ticks that come before the dialog appears do nothing.
                    if (dialog == null)
                        return;
                    // The timer is stopped first, so a later tick cannot read the closing dialog a
                    // second time.
                    timer.Stop();
                    ComboBox locations = (ComboBox)dialog.Controls.Find("_cbLocation", true).Single();
                    listed = locations.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    dialog.Close();
                };
                timer.Start();
                ((IStandardCommand)command).ExecuteBatch(new string[0]);
            }
            // The expected list is each configured location's ToString in repository order,
            // followed by one extra (all) entry at the end.
            Assert.Equal(Repository.Sources.Cast<IRepositorySource>().Select(r => r.ToString()).Concat(new[] { "(all)" }), listed);
        }

        [Fact]
        public void InstalledStyleIsListedByNameAndVersionAndUninstallRemovesIt()
        {
            // The location has a unique name, lies in the test folder and is added with false as
            // the last argument; finally removes it with false again.
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), _stFolder, false);
            try
            {
                IVisualizationStyle style = Repository.InstallVisualizationStyle(location,
                    Path.Combine(Platform.BinFolder, "Data", "VisualStyles", "TestStyle.visustyle.xml"));

                IVisualizationStyleIdentification listed = Repository.GetAllStyles(location).Single();
                Assert.Equal("TestStyle", listed.Name);
                Assert.Equal(new Version(1, 2, 0, 0), listed.Version);
                // GetFilePath maps the listed identification to the installed file inside the
                // location, and that file must exist.
                Assert.True(File.Exists(location.GetFilePath(listed)));

                Repository.UninstallVisualizationStyle(location, style);

                // After the uninstall the location lists nothing, so the style was its only entry.
                Assert.Empty(Repository.GetAllStyles(location));
            }
            finally
            {
                Repository.Sources.RemoveRepositorySource(location, false);
            }
        }

        [Fact]
        public void TwentyMessageLinesAreShownWithoutTheOmissionMarker()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 1; i <= 20; i++)
                sb.AppendLine("Error " + i);
            // Twenty lines come back unchanged. Adding a twenty-first line makes the result end
            // with Error 20 followed by a <...> line, which puts the limit at twenty lines.
            Assert.Equal(sb.ToString(), PELTELOR.ElreVia.VisualStyles.Utilities.LimitNumberOfLines(sb));
            sb.AppendLine("Error 21");
            Assert.EndsWith("Error 20" + Environment.NewLine + "<...>" + Environment.NewLine, PELTELOR.ElreVia.VisualStyles.Utilities.LimitNumberOfLines(sb));
        }

        /// <summary>Opens Tools > Options at the Visualization Styles page; handler works on the page's controls; OK closes it.</summary>
        private static void OnStylesPage(Action<Func<string, Control>> handler)
        {
            using (OptionsDialog dialog = new OptionsDialog())
            {
                // IndexOf gives -1 when no editor has that name, and the next assert turns this
                // into a failure with a message.
                int index = dialog.Editors.Select(e => e.Name).ToList().IndexOf("Visualization Styles");
                Assert.True(index >= 0, "Visualization Styles is listed");
                dialog.Show();
                dialog.ShowEditor(index);
                // DoEvents lets the shown page create its controls before the handler searches for
                // them.
                Application.DoEvents();
                // The handler gets a lookup by control name; Single fails unless exactly one
                // control in the whole dialog has that name.
                handler(stName => dialog.Controls.Find(stName, true).Single());
                ((Button)dialog.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        /// <summary>The style of the project's POUs and libraries (its objects outside a visualization manager).</summary>
        private static string DefaultStyleName(IProject project)
        {
            string stNotInstalled;
            // Guid.Empty asks for the style of objects outside any visualization manager, and the
            // out string must come back null.
            IVisualizationStyle style = ((IStyleUtilities)ComponentManager.Singleton.CreateInstance(StyleUtilitiesGuid)).DeriveStyle(project.Handle, Guid.Empty, out stNotInstalled);
            Assert.Null(stNotInstalled);
            // The result is null when no style is derived, as happens after the option key is
            // deleted.
            return style == null ? null : style.Identification.DisplayName;
        }

        [Fact]
        public void DefaultStyleChosenInTheOptionsIsKeptAfterARestart()
        {
            string stOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string stConfig = Path.Combine(_stFolder, "config");
            // Redirecting XDG_CONFIG_HOME keeps the option file and the child program's
            // configuration inside the test folder; finally restores the old value.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stConfig);
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), Path.Combine(_stFolder, "styles"), false);
            IOptionKey user = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User);
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Styled", ProjectAttributes.Primary);
            try
            {
                string stStyle = Repository.InstallVisualizationStyle(location, TestStyleFile).Identification.DisplayName;
                OnStylesPage(control =>
                {
                    ((RadioButton)control("_rbExplicitStyle")).Checked = true;
                    ComboBox styles = (ComboBox)control("_cbExplicitStyle");
                    Assert.True(styles.Enabled);
                    // This selects the list item whose stored name equals the installed style's
                    // display name; Single fails if there is none or more than one.
                    styles.SelectedItem = styles.Items.Cast<IStyleListItem>().Single(item => item.DisplayNameToStore == stStyle);
                });
                Assert.Equal(stStyle, DefaultStyleName(project));

                // Saved as the program saves the user's options at its end; its next start reads them
                // and saves them again at its end.
                string stFile = ((IEngine7)SystemInstances.Engine).GetUserOptionFilePath(Environment.UserName);
                // Under the redirected configuration home, the folder of the option file may not
                // exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(stFile));
                using (FileStream stream = File.Create(stFile))
                    SystemInstances.OptionStorage.Save(OptionRoot.User, stream);
                // Deleting the key from the in-memory options shows that the style now comes from
                // nothing, so the later value must come from the file.
                user.DeleteSubKey(SUB_KEY);
                Assert.Null(DefaultStyleName(project));
                Platform.Run run = Platform.RunProgram(120000, "--noUI", "--profile=\"Standard\"");
                // The child run must exit with 0; otherwise its output and error stream become the
                // failure message.
                Assert.True(run.ExitCode == 0, run.Output + run.Error);

                // Loading the file that the child left behind restores the key, so the style comes
                // back only if it survived the child's read and save.
                using (FileStream stream = File.OpenRead(stFile))
                    ((IOptionStorage2)SystemInstances.OptionStorage).Load(OptionRoot.User, stream);
                Assert.Equal(stStyle, DefaultStyleName(project));
                OnStylesPage(control =>
                {
                    Assert.True(((RadioButton)control("_rbExplicitStyle")).Checked);
                    Assert.Equal(stStyle, ((IStyleListItem)((ComboBox)control("_cbExplicitStyle")).SelectedItem).DisplayNameToStore);
                });
            }
            finally
            {
                // The project is closed and the key, location and environment variable are put
                // back even when an assertion failed.
                project.Close();
                user.DeleteSubKey(SUB_KEY);
                Repository.Sources.RemoveRepositorySource(location, false);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stOldConfig);
            }
        }

        [Fact]
        public void StylePickedInTheOptionsIsTakenByANewManagerWhereTheDeviceNamesNone()
        {
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), Path.Combine(_stFolder, "styles"), false);
            IOptionKey user = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User);
            try
            {
                string stStyle = Repository.InstallVisualizationStyle(location, TestStyleFile).Identification.DisplayName;
                OnStylesPage(control =>
                {
                    // Here the automatic fallback box is set instead of the explicit style,
                    // because the style is meant to apply only where the device names none.
                    ComboBox styles = (ComboBox)control("_cbAutomaticFallback");
                    Assert.True(styles.Enabled);
                    styles.SelectedItem = styles.Items.Cast<IStyleListItem>().Single(item => item.DisplayNameToStore == stStyle);
                });
                // A PLC whose description has no visualization\defaultstyle.
                using (TaskProject p = new TaskProject(9, doc => { XmlNode section = doc.SelectSingleNode("//TargetSettings/section[@name='visualization']"); section.ParentNode.RemoveChild(section); }))
                {
                    // Adding a visualization under the application also gives the Visualization
                    // Manager that is read next.
                    p.Add(VisualObjectFactory, p.Application, "Visualization");
                    IVisualManagerObject manager = p.Read<IVisualManagerObject>(p.Child(p.Application, "Visualization Manager"));
                    Assert.Equal(stStyle, ((IVisualManagerViewSettings5)manager.ViewSettings).VisualizationStyle);
                }
            }
            finally
            {
                user.DeleteSubKey(SUB_KEY);
                // The LastUsedVisualizationStyle value under another user key is cleared as well.
                user.CreateSubKey("{246001F4-279D-43AC-B241-948EB31120E1}")["LastUsedVisualizationStyle"] = null;
                Repository.Sources.RemoveRepositorySource(location, false);
            }
        }

        /// <summary>Runs the repository tool (026) with the options (application data) of this test.</summary>
        private Platform.Run RepTool(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a path that contains spaces stays one
            // argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.RepTool.exe") + "\" --profile=Standard " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Platform.BinFolder
            };
            // The child gets the same configuration folder that the test's own option runs use.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_stFolder, "config");
            using (Process p = Process.Start(info))
            {
                // Closing stdin means the tool sees the end of input if it reads from it, instead
                // of waiting.
                p.StandardInput.Close();
                // Both streams are read asynchronously before the wait, so a full pipe buffer
                // cannot stall the child while the test waits for it to exit.
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                // After 120000 ms the process is killed and awaited, and the test then fails with
                // a TimeoutException.
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    p.WaitForExit();
                    throw new TimeoutException("RepTool " + string.Join(" ", args) + " did not end");
                }
                // Result waits for both readers, which finish once the process has closed its
                // streams.
                return new Platform.Run { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }

        [Fact]
        public void RepToolCreatesALocationAndInstallsAStyleThere()
        {
            string stStyles = Path.Combine(_stFolder, "styles");
            // This creates a location named Part121 at stStyles and saves it in the redirected
            // options.
            Platform.Run run = RepTool("--createVisuStylesRepos", "Part121", stStyles);
            Assert.True(run.ExitCode == 0, run.Output + run.Error);

            // A second run finds the location by its name in the options the first one saved.
            run = RepTool("--installVisuStyle", "Part121", TestStyleFile);
            Assert.True(run.ExitCode == 0, run.Output + run.Error);

            // The test process adds its own location over the same folder, so it can list what the
            // tool installed.
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), stStyles, false);
            try
            {
                IVisualizationStyleIdentification listed = Repository.GetAllStyles(location).Single();
                Assert.Equal("TestStyle", listed.Name);
                Assert.Equal(new Version(1, 2, 0, 0), listed.Version);
            }
            finally
            {
                Repository.Sources.RemoveRepositorySource(location, false);
            }
        }

        [Fact]
        public void RepToolInstallWithoutAStyleFileEndsWithOne()
        {
            // Only one parameter follows the switch, where two are needed, so the exit code must
            // be 1.
            Platform.Run run = RepTool("--installVisuStyle", "Part121");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("--installVisuStyle requires two parameters.", run.Output);
        }

        [Fact]
        public void RepToolInstallIntoAnUnknownLocationEndsWithTwo()
        {
            Platform.Run run = RepTool("--installVisuStyle", "NoSuchLocation", TestStyleFile);

            // A location name that is not in the options gives exit code 2 and the not-found
            // message.
            Assert.Equal(2, run.ExitCode);
            Assert.Contains("The specified repository has not been found", run.Output);
        }
            /// <summary>Runs the script in an executor of the engine with all drivers; folder is the test's folder.</summary>
        private void RunScript(string stSource)
        {
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            string stScript = Path.Combine(_stFolder, "job.py");
            // The script starts with a folder variable holding the test folder as a raw Python
            // string, so backslashes in the path stay literal.
            File.WriteAllText(stScript, "folder = r'" + _stFolder + "'\n" + stSource);
            executor.ExecuteFile(stScript);
        }

        private static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");

        [Fact]
        public void ArchiveOfAProjectUsingAStyleHoldsItAndOpeningItInstallsIt()
        {
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), Path.Combine(_stFolder, "styles"), false);
            try
            {
                // Opening an archive installs its styles into the first location.
                Repository.Sources.MoveRepositorySource(location, 0);
                // The style is installed after the move, so it lands in the location that is now
                // first, where the archive open will install it again.
                IVisualizationStyle style = Repository.InstallVisualizationStyle(location, TestStyleFile);
                string stStyle = style.Identification.DisplayName;
                // The PLC's description names the style a new visualization manager takes (target setting
                // visualization\defaultstyle "TestStyle, Tests": the newest installed version).
                using (TaskProject p = new TaskProject(4))
                {
                    p.Add(VisualObjectFactory, p.Application, "Visualization");
                    IVisualManagerObject manager = p.Read<IVisualManagerObject>(p.Child(p.Application, "Visualization Manager"));
                    // The new manager's style must be the installed one, which is the only version
                    // present.
                    Assert.Equal(stStyle, ((IVisualManagerViewSettings5)manager.ViewSettings).VisualizationStyle);

                    // The project is saved, archived to Visu.projectarchive in the test folder and
                    // closed, so the later open_archive works on the archive alone.
                    RunScript(
                        "from System.IO import Path, Directory\n" +
                        "p = projects.primary\n" +
                        "p.save()\n" +
                        "p.save_archive(Path.Combine(folder, 'Visu.projectarchive'))\n" +
                        "p.close()\n");

                    string stArchive = Path.Combine(_stFolder, "Visu.projectarchive");
                    using (ZipArchive zip = new ZipArchive(File.OpenRead(stArchive), ZipArchiveMode.Read))
                    {
                        // Exactly one archive entry may lie under that GUID folder, with backslash
                        // separators. It is itself a zip that holds only styledef.xml.
                        ZipArchiveEntry entry = zip.Entries.Single(e => e.FullName.StartsWith("{594bd7cf-aec4-4635-8cab-d5ea34891332}\\"));
                        using (ZipArchive styleZip = new ZipArchive(entry.Open(), ZipArchiveMode.Read))
                            Assert.Equal(new[] { "styledef.xml" }, styleZip.Entries.Select(e => e.FullName).ToArray());
                    }

                    // The style is uninstalled first, so finding it after the archive is opened
                    // shows that the open installed it.
                    Repository.UninstallVisualizationStyle(location, style);
                    Assert.Null(Repository.FindStyle(stStyle, location));

                    RunScript(
                        "from System.IO import Path, Directory\n" +
                        "Directory.CreateDirectory(Path.Combine(folder, 'elsewhere'))\n" +
                        "q = projects.open_archive(Path.Combine(folder, 'Visu.projectarchive'), Path.Combine(folder, 'elsewhere', 'Visu.project'), True, None)\n" +
                        "q.close()\n");

                    // After open_archive the style is found again in the first location, and the
                    // project file exists where the script asked for it.
                    Assert.NotNull(Repository.FindStyle(stStyle, location));
                    Assert.True(File.Exists(Path.Combine(_stFolder, "elsewhere", "Visu.project")));
                }
            }
            finally
            {
                Repository.Sources.RemoveRepositorySource(location, false);
            }
        }
    }
}
