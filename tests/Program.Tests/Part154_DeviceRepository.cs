/*
 * Tests the device repository, the device catalogue control, and the Device Repository and Add
 * Device dialogs. The UI is driven through Windows Forms timers that tick inside the dialogs'
 * modal loops. Descriptions are copies of the test data files, given new ids and names and saved
 * to a temp folder. Each identification made this way is recorded, so Dispose can uninstall
 * whatever is still installed before deleting the folder. UI steps find dialogs among the visible
 * open forms, reach tree tables through private fields by reflection, find rows by walking the
 * model down from its sentinel and matching the label in column 0, and click buttons by their
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 154, the device repository: descriptions installed into and uninstalled from the
    /// repository, the device catalogue that files them under their categories, the Device
    /// Repository dialog of the Devices menu. The tests use copies of the test descriptions with
    /// ids of their own, so that the descriptions other tests install stay as they are.
    /// </summary>
    public class Part154_DeviceRepository : IDisposable
    {
        /// <summary>
        /// Component and category guids used by the tests. The categories are checked against
        /// category 88's chain.
        /// </summary>
        private static readonly Guid RepositoryCommandGuid = new Guid("{9790AD8B-5ECD-4840-8CCE-BE68AAF1D5E9}");
        private static readonly Guid CatalogueGuid = new Guid("{4BB6CA9B-E6CF-4e9e-A78F-FABEA0310516}");
        private static readonly Guid ModbusCategoryGuid = new Guid("{1576EB36-7E49-400e-9BA2-919CDFACE5C0}");
        private static readonly Guid FieldbusCategoryGuid = new Guid("{8c798324-0957-4afd-8dd6-8d2d0752322d}");
        /// <summary>
        /// Flags for Field&lt;T&gt;, which reads private instance fields of the dialogs and
        /// controls.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part154_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every identification that Description handed out, imported or not, duplicates included.
        /// </summary>
        private readonly List<IDeviceIdentification> _installed = new List<IDeviceIdentification>();

        public Part154_DeviceRepository()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // GetDevice is checked first, so ids already uninstalled by a test, never imported, or
            // listed twice are skipped.
            foreach (IDeviceIdentification id in _installed)
            {
                if (Repository.GetDevice(id) != null)
                    Repository.RemoveDevice(id, null);
            }
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            // Fetched from the system instances on every use, as IDeviceRepository3 for its
            // install events and sources.
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>A copy of the test description with the id and device name; its identification.</summary>
        private string Description(string stTestFile, string stId, string stName, out IDeviceIdentification id)
        {
            // Loads the original from the bin folder's Data/Devices and sets the new id in
            // DeviceIdentification.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", stTestFile + ".devdesc.xml"));
            XmlElement device = doc.DocumentElement["Device"];
            device["DeviceIdentification"]["Id"].InnerText = stId;
            // The XPath picks String elements whose identifier is DeviceName, and DeviceInfo/Name
            // elements. Each one gets the new name.
            foreach (XmlElement text in doc.SelectNodes("//String[@identifier='DeviceName'] | //DeviceInfo/Name"))
                text.InnerText = stName;
            // The file is named after the id with spaces turned into underscores: "0154 0001"
            // becomes 0154_0001.devdesc.xml.
            string stPath = Path.Combine(_stFolder, stId.Replace(' ', '_') + ".devdesc.xml");
            doc.Save(stPath);
            // The identification takes the type as read from the file and version 1.0.0.0. It is
            // recorded for Dispose before anything is imported.
            id = Repository.CreateDeviceIdentification(int.Parse(device["DeviceIdentification"]["Type"].InnerText), stId, "1.0.0.0");
            _installed.Add(id);
            return stPath;
        }

        /// <summary>The names of the rows from the top of the tree table down to the node (a top row has no parent).</summary>
        private static string NodePath(ITreeTableNode node)
        {
            List<string> names = new List<string>();
            // Walks up through Parent and inserts each label at the front, so a row three levels
            // down reads "A > B > C".
            for (; node != null; node = node.Parent)
                names.Insert(0, Label(node));
            return string.Join(" > ", names);
        }

        private static string Label(ITreeTableNode node)
        {
            // The cells of the name column are RepositoryIconLabelTreeTableViewCellData (image and label).
            object value = node.GetValue(0);
            PropertyInfo label = value == null ? null : value.GetType().GetProperty("Label");
            // When the value has a Label property, that property is read. Otherwise the value
            // itself is converted. A null value gives an empty string.
            return Convert.ToString(label != null ? label.GetValue(value) : value);
        }

        /// <summary>The paths of the rows whose name is the device name.</summary>
        private static string[] DevicePaths(TreeTableView view, string stName)
        {
            List<string> paths = new List<string>();
            // A depth-first walk with an explicit stack, starting from the sentinel, which has no
            // label of its own.
            Stack<ITreeTableNode> nodes = new Stack<ITreeTableNode>();
            nodes.Push(view.Model.Sentinel);
            while (nodes.Count > 0)
            {
                ITreeTableNode node = nodes.Pop();
                for (int i = 0; i < node.ChildCount; i++)
                    nodes.Push(node.GetChild(i));
                // Every matching row is collected, so a device filed under two categories would
                // give two paths.
                if (node != view.Model.Sentinel && Label(node) == stName)
                    paths.Add(NodePath(node));
            }
            return paths.ToArray();
        }

        private static Form OpenForm(Func<Form, bool> match)
        {
            // Only visible forms count. The first match is taken in Application.OpenForms order.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
        }

        private static IEnumerable<Control> AllControls(Control control)
        {
            // A pre-order walk: each child comes before its own descendants.
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        /// <summary>Clicks the button with the text (without '&amp;') once the message loop is free.</summary>
        private static void Click(Form form, string stText)
        {
            // Ampersands are stripped because they mark mnemonics in button texts. First throws if
            // no button matches.
            Button button = AllControls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == stText);
            // BeginInvoke queues the click on the message loop. A click that opens a modal dialog
            // then runs after the caller's tick has returned, instead of blocking it.
            form.BeginInvoke((Action)(() => button.PerformClick()));
        }

        /// <summary>
        /// Runs Devices > Device Repository... of the frame; each tick of a timer hands the open
        /// dialog to step until it returns true. Closes the forms left open after 60 s.
        /// </summary>
        private static void RunRepositoryDialog(Func<Form, bool> step)
        {
            // One stopwatch covers the whole run, for the cutoff in the tick and the assertion at
            // the end.
            Stopwatch watch = Stopwatch.StartNew();
            using (MainFrame frame = new MainFrame())
            using (Timer timer = new Timer { Interval = 200 })
            {
                // Keeps a tick from re-entering step while step runs, since step may pump messages
                // and let further ticks fire.
                bool bBusy = false;
                timer.Tick += (s, e) =>
                {
                    if (watch.ElapsedMilliseconds > 60000)
                    {
                        // The file dialog or message box left open first, then the dialog.
                        timer.Stop();
                        // ToList takes a copy first, because closing forms changes OpenForms.
                        // Reverse puts the forms opened last first.
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != frame).Reverse().ToList())
                            form.Close();
                        return;
                    }
                    // The dialog is matched by its type's name.
                    Form dialog = OpenForm(f => f.GetType().Name == "DeviceRepositoryDialog");
                    if (bBusy || dialog == null)
                        return;
                    bBusy = true;
                    try
                    {
                        // Once step reports done, the timer stops and the dialog closes. That ends
                        // the modal PerformClick below.
                        if (step(dialog))
                        {
                            timer.Stop();
                            dialog.Close();
                        }
                    }
                    finally
                    {
                        bBusy = false;
                    }
                };
                // Searches the first-level drop-down items of each menu for the item whose
                // command's TypeGuid is the repository command.
                ToolStripMenuItem item = frame.Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                    .First(i => i.Tag is ICommand && TypeGuidAttribute.FromType(i.Tag.GetType()).Guid == RepositoryCommandGuid);
                // The command shows its dialog only in a program with a frame.
                SystemInstances.Engine.Frame = frame;
                try
                {
                    // The timer starts before the click, because PerformClick stays in the
                    // dialog's modal loop until the dialog closes. The ticks run in that loop.
                    timer.Start();
                    item.PerformClick();
                    timer.Stop();
                }
                finally
                {
                    // The frame is detached even when the dialog run threw.
                    SystemInstances.Engine.Frame = null;
                }
            }
            // A run that hit the 60 s cutoff fails here, after its forms have been closed.
            Assert.True(watch.ElapsedMilliseconds < 60000, "The Device Repository dialog did not run through in time.");
        }

        /// <summary>The model node of the row named stName, null for none.</summary>
        private static ITreeTableNode FindNode(TreeTableView view, string stName)
        {
            // The same stack walk as DevicePaths, but it returns the first match in pop order, or
            // null.
            Stack<ITreeTableNode> nodes = new Stack<ITreeTableNode>();
            nodes.Push(view.Model.Sentinel);
            while (nodes.Count > 0)
            {
                ITreeTableNode node = nodes.Pop();
                for (int i = 0; i < node.ChildCount; i++)
                    nodes.Push(node.GetChild(i));
                if (node != view.Model.Sentinel && Label(node) == stName)
                    return node;
            }
            return null;
        }

        private static T Field<T>(object owner, string stName)
        {
            // For a wrong field name GetField returns null, and the call then throws
            // NullReferenceException instead of returning.
            return (T)owner.GetType().GetField(stName, Private).GetValue(owner);
        }

        [Fact]
        public void InstalledDescriptionIsListedUnderItsCategoryAndUninstallRemovesIt()
        {
            IDeviceIdentification id;
            string stFile = Description("TestModbusTcpMaster", "0154 0001", "Part154 Master", out id);

            // ImportDevice returns the identification of what it installed, which equals the one
            // built from the copy.
            Assert.Equal(id, Repository.ImportDevice(stFile, null));

            Assert.Contains(Repository.GetAllDevices().Cast<IDeviceDescription>(), d => d.DeviceIdentification.Equals(id));
            // The catalogue's Control implements IDeviceCatalogue itself, so it is cast back to
            // set the filter. Disposing the control ends the component.
            using (Control control = ((IDeviceCatalogue)ComponentManager.Singleton.CreateInstance(CatalogueGuid)).Control)
            {
                ((IDeviceCatalogue)control).Filter = null;
                // Part 079's categories: Fieldbus > Modbus > Modbus TCP Master (88).
                string stCategories = string.Join(" > ", new[] { Repository.GetDeviceCategory(FieldbusCategoryGuid),
                    Repository.GetDeviceCategory(ModbusCategoryGuid), Repository.GetDeviceCategory(88) }.Select(c => c.Name));
                // Category 88's parent is the Modbus category, which confirms the chain the
                // expected path assumes.
                Assert.Equal(ModbusCategoryGuid, Repository.GetDeviceCategory(88).ParentDeviceCategory);
                // Exactly one row carries the name, and its path is the three category names
                // followed by the device.
                Assert.Equal(new[] { stCategories + " > Part154 Master" },
                    DevicePaths(Field<TreeTableView>(control, "_devicesView"), "Part154 Master"));
            }

            Repository.RemoveDevice(id, null);

            Assert.Null(Repository.GetDevice(id));
            // After RemoveDevice the device is gone from both the lookup and the full list.
            Assert.DoesNotContain(Repository.GetAllDevices().Cast<IDeviceDescription>(), d => d.DeviceIdentification.Equals(id));
        }
        [Fact]
        public void RepositoryDialogInstallsAFileShowsItUnderItsCategoryAndUninstallsIt()
        {
            IDeviceIdentification id;
            string stFile = Description("TestModbusTcpMaster", "0154 0002", "Part154 Dialog Master", out id);
            string[] shown = null;
            bool bRemovedFromTree = false;
            // The step counter persists across ticks, so each tick advances the dialog by at most
            // one stage.
            int nStep = 0;

            RunRepositoryDialog(dialog =>
            {
                TreeTableView tree = Field<TreeTableView>(dialog, "_treeTableView");
                switch (nStep)
                {
                    case 0:
                        // The click is queued, so the file dialog opens after this tick returns.
                        // The next stage polls for it.
                        Click(dialog, "Install...");
                        nStep++;
                        return false;
                    case 1:
                        {
                            // The open file dialog: its file name box, then Open.
                            Form open = OpenForm(f => f.Text == "Install Device Description");
                            // While the file dialog is not up yet, the stage repeats on the next
                            // tick.
                            if (open == null)
                                return false;
                            // The editable combo box of the file dialog is its file name box. The
                            // full path of the copy is typed there.
                            AllControls(open).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = stFile;
                            Click(open, "Open");
                            nStep++;
                            return false;
                        }
                    case 2:
                        {
                            // Waits until the installed device appears in the dialog's tree.
                            ITreeTableNode node = FindNode(tree, "Part154 Dialog Master");
                            if (node == null)
                                return false;
                            // The path is recorded before uninstalling, for the assertion after
                            // the run.
                            shown = DevicePaths(tree, "Part154 Dialog Master");
                            TreeTableViewNode row = tree.GetViewNode(node);
                            // The row is made visible and selected, so Uninstall acts on it.
                            row.EnsureVisible();
                            tree.GetViewNode(node).Selected = true;
                            Click(dialog, "Uninstall");
                            nStep++;
                            return false;
                        }
                    case 3:
                        {
                            // The prompt is a message box, or answered by the tests' message service.
                            Form prompt = OpenForm(f => f != dialog && AllControls(f).OfType<Button>().Any(b => b.Text.Replace("&", "") == "Yes"));
                            // With no prompt up and the row still present, the stage waits. If the
                            // row is already gone, the prompt was answered elsewhere and the test
                            // moves on.
                            if (prompt != null)
                                Click(prompt, "Yes");
                            else if (FindNode(tree, "Part154 Dialog Master") != null)
                                return false;
                            nStep++;
                            return false;
                        }
                    default:
                        // The run ends only once the row is gone. Otherwise the tick keeps polling
                        // until the 60 s cutoff.
                        bRemovedFromTree = FindNode(tree, "Part154 Dialog Master") == null;
                        return bRemovedFromTree;
                }
            });

            string stCategories = string.Join(" > ", new[] { Repository.GetDeviceCategory(FieldbusCategoryGuid),
                Repository.GetDeviceCategory(ModbusCategoryGuid), Repository.GetDeviceCategory(88) }.Select(c => c.Name));
            // The dialog's tree files the device under the same category chain as the catalogue.
            Assert.Equal(new[] { stCategories + " > Part154 Dialog Master" }, shown);
            Assert.True(bRemovedFromTree);
            // Uninstalling in the dialog removed the device from the repository as well.
            Assert.Null(Repository.GetDevice(id));
        }

        [Fact]
        public void SecondInstallOfTheSameIdAndVersionReplacesTheFirst()
        {
            IDeviceIdentification id;
            string stFirst = Description("TestModbusTcpMaster", "0154 0003", "Part154 First", out id);
            // Both copies share the id "0154 0003". The second call overwrites id with an equal
            // identification and records it a second time.
            string stSecond = Description("TestModbusTcpMaster", "0154 0003", "Part154 Second", out id);
            List<string> events = new List<string>();
            // Each handler records which event fired, for which id. The finally block detaches
            // both.
            DescriptionEventHandler installed = (s, e) => events.Add("installed " + e.DeviceIdentification.Id);
            DescriptionEventHandler updated = (s, e) => events.Add("updated " + e.DeviceIdentification.Id);
            Repository.DescriptionInstalled += installed;
            Repository.DescriptionUpdated += updated;
            try
            {
                Repository.ImportDevice(stFirst, null);
                Repository.ImportDevice(stSecond, null);
            }
            finally
            {
                Repository.DescriptionInstalled -= installed;
                Repository.DescriptionUpdated -= updated;
            }

            // The first import raises only DescriptionInstalled, and the second only
            // DescriptionUpdated.
            Assert.Equal(new[] { "installed 0154 0003", "updated 0154 0003" }, events);
            Assert.Equal("Part154 Second", Repository.GetDevice(id).DeviceInfo.Name);
            // One entry remains for the id, and it carries the second copy's name.
            Assert.Single(Repository.GetAllDevices().Cast<IDeviceDescription>(), d => d.DeviceIdentification.Equals(id));
        }

        /// <summary>The README installs from a relative folder (Data/Devices): the description's local file (the local
        /// CANopen device's EDS) is copied beside the installed description, as from an absolute path.</summary>
        [Fact]
        public void InstallFromARelativeFolderCopiesTheLocalFileBesideTheDescription()
        {
            IDeviceIdentification id;
            string stFile = Description("TestCANLocalDevice", "0154 0011", "Part154 Local", out id);
            string stEds = Path.Combine(Platform.BinFolder, "Data", "Devices", "TestCANLocalDevice.eds");
            // The EDS is placed beside the copied description, where a relative lookup from the
            // description's folder finds it.
            File.Copy(stEds, Path.Combine(_stFolder, "TestCANLocalDevice.eds"));
            string stOldDir = Environment.CurrentDirectory;
            // The current directory becomes the temp folder's parent, so the path given to
            // ImportDevice is relative: folder name plus file name.
            Environment.CurrentDirectory = Path.GetDirectoryName(_stFolder);
            try
            {
                Repository.ImportDevice(Path.Combine(Path.GetFileName(_stFolder), Path.GetFileName(stFile)), null);
            }
            finally
            {
                // Restored even if the import threw, since the current directory is process-wide.
                Environment.CurrentDirectory = stOldDir;
            }

            // The installed description's additional file under this key must read exactly like
            // the source EDS.
            IRepositoryFileReference eds = Repository.GetDevice(id).DeviceInfo.AdditionalFiles["Common.File.EDS.NativeDescription"];
            using (StreamReader reader = new StreamReader(eds.OpenFileStream()))
                Assert.Equal(File.ReadAllText(stEds), reader.ReadToEnd());
        }

        /// <summary>Add Device follows what the selected device takes: nothing on a CANbus with its one manager; under the
        /// PLC its catalogue dialog proposes a name that no device there has, stays open on a name the device refuses, and
        /// closes with a good one.</summary>
        [Fact]
        public void AddDeviceOffersNothingOnAFullBusAndItsDialogStaysOpenOnARefusedName()
        {
            Guid addDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestCANopenManager" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "AddDevice", ProjectAttributes.Primary);
            try
            {
                Guid parent = Guid.Empty;
                // Each device is added under the previous one: the Select reassigns parent to the
                // new object's guid, and ToArray runs it in order. The result is PLC > Test_CANbus
                // > Manager.
                Guid[] devices = new[] { new[] { "4096", "1000 0001", "PLC" }, new[] { "15", "0000 000F", "Test_CANbus" }, new[] { "16", "0000 0010", "Manager" } }.Select(d =>
                {
                    ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(addDevice, project.Handle.ToString(), parent.ToString(), "-1", d[0], d[1], "1.0.0.0", d[2]);
                    return parent = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, d[2]).Single();
                }).ToArray();
                // The command instance is used for its Enabled state and its catalogue dialog.
                IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(addDevice);
                Func<Guid, bool> enabledOn = device =>
                {
                    // Selecting the device's node in that structured view gives the command its
                    // context. Enabled is read right after.
                    project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(device) };
                    return command.Enabled;
                };
                // Off on the CANbus, which already holds its manager. On under the PLC.
                Assert.False(enabledOn(devices[1]));
                Assert.True(enabledOn(devices[0]));

                MessageRecorder messages = (MessageRecorder)SystemInstances.Engine.MessageService;
                // Errors are counted beforehand, so exactly one new error shows a refused name.
                int nErrors = messages.Errors.Count;
                bool bStayedOpen = false;
                string stProposed = null;
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // The tick runs inside the dialog's modal loop, which CreateBatchArguments
                        // starts. The timer is stopped first, so the tick acts once.
                        Form dialog = OpenForm(f => f is DeviceCatalogueDialog);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        TreeTableView view = Field<TreeTableView>(((DeviceCatalogueDialog)dialog).Controls.OfType<Control>().First(c => c is IDeviceCatalogue), "_devicesView");
                        view.GetViewNode(FindNode(view, "Test CANbus")).Selected = true;
                        TextBox name = AllControls(dialog).OfType<TextBox>().Single();
                        // The name the dialog proposes once Test CANbus is selected.
                        stProposed = name.Text;
                        Button ok = AllControls(dialog).OfType<Button>().Single(b => b.Text == command.Name);
                        name.Text = "1 bad";
                        ok.PerformClick();
                        // After the refused name, the dialog must still be visible, with exactly
                        // one new error. The valid name then closes it.
                        bStayedOpen = dialog.Visible && messages.Errors.Count == nErrors + 1;
                        name.Text = "CAN2";
                        ok.PerformClick();
                    };
                    timer.Start();
                    string[] arguments = command.CreateBatchArguments();
                    // "Test_CANbus" is taken under the PLC, so the proposal gets the suffix _1.
                    Assert.Equal("Test_CANbus_1", stProposed);
                    Assert.True(bStayedOpen);
                    Assert.Equal("The name '1 bad' is invalid.", messages.Errors.Last());
                    // Skip(1) drops the first argument and the Where drops the one after it. That
                    // leaves parent, type, id, version and the accepted name.
                    Assert.Equal(new[] { devices[0].ToString(), "15", "0000 000F", "1.0.0.0", "CAN2" }, arguments.Skip(1).Where((a, i) => i != 1).ToArray());
                }
            }
            finally
            {
                project.Close();
            }
        }

        /// <summary>Add Device is off on the Application (no device takes a device there); under the PLC its dialog stays
        /// open on a name that a device there has, and closes with a free one.</summary>
        [Fact]
        public void AddDeviceDialogShowsTheDeviceNamesWhole()
        {
            Guid addDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
            Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlcSingleApp.devdesc.xml"), null);
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "AddDeviceNames", ProjectAttributes.Primary);
            try
            {
                IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(addDevice);
                int nCell = 0, nText = 0;
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = OpenForm(f => f is DeviceCatalogueDialog);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        TreeTableView view = Field<TreeTableView>(dialog.Controls.OfType<Control>().First(c => c is IDeviceCatalogue), "_devicesView");
                        // The content width of the row's name cell is compared with the name's
                        // width as measured in the view's font.
                        nCell = view.GetViewNode(FindNode(view, "Test PLC Single App")).GetBounds(0, CellBoundsPortion.Content).Width;
                        nText = TextRenderer.MeasureText("Test PLC Single App", view.Font).Width;
                        dialog.Close();
                    };
                    timer.Start();
                    // Blocks in the dialog until the tick closes it. The result is not needed.
                    command.CreateBatchArguments();
                }
                // The name column was left 150 wide, too narrow for the name right of its indentation.
                Assert.True(nCell >= nText, nCell + " < " + nText);
            }
            finally
            {
                project.Close();
            }
        }

        [Fact]
        public void AddDeviceIsOffOnTheApplicationAndItsDialogStaysOpenOnATakenName()
        {
            Guid addDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
            foreach (string stFile in new[] { "TestPlc", "TestCANbus" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "AddDeviceTaken", ProjectAttributes.Primary);
            try
            {
                ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
                // Adds the PLC at the top, then a CANbus named "CANbus" under it, so that name is
                // taken.
                commands.ExecuteCommand(addDevice, project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "PLC").Single();
                commands.ExecuteCommand(addDevice, project.Handle.ToString(), plc.ToString(), "-1", "15", "0000 000F", "1.0.0.0", "CANbus");
                IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(addDevice);
                Func<Guid, bool> enabledOn = guid =>
                {
                    project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(guid) };
                    return command.Enabled;
                };
                // The command is off when the Application is selected and on for the PLC.
                Assert.False(enabledOn(SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Application").Single()));
                Assert.True(enabledOn(plc));

                MessageRecorder messages = (MessageRecorder)SystemInstances.Engine.MessageService;
                int nErrors = messages.Errors.Count;
                bool bStayedOpen = false;
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = OpenForm(f => f is DeviceCatalogueDialog);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        TreeTableView view = Field<TreeTableView>(((DeviceCatalogueDialog)dialog).Controls.OfType<Control>().First(c => c is IDeviceCatalogue), "_devicesView");
                        view.GetViewNode(FindNode(view, "Test CANbus")).Selected = true;
                        TextBox name = AllControls(dialog).OfType<TextBox>().Single();
                        Button ok = AllControls(dialog).OfType<Button>().Single(b => b.Text == command.Name);
                        // The existing device's name is refused. The dialog stays open with one
                        // new error, and "CAN2" then closes it.
                        name.Text = "CANbus";
                        ok.PerformClick();
                        bStayedOpen = dialog.Visible && messages.Errors.Count == nErrors + 1;
                        name.Text = "CAN2";
                        ok.PerformClick();
                    };
                    timer.Start();
                    string[] arguments = command.CreateBatchArguments();
                    Assert.True(bStayedOpen);
                    Assert.Equal("The name 'CANbus' is already used.", messages.Errors.Last());
                    // The accepted name is the last batch argument.
                    Assert.Equal("CAN2", arguments.Last());
                }
            }
            finally
            {
                project.Close();
            }
        }

        [Fact]
        public void FileThatIsNoDeviceDescriptionIsRefusedAndNothingIsInstalled()
        {
            IDeviceIdentification id;
            string stFile = Description("TestModbusTcpMaster", "0154 0004", "Part154 Broken", out id);
            XmlDocument doc = new XmlDocument();
            doc.Load(stFile);
            XmlElement info = doc.DocumentElement["Device"]["DeviceInfo"];
            // Removing DeviceInfo makes the copy incomplete. The second file has the wrong root
            // element altogether.
            info.ParentNode.RemoveChild(info);
            doc.Save(stFile);
            string stOther = System.IO.Path.Combine(_stFolder, "other.xml");
            File.WriteAllText(stOther, "<VendorDescription><VendorId>1</VendorId></VendorDescription>");
            // The count is taken before, so the check can show that neither failed import added an
            // entry.
            int nCount = Repository.GetAllDevices().Count;

            XmlException missingInfo = Assert.Throws<XmlException>(() => Repository.ImportDevice(stFile, null));
            XmlException otherFormat = Assert.Throws<XmlException>(() => Repository.ImportDevice(stOther, null));

            // Each message names the element the reader missed: DeviceInfo for the incomplete
            // copy, DeviceDescription for the other root.
            Assert.Contains("DeviceInfo", missingInfo.Message);
            Assert.Contains("DeviceDescription", otherFormat.Message);
            Assert.Null(Repository.GetDevice(id));
            Assert.Equal(nCount, Repository.GetAllDevices().Count);
        }

        [Fact]
        public void DescriptionWithAnEmptyDependentDeviceElementInstalls()
        {
            IDeviceIdentification id;
            string stFile = Description("TestModbusTcpMaster", "0154 0020", "Part154 No Dependents", out id);
            XmlDocument doc = new XmlDocument();
            doc.Load(stFile);
            // An empty DependentDevice element in the document's namespace, appended at the end of
            // Device.
            doc.DocumentElement["Device"].AppendChild(doc.CreateElement("DependentDevice", doc.DocumentElement.NamespaceURI));
            doc.Save(stFile);

            // The reader has to step over the empty element, else the import never ends.
            System.Threading.Tasks.Task<IDeviceIdentification> import = System.Threading.Tasks.Task.Run(() => Repository.ImportDevice(stFile, null));
            Assert.True(import.Wait(60000), "The import did not end.");
            Assert.Equal(id, import.Result);
        }

        [Fact]
        public void NewRepositoryReadsTheInstalledDescriptionsFromTheDeviceCache()
        {
            IDeviceIdentification plc, master;
            Repository.ImportDevice(Description("TestPlc", "0154 0005", "Part154 Cached PLC", out plc), null);
            Repository.ImportDevice(Description("TestModbusTcpMaster", "0154 0006", "Part154 Cached Master", out master), null);
            // The cache file lies in the local path of the first source's location URL, and after
            // the import it mentions the master's id.
            string stCache = System.IO.Path.Combine(new Uri(Repository.Sources[0].LocationUrl).LocalPath, "devicecache.xml");
            Assert.Contains("0154 0006", File.ReadAllText(stCache));

            // A new repository instance of the same component type, created from the current one's
            // TypeGuid.
            IDeviceRepository3 fresh = (IDeviceRepository3)ComponentManager.Singleton.CreateInstance(TypeGuidAttribute.FromObject(Repository).Guid);

            IDeviceDescription9 cachedPlc = (IDeviceDescription9)fresh.GetDevice(plc);
            IDeviceDescription cachedMaster = fresh.GetDevice(master);
            Assert.Equal("Part154 Cached PLC", cachedPlc.DeviceInfo.Name);
            // The new instance knows the PLC's functional attribute as well as its name.
            Assert.Equal("true", cachedPlc.GetFunctionalAttribute("StdCommunicationLink"));
            Assert.Equal("Test Vendor", cachedMaster.DeviceInfo.Vendor);
            Assert.Equal(new[] { 88 }, cachedMaster.DeviceInfo.Categories);
            // The connectors come back with their interfaces and roles, in the order of this list.
            Assert.Equal(new[] { "Common.PCI:" + ConnectorRole.Child, "Common.ModbusTCPMaster:" + ConnectorRole.Parent },
                cachedMaster.Connectors.Cast<IConnector>().Select(c => c.Interface + ":" + c.ConnectorRole));
            // The device node comes from the installed file: its target settings are there.
            Assert.NotNull(cachedPlc.GetExtendedSettings("TargetSettings", ""));
        }

        [Fact]
        public void CatalogueFiltersMatchControllersAndDevicesOfAConnector()
        {
            IDeviceIdentification plc, master;
            Repository.ImportDevice(Description("TestPlc", "0154 0007", "Part154 Filter PLC", out plc), null);
            Repository.ImportDevice(Description("TestModbusTcpMaster", "0154 0008", "Part154 Filter Master", out master), null);
            IDeviceCatalogue catalogue = (IDeviceCatalogue)ComponentManager.Singleton.CreateInstance(CatalogueGuid);
            try
            {
                IDeviceCatalogueFilter plcs = catalogue.CreatePLCFilter();
                // A filter for devices whose child connector has the Common.PCI interface.
                IDeviceCatalogueFilter pci = catalogue.CreateChildConnectorFilter(new[] { "Common.PCI" });

                Assert.True(plcs.Match(Repository.GetDevice(plc)));
                Assert.False(plcs.Match(Repository.GetDevice(master)));
                Assert.True(pci.Match(Repository.GetDevice(master)));
                Assert.False(pci.Match(Repository.GetDevice(plc)));
                // A filter made from a null interface list matches not even the master.
                Assert.False(catalogue.CreateChildConnectorFilter(null).Match(Repository.GetDevice(master)));
            }
            finally
            {
                // The control is disposed even when an assertion failed.
                catalogue.Control.Dispose();
            }
        }
    }
}
