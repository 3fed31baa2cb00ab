/*
 * Tests the visual element repository: locations that the repository tool makes and the dialog
 * lists, the refusal when the element toolkit's licence is missing, element creators, and file
 * helpers reached by reflection. It also covers the check-elements command, export and import of
 * element text lists, ordering of locations, version parsing, timestamp files, categories and the
 * tool's write guard. Run starts a program from bin under mono with XDG_CONFIG_HOME inside the
 * test folder, so a tool run and a later program run share the saved options. Several tests check
 * what a program start sees by writing a Python script that prints marked lines and looking for
 * them in the output. Text reads the localized strings of the dialog's assembly, so the assertions
 * follow the resource values, and Messages exposes the recorded errors that tests clear before
 * they act.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 122, the visual element repository: its locations (made by the repository tool, 026, and listed by the
    /// Visual Element Repository dialog), the dialog's licence check of the element toolkit (108's dongle, always
    /// missing here), and the command that checks the project's visual element function blocks.
    /// </summary>
    public class Part122_VisualElemRepository : IDisposable
    {
        static readonly Guid CheckElementsCommand = new Guid("{F7EDA3C8-0F6A-4138-B4BE-B8D84D40234E}");
        static readonly Guid VisualElemCreatorFactory = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");
        static readonly Guid TextListFactory = new Guid("{7A60005B-E690-45b3-8ACA-CD15950A3E73}");

        /// <summary>
        /// The GUID suffix gives each test instance its own folder for locations, options,
        /// libraries and scripts.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part122_" + Guid.NewGuid().ToString("N"));

        public Part122_VisualElemRepository()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // Only the folder is removed; the tests close or dispose the projects they open.
            Directory.Delete(_stFolder, true);
        }

        private static string Text(string stName)
        {
            // A new ResourceManager is made on each call. GetString gives null for an unknown
            // name, and the comparison then fails.
            return new ResourceManager("PELTELOR.ElreVia.VisualElemRepository.Strings", typeof(RepositoryDialog).Assembly).GetString(stName);
        }

        private static MessageRecorder Messages
        {
            // The engine's message service is cast to MessageRecorder, whose Errors list the tests
            // clear and compare.
            get { return (MessageRecorder)SystemInstances.Engine.MessageService; }
        }

        /// <summary>Runs a program of bin/ with the options (application data) of this test.</summary>
        private Platform.Run Run(string stExe, params string[] args)
        {
            // stExe is resolved in bin, and every argument is quoted on its own, as in the tool
            // runner of the styles tests.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Platform.BinFolder, stExe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Platform.BinFolder
            };
            // Tool runs and program runs share this configuration folder, so options saved by one
            // are read by the next.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_stFolder, "config");
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                // After 120000 ms the child is killed and awaited, and a TimeoutException naming
                // the program and its arguments ends the test.
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    p.WaitForExit();
                    throw new TimeoutException(stExe + " " + string.Join(" ", args) + " did not end");
                }
                return new Platform.Run { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }

        [Fact]
        public void RepToolCreatesALocationThatTheDialogLists()
        {
            string stRoot = Path.Combine(_stFolder, "elements");
            Directory.CreateDirectory(stRoot);
            // The folder exists before the tool is asked to create a location named Part122 over
            // it.
            Platform.Run run = Run("PELTELOR.ElreVia.RepTool.exe", "--profile=Standard", "--createVisuElemRepos", "Part122", stRoot);
            Assert.True(run.ExitCode == 0, run.Output + run.Error);

            // The next start of the program reads the location from the options the tool saved; its dialog
            // lists it among the locations.
            string stScript = Path.Combine(_stFolder, "dialog.py");
            // Run in the child program, the script opens the dialog and prints each item of its
            // location box with a LOCATION prefix.
            File.WriteAllText(stScript,
                "import clr\n" +
                "clr.AddReference('System.Windows.Forms')\n" +
                "clr.AddReference('PELTELOR.ElreVia.VisualElemRepository')\n" +
                "from PELTELOR.ElreVia.VisualElemRepository import RepositoryDialog\n" +
                "d = RepositoryDialog()\n" +
                "d.Show()\n" +
                "for item in d.Controls.Find('_locationComboBox', True)[0].Items:\n" +
                "    print('LOCATION ' + str(item))\n" +
                "d.Close()\n");
            run = Run("ElreVia.exe", "--noUI", "--profile=Standard", "--runscript=" + stScript);
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            // Lines are split on '\n' and trimmed, which also drops a trailing carriage return.
            Assert.Contains("LOCATION Part122", run.Output.Split('\n').Select(l => l.Trim()));
        }

        [Fact]
        public void RepToolCreateWithOneParameterEndsWithOne()
        {
            // Only the name is given, without a folder, so the exit code must be 1 and the usage
            // message must be printed.
            Platform.Run run = Run("PELTELOR.ElreVia.RepTool.exe", "--profile=Standard", "--createVisuElemRepos", "Part122");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("--createVisuElemRepos requires two parameters.", run.Output);
        }

        [Fact]
        public void DialogTellsTheElementToolkitIsMissingAndInstallIsRefused()
        {
            // The dialog's batch command must be registered under installation
            // visualelementrepository.
            Assert.NotNull(SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "visualelementrepository" }));
            using (RepositoryDialog dialog = new RepositoryDialog())
            {
                dialog.Show();
                // DoEvents lets the shown dialog process its pending messages before the label is
                // read.
                Application.DoEvents();
                Label missing = (Label)dialog.Controls.Find("_lblVisuElementToolkitMissing", true).Single();
                Assert.Equal(Text("VisualElementToolkitNotAvailable_Error"), missing.Text);

                // Install of the available elements checks the toolkit's licence first.
                using (AvailableElementsControl available = new AvailableElementsControl(dialog))
                {
                    Messages.Errors.Clear();
                    // The private click handler is called by reflection with the control as
                    // sender. The one recorded error must be the toolkit message.
                    typeof(AvailableElementsControl).GetMethod("_installElementButton_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(available, new object[] { available, EventArgs.Empty });
                    Assert.Equal(new[] { Text("VisualElementToolkitNotAvailable_Error") }, Messages.Errors);
                }
                dialog.Close();
            }
        }

        [Fact]
        public void CreatorOfAnElementTypeThatIsNotInstalledGivesElementNotInstalled()
        {
            // Part 064's creators look the type up among the elements the repository has installed (none here).
            IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(VisualElemCreatorFactory)).CreateInstance("VisuFbElemLamp");

            // Getting the creator succeeds; only CreateVisualElement throws, because no installed
            // element has this type.
            Exception refused = Assert.Throws<InvalidOperationException>(() => creator.CreateVisualElement("Lamp1"));

            string stPattern = new ResourceManager("PELTELOR.ElreVia.VisualElem.Strings", typeof(IVisualElemCreator).Assembly).GetString("ElementNotInstalled_Pattern");
            // The expected message is the ElementNotInstalled_Pattern resource formatted with the
            // type name.
            Assert.Equal(string.Format(stPattern, "VisuFbElemLamp"), refused.Message);
        }

        [Fact]
        public void ClearingAFolderGivenByARelativePathDeletesItsFilesAndFolders()
        {
            string stCurrent = Environment.CurrentDirectory;
            // Relative paths resolve against the current directory, which is set to the test
            // folder here and restored in finally even if the call throws.
            Environment.CurrentDirectory = _stFolder;
            try
            {
                Directory.CreateDirectory(Path.Combine("root", "Elem1"));
                File.WriteAllText(Path.Combine("root", "formatinfo"), "3.3");
                // The helper is found by type name and called as a static method with the relative
                // path root. Afterwards root has no entries left, while root itself remains.
                typeof(RepositoryDialog).Assembly.GetType("PELTELOR.ElreVia.VisualElemRepository.FileUtilities").GetMethod("DeleteFolderContents").Invoke(null, new object[] { "root" });
                Assert.Empty(Directory.GetFileSystemEntries("root"));
            }
            finally
            {
                Environment.CurrentDirectory = stCurrent;
            }
        }

        [Fact]
        public void CheckElementsOfAProjectWithoutVisualElementsShowsNoVisualElements()
        {
            using (LanguageObjectProject project = new LanguageObjectProject())
            {
                // This function block carries no VisualElement attribute, so the project has no
                // visual elements.
                project.AddPou("FB_Plain", "FUNCTION_BLOCK FB_Plain\nVAR\n\tnValue : INT;\nEND_VAR\n");
                Messages.Errors.Clear();

                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(CheckElementsCommand);

                // The command must record exactly one error, the no-elements message.
                Assert.Equal(new[] { Text("NoVisualElements_Error") }, Messages.Errors);
            }
        }

        [Fact]
        public void RepToolInstallsAnElementThatTheDialogListsAndTheCreatorMakes()
        {
            // The sample element library (bin/Data/VisualElements) made by its script.
            string stMade = Path.Combine(_stFolder, "made");
            Part137_VisualEditor.Elements.Libraries(stMade, "Part122");
            Part137_VisualEditor.Elements.Uninstall(Path.Combine(stMade, "libraries"), "Part122", null);
            string[] libraries = { Path.Combine(stMade, "VisuElemBase.library"), Path.Combine(stMade, "VisuSampleElems.library") };
            Directory.CreateDirectory(Path.Combine(_stFolder, "libraries"));
            Directory.CreateDirectory(Path.Combine(_stFolder, "elements"));
            foreach (string[] args in new[] {
                new[] { "--createLibRepos", Path.Combine(_stFolder, "libraries"), "Part122Libs" },
                new[] { "--installLib", "--repos=Part122Libs", libraries[0] },
                new[] { "--installLib", "--repos=Part122Libs", libraries[1] },
                new[] { "--installDevice", Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml") },
                new[] { "--createVisuElemRepos", "Part122", Path.Combine(_stFolder, "elements") },
                new[] { "--installVisuElements", "Part122", Part137_VisualEditor.Elements.Library, Part137_VisualEditor.Elements.Library, "Part122", "VisuFbElemSimple" } })
            {
                Platform.Run run = Run("PELTELOR.ElreVia.RepTool.exe", new[] { "--profile=Standard" }.Concat(args).ToArray());
                Assert.True(run.ExitCode == 0, string.Join(" ", args) + ": " + run.Output + run.Error);
            }

            // The next start of the program: with the installed profile active, the dialog lists the element, and
            // part 064's creator of its type makes an element of it.
            string stScript = Path.Combine(_stFolder, "installed.py");
            File.WriteAllText(stScript,
                "import clr, System\n" +
                "clr.AddReference('System.Windows.Forms')\n" +
                "clr.AddReference('PELTELOR.ElreVia.VisualElemRepository')\n" +
                "from PELTELOR.ElreVia.VisualElemRepository import RepositoryDialog\n" +
                "from PELTELOR.ElreVia.VisualElemRepository.Profiles import VisualProfileManager\n" +
                "proj = projects.create(r'" + Path.Combine(_stFolder, "Visu.project") + "', True)\n" +
                // The manager is the program's system instance (its internal Singleton).
                "pm = clr.GetClrType(VisualProfileManager).GetField('s_Singleton', System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(None)\n" +
                "pm.ActiveProfile = [p for p in pm.AvailableProfiles if p.Name == 'Part122'][0]\n" +
                "d = RepositoryDialog()\n" +
                "d.Show()\n" +
                // The user picks the location, then the profile.
                "for name in ['_locationComboBox', '_profileComboBox']:\n" +
                "    box = d.Controls.Find(name, True)[0]\n" +
                "    box.SelectedIndex = [str(i) for i in box.Items].index('Part122')\n" +
                "tv = d.Controls.Find('_treeTableView', True)[0]\n" +
                "for node in tv.Nodes:\n" +
                "    print('LISTED ' + str(tv.GetModelNode(node).GetValue(0)))\n" +
                "d.Close()\n" +
                // The creator factory of part 064 ({C089B9CC}), as the component manager makes it.
                "f = System.Activator.CreateInstance(System.Type.GetType('PELTELOR.ElreVia.VisualElem.ElementCreation.VisualElemCreatorFactory, PELTELOR.ElreVia.VisualElem'))\n" +
                "e = f.CreateInstance('VisuFbElemSimple').CreateVisualElement('Rectangle1')\n" +
                "print('CREATED ' + e.TypeName)\n");
            Platform.Run program = Run("ElreVia.exe", "--noUI", "--profile=Standard", "--runscript=" + stScript);
            Assert.True(program.ExitCode == 0, program.Output + program.Error);
            string[] lines = program.Output.Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Contains("LISTED VISUFBELEMSIMPLE", lines);
            Assert.Contains("CREATED VisuFbElemSimple", lines);
        }

        [Fact]
        public void CheckElementsOfAProjectWithOneVisualElementReportsItsCheckAndRemovesItsDevice()
        {
            using (LanguageObjectProject project = new LanguageObjectProject())
            {
                // The check application is built on the converter device, handed to the conversion service (the
                // stand-in in part 074), then the element's texts are checked.
                ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml"), null);
                // In the POU pool (outside the application), where the command's precompile context finds it.
                project.Add(LanguageObjectProject.PouFactory, Guid.Empty, "VisuFbElemLamp", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty,
                    "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemLamp\nVAR_INPUT\n\tbOn : BOOL;\nEND_VAR\n", "0");
                // The recorded errors and the build category are both cleared, so only messages
                // from this command are checked.
                Messages.Errors.Clear();
                SystemInstances.MessageStorage.ClearMessages(new BuildMessageCategory());

                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(CheckElementsCommand);

                Assert.Empty(Messages.Errors);
                // The conversion service built the check application (PLC_PRG on the converter device).
                IMessage[] build = SystemInstances.MessageStorage.GetMessages(new BuildMessageCategory());
                // At least one build message starting with Compile complete shows that the check
                // application was compiled.
                Assert.Contains(build, m => m.Text.StartsWith("Compile complete"));
                // The element implements no IVisualElement: its check reports an error, and so does the summary.
                IMessage[] messages = SystemInstances.MessageStorage.GetMessages(VisualElementRepositoryMessageCategory.Singleton);
                // Only the last message of the repository category is compared: the summary after
                // the element's own check.
                Assert.Equal(Text("LocalizationCheck_Errors"), messages.Last().Text);
                // No object named InternalConversionDevice is left in the project after the
                // command.
                Assert.Empty(SystemInstances.ObjectMgr.GetAllObjects(project.Project.Handle, "InternalConversionDevice"));
            }
        }

        [Fact]
        public void NewProjectAfterAnotherTakesAVisualizationProfileOfItsOwnAndSavesIt()
        {
            using (new Part137_VisualEditor.Elements())
            {
                IProject first = SystemInstances.Engine.Projects.CreateProject(_stFolder, "First.project", ProjectAttributes.Primary);
                // The first project is saved and closed, so the second one is created with no
                // other project open.
                first.Save();
                first.Close();
                // The options of the closed project are not the new one's: the profile manager assigns it a profile,
                // kept in its project options (the workspace object), so that it is there when it is opened again.
                IProject second = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Second.project", ProjectAttributes.Primary);
                // The workspace object is read by its guid, and its raw option bytes are taken.
                byte[] optionData = ((PELTELOR.ElreVia.WorkspaceObject.IWorkspaceObject)SystemInstances.ObjectMgr.GetObjectToRead(second.Handle, new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}")).Object).OptionData;
                second.Close();
                Assert.NotNull(optionData);
                // The bytes are decoded as UTF-16 and must contain the ActiveVisuProfile entry.
                Assert.Contains("ActiveVisuProfile", System.Text.Encoding.Unicode.GetString(optionData));
            }
        }

        /// <summary>An element library: a library project whose text list (at its root) holds one text in English and German
        /// (or English only).</summary>
        private string ElementLibrary(string stFolder, string stName = "ElemTexts", bool bGerman = true)
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(stFolder, stName + ".library", ProjectAttributes.Primary);
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TextListFactory);
            // The text list is added at the project root under a new guid, and the factory is told
            // about it right after, as in the Plc Logic test.
            Guid list = SystemInstances.ObjectMgr.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(), "ElemTexts", -1);
            factory.ObjectCreated(project.Handle, list);
            // The object is taken for modification, changed and written back by SetObject.
            // Language columns follow the AddLanguage order, so en is 0 and de is 1.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, list);
            ITextListObject texts = (ITextListObject)mo.Object;
            texts.AddLanguage("en");
            if (bGerman)
                texts.AddLanguage("de");
            texts.AddEmptyRow();
            ITextListRow row = texts.GetTextListRowAt(0);
            row.ID = "StartText";
            row.Default = "Start";
            row.LanguageTexts[0] = "Start";
            if (bGerman)
                row.LanguageTexts[1] = "Beginnen";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // The path is read before Close, so the caller can reopen the library or find it in
            // the export.
            string stPath = project.Path;
            project.Save();
            project.Close();
            return stPath;
        }

        private static string GermanText(string stLibrary)
        {
            IProject project = SystemInstances.Engine.Projects.OpenProject(stLibrary, ProjectAttributes.Primary);
            try
            {
                // Single requires exactly one object named ElemTexts in the library.
                Guid list = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "ElemTexts").Single();
                ITextListObject texts = (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, list).Object;
                return texts.GetTextFromID("StartText", "de");
            }
            finally
            {
                project.Close();
            }
        }

        [Fact]
        public void RepToolExportsTheElementTextListsAndImportsThemBack()
        {
            string stLibraries = Path.Combine(_stFolder, "libraries");
            Directory.CreateDirectory(stLibraries);
            string stLibrary = ElementLibrary(stLibraries);

            // The export writes AllElementTextLists.csv into the libraries folder it scans.
            Platform.Run run = Run("PELTELOR.ElreVia.RepTool.exe", "--profile=Standard", "--exportImportElementTextLists", stLibraries, "export");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            string stTable = Path.Combine(stLibraries, "AllElementTextLists.csv");
            string[] lines = File.ReadAllLines(stTable);
            // The second line of the table holds tab-separated fields: the id, the default, the
            // English text, the German text, an empty field, and then the library path followed by
            // a pipe.
            Assert.Equal("StartText\tStart\tStart\tBeginnen\t\t" + stLibrary + "|", lines[1]);

            // A translation changed in the table goes back into the library.
            File.WriteAllText(stTable, File.ReadAllText(stTable).Replace("Beginnen", "Anfangen"), System.Text.Encoding.Unicode);
            // The import reads the edited table, written in UTF-16, back into the libraries.
            run = Run("PELTELOR.ElreVia.RepTool.exe", "--profile=Standard", "--exportImportElementTextLists", stLibraries, "import");
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            // Reopening the library must show the changed German text.
            Assert.Equal("Anfangen", GermanText(stLibrary));
        }

        /// <summary>A text in more languages in a later library than in the first one is exported: the same two libraries
        /// in two folders, the one in English only once read first and once second.</summary>
        [Fact]
        public void RepToolExportsATextInMoreLanguagesInALaterLibrary()
        {
            // With true, library A has English and German and B has English only; with false it is
            // the other way round. Each case gets its own folder, named True or False.
            foreach (bool bFirstGerman in new[] { true, false })
            {
                string stLibraries = Directory.CreateDirectory(Path.Combine(_stFolder, bFirstGerman.ToString())).FullName;
                ElementLibrary(stLibraries, "A", bFirstGerman);
                ElementLibrary(stLibraries, "B", !bFirstGerman);

                Platform.Run run = Run("PELTELOR.ElreVia.RepTool.exe", "--profile=Standard", "--exportImportElementTextLists", stLibraries, "export");
                // Only a successful run and an existing table are required, not the table's
                // content.
                Assert.True(run.ExitCode == 0, run.Output + run.Error);
                Assert.True(File.Exists(Path.Combine(stLibraries, "AllElementTextLists.csv")));
            }
        }

        [Fact]
        public void ALocationMovedForwardEndsAtTheIndexAskedFor()
        {
            // The entry first in the collection is kept as system; A, B and C are then added after
            // it.
            RepositorySourceCollection sources = RepositorySourceCollection.SourcesWithSystemRepository;
            foreach (string stName in new[] { "A", "B", "C" })
                sources.AddRepositorySource(stName, Directory.CreateDirectory(Path.Combine(_stFolder, stName)).FullName, false);
            object system = sources[0];
            // With system at 0 and A, B, C at 1 to 3, moving the entry at 0 to index 3 must leave
            // it last, at 3.
            sources.MoveRepositorySource(sources[0], 3);
            Assert.Same(system, sources[3]);
        }

        [Fact]
        public void InterfaceVersionFromTwoTwoOnIsTold()
        {
            // Versions from 2.2 upward give true. 3.0 checks a higher major version with a lower
            // minor, and 2.1 is the first version that gives false.
            Assert.True(new VersionInfo("2.2").InterfaceVersionInfo);
            Assert.True(new VersionInfo("3.0").InterfaceVersionInfo);
            Assert.True(new VersionInfo("4.1").InterfaceVersionInfo);
            Assert.False(new VersionInfo("2.1").InterfaceVersionInfo);
        }

        [Fact]
        public void ARewrittenTimeStampFileHoldsOnlyTheNewStamp()
        {
            string stFile = Path.Combine(_stFolder, "timestamp");
            // The action type is internal, so it is found by name and created with a path and a
            // long stamp; Redo writes the file.
            Type type = typeof(RepositoryDialog).Assembly.GetType("PELTELOR.ElreVia.VisualElemRepository.WriteTimeStampFileAction");
            ((AbstractWriteFileAction)Activator.CreateInstance(type, stFile, 637000000000000000L)).Redo();
            ((AbstractWriteFileAction)Activator.CreateInstance(type, stFile, 42L)).Redo();
            // The shorter second stamp must replace the first completely, with none of the digits
            // of 637000000000000000 left after 42.
            Assert.Equal("42", File.ReadAllText(stFile));
        }

        [Fact]
        public void ConfiguredInputActionsGetTheInputCategoryWhenTheMapNamesNone()
        {
            using (new LanguageObjectProject())
            {
                // The repository is fetched by the name of IVisualElementRepository and cast to
                // version 5 for PredefinedCategories.
                IVisualElementRepository5 repository = (IVisualElementRepository5)SystemInstances.Get(typeof(IVisualElementRepository).FullName);
                // The category is a path of names separated by pipes.
                Assert.Equal("Input|Simple|Standard", repository.PredefinedCategories.ConfiguredInputActionsCategory);
            }
        }

        [Fact]
        public void ALibraryInstalledUnderTheRepToolsGuardWithAProfileInstalledTellsNoError()
        {
            // RepTool --installLib refuses every write while it installs; the library loader's temporary project (read-only,
            // primary) got a visualization profile written into its settings, refused: "Denied write access to object 'Project Settings'".
            MethodInfo guard = Assembly.LoadFrom(Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.RepTool.exe")).GetType("PELTELOR.ElreVia.RepTool.RepTool").GetMethod("OnObjectModificationRequested", BindingFlags.NonPublic | BindingFlags.Static);
            // The tool's private static handler is loaded from its executable and bound as a
            // delegate, so the same write guard applies in this process.
            ObjectCancelEventHandler handler = (ObjectCancelEventHandler)Delegate.CreateDelegate(typeof(ObjectCancelEventHandler), guard);
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            using (new Part137_VisualEditor.Elements())
            {
                Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
                Messages.Errors.Clear();
                // The guard is subscribed only around the install and removed again in finally, so
                // later tests run without it.
                SystemInstances.ObjectMgr.ObjectModificationRequested += handler;
                try
                {
                    IManagedLibraryManager manager = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"));
                    // Single requires exactly one repository named Part137Libs while the Elements
                    // helper is alive.
                    manager.InstallLibrary(manager.GetAllRepositories().Single(r => r.Name == "Part137Libs"), stLibrary, true);
                }
                finally
                {
                    SystemInstances.ObjectMgr.ObjectModificationRequested -= handler;
                }
            }
            // The errors were cleared before the install, and none may be recorded under the
            // guard.
            Assert.Empty(Messages.Errors);
        }
    }
}
