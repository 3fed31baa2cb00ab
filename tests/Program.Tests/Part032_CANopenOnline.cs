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
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    // Part 032 DeviceEditorCANbus, online: the status page of a remote CANopen device under a CANopen manager
    // configured through a DTM reads and writes objects of the stand-in device's CANopen node (node ID 1 on
    // its CAN bus, stubs/native/GWClient.c) and sends it NMT commands, through the FDT communication manager.
    public class Part032_CANopenOnline : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p032o_" + Guid.NewGuid().ToString("N"));
        private readonly IProject _project;
        private readonly IDeviceIdentification _slaveId;
        private readonly IGateway _gateway;
        private MainFrame _frame;

        public Part032_CANopenOnline()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestCANopenManagerDtm" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _slaveId = InstallEds();
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "CANopenOnline", ProjectAttributes.Primary);
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            _gateway = onlineMgr.AddGateway("Part032 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
        }

        public void Dispose()
        {
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            Repository.RemoveDevice(_slaveId, null);
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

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

        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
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

        private static T Find<T>(Control parent, string stName) where T : Control
        {
            return (T)parent.Controls.Find(stName, true).Single();
        }

        /// <summary>Clicks the page's button and gives the text of its result box.</summary>
        private static string Click(Control page, string stButton)
        {
            Find<Button>(page, stButton).PerformClick();
            Pump(100);
            return Find<TextBox>(page, "_tbSDOResult").Text;
        }

        [Fact]
        public void TheManagerPageOffersTheNmtErrorBehaviours()
        {
            Guid manager = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "15", "0000 000F", "1.0.0.0", "CANbus"), "16", "0000 0011", "1.0.0.0", "Manager");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, manager), Guid.Empty, null));
            Pump(100);
            ComboBox behaviour = Find<ComboBox>(view.ConnectorEditors.Pages.Single().Control, "_cmbNMTErrorBehaviour");
            Assert.Equal(2, behaviour.Items.Count);
            Assert.Equal("Restart slave", behaviour.Text);
        }

        [Fact]
        public void TheStatusPageReadsAndWritesAnObjectOfTheNodeAndNmtStopsAndStartsIt()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid manager = Add(Add(plc, "15", "0000 000F", "1.0.0.0", "CANbus"), "16", "0000 0011", "1.0.0.0", "Manager");
            Guid node = Add(manager, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Node");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The node's editor, as a double click opens it: the online services need its expert settings.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, node), Guid.Empty, null));
            Pump(300);
            Find<CheckBox>(view, "_ckbExpert").Checked = true;
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(tab => tab.Text == "Status");
            Pump(300);
            Control page = tabs.SelectedTab.Controls.OfType<PELTELOR.ElreVia.DeviceEditorCANbus.Controls.OnlineServices>().Single();
            Assert.True(Find<Button>(page, "_btReadSdo").Enabled);

            // Producer heartbeat time 16#1017: 0 after a reset of the node, written 500 (16 bits), read back.
            Click(page, "_btResetNode");
            Find<NumericalHexControl>(page, "_numSdoIndex").Value = 0x1017;
            Find<NumericalHexControl>(page, "_numSdoSubIndex").Value = 0;
            Assert.Equal("0= 16#0", Click(page, "_btReadSdo"));
            Find<NumericalHexControl>(page, "_numBitLength").Value = 16;
            Find<NumericalHexControl>(page, "_numSdoDataHex").Value = 500;
            Assert.Equal("SDO written", Click(page, "_btWriteSdo"));
            Assert.Equal("500= 16#1F4", Click(page, "_btReadSdo"));
            // An object the node doesn't have: its abort code.
            Find<NumericalHexControl>(page, "_numSdoIndex").Value = 0x3000;
            Assert.Equal("SDO error, abort code 16#6020000", Click(page, "_btReadSdo"));

            // NMT stop: the stopped node answers no SDO (the manager's timeout); start: operational, it answers.
            Find<NumericalHexControl>(page, "_numSdoIndex").Value = 0x1017;
            Click(page, "_btStop");
            Assert.Equal("SDO error, abort code 16#5040000", Click(page, "_btReadSdo"));
            Click(page, "_btStart");
            Assert.Equal("500= 16#1F4", Click(page, "_btReadSdo"));
            Assert.True(SystemInstances.OnlineMgr.GetOnlineDevice(plc).IsConnected);
            _frame.CloseView(view);
        }
    }
}
