/*
 * Tests of the PROFIBUS DP parts. GSD files are converted and imported into the device repository;
 * a project with a PLC, a DP master and slaves is built by running the Add Device command; and the
 * devices are opened in their editors in a shown main frame, changed through their controls or
 * real input, and read back from the object manager, after a save and reopen where persistence is
 * tested. Install records each imported identification in _installed and MasterWithSlaves sets
 * _project, so Dispose can close the frame and projects, remove the imported devices and delete
 * the folder. The online tests add a gateway to localhost and remove it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 069, PROFIBUS DP: GSD files installed in the device repository (154) through its GSD
    /// converter, the DP master and slave editors in the stand-in device editor, and the checks of a
    /// master's configuration before a build.
    /// </summary>
    public class Part069_Profibus : IDisposable
    {
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid BuildCategoryGuid = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");
        private static readonly Guid GUID_DEVICESCANNER = new Guid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        /// <summary>
        /// The parameter id under which the tests read and write a device's station address in a
        /// connector's host parameter set.
        /// </summary>
        private const long StationAddressId = 0x50001;

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p069_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The repository outlives each test, so every device imported here is listed for Dispose
        /// to remove again.
        /// </summary>
        private readonly List<IDeviceIdentification> _installed = new List<IDeviceIdentification>();
        private IProject _project;
        private MainFrame _frame;

        public Part069_Profibus()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // The frame goes first, then the projects using the devices, then the devices in the
            // repository, then the folder holding the project files.
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            foreach (IDeviceIdentification id in _installed)
                Repository.RemoveDevice(id, null);
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            // The repository is looked up in SystemInstances by the full name of IDeviceRepository
            // and cast to the version 3 interface, which has RemoveDevice and Sources.
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        private static string Gsd(string stName)
        {
            // GSD files lie in Data/Gsd below the program's bin folder; stName is given without
            // the extension.
            return Path.Combine(Platform.BinFolder, "Data", "Gsd", stName + ".gsd");
        }

        /// <summary>Installs the GSD as the Device Repository dialog does: the converter of all formats picks the GSD converter by the extension;
        /// change (if any) edits the converted descriptions first.</summary>
        private List<IDeviceIdentification> Install(string stName, Action<XmlDocument> change = null)
        {
            // The all-formats converter is given the path as well as the stream, and the file's
            // extension picks the converter. Import must return true, or the test fails here.
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            using (FileStream file = File.OpenRead(Gsd(stName)))
                Assert.True(converter.Import(file, Gsd(stName)));
            List<IDeviceIdentification> ids = new List<IDeviceIdentification>();
            // One GSD can hold several device descriptions; each one is imported on its own and
            // gives one identification.
            for (int i = 0; i < converter.DeviceDescriptionCount; i++)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    converter.GetDeviceDescription(i, stream);
                    // Rewound because GetDeviceDescription leaves the stream at its end.
                    stream.Position = 0;
                    if (change != null)
                    {
                        XmlDocument description = new XmlDocument();
                        description.Load(stream);
                        change(description);
                        // SetLength(0) empties the stream before the edited XML is saved, so no
                        // bytes of the longer or shorter original are left past the new end;
                        // Position = 0 rewinds it again for the import.
                        stream.SetLength(0);
                        description.Save(stream);
                        stream.Position = 0;
                    }
                    // Imported into the repository's first source, with the GSD's folder passed as
                    // the third argument.
                    ids.Add(Repository.ImportDevice(stream, Repository.Sources[0], Path.GetDirectoryName(Gsd(stName))));
                }
            }
            _installed.AddRange(ids);
            return ids;
        }

        /// <summary>The version of the test PLC of MasterWithSlaves.</summary>
        private string _stPlcVersion = "1.0.0.0";

        /// <summary>A project with a PLC, the DP master below it and the slaves below the master.</summary>
        private Guid[] MasterWithSlaves(params string[] slaves)
        {
            return MasterWithSlaves(null, slaves);
        }

        private Guid[] MasterWithSlaves(Action<XmlDocument> changeMaster, params string[] slaves)
        {
            Install("Part069Master", changeMaster);
            Install("Part069Slave");
            ((IDeviceRepository)Repository).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", _stPlcVersion == "1.0.0.0" ? "TestPlc.devdesc.xml" : "TestPlc354.devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "DP", ProjectAttributes.Primary);
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", _stPlcVersion, "PLC");
            // The type, id and version strings name the descriptions installed above. devices[0]
            // is the master, and the slaves follow in the order given; the PLC's GUID is not part
            // of the result.
            List<Guid> devices = new List<Guid> { Add(plc, "32", "1681.Part069Master.Part069 DP Master", "Part069Master.gsd - 1.0 (HW=1.0  SW=1.0)", "DPMaster") };
            foreach (string stSlave in slaves)
                devices.Add(Add(devices[0], "33", "0690 Part069 IO Slave", "Part069Slave.gsd - 1.0 (HW=1.0  SW=1.0)", stSlave));
            return devices.ToArray();
        }

        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            // The new device is found by its name, so the names within one project must differ or
            // Single throws.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private void CloseFrame()
        {
            // Can be called more than once; _frame is null afterwards, so the next Open builds a
            // new frame.
            if (_frame == null)
                return;
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private DeviceEditorView Open(Guid device)
        {
            // The frame is built and shown on the first Open only; later calls reuse it.
            if (_frame == null)
            {
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
            }
            // IsType requires the device editor view. The pump afterwards gives its pages 300 ms
            // to build before the tests look at their controls.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view;
        }

        private static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps for a fixed time rather than until a condition holds: 300 ms gives roughly 15
            // rounds of DoEvents and a 20 ms sleep, fewer if DoEvents itself takes time.
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>The page of the connector editors by its class (the part's pages are internal).</summary>
        private static IEditorPage Page(DeviceEditorView view, string stClass)
        {
            // Pages are matched by the name of their runtime class; Single fails if the view has
            // none or several of that class.
            return view.ConnectorEditors.Pages.Single(p => p.GetType().Name == stClass);
        }

        private static NumericUpDown StationAddress(IEditorPage page)
        {
            // Find searches the page's controls recursively by control name.
            return (NumericUpDown)page.Control.Controls.Find("_stationAddress", true).Single();
        }

        private IParameter SlaveParameter(Guid slave, long lId)
        {
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slave).Object;
            // A slave has exactly one connector of module type 33; the parameter is read from that
            // connector's host parameter set.
            return device.Connectors.Cast<IConnector>().Single(c => c.ModuleType == 33).HostParameterSet.GetParameter(lId);
        }

        [Fact]
        public void RepToolImportsAGsdThroughTheGsdConverter()
        {
            // The repository tool of a program folder of the test's own (links to bin/), started with the
            // Standard profile: the profile's part 069 gives the GSD converter's factory.
            string stBin = Path.Combine(_stFolder, "bin");
            Directory.CreateDirectory(stBin);
            foreach (string stEntry in Directory.GetFileSystemEntries(Platform.BinFolder).Where(e => Path.GetFileName(e) != "Devices"))
                Process.Start(new ProcessStartInfo("ln", "-s \"" + stEntry + "\" \"" + Path.Combine(stBin, Path.GetFileName(stEntry)) + "\"") { UseShellExecute = false }).WaitForExit();
            // The tool runs under mono with the GSD converter named by GUID. Standard input is
            // closed so the tool cannot wait on it, and the output is read to its end before
            // WaitForExit, so a full output pipe cannot block the tool.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(stBin, "PELTELOR.ElreVia.RepTool.exe") + "\" --profile=Standard --importDevice \"--converter={bc118cc4-7273-4ba0-ad4c-07eb2b94f315}\" \"" + Gsd("Part069Slave") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = _stFolder
            };
            // The tool keeps its settings below the test folder, which Dispose deletes.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_stFolder, "config");
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                string stOutput = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
                // The tool's output becomes the failure message when the exit code is not 0.
                Assert.True(p.ExitCode == 0, stOutput);
                Assert.Contains("Device imported: " + Gsd("Part069Slave"), stOutput);
            }
            // Exactly one device file may be found, the one this import wrote.
            string stDevice = Directory.GetFiles(Path.Combine(stBin, "Devices"), "*device.xml", SearchOption.AllDirectories).Single();
            Assert.Contains("<Id>0690 Part069 IO Slave</Id>", File.ReadAllText(stDevice));
        }

        [Fact]
        public void GsdInstalledInTheRepositoryIsListed()
        {
            List<IDeviceIdentification> ids = Install("Part069Slave");
            // The imported description is found by comparing identifications with Equals among
            // every device the repository lists.
            IDeviceDescription desc = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceIdentification.Equals(ids[0]));
            Assert.Equal("Part069 IO Slave", desc.DeviceInfo.Name);
            Assert.Equal("Part069 Vendor", desc.DeviceInfo.Vendor);
            Assert.Equal(33, desc.DeviceIdentification.Type);
        }

        [Fact]
        public void FileWithoutTheProfibusStartIsNoGsd()
        {
            string stPath = Path.Combine(_stFolder, "NoStart.gsd");
            // Copies the GSD without the line that is exactly "#Profibus_DP".
            File.WriteAllLines(stPath, File.ReadAllLines(Gsd("Part069Slave")).Where(l => l != "#Profibus_DP"));
            // Here the GSD converter is created directly by its GUID, not through the all-formats
            // converter, so its messages come through the callback.
            IDeviceDescriptionConverter2 converter = (IDeviceDescriptionConverter2)ComponentManager.Singleton.CreateInstance(new Guid("{C250D992-E487-4b8d-9B38-1CC94C504684}"));
            List<string> messages = new List<string>();
            using (FileStream file = File.OpenRead(stPath))
                Assert.False(converter.Import(file, stPath, (sender, e) => messages.Add(e.Message)));
            Assert.Equal(new[] { "Invalid GSD file: No start delimiter #Profibus_DP found." }, messages);
            Assert.Equal(0, converter.DeviceDescriptionCount);
        }

        [Fact]
        public void GsdEndingInsideAnExtUserPrmDataBlockIsReportedAndTheImportEnds()
        {
            // A file cut off before EndExtUserPrmData: the import reports the block not closed (it ran on forever).
            string stPath = Path.Combine(_stFolder, "Cut.gsd");
            // Appends the start of an ExtUserPrmData block and one data line with no line ending
            // the block.
            File.WriteAllLines(stPath, File.ReadAllLines(Gsd("Part069Slave")).Concat(new[] { "ExtUserPrmData = 1 \"Mode\"", "Unsigned8 0 0-3" }));
            IDeviceDescriptionConverterMessages converter = (IDeviceDescriptionConverterMessages)ComponentManager.Singleton.CreateInstance(new Guid("{C250D992-E487-4b8d-9B38-1CC94C504684}"));
            // The import runs on a background thread, so an import that never ends cannot hang the
            // test run; Join waits 10 seconds and the thread is aborted if it has not ended.
            Thread import = new Thread(() =>
            {
                using (FileStream file = File.OpenRead(stPath))
                    ((IDeviceDescriptionConverter)converter).Import(file, stPath);
            }) { IsBackground = true };
            import.Start();
            bool bEnded = import.Join(10000);
            if (!bEnded)
                import.Abort();
            Assert.True(bEnded);
            // The converter's messages are read only after the thread has ended.
            Assert.Contains(converter.Messages, m => m.Message.Contains("Unexpected EOF"));
        }

        [Fact]
        public void MasterAndSlaveOpenInTheirEditorsAndTheStationAddressIsKept()
        {
            Guid[] devices = MasterWithSlaves("Slave1");
            DeviceEditorView master = Open(devices[0]);
            // The master's page offers the baud rates its GSD supports (9.6, 19.2, 187.5, 500 kBit/s, 1.5 and 12 MBit/s), by their visible names.
            Assert.Equal(new[] { "9,600", "19,200", "187,500", "500,00", "1500,00", "12000,00" },
                ((ComboBox)Page(master, "DPMasterParametersPage").Control.Controls.Find("_baudrate", true).Single()).Items.Cast<string>().ToArray());
            _frame.CloseView(master);

            DeviceEditorView view = Open(devices[1]);
            // The value is set through the control itself; the pump lets the change reach the
            // device object before the view closes.
            StationAddress(Page(view, "DPSlaveParametersPage")).Value = 7;
            Pump(100);
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            // The frame is closed as well, so the reopened project is shown in a new frame and
            // editor.
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // The stored parameter holds the address as the string "7", and the editor opened
            // again shows 7.
            Assert.Equal("7", SlaveParameter(devices[1], StationAddressId).Value);
            Assert.Equal(7, StationAddress(Page(Open(devices[1]), "DPSlaveParametersPage")).Value);
        }

        [Fact]
        public void MasterStationAddressTypedIsKept()
        {
            Guid master = MasterWithSlaves()[0];
            DeviceEditorView view = Open(master);
            NumericUpDown station = StationAddress(Page(view, "DPMasterParametersPage"));
            // Clicks 10 pixels in from the box's left edge at half its height, selects the text
            // with ctrl+a and types over it. The view is closed with no pump, so the typed value
            // must be taken on closing.
            Point point = station.PointToScreen(new Point(10, station.Height / 2));
            TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1");
            TreeTableCells.Xdo("key ctrl+a");
            TreeTableCells.Xdo("type 1");
            _frame.CloseView(view);

            Assert.Equal(1, StationAddress(Page(Open(master), "DPMasterParametersPage")).Value);
        }

        [Fact]
        public void SlaveStationAddressTypedIsKept()
        {
            Guid slave = MasterWithSlaves("Slave1")[1];
            DeviceEditorView view = Open(slave);
            // The slave starts at address 0, set directly, before a value is typed into the
            // reopened box.
            StationAddress(Page(view, "DPSlaveParametersPage")).Value = 0;
            _frame.CloseView(view);
            // Reopened, the box shows the 0 it was made with.
            view = Open(slave);
            NumericUpDown station = StationAddress(Page(view, "DPSlaveParametersPage"));
            Point point = station.PointToScreen(new Point(10, station.Height / 2));
            TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1");
            TreeTableCells.Xdo("key ctrl+a");
            TreeTableCells.Xdo("type 5");
            _frame.CloseView(view);

            Assert.Equal(5, StationAddress(Page(Open(slave), "DPSlaveParametersPage")).Value);
        }

        [Fact]
        public void MasterBusParametersShowTheirValuesWhenTheEditorFirstOpens()
        {
            DeviceEditorView view = Open(MasterWithSlaves()[0]);
            IEditorPage page = Page(view, "DPMasterParametersPage");
            TreeTableView tree = (TreeTableView)page.Control.Controls.Find("_parametersTree", true).Single();
            // The right edge of the last column (Unit) lies inside the view.
            int nRight = tree.PointToScreen(new Point(tree.Columns.Cast<ColumnHeader>().Sum(c => c.Width), 0)).X;
            Assert.InRange(nRight, 0, view.PointToScreen(new Point(view.ClientSize.Width, 0)).X);
        }

        [Fact]
        public void MasterBusParametersTakeTheGsdTimesOfTheBaudRateChosen()
        {
            Guid master = MasterWithSlaves()[0];
            DeviceEditorView view = Open(master);
            ComboBox baudrate = (ComboBox)Page(view, "DPMasterParametersPage").Control.Controls.Find("_baudrate", true).Single();
            // The item is chosen by its visible name, as the list shows it.
            baudrate.SelectedItem = "12000,00";
            _frame.CloseView(view);

            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, master).Object;
            // Only one connector of the master has the parameter 0x30000; every connector is asked
            // and Single keeps the one that has it.
            IDataElement set = device.Connectors.Cast<IConnector>().Select(c => (IDataElement)c.HostParameterSet.GetParameter(0x30000)).Single(p => p != null);
            // Part069Master.gsd: Tqui_12M = 9, Tset_12M = 16 (0 and 1 at the other rates).
            Assert.Equal(new[] { "9", "16" }, new[] { set.SubElements["tQui"].Value, set.SubElements["tSetup"].Value });
        }

        /// <summary>Logs in to the project's application on the stand-in device behind this machine's gateway, as a
        /// script does it (the script object `online` of part 142).</summary>
        private IGateway Login()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            // The gateway uses the first gateway driver, with "localhost" as its first parameter.
            IGateway gateway = onlineMgr.AddGateway("Part069 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            string stPath = Path.Combine(_stFolder, "login.py");
            File.WriteAllText(stPath, "proj = projects.primary\n" +
                "proj.find('PLC', True)[0].set_gateway_and_address('" + gateway.GatewayGuid + "', '0001')\n" +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n");
            // The script engine's drivers are loaded before the file is executed.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ExecuteFile(stPath);
            return gateway;
        }

        [Theory]
        [InlineData("1.0.0.0")]
        [InlineData("3.5.4.0")] // which monitors by byte code
        public void TheSlaveStatusShowsTheDiagnosisOfTheStationOnline(string stPlcVersion)
        {
            // Set before MasterWithSlaves, which reads it to pick the PLC description.
            _stPlcVersion = stPlcVersion;
            Guid[] devices = MasterWithSlaves("Slave1");
            IGateway gateway = Login();
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            try
            {
                Assert.True(SystemInstances.OnlineMgr.GetApplication(application).IsLoggedIn);
                // The slave's Status tab, as the device editor shows it: the station's diagnosis, read by watching the
                // slave's diagnosis parameter on the device.
                DeviceEditorView view = Open(devices[1]);
                TabControl tabs = view.Controls.OfType<TabControl>().Single();
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(tab => tab.Text == "Status");
                Control status = tabs.SelectedTab.Controls.Cast<Control>().Single(c => c.GetType().Name == "DiagMessageControl");
                TextBox station = (TextBox)status.Controls.Find("_stationStatusTextBox", true).Single();
                Stopwatch watch = Stopwatch.StartNew();
                // The status arrives online, so the box is polled in 100 ms pumps for up to 5
                // seconds until it shows "OK".
                while (station.Text != "OK" && watch.ElapsedMilliseconds < 5000)
                    Pump(100);
                Assert.Equal("OK", station.Text);
                Assert.Equal("1", status.Controls.Find("_masterAddressTextBox", true).Single().Text);
                Assert.Equal("0x0690", status.Controls.Find("_identNrTextBox", true).Single().Text);
                _frame.CloseView(view);
            }
            finally
            {
                // Logout and removal of the gateway run in the finally block, so a failed
                // assertion does not leave the application logged in or the gateway in place.
                SystemInstances.OnlineMgr.GetApplication(application).Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void TwoSlavesWithOneStationAddressGiveTheDoubleAddressErrorAtBuild()
        {
            Guid[] devices = MasterWithSlaves("Slave1", "Slave2");
            foreach (Guid slave in devices.Skip(1))
            {
                // GetObjectToModify and SetObject write each changed slave back, giving both
                // slaves address 5.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, slave);
                ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ModuleType == 33).HostParameterSet.GetParameter(StationAddressId).Value = "5";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();

            SystemInstances.LanguageModelMgr.Compile(application);
            // The build category is found by the TypeGuid attribute of the categories; exactly one
            // error message must be in it.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.First(c => TypeGuidAttribute.FromObject(c).Guid == BuildCategoryGuid);
            IMessage error = SystemInstances.MessageStorage.GetMessages(category).Single(m => m.Severity == Severity.Error);
            Assert.StartsWith("The station address 5 is used more than once.", error.Text);
        }

        private static Form OpenForm(string stType)
        {
            // Exactly one visible open form of the given full type name must exist.
            return Application.OpenForms.Cast<Form>().Single(f => f.Visible && f.GetType().FullName == stType);
        }

        private static IEnumerable<ITreeTableNode> Rows(ITreeTableNode node)
        {
            // The node's children in order, read by index.
            return Enumerable.Range(0, node.ChildCount).Select(i => node.GetChild(i));
        }

        [Fact]
        public void ScanOfAMasterWhoseDialogFailsToOpenShowsTheError()
        {
            Guid master = MasterWithSlaves()[0];
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            // Opened beside, not as the primary project (which the scan dialog watches): the dialog can't open.
            _project = SystemInstances.Engine.Projects.OpenProject(stPath);
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, master).Object;
            MessageRecorder messages = new MessageRecorder();
            IMessageService service = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                ((ICustomDeviceScanner)ComponentManager.Singleton.CreateInstance(new Guid("{407B7B8C-9C36-49fe-BCC7-37FF68928481}"))).ScanDevice(device);
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(service);
            }
            // The scan must report exactly one error, and it starts with this text.
            Assert.StartsWith("Unexpected error: ", Assert.Single(messages.Errors));
        }

        [Fact]
        public void ScanForDevicesOnTheMasterListsTheStandInStationsAndAddsTheSlaveWithItsAddress()
        {
            Guid master = MasterWithSlaves()[0];
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part069 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            Guid plc = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single();
            // The PLC's gateway and address are set on its communication settings and written
            // back, instead of by a login script.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            try
            {
                // Scan for Devices (part 097) on the selected master: part 069's scanner opens its scan dialog, which scans at once.
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
                // Selecting the master's node in the devices view makes the scan command act on
                // the master.
                _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
                IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
                Assert.True(scan.Enabled);
                scan.ExecuteBatch(new string[0]);
                Pump(300);
                Form dialog = OpenForm("PELTELOR.ElreVia.DeviceEditorProfibus.Scan.DeviceScanForm");
                TreeTableView table = (TreeTableView)dialog.Controls.Find("_treeTable", true).Single();
                ITreeTableNode[] rows = Rows(table.Model.Sentinel).ToArray();
                // Each row is shown as the values of its first four columns joined with spaces.
                // Row 0 is the master at address 1 and row 1 the slave at address 3.
                Assert.Equal(new[] { "1 0x0691 (Master) Configuration not available", "3 0x0690 New " },
                    rows.Select(r => string.Join(" ", Enumerable.Range(0, 4).Select(c => r.GetValue(c)))).ToArray());
                // The slave's children list its modules in column 3.
                Assert.Equal(new[] { "1 byte in ", "1 byte out " }, Rows(rows[1]).Select(r => r.GetValue(3)).ToArray());

                // The slave's row copied to the project: the create-device dialog offers the slave of its ident number below the master.
                table.GetViewNode(rows[1]).Selected = true;
                Pump(100);
                ((Button)dialog.Controls.Find("_btCopyProject", true).Single()).PerformClick();
                Pump(300);
                Form create = OpenForm("PELTELOR.ElreVia.DeviceObject.CreateDeviceDialog");
                TreeTableView catalogue = (TreeTableView)create.Controls.Find("_devicesView", true).Single();
                // Depth-first walk: while the top node has children it is popped, expanded and
                // replaced by its children. Single then requires one node left, so the catalogue
                // must offer one device; for one category holding one device the stack goes
                // [category], then [device].
                Stack<ITreeTableNode> nodes = new Stack<ITreeTableNode>(Rows(catalogue.Model.Sentinel));
                while (nodes.Peek().HasChildren)
                {
                    ITreeTableNode category = nodes.Pop();
                    catalogue.GetViewNode(category).Expand();
                    foreach (ITreeTableNode child in Rows(category))
                        nodes.Push(child);
                }
                catalogue.GetViewNode(nodes.Single()).Selected = true;
                Pump(100);
                ((Button)create.Controls.Find("_btAdd", true).Single()).PerformClick();
                // The create dialog is closed after Add has put the device in.
                create.Close();
                Pump(300);

                // The master's only sub-object must be the slave just added.
                Guid slave = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids.Single();
                Assert.Equal("0690 Part069 IO Slave", ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slave).Object).DeviceIdentification.Id);
                // The slave takes the address 3 that the scan found.
                Assert.Equal("3", SlaveParameter(slave, StationAddressId).Value);
                // The scan dialog, shown again, now finds the station in the project (which has none of its modules yet).
                Assert.True(dialog.Visible);
                Assert.Equal("Part069_IO_Slave: configuration mismatch", Rows(table.Model.Sentinel).ElementAt(1).GetValue(2).ToString());
            }
            finally
            {
                // Dialogs still open are closed by their type names even when the test fails, and
                // the gateway is removed after them.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.EndsWith("DeviceDialog") || f.GetType().Name == "DeviceScanForm").ToArray())
                    form.Close();
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }
    }
}
