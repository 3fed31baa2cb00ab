/*
 * Drives the CAN bus device editors in-process. Each test gets its own temporary folder and
 * primary project, and the constructor imports the test device descriptions and an EDS-made remote
 * device into the repository. Dispose closes the frame and the projects, removes the EDS-made and
 * exported devices, and deletes the folder. Devices are added through the add-device command (Add)
 * and opened in a freshly shown main frame (Open), with Application.DoEvents pumping to let the UI
 * settle. Modal dialogs are handled by a WinForms timer, started before the dialog appears, that
 * reads the dialog's tree rows and closes it. Bus check results are read from the CAN bus category
 * of the message storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    // Part 032 DeviceEditorCANbus: the connector editors of a CAN bus, a CANopen manager and a remote
    // CANopen device (made from an EDS by part 040), opened as a double click opens a device.
    public class Part032_CANbus : IDisposable
    {
        /// <summary>
        /// Command GUID that the command manager runs to add a device under a parent object.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        /// <summary>
        /// Component GUID of the description converter that the EDS files are imported through.
        /// </summary>
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p032_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;
        /// <summary>
        /// Identification of the EDS-made remote device that AddNodes adds; AddTwoExportedNodes
        /// swaps it for a while and restores it, so Dispose removes the right device.
        /// </summary>
        private IDeviceIdentification _slaveId;

        public Part032_CANbus()
        {
            // The platform starts before any repository use, and the devices are imported before
            // the project is created.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestCANopenManager" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _slaveId = InstallEds();
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "CANopen", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The frame is disposed first, then every open project is closed, including one
            // reopened by SaveAndReopen, before the devices are removed and the folder is deleted.
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Repository.RemoveDevice(_slaveId, null);
            // Set only by AddTwoExportedNodes.
            if (_exported != null)
                Repository.RemoveDevice(_exported, null);
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            // The service registered under the IDeviceRepository name is cast to
            // IDeviceRepository3 for the stream import and removal used here.
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>Installs the test EDS as the Device Repository installs a file (through the converter of all formats).</summary>
        private IDeviceIdentification InstallEds()
        {
            string stPath = Path.Combine(_stFolder, "Part040Node.eds");
            // The EDS is copied into the test folder, so the import reads it from there.
            File.Copy(Path.Combine(Platform.BinFolder, "Data", "Eds", "Part040Node.eds"), stPath);
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                stream.Position = 0;
                return Repository.ImportDevice(stream, Repository.Sources[0], _stFolder);
            }
        }

        private void CloseFrame()
        {
            // Returns at once when no frame is open, so Dispose and the tests can both call it.
            if (_frame == null)
                return;
            // The engine's Frame is cleared before the frame is disposed.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            // The new object is found by name, and Single throws when the name is not unique, so
            // every added device needs a name of its own in the project.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private DeviceEditorView Open(Guid device)
        {
            // Callers close any earlier frame first, because _frame holds only one frame and
            // CloseFrame disposes only that one.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Assert.IsType both checks that the editor is exactly a DeviceEditorView and returns
            // it cast.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view;
        }

        private static void Pump(int nMilliseconds)
        {
            // DoEvents runs with 20 ms sleeps until the time has passed; Pump(300) makes about 15
            // rounds.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            // Controls.Find searches all nested controls by Name, and Single requires exactly one
            // match.
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        private IConnector Connector(Guid device, int nModuleType)
        {
            IDeviceObject o = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            // Throws unless the device has exactly one connector of the given module type.
            return o.Connectors.Cast<IConnector>().Single(c => c.ModuleType == nModuleType);
        }

        /// <summary>The PDOs of a PDO page (its tree's root nodes) with their mapped objects ("Name 16#2000:16#01").</summary>
        private static string[] Pdos(IEditorPage page)
        {
            TreeTableView tree = Find<TreeTableView>(page, "_parametersTree");
            // Each root node gives column 1 followed, in brackets, by its children's columns 0 and
            // 1 joined by commas; a PDO without mapped objects yields "16#1400[]".
            return Enumerable.Range(0, tree.Model.Sentinel.ChildCount).Select(i => tree.Model.Sentinel.GetChild(i))
                .Select(pdo => pdo.GetValue(1) + "[" + string.Join(",", Enumerable.Range(0, pdo.ChildCount).Select(n => pdo.GetChild(n).GetValue(0) + " " + pdo.GetChild(n).GetValue(1))) + "]")
                .ToArray();
        }

        /// <summary>
        /// Set by AddNodes and used by the tests to open the bus and the manager.
        /// </summary>
        private Guid _bus;
        private Guid _manager;

        /// <summary>PLC, CAN bus, CANopen manager and, under it, a remote device of the EDS.</summary>
        private Guid AddNodes(params string[] astNames)
        {
            // PLC at the top, bus under the PLC, manager under the bus, then one remote device per
            // name; the last node's GUID is returned, or Guid.Empty when no names are given.
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            _bus = Add(plc, "15", "0000 000F", "1.0.0.0", "CANbus");
            _manager = Add(_bus, "16", "0000 0010", "1.0.0.0", "Manager");
            Guid node = Guid.Empty;
            foreach (string stName in astNames)
                node = Add(_manager, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, stName);
            return node;
        }

        private void SaveAndReopen()
        {
            // The path is kept before Close; the reopened project replaces _project, so later
            // Connector reads see what was saved.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
        }

        [Fact]
        public void ManagerNodeIdHeartbeatAndPdoMappingStayAfterReopening()
        {
            Guid node = AddNodes("Node");
            // The bus editor has a single page, "Bus".
            Assert.Equal(new[] { "Bus" }, Open(_bus).ConnectorEditors.Pages.Select(p => p.PageName).ToArray());
            CloseFrame();

            // The manager's page: node ID 5, heartbeat produced every 300 ms.
            DeviceEditorView view = Open(_manager);
            IEditorPage manager = view.ConnectorEditors.Pages.Single();
            Assert.Equal("CANopen Manager", manager.PageName);
            Find<NumericUpDown>(manager, "_numCANNodeId").Value = 5;
            Find<CheckBox>(manager, "_ckbHeartbeatEnable").Checked = true;
            Find<NumericUpDown>(manager, "_numHeartbeatTime").Value = 300;
            // The view is closed before the frame, so the values typed into the page are kept.
            _frame.CloseView(view);
            CloseFrame();

            // The remote device: its receive PDO loses its mapped object, the transmit PDO keeps its own.
            view = Open(node);
            Assert.Equal(new[] { "General", "PDO Setup", "SDO Setup" }, view.ConnectorEditors.Pages.Select(p => p.PageName).ToArray());
            // AllPages holds more pages than the three tabs: index 1 is the PDO Setup tab's tag, 2
            // the receive PDOs, 3 the transmit PDOs, and 4 the SDO setup.
            IEditorPage[] pages = ((PELTELOR.ElreVia.DeviceEditorCANbus.CANopenRemoteDeviceConnectorEditor)view.ConnectorEditors.Editors.Single()).AllPages;
            Assert.Equal(new[] { "16#1400[Outputs 1-8 16#2100:16#01]" }, Pdos(pages[2]));
            // The PDO Setup page (in front) shows the receive and transmit mapping.
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Tag == pages[1]);
            Pump(200);
            TreeTableView tree = Find<TreeTableView>(pages[2], "_parametersTree");
            // The first PDO is expanded and deselected, and its first mapped object is selected,
            // so Delete removes that mapping and not the PDO.
            tree.Nodes[0].Expand();
            tree.Nodes[0].Selected = false;
            tree.GetViewNode(tree.Model.Sentinel.GetChild(0).GetChild(0)).Selected = true;
            Pump(100);
            Button delete = Find<Button>(pages[2], "_btDelete");
            delete.PerformClick();
            Assert.Equal(new[] { "16#1400[]" }, Pdos(pages[2]));
            _frame.CloseView(view);
            SaveAndReopen();

            Assert.Equal("5", Connector(_manager, 15).HostParameterSet.GetParameter(0x120).Value);
            // The manager's values from the editor, 5, TRUE and 300, must come back from its host
            // parameters after reopening; TRUE is compared ignoring case.
            Assert.Equal("TRUE", Connector(_manager, 15).HostParameterSet.GetParameter(0x111).Value, true);
            Assert.Equal("300", Connector(_manager, 15).HostParameterSet.GetParameter(0x110).Value);
            manager = Open(_manager).ConnectorEditors.Pages.Single();
            Assert.Equal(5, Find<NumericUpDown>(manager, "_numCANNodeId").Value);
            Assert.True(Find<CheckBox>(manager, "_ckbHeartbeatEnable").Checked);
            Assert.Equal(300, Find<NumericUpDown>(manager, "_numHeartbeatTime").Value);
            CloseFrame();
            pages = ((PELTELOR.ElreVia.DeviceEditorCANbus.CANopenRemoteDeviceConnectorEditor)Open(node).ConnectorEditors.Editors.Single()).AllPages;
            Assert.Equal(new[] { "16#1400[]" }, Pdos(pages[2]));
            Assert.Equal(new[] { "16#1800[Inputs 1-8 16#2000:16#01]" }, Pdos(pages[3]));
        }

        [Fact]
        public void BusNetworkTypedOverTheZeroShownIsKept()
        {
            AddNodes();
            DeviceEditorView view = Open(_bus);
            NumericUpDown network = Find<NumericUpDown>(view.ConnectorEditors.Pages.Single(), "_numNetID");
            // A point 10 pixels in and halfway down the control, turned into screen coordinates
            // for the xdotool click.
            System.Drawing.Point point = network.PointToScreen(new System.Drawing.Point(10, network.Height / 2));
            TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1");
            // Real keystrokes select the shown 0 and type 2 over it, so the value goes through the
            // control's own text entry before the view is closed.
            TreeTableCells.Xdo("key ctrl+a");
            TreeTableCells.Xdo("type 2");
            _frame.CloseView(view);
            CloseFrame();

            Assert.Equal(2, Find<NumericUpDown>(Open(_bus).ConnectorEditors.Pages.Single(), "_numNetID").Value);
        }

        [Fact]
        public void SdoSetupNewOffersTheObjectsOfTheNodesEds()
        {
            Guid node = AddNodes("Node");
            DeviceEditorView view = Open(node);
            // AllPages index 4 is the SDO Setup page, whose tab is brought to the front before New
            // is clicked.
            IEditorPage sdo = ((PELTELOR.ElreVia.DeviceEditorCANbus.CANopenRemoteDeviceConnectorEditor)view.ConnectorEditors.Editors.Single()).AllPages[4];
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Tag == sdo);
            Pump(200);

            // New on the SDO Setup page lists the objects of the EDS that 040 installed with the description
            // (its native description, found through the description's additional files).
            string[] astRows = RowsOfDialog<PELTELOR.ElreVia.DeviceEditorCANbus.RemoteDeviceSDOSelect>(() => Find<Button>(sdo, "_btNew").PerformClick(), "_parametersTree");
            Assert.Contains(astRows, r => r.Contains("Producer Heartbeat Time"));

            // New, taken twice, inserts before the selected row: the lines stay numbered in order.
            TreeTableView page = Find<TreeTableView>(sdo, "_parametersTree");
            int nRows = Rows(page.Model, page.Model.Sentinel).Count();
            for (int i = 0; i < 2; i++)
                RowsOfDialog<PELTELOR.ElreVia.DeviceEditorCANbus.RemoteDeviceSDOSelect>(() => Find<Button>(sdo, "_btNew").PerformClick(), "_parametersTree", DialogResult.OK);
            string[] astLines = Rows(page.Model, page.Model.Sentinel).Select(r => r.Split('|')[0].Trim()).ToArray();
            // With 3 rows before, the first column must read 1 to 5 after the two inserts.
            Assert.Equal(Enumerable.Range(1, nRows + 2).Select(n => n.ToString()).ToArray(), astLines);
        }

        private static readonly Guid CANbusMessageCategoryGuid = new Guid("{20FBC011-8041-406f-BC58-EDBFA04369AA}");

        private static IMessage[] CANbusMessages()
        {
            // The category is matched by its type GUID; when it is absent an empty array is
            // returned, so the tests see no messages instead of null.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.FirstOrDefault(c => TypeGuidAttribute.FromObject(c).Guid == CANbusMessageCategoryGuid);
            return category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category);
        }

        /// <summary>The rows (cells joined by " | ") of a tree of a dialog that the action shows; the dialog is closed then, with the result given.</summary>
        private static string[] RowsOfDialog<TForm>(Action show, string stTree, DialogResult result = DialogResult.Cancel, Action<TreeTableView> pick = null) where TForm : Form
        {
            string[] astRows = null;
            // When show opens the dialog modally, the timer's 200 ms ticks run inside the dialog's
            // message loop, and the first tick that finds a TForm stops the timer.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                TreeTableView tree = (TreeTableView)form.Controls.Find(stTree, true).Single();
                astRows = Rows(tree.Model, tree.Model.Sentinel).ToArray();
                // pick runs before DialogResult is set, so its selection is in place when the
                // dialog closes with OK.
                if (pick != null)
                    pick(tree);
                form.DialogResult = result;
                form.Close();
            };
            timer.Start();
            show();
            timer.Dispose();
            // Stays null when no dialog of the type opened before show returned.
            return astRows;
        }

        private static System.Collections.Generic.IEnumerable<string> Rows(ITreeTableModel model, ITreeTableNode node)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                ITreeTableNode child = node.GetChild(i);
                // Depth-first, parent before its children; each row joins all model columns with "
                // | ", and Convert.ToString turns a null cell into an empty string.
                yield return string.Join(" | ", Enumerable.Range(0, model.ColumnCount).Select(c => Convert.ToString(child.GetValue(c))));
                foreach (string stRow in Rows(model, child))
                    yield return stRow;
            }
        }

        /// <summary>Node1 and Node2 under the manager (each is given a free node ID), then Node2 gets Node1's.</summary>
        private int AddTwoNodesWithOneNodeId()
        {
            Guid node2 = AddNodes("Node1", "Node2");
            Guid node1 = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Node1").Single();
            // Node1's node ID, which must differ from Node2's before Node2 is given the same
            // value.
            string stNodeId = Connector(node1, 18).HostParameterSet.GetParameter(1).Value;
            Assert.NotEqual(stNodeId, Connector(node2, 18).HostParameterSet.GetParameter(1).Value);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, node2);
            ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ModuleType == 18).HostParameterSet.GetParameter(1).Value = stNodeId;
            // The change is made on the object fetched for modification and only takes effect once
            // SetObject stores it.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return int.Parse(stNodeId);
        }

        /// <summary>The EDS that Export EDS File writes for a new local device with an input area (one TxPDO), installed
        /// as the export installs it; Node1 and Node2 of it under a manager (node IDs 1 and 2). Gives Node2.</summary>
        private Guid AddTwoExportedNodes()
        {
            Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestCANLocalDevice.devdesc.xml"), null);
            // PLC0, CANbus0 and Local get names distinct from those AddNodes uses, so the name
            // lookups in Add stay unique.
            Guid local = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC0"), "15", "0000 000F", "1.0.0.0", "CANbus0"), "17", "0000 0011", "1.0.0.0", "Local");
            var slave = new PELTELOR.ElreVia.DeviceEditorCANbusDevice.CANSlaveParams();
            PELTELOR.ElreVia.DeviceEditorCANbusDevice.ConfigHelper.ReadConfig(Connector(local, 17), slave);
            slave.stProductName = "Part032 Exported";
            // An input range of 2 USINT values at 0x2000, the one TxPDO the summary describes.
            slave.liIoRange.Add(new PELTELOR.ElreVia.DeviceEditorCANbusDevice.IORange { IOType = PELTELOR.ElreVia.DeviceEditorCANbusDevice.IORangeEnum.Input, stRangeName = "Inputs", stDatatype = "USINT", nCount = 2, uiIndex = 0x2000 });
            Assembly part098 = typeof(PELTELOR.ElreVia.DeviceEditorCANbusDevice.ConfigHelper).Assembly;
            object helper = Activator.CreateInstance(part098.GetType("PELTELOR.ElreVia.DeviceEditorCANbusDevice.IoRangeHelper", true), slave.OD, slave.liIoRange);
            // PDO mappings are created before SaveToOD writes them into the object dictionary, and
            // the dictionary is filled before the EDS is saved from it.
            helper.GetType().GetMethod("CreatePDOMappings").Invoke(helper, null);
            helper.GetType().GetMethod("SaveToOD").Invoke(helper, null);
            object export = Activator.CreateInstance(part098.GetType("PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary.EDSExport", true), true);
            // SaveEdsFile is a non-public instance method, found through BindingFlags, that must
            // return true.
            Assert.True((bool)export.GetType().GetMethod("SaveEdsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { Path.Combine(_stFolder, "Exported.eds"), slave }));
            IDeviceIdentification eds = _slaveId;
            // The saved description is looked up in the repository by product name, and _slaveId
            // points to it only while AddNodes adds the two nodes.
            _slaveId = _exported = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceInfo.Name == "Part032 Exported").DeviceIdentification;
            Guid node2 = AddNodes("Node1", "Node2");
            _slaveId = eds;
            return node2;
        }

        private IDeviceIdentification _exported;

        [Fact]
        public void ConflictDialogListsTheWrongCobIdsOfANodeIdTypedInAnOpenEditorAndTheSuggestionsClearTheMessages()
        {
            Guid node2 = AddTwoExportedNodes();
            // Node2's node ID set to Node1's on its open page (the editor keeps it until it is saved).
            Find<NumericUpDown>(Open(node2).ConnectorEditors.Pages.First(p => p.PageName == "General"), "_numNodeId").Value = 1;
            IDeviceObject managerDevice = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _manager).Object;

            string[] astBefore = null, astAfter = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                var form = Application.OpenForms.OfType<PELTELOR.ElreVia.DeviceEditorCANbus.COBIDConflictsForm>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                TreeTableView tree = (TreeTableView)form.Controls.Find("_parametersTreeWrongCobId", true).Single();
                astBefore = Rows(tree.Model, tree.Model.Sentinel).ToArray();
                ((Button)form.Controls.Find("_btAllSuggested", true).Single()).PerformClick();
                astAfter = Rows(tree.Model, tree.Model.Sentinel).ToArray();
                form.Close();
            };
            timer.Start();
            new PELTELOR.ElreVia.DeviceEditorCANbus.COBIDConflictsForm(managerDevice).ShowDialog();
            timer.Dispose();

            Assert.Equal(2, astBefore.Length);
            // Node ID 1 gives $NODEID+16#180 = 16#181 = 385 for PDO 6144 (16#1800).
            Assert.Contains(astBefore, r => r.StartsWith("Node2 | 1 | 6144 | $NODEID+16#180 | 385 | "));
            Assert.Empty(astAfter);
            // The next check (a change on the manager's page) reports no COB-ID twice.
            IEditorPage manager = ((DeviceEditorView)_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, _manager), Guid.Empty, null)).ConnectorEditors.Pages.Single();
            Find<NumericUpDown>(manager, "_numCANNodeId").Value = 100;
            Assert.Contains(CANbusMessages(), m => m.Text.StartsWith("The NodeID 1 "));
            Assert.DoesNotContain(CANbusMessages(), m => m.Text.StartsWith("The COB-Id "));
        }

        [Fact]
        public void BuildGivesTheApplicationTheCANopenErrorsAndDefines()
        {
            int nNodeId = AddTwoNodesWithOneNodeId();
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // The drivers are loaded before the build script runs, and the script builds the
            // primary project's Application.
            executor.LoadDrivers();
            string stPath = Path.Combine(_stFolder, "build.py");
            File.WriteAllText(stPath, "projects.primary.find('Application', True)[0].build()\n");
            executor.ExecuteFile(stPath);

            // The CANopen service's language model for the application: the POU CAN_Errors with the bus check's errors.
            string stModel = PELTELOR.ElreVia.DeviceEditorCANbus.CANNotification.Instance.GetLanguageModel();
            Assert.Contains("<language-model application-id=\"" + application + "\"><pou id=\"5d5310b8-0ec8-4990-90ae-6f893f655342\" name=\"CAN_Errors\">", stModel);
            Assert.Contains("{error 'The NodeID " + nNodeId + " is used twice. Please check the configuration : Node1, Node2' show_compile}", stModel);
            // With node ID 1 the COB-ID is 0x200 + 1 = 0x201, formatted in upper-case hex as
            // "16#201".
            Assert.Contains("{error 'The COB-Id 16#" + (0x200 + nNodeId).ToString("X") + " is used twice. Please check the configuration : Node2 (PDO 16#1400)' show_compile}", stModel);
            // The application's compiler defines leave out the stack's unused features (no SYNC producer, no
            // synchronous PDOs); the PDOs of the nodes are asynchronous (transmission type 255).
            string[] astDefines = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, application).Properties
                .OfType<IBuildProperty>().Single().CompilerDefines.Split(',');
            Assert.Contains("CANOPEN_NO_SYNCPRODUCING", astDefines);
            Assert.Contains("CANOPEN_NO_SYNCPDOS", astDefines);
            Assert.DoesNotContain("CANOPEN_NO_ASYNCPDOS", astDefines);
        }

        [Fact]
        public void BusCheckFromTheManagerPageReportsTheDoubleNodeIdAndShowsTheCobIdConflict()
        {
            int nNodeId = AddTwoNodesWithOneNodeId();

            // A change on the manager's page checks the bus.
            DeviceEditorView view = Open(_manager);
            // Changing the node ID on the manager page starts the bus check whose messages are
            // read next.
            Find<NumericUpDown>(view.ConnectorEditors.Pages.Single(), "_numCANNodeId").Value = 100;
            IMessage[] messages = CANbusMessages();
            IMessage nodeId = messages.Single(m => m.Severity == Severity.Error && m.Text.StartsWith("The NodeID "));
            Assert.Equal("The NodeID " + nNodeId + " is used twice. Please check the configuration : Node1, Node2", nodeId.Text);
            // Both nodes have the node's COB-IDs ($NODEID+16#200 of RPDO 16#1400, $NODEID+16#180 of TPDO 16#1800).
            IMessage[] cobIds = messages.Where(m => m.Text.StartsWith("The COB-Id ") && m.Text.Contains(" is used twice")).ToArray();
            // The text after " : " names the device and PDO; sorting makes the comparison
            // independent of message order.
            Assert.Equal(new[] { "Node2 (PDO 16#1400)", "Node2 (PDO 16#1800)" }, cobIds.Select(m => m.Text.Substring(m.Text.IndexOf(" : ") + 3)).OrderBy(t => t).ToArray());
            Assert.All(cobIds, m => Assert.Equal(Severity.Error, m.Severity));
            IMessage cobId = cobIds[0];

            // The COB-ID message, gone to as a double-click in the message view goes, shows the conflict dialog from
            // the manager's editor, whose page comes to the front.
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            // The last tab is selected first, so the later check shows that going to the message
            // brought the manager's page to the front.
            tabs.SelectedIndex = tabs.TabCount - 1;
            // The message item type is taken by reflection from the loaded MessageView assembly
            // and built around the COB-ID message.
            object item = Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "PELTELOR.ElreVia.MessageView").GetType("PELTELOR.ElreVia.MessageView.MessageItem"), cobId);
            string[] astRows = RowsOfDialog<PELTELOR.ElreVia.DeviceEditorCANbus.COBIDConflictsForm>(
                () => item.GetType().GetMethod("GotoSourcePosition").Invoke(item, null), "_parametersTreeWrongCobId");
            Assert.Same(view.ConnectorEditors.Pages.Single(), tabs.SelectedTab.Tag);
            // Device | node ID | PDO | COB-ID formula | COB-ID | suggested COB-ID: each suggestion is a free one.
            Assert.Equal(4, astRows.Length);
            // Node ID 1 gives 16#201 = 513 for PDO 5120 (16#1400) and 16#181 = 385 for PDO 6144
            // (16#1800).
            Assert.Contains(astRows, r => r.StartsWith("Node1 | 1 | 5120 | $NODEID+16#200 | 513 | "));
            Assert.Contains(astRows, r => r.StartsWith("Node2 | 1 | 6144 | $NODEID+16#180 | 385 | "));
            string[] astSuggested = astRows.Select(r => r.Split('|').Last().Trim()).ToArray();
            // The four suggestions must differ from each other and from the two conflicting
            // COB-IDs.
            Assert.Equal(4, astSuggested.Distinct().Count());
            Assert.DoesNotContain("513", astSuggested);
            Assert.DoesNotContain("385", astSuggested);
        }

        // The SDO Setup page and its dialog.

        [Fact]
        public void SdoSetupNewWithSeveralObjectsInsertsThemInTheirOrderWithTheirDefaults()
        {
            Guid node = AddNodes("Node");
            DeviceEditorView view = Open(node);
            IEditorPage sdo = ((PELTELOR.ElreVia.DeviceEditorCANbus.CANopenRemoteDeviceConnectorEditor)view.ConnectorEditors.Editors.Single()).AllPages[4];
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Tag == sdo);
            Pump(200);
            TreeTableView page = Find<TreeTableView>(sdo, "_parametersTree");
            int nRows = Rows(page.Model, page.Model.Sentinel).Count();

            // A new entry (selected then), then RPDO1's transmission type and COB-ID taken at once: both go in before
            // it, in their order, with their defaults (255, $NODEID+16#200 of node 1, past the 8 bits of the first).
            RowsOfDialog<PELTELOR.ElreVia.DeviceEditorCANbus.RemoteDeviceSDOSelect>(() => Find<Button>(sdo, "_btNew").PerformClick(), "_parametersTree", DialogResult.OK);
            RowsOfDialog<PELTELOR.ElreVia.DeviceEditorCANbus.RemoteDeviceSDOSelect>(() => Find<Button>(sdo, "_btNew").PerformClick(), "_parametersTree", DialogResult.OK, tree =>
            {
                ITreeTableNode rpdo = Enumerable.Range(0, tree.Model.Sentinel.ChildCount).Select(i => tree.Model.Sentinel.GetChild(i)).Single(n => (string)n.GetValue(1) == "RPDO1 communication parameter");
                tree.GetViewNode(rpdo).Expand();
                // Subentry 1 is selected before subentry 0, yet the expected rows put 5120:01
                // ahead of 5120:02, so the entries are inserted in object order and not in the
                // order they were selected.
                tree.GetViewNode(rpdo.GetChild(1)).Selected = true;
                tree.GetViewNode(rpdo.GetChild(0)).Selected = true;
            });
            string[] astRows = Rows(page.Model, page.Model.Sentinel).Skip(nRows).Select(r => string.Join("|", r.Split('|').Take(4).Select(c => c.Trim()))).ToArray();
            // With node ID 1 the COB-ID default is $NODEID+16#200 = 16#201; the third new row is
            // the entry from the first insert, now below them.
            Assert.Equal(new[] { (nRows + 1) + "|5120:01|COB-ID|16#201", (nRows + 2) + "|5120:02|Transmission type|255" }, astRows.Take(2).ToArray());
            Assert.Equal(3, astRows.Length);
        }

        // The bus check.

        [Fact]
        public void HeartbeatOfANodeAfterItsConsumerIsFoundAsProduced()
        {
            // A node of an EDS that consumes node 2's heartbeat (500 ms), then a node 2 that produces it every 100 ms.
            string stEds = Path.Combine(_stFolder, "Part032Consumer.eds");
            // A new product number makes this a device separate from the remote device, with an
            // extra heartbeat consumer object appended.
            File.WriteAllText(stEds, File.ReadAllText(Path.Combine(Platform.BinFolder, "Data", "Eds", "Part040Node.eds")).Replace("ProductNumber=0x00000040", "ProductNumber=0x00000041")
                + "\n[1016]\nParameterName=Consumer Heartbeat Time\nObjectType=0x8\nSubNumber=2\n\n[1016sub1]\nParameterName=Consumer 1\nObjectType=0x7\nDataType=0x0007\nAccessType=rw\nDefaultValue=0x000201F4\nPDOMapping=0\n");
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            using (FileStream file = File.OpenRead(stEds))
                Assert.True(converter.Import(file, stEds));
            IDeviceIdentification consumerId;
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                stream.Position = 0;
                consumerId = Repository.ImportDevice(stream, Repository.Sources[0], _stFolder);
            }
            try
            {
                AddNodes();
                Add(_manager, consumerId.Type.ToString(), consumerId.Id, consumerId.Version, "Consumer");
                Guid producer = Add(_manager, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Producer");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, producer);
                IConnector connector = ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ModuleType == 18);
                // The producer is given node ID 2, which the consumer device listens to.
                Assert.Equal("2", connector.HostParameterSet.GetParameter(1).Value);
                connector.HostParameterSet.GetParameter(0x1017000).Value = "100";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // The check is run directly instead of through an editor page, and it must report
                // no heartbeat problem.
                new PELTELOR.ElreVia.DeviceEditorCANbus.CheckCANbusSettings().CheckData();
                Assert.DoesNotContain(CANbusMessages(), m => m.Text.Contains("heartbeat"));
            }
            finally
            {
                // The consumer device is removed even when an assertion fails, because Dispose
                // removes only the devices it tracks.
                Repository.RemoveDevice(consumerId, null);
            }
        }
    }
}
