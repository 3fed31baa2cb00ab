using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    // Part 032 DeviceEditorCANbus: the connector editors of a CAN bus, a CANopen manager and a remote
    // CANopen device (made from an EDS by part 040), opened as a double click opens a device.
    public class Part032_CANbus : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p032_" + Guid.NewGuid().ToString("N"));
        private readonly ITestOutputHelper _output;
        private IProject _project;
        private MainFrame _frame;
        private IDeviceIdentification _slaveId;

        public Part032_CANbus(ITestOutputHelper output)
        {
            _output = output;
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestCANopenManager" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _slaveId = InstallEds();
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "CANopen", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Repository.RemoveDevice(_slaveId, null);
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>Installs the test EDS as the Device Repository installs a file (through the converter of all formats).</summary>
        private IDeviceIdentification InstallEds()
        {
            string stPath = Path.Combine(_stFolder, "Part040Node.eds");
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
            if (_frame == null)
                return;
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private DeviceEditorView Open(Guid device)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view;
        }

        private static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        private IConnector Connector(Guid device, int nModuleType)
        {
            IDeviceObject o = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            return o.Connectors.Cast<IConnector>().Single(c => c.ModuleType == nModuleType);
        }

        /// <summary>The PDOs of a PDO page (its tree's root nodes) with their mapped objects ("Name 16#2000:16#01").</summary>
        private static string[] Pdos(IEditorPage page)
        {
            TreeTableView tree = Find<TreeTableView>(page, "_parametersTree");
            return Enumerable.Range(0, tree.Model.Sentinel.ChildCount).Select(i => tree.Model.Sentinel.GetChild(i))
                .Select(pdo => pdo.GetValue(1) + "[" + string.Join(",", Enumerable.Range(0, pdo.ChildCount).Select(n => pdo.GetChild(n).GetValue(0) + " " + pdo.GetChild(n).GetValue(1))) + "]")
                .ToArray();
        }

        private Guid _bus;
        private Guid _manager;

        /// <summary>PLC, CAN bus, CANopen manager and, under it, a remote device of the EDS.</summary>
        private Guid AddNodes(params string[] astNames)
        {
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
            Assert.Equal(new[] { "Bus" }, Open(_bus).ConnectorEditors.Pages.Select(p => p.PageName).ToArray());
            CloseFrame();

            // The manager's page: node ID 5, heartbeat produced every 300 ms.
            DeviceEditorView view = Open(_manager);
            IEditorPage manager = view.ConnectorEditors.Pages.Single();
            Assert.Equal("CANopen Manager", manager.PageName);
            Find<NumericUpDown>(manager, "_numCANNodeId").Value = 5;
            Find<CheckBox>(manager, "_ckbHeartbeatEnable").Checked = true;
            Find<NumericUpDown>(manager, "_numHeartbeatTime").Value = 300;
            _frame.CloseView(view);
            CloseFrame();

            // The remote device: its receive PDO loses its mapped object, the transmit PDO keeps its own.
            view = Open(node);
            Assert.Equal(new[] { "General", "PDO Setup", "SDO Setup" }, view.ConnectorEditors.Pages.Select(p => p.PageName).ToArray());
            IEditorPage[] pages = ((PELTELOR.ElreVia.DeviceEditorCANbus.CANopenRemoteDeviceConnectorEditor)view.ConnectorEditors.Editors.Single()).AllPages;
            Assert.Equal(new[] { "16#1400[Outputs 1-8 16#2100:16#01]" }, Pdos(pages[2]));
            // The PDO Setup page (in front) shows the receive and transmit mapping.
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Tag == pages[1]);
            Pump(200);
            TreeTableView tree = Find<TreeTableView>(pages[2], "_parametersTree");
            tree.Nodes[0].Expand();
            tree.Nodes[0].Selected = false;
            tree.GetViewNode(tree.Model.Sentinel.GetChild(0).GetChild(0)).Selected = true;
            Pump(100);
            Button delete = Find<Button>(pages[2], "_btDelete");
            _output.WriteLine("delete " + tree.SelectedNodes.Count + " " + string.Join(";", tree.SelectedNodes.Select(n => n.ToString())));
            delete.PerformClick();
            Assert.Equal(new[] { "16#1400[]" }, Pdos(pages[2]));
            _frame.CloseView(view);
            SaveAndReopen();

            Assert.Equal("5", Connector(_manager, 15).HostParameterSet.GetParameter(0x120).Value);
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
    }
}
