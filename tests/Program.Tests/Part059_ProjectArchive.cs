/*
 * Exercises the project archive service. A script saves a project with a library to an archive and
 * opens it elsewhere, item ids with awkward characters survive a save and load, a compact PLC
 * archive closes the project copy it loads, the archive dialog reopens at one spot, and its item
 * icons differ when ticked. Part059TestCategory lives in the test assembly, is registered with the
 * plug-in cache in the constructor, and writes and reads back fixed texts. RunInProcess runs a
 * script in the engine and returns its printed lines, with the test folder known to the script as
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 059, the project archive service behind the scripts' save_archive and open_archive
    /// (part 039): a zip with the project and the items of the archive categories.
    /// </summary>
    public class Part059_ProjectArchive : IDisposable
    {
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        /// <summary>An archive category whose items are texts kept by their ids.</summary>
        [TypeGuid("{3C9A5E17-0B2D-4F6E-A8C1-7D4E2B9F6A03}")]
        public class Part059TestCategory : IProjectArchiveCategory
        {
            /// <summary>
            /// Static because extraction may run on an instance the component manager creates
            /// rather than on the test's own; the item test clears it first.
            /// </summary>
            internal static readonly Dictionary<string, string> Extracted = new Dictionary<string, string>();

            public string Name { get { return "Part059 texts"; } }
            public string Description { get { return Name; } }
            public bool SelectByDefault { get { return false; } }
            /// <summary>
            /// The category has no ids of its own, so items reach it only when they are passed in
            /// explicitly.
            /// </summary>
            public IEnumerable<string> GetArchiveItemIds(int nProjectHandle) { return new string[0]; }
            public string GetArchiveItemDisplayName(string stArchiveItemId) { return stArchiveItemId; }

            /// <summary>
            /// Each item's stored text is "text of " followed by its id in UTF-8, so the id plain
            /// is stored as "text of plain", which ExtractArchiveItem reads back whole.
            /// </summary>
            public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
            {
                byte[] data = Encoding.UTF8.GetBytes("text of " + stArchiveItemId);
                stream.Write(data, 0, data.Length);
            }

            public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
            {
                // Keyed by id, so a later extraction of the same id overwrites the earlier text.
                Extracted[stArchiveItemId] = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                return true;
            }

            public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds) { }
        }

        private class Item : IProjectArchiveItem
        {
            public IProjectArchiveCategory Category { get; set; }
            public string Id { get; set; }
        }

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part059_" + Guid.NewGuid().ToString("N"));

        public Part059_ProjectArchive()
        {
            Platform.Start();
            // The test assembly is no plug-in of the profile: its category is made known to the
            // component manager, which the service asks for the categories of an archive's entries.
            if (ComponentManager.Singleton.GetPlugInType(new Guid("{3C9A5E17-0B2D-4F6E-A8C1-7D4E2B9F6A03}")) == null)
            {
                PlugInCache cache = ComponentManager.Singleton.PlugInCache;
                // AddTypes is non-public, so it is invoked by reflection with the test assembly;
                // the check above runs it only while the category is still unknown, which keeps it
                // to once per process.
                typeof(PlugInCache).GetMethod("AddTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cache, new object[] { typeof(Part059TestCategory).Assembly, null });
            }
            Directory.CreateDirectory(_stFolder);
        }

        /// <summary>
        /// Every open project is closed before the folder holding their files is deleted.
        /// </summary>
        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        private List<string> RunInProcess(string stSource)
        {
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            string stScript = Path.Combine(_stFolder, "job.py");
            // The folder line is prefixed as a raw Python string so backslashes in the path are
            // kept; the script file stays in the folder that Dispose deletes.
            File.WriteAllText(stScript, "folder = r'" + _stFolder + "'\n" + stSource);
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(stScript);
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            return texts;
        }

        [Fact]
        public void SavedArchiveOpensElsewhereWithTheSameObjectsAndLibrary()
        {
            IDeviceRepository devices = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // The test PLC device is imported only when the repository lacks it, so an earlier
            // import is reused.
            if (devices.GetDevice(devices.CreateDeviceIdentification(4096, "1000 0001", "1.0.0.0")) == null)
                devices.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            // The script builds and installs a versioned library in a repository named after the
            // folder's last eight characters, and makes a project with a PLC, that library and two
            // nested folders. It saves the project to an archive, uninstalls the library, opens
            // the archive as B.project elsewhere, and prints the folder's children, the libraries
            // and the library's installed state. The repository is removed whatever happens.
            List<string> texts = RunInProcess(
                "from System.IO import Path, Directory\n" +
                "lib = projects.create(Path.Combine(folder, 'ArchLib.library'), True)\n" +
                "info = lib.get_project_info()\n" +
                "info.title = 'ArchLib'\n" +
                "info.company = 'Part059'\n" +
                "info.version = '1.2.0.0'\n" +
                "lib.save()\n" +
                "lib.close()\n" +
                "Directory.CreateDirectory(Path.Combine(folder, 'repo'))\n" +
                "repo = librarymanager.insert_repository(Path.Combine(folder, 'repo'), 'Part059 ' + folder[-8:], 0)\n" +
                "try:\n" +
                "    librarymanager.install_library(Path.Combine(folder, 'ArchLib.library'), repo, True)\n" +
                "    p = projects.create(Path.Combine(folder, 'A.project'), True)\n" +
                "    p.add('PLC', 4096, '1000 0001', '1.0.0.0', None)\n" +
                "    p.find('Application', True)[0].get_library_manager().add_library('ArchLib, 1.2.0.0 (Part059)')\n" +
                "    p.create_folder('Folder1')\n" +
                "    p.find('Folder1', True)[0].create_folder('Inner')\n" +
                "    p.save()\n" +
                "    p.save_archive(Path.Combine(folder, 'A.projectarchive'))\n" +
                "    p.close()\n" +
                "    librarymanager.uninstall_library(repo, librarymanager.get_library('ArchLib, 1.2.0.0 (Part059)', repo))\n" +
                "    Directory.CreateDirectory(Path.Combine(folder, 'elsewhere'))\n" +
                "    q = projects.open_archive(Path.Combine(folder, 'A.projectarchive'), Path.Combine(folder, 'elsewhere', 'B.project'), True, None)\n" +
                "    print('opened ' + Path.GetFileName(q.path))\n" +
                "    print(', '.join([c.get_name(False) for c in q.find('Folder1', True)[0].get_children(False)]))\n" +
                "    print(', '.join(q.find('Application', True)[0].get_library_manager().get_libraries(False)))\n" +
                "    print('installed ' + str(librarymanager.get_library('ArchLib, 1.2.0.0 (Part059)', repo)))\n" +
                "    q.close()\n" +
                "finally:\n" +
                "    librarymanager.remove_repository(repo, False)\n");

            // The script's own lines, in order (loading may print messages of other parts between them).
            int nOpened = texts.IndexOf("opened B.project");
            Assert.True(nOpened >= 0, string.Join("\n", texts));
            // The three lines after the opened line are Folder1's child, the library list and the
            // install check.
            string[] opened = texts.Skip(nOpened + 1).ToArray();
            Assert.Equal("Inner", opened[0]);
            // Beside the library, the Application may hold part 123's memory manager placeholder.
            Assert.EndsWith("ArchLib, 1.2.0.0 (Part059)", opened[1]);
            // The library was uninstalled before opening, so finding it installed again shows that
            // the archive carried it and installed it.
            Assert.Equal("installed ArchLib, 1.2.0.0 (Part059)", opened[2]);
            // The project file was written at its new location.
            Assert.True(File.Exists(Path.Combine(_stFolder, "elsewhere", "B.project")));
        }

        [Fact]
        public void ItemIdsWithPercentAndInvalidFileNameCharsComeBackAsTheyWere()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Items", ProjectAttributes.Primary);
            ProjectArchiveService service = new ProjectArchiveService();
            Part059TestCategory category = new Part059TestCategory();
            // One id holds a percent sign and a slash, and the other is plain.
            string[] ids = { "50%/half", "plain" };
            MemoryStream archive = new MemoryStream();

            Assert.True(service.CreateArchiveFile(project.Handle, false, ids.Select(id => (IProjectArchiveItem)new Item { Category = category, Id = id }).ToList(), null, "a comment", archive));

            // Entry names are the category's type guid in lower case braces, a backslash, then the
            // id with % written as %25 and / as %2F: 50%/half becomes 50%25%2Fhalf, and because %
            // itself is encoded the name decodes back exactly.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(archive.ToArray()), ZipArchiveMode.Read))
                Assert.Contains(@"{3c9a5e17-0b2d-4f6e-a8c1-7d4e2b9f6a03}\50%25%2Fhalf", zip.Entries.Select(e => e.FullName));
            // Rewinding is needed before each pass, because the stream keeps its position.
            archive.Position = 0;
            string stProjectName, stComment;
            IEnumerable<IProjectArchiveItem> items;
            IEnumerable<string> additionalFiles;
            service.LoadArchiveFile(archive, out stProjectName, out items, out additionalFiles, out stComment);
            // With false as CreateArchiveFile's second argument, no project name comes back.
            Assert.Null(stProjectName);
            Assert.Equal("a comment", stComment);
            // The ids come back decoded and in the order they were saved.
            Assert.Equal(ids, items.Select(i => i.Id).ToArray());

            archive.Position = 0;
            Part059TestCategory.Extracted.Clear();
            // Extraction routes the entry back to Part059TestCategory, which records the decoded
            // id with the saved text.
            Assert.True(service.ExtractArchiveFile(archive, null, items, new Dictionary<string, string>(), null));
            Assert.Equal("text of 50%/half", Part059TestCategory.Extracted["50%/half"]);
        }

        [Fact]
        public void CompactArchiveOfThePlcWithTheProjectClosesTheCopyItLoaded()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                List<int> copies = new List<int>(), closedProjects = new List<int>();
                // The handlers record the handle of every project loaded or closed while the
                // compact archive is made.
                ProjectLoadedEventHandler loaded = (sender, e) => copies.Add(e.ProjectHandle);
                ProjectClosedEventHandler closed = (sender, e) => closedProjects.Add(e.ProjectHandle);
                SystemInstances.ObjectMgr.ProjectLoaded += loaded;
                SystemInstances.ObjectMgr.ProjectClosed += closed;
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, "PLC").Single();
                Assert.True(new ProjectArchiveService().CreateCompactPlcArchiveFile(p.Project.Handle, plc, new List<Guid>(), true, null, null, new MemoryStream()));
                SystemInstances.ObjectMgr.ProjectLoaded -= loaded;
                SystemInstances.ObjectMgr.ProjectClosed -= closed;
                // Exactly one copy was loaded, and that same handle is the only one among the
                // closed projects.
                Assert.Single(copies);
                Assert.Equal(copies, closedProjects);
            }
        }

        [Fact]
        public void ArchiveDialogOpensAtTheSamePlaceEachTime()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Place", ProjectAttributes.Primary);
            ProjectArchiveService service = new ProjectArchiveService();
            List<System.Drawing.Point> places = new List<System.Drawing.Point>();
            using (PELTELOR.ElreVia.Core.Views.MainFrame frame = new PELTELOR.ElreVia.Core.Views.MainFrame())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                frame.Show();
                timer.Tick += (s, e) =>
                {
                    // Each tick takes the last modal form and skips it until it is visible;
                    // setting DialogResult cancels it so that SelectArchiveContentsToSave returns.
                    System.Windows.Forms.Form dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null || !dialog.Visible)
                        return;
                    places.Add(dialog.Location);
                    dialog.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                };
                timer.Start();
                // Two openings give two recorded places, which must match; the out values are not
                // looked at.
                for (int i = 0; i < 2; i++)
                {
                    bool bIncludeProjectFile, bSendMail;
                    IEnumerable<IProjectArchiveItem> items;
                    IEnumerable<string> additionalFiles;
                    string stComment, stArchiveFileName;
                    service.SelectArchiveContentsToSave(frame, project.Handle, Guid.NewGuid(), out bIncludeProjectFile, out items, out additionalFiles, out stComment, out stArchiveFileName, out bSendMail);
                }
            }
            Assert.Equal(2, places.Count);
            Assert.Equal(places[0], places[1]);
        }

        [Fact]
        public void ArchiveDialogShowsWhetherAnItemIsTicked()
        {
            IDeviceRepository devices = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            if (devices.GetDevice(devices.CreateDeviceIdentification(4096, "1000 0001", "1.0.0.0")) == null)
                devices.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            RunInProcess("from System.IO import Path\np = projects.create(Path.Combine(folder, 'Ticks.project'), True)\np.add('PLC', 4096, '1000 0001', '1.0.0.0', None)\n");
            // ArchiveModel is reached by name and built through its non-public constructor, then
            // filled for saving from the primary project.
            Type modelType = typeof(ProjectArchiveService).Assembly.GetType("PELTELOR.ElreVia.ProjectArchive.ArchiveModel");
            PELTELOR.ElreVia.Controls.Controls.DefaultTreeTableModel model = (PELTELOR.ElreVia.Controls.Controls.DefaultTreeTableModel)Activator.CreateInstance(modelType, true);
            modelType.GetMethod("InitializeSave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { SystemInstances.Engine.Projects.PrimaryProject.Handle });
            // The top-level node whose first column reads Devices is the category whose first
            // child's icon is examined.
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode category = Enumerable.Range(0, model.Sentinel.ChildCount).Select(i => model.Sentinel.GetChild(i)).First(n => n.GetValue(0).ToString() == "Devices");
            // The item's icon as its pixels, once ticked and once not: a check box that shows which.
            Func<bool, string> pixels = bCheck =>
            {
                modelType.GetMethod("SetCheck", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { category, bCheck });
                System.Drawing.Bitmap image = (System.Drawing.Bitmap)((PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData)category.GetChild(0).GetValue(0)).Image;
                // Pixels are read row by row, index i giving column i % Width and row i / Width,
                // and are joined as ARGB integers so that two images compare as strings.
                return string.Join(",", Enumerable.Range(0, image.Width * image.Height).Select(i => image.GetPixel(i % image.Width, i / image.Width).ToArgb()));
            };
            string stTicked = pixels(true), stUnticked = pixels(false);
            Assert.NotEqual(stTicked, stUnticked);
            // At least one unticked pixel must be fully opaque: for opaque black, ToArgb gives
            // -16777216, >> 24 gives -1, and & 0xFF gives 255.
            Assert.Contains(stUnticked.Split(','), p => (int.Parse(p) >> 24 & 0xFF) == 0xFF);
        }
    }
}
