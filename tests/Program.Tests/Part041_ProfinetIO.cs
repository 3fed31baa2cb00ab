/*
 * Tests the PROFINET IO part against a running platform. The constructor installs the PLC,
 * controller and device descriptions and creates a primary project, and tests add devices by
 * running the add-device command. Editor tests open the device editor in a real MainFrame and pump
 * Windows messages so the pages load and react. Online tests register a gateway to localhost and
 * point the PLC at it. They then drive the part's non-public record services and its scan dialog
 * by reflection and timers. Dispose closes the frame, then every open project, removes the gateway
 * if one was added and deletes the folder.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    // Part 041 ProfinetIO: a PROFINET IO controller (parent connector of module type 80) under a PLC and a
    // PROFINET IO device (child connector of module type 81) below it. Their connector editors come from the
    // part's DevicePNIOEditorFactory and show in the stand-in device editor. Online, the controller's stand-in IO
    // device (stubs/native/GWClient.c, station 192.168.0.2) answers the part's record reads and writes, and Scan for
    // Devices on the controller finds it (station pn-station-1) through the part's DevicePNIOScanFactory.
    public class Part041_ProfinetIO : IDisposable
    {
        /// <summary>
        /// Command guid used by Add to create a device under a parent.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_DEVICESCANNER = new Guid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}");
        /// <summary>
        /// Guid of the devices structured view whose node is selected before scanning.
        /// </summary>
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        private static readonly Guid GUID_PNIOSCANFACTORY = new Guid("{3ABF5ACD-9882-4453-8DB0-DF53866F9F8D}");
        /// <summary>
        /// Parameter ids in a scan result's AdditionalParams, looked up by Value.
        /// </summary>
        private const long ScanStationNameId = 10;
        private const long ScanIPId = 12;
        private const long ScanSubnetMaskId = 13;
        /// <summary>
        /// Parameter ids in the device connector's host parameter set.
        /// </summary>
        private const long StationNameId = 0x50003;
        private const long IPAddressId = 0x50001;

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p041_" + Guid.NewGuid().ToString("N"));
        private const uint StationAddress = 0xC0A80002;

        /// <summary>
        /// The project is replaced when a test reopens it, so it is a field and not captured once.
        /// </summary>
        private IProject _project;
        private MainFrame _frame;
        /// <summary>
        /// The gateway is set only by the online tests, so Dispose checks it for null.
        /// </summary>
        private IGateway _gateway;

        public Part041_ProfinetIO()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestPnController", "TestPnDevice" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            // Primary is requested when the test project is created, and again when it is
            // reopened.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Profinet", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The frame is closed first, while the projects its views show are still open.
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_gateway != null)
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            if (_frame == null)
                return;
            // The engine's frame is cleared before disposal so the engine does not keep a disposed
            // form. Setting the field to null makes a second call return early.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        /// <summary>
        /// Guid.Empty as parent adds at the top level, and "-1" is passed to the command as is. The
        /// device is found by name, so Single throws if two objects share it, which is why each
        /// added device gets its own name.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private DeviceEditorView Open(Guid device)
        {
            // Each call creates a new frame, so a frame that is already open must be closed with
            // CloseFrame first, as the reopen test does.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // IsType fails unless the editor opened for the device is a DeviceEditorView. The pump
            // then lets its pages load.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view;
        }

        /// <summary>
        /// Pump processes the message queue every 20 ms until the time has passed, so the UI can
        /// respond while the test thread waits.
        /// </summary>
        private static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static TextBox Box(DeviceEditorView view, string stName)
        {
            // Find searches nested controls. Single fails if the page or the named box is missing
            // or appears twice.
            IEditorPage page = view.ConnectorEditors.Pages.Single(p => ((IEditorPageAppearance)p).PageIdentifier == "PNIODeviceIdentificationPage");
            return (TextBox)page.Control.Controls.Find(stName, true).Single();
        }

        [Fact]
        public void DeviceIdentificationPageKeepsStationNameAndIPAddressAfterSaveAndReopen()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid controller = Add(plc, "80", "0000 0050", "PNController");
            Guid device = Add(controller, "81", "0000 0051", "PNDevice");
            DeviceEditorView view = Open(device);
            // The device connector shows exactly these two pages, in this order.
            Assert.Equal(new[] { "PNIOSlaveParametersPage", "PNIODeviceIdentificationPage" },
                view.ConnectorEditors.Pages.Select(p => ((IEditorPageAppearance)p).PageIdentifier).ToArray());
            Assert.Equal("device1", Box(view, "stationNameTextBox").Text);
            Assert.Equal("192.168.0.2", Box(view, "ipAddressTextBox").Text);

            // The pump after the edits gives the page's event handling time to run before the view
            // is closed.
            Box(view, "stationNameTextBox").Text = "io-station-7";
            Box(view, "ipAddressTextBox").Text = "192.168.0.17";
            Pump(100);
            _frame.CloseView(view);
            // The path is read before Close, because the reopened project replaces the field.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            IDeviceObject reopened = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            IParameterSet host = reopened.Connectors.Cast<IConnector>().Single(c => c.ModuleType == 81).HostParameterSet;
            // The stored station name is a quoted literal, while the text box shows it without
            // quotes.
            Assert.Equal("'io-station-7'", host.GetParameter(StationNameId).Value);
            view = Open(device);
            Assert.Equal("io-station-7", Box(view, "stationNameTextBox").Text);
            Assert.Equal("192.168.0.17", Box(view, "ipAddressTextBox").Text);
        }
    
        /// <summary>
        /// The part's types are reached by name from this assembly, because the test does not
        /// reference them directly.
        /// </summary>
        private static readonly Assembly Part = Assembly.Load("PELTELOR.ElreVia.ProfinetIO");

        private static object Create(string stType, params object[] args)
        {
            // NonPublic reaches internal constructors and properties. GetType with true throws if
            // the type name is not found.
            return Activator.CreateInstance(Part.GetType(stType, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static void Set(object target, string stName, object value)
        {
            target.GetType().GetProperty(stName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Finished keeps the command that the callback returned. It stays null until the callback
        /// runs.
        /// </summary>
        private class Finished
        {
            internal object Command;

            public void Done(object cmd)
            {
                Command = cmd;
            }
        }

        /// <summary>Sends the command through the part's record read or write service and waits for its callback.</summary>
        private static object Send(object services, string stService, string stMethod, string stCallback, object cmd)
        {
            object service = Create("PELTELOR.ElreVia.ProfinetIO.RecordDataEditor." + stService, services);
            Finished finished = new Finished();
            // The delegate has the part's own callback type, bound to Done on this Finished
            // instance, so the service can call it.
            Delegate callback = Delegate.CreateDelegate(Part.GetType("PELTELOR.ElreVia.ProfinetIO.RecordDataEditor." + stCallback, true), finished, typeof(Finished).GetMethod("Done"));
            // The service method is an internal instance method, and its bool result must be true
            // for the request to have been started.
            Assert.True((bool)service.GetType().GetMethod(stMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { cmd, callback }));
            Stopwatch watch = Stopwatch.StartNew();
            // The loop waits up to 5000 ms, pumping messages so that a callback dispatched through
            // the message loop can run.
            while (finished.Command == null && watch.ElapsedMilliseconds < 5000)
                Pump(20);
            // Same fails if the wait timed out, because the command is then still null.
            Assert.Same(cmd, finished.Command);
            Assert.Equal((ushort)0, (ushort)cmd.GetType().GetField("error", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cmd));
            // The reply bytes are read from the command's public bytes field.
            return cmd.GetType().GetField("bytes").GetValue(cmd);
        }

        /// <summary>
        /// A record command for API 0, slot 0, subslot 1 and the given index.
        /// </summary>
        private static object Record(string stType, ushort index)
        {
            object cmd = Create("PELTELOR.ElreVia.ProfinetIO.OnlineServices." + stType);
            Set(cmd, "API", 0u);
            Set(cmd, "Slot", (ushort)0);
            Set(cmd, "Subslot", (ushort)1);
            Set(cmd, "Index", index);
            return cmd;
        }

        [Fact]
        public void RecordOfTheStandInStationIsWrittenAndReadOnline()
        {
            // The gateway connects to localhost through the first registered driver. The PLC's
            // settings are then changed, and SetObject commits them.
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            _gateway = onlineMgr.AddGateway("Part041 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid controller = Add(plc, "80", "0000 0050", "PNController");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The services object is set up with the controller's guid and the station address the
            // record requests go to.
            object services = Create("PELTELOR.ElreVia.ProfinetIO.OnlineServices.ProfinetServices");
            Set(services, "MasterGuid", controller);
            Set(services, "SlaveAddress", StationAddress);

            object write = Record("RecordDataWriteCommand", 0x0100);
            Set(write, "WriteData", new byte[] { 0xCA, 0xFE, 0x00, 0x41 });
            byte[] reply = (byte[])Send(services, "RecordDataWriteService", "WriteRecordData", "RecordDataWriteCallback", write);
            // The 32-bit value at byte offset 8 of the reply must be zero after the write.
            Assert.Equal(0u, BitConverter.ToUInt32(reply, 8));

            reply = (byte[])Send(services, "RecordDataReadService", "ReadRecordData", "RecordDataReadCallback", Record("RecordDataReadCommand", 0x0100));
            Assert.Equal(0u, BitConverter.ToUInt32(reply, 8));
            // Reading index 0x0100 returns the four written bytes, starting at byte offset 32 of
            // the reply.
            Assert.Equal(new byte[] { 0xCA, 0xFE, 0x00, 0x41 }, reply.Skip(32).ToArray());

            reply = (byte[])Send(services, "RecordDataReadService", "ReadRecordData", "RecordDataReadCallback", Record("RecordDataReadCommand", 0x0200));
            // Index 0x0200 answers with a non-zero value at byte offset 8.
            Assert.Equal(0xDE80B000u, BitConverter.ToUInt32(reply, 8));
        }

        /// <summary>A PLC reached through the stand-in gateway, with a PROFINET IO controller; the controller's guid.</summary>
        private Guid OnlineController()
        {
            // Same setup as in the record test, shared by the scan tests.
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            _gateway = onlineMgr.AddGateway("Part041 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid controller = Add(plc, "80", "0000 0050", "PNController");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return controller;
        }

        /// <summary>
        /// Runs Scan for Devices on the selected node as the menu does, in a shown frame: the scan dialog that
        /// opens (it scans as it opens) is given to inspect and then closed with the result inspect gives.
        /// </summary>
        private void RunScanCommand(Guid node, Func<Form, DialogResult> inspectDialog)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Selecting the controller's node in the devices view makes the scan command act on
            // that controller.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(node) };
            bool bSeen = false;
            Stopwatch watch = Stopwatch.StartNew();
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // dialog's message loop while ExecuteBatch blocks.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // (the timer also ticks while the dialog waits for the scan's reply)
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                // The timer waits until the dialog lists a device, or until 5 seconds have passed,
                // so an empty result can still be inspected.
                if (dialog == null || (((IScanDialogService)dialog).ViewModel.ScannedDevices.Count == 0 && watch.ElapsedMilliseconds < 5000))
                    return;
                timer.Stop();
                bSeen = true;
                // Setting DialogResult closes the modal dialog, which lets ExecuteBatch return.
                dialog.DialogResult = inspectDialog(dialog);
            };
            timer.Start();
            IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
            // The command must be enabled for the selected node before it runs.
            Assert.True(scan.Enabled);
            scan.ExecuteBatch(scan.CreateBatchArguments());
            timer.Dispose();
            // bSeen stays false if no visible modal form was ever found before the command
            // returned.
            Assert.True(bSeen, "no scan dialog opened");
        }

        private static string Value(ScannerDeviceItem item, long lParameterId)
        {
            // Single fails if the parameter id is missing or appears twice.
            return item.AdditionalParams.Single(p => p.lParameterID == lParameterId).stValue;
        }

        [Fact]
        public void ScanOfTheControllerListsTheStandInStationAndAddsItUnderTheControllerByItsName()
        {
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // The station's description is installed for this test only and removed in finally.
            IDeviceIdentification stationId = repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPnStation.devdesc.xml"), null);
            try
            {
                Guid controller = OnlineController();

                RunScanCommand(controller, dialog =>
                {
                    ScannerDeviceItem station = ((IScanDialogService)dialog).ViewModel.ScannedDevices.Single();
                    Assert.Equal("pn-station-1", Value(station, ScanStationNameId));
                    Assert.Equal("192.168.0.2", Value(station, ScanIPId));
                    IEnumerable devices = (IEnumerable)dialog.GetType().GetProperty("Devices").GetValue(dialog);
                    Assert.Equal("Test PN Station", devices.Cast<IScannedDevice>().Single().DeviceTypeName);
                    return DialogResult.OK;
                });

                // The station is added below the controller under its station name (as an IEC identifier),
                // from its description, with the station name and IP address the scan found.
                IMetaObjectStub added = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, controller).SubObjectGuids
                    .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g)).Single();
                // The station name "pn-station-1" becomes the identifier "pn_station_1", with
                // hyphens turned into underscores.
                Assert.Equal("pn_station_1", added.Name);
                IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, added.ObjectGuid).Object;
                Assert.Equal("0x0041_0x0001", device.DeviceIdentification.Id);
                IParameterSet host = device.Connectors.Cast<IConnector>().Single(c => c.ModuleType == 81).HostParameterSet;
                Assert.Equal("'pn-station-1'", host.GetParameter(StationNameId).Value);
                // The IP address is stored in the host parameter as an array of its four numbers.
                Assert.Equal("[192, 168, 0, 2]", host.GetParameter(IPAddressId).Value);
            }
            finally
            {
                repository.RemoveDevice(stationId, null);
            }
        }

        [Fact]
        public void ScannedStationWithoutInstalledDescriptionIsListedAsAnError()
        {
            Guid controller = OnlineController();

            RunScanCommand(controller, dialog =>
            {
                // The station's vendor and product have no installed description, so it is listed
                // with an error and with those ids as its type name.
                IScannedDevice station = ((IEnumerable)dialog.GetType().GetProperty("Devices").GetValue(dialog)).Cast<IScannedDevice>().Single();
                Assert.True(station.DeviceError);
                Assert.Equal("Device description not found", station.DeviceName);
                Assert.Equal("Vendor-ID: 0x00000041, Product-ID: 0x00000001", station.DeviceTypeName);
                return DialogResult.Cancel;
            });

            // Cancel adds nothing under the controller.
            Assert.Empty(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, controller).SubObjectGuids);
        }

        /// <summary>A station name typed into the scan list is refused unless it is a PROFINET name (or empty).</summary>
        [Theory]
        [InlineData("pn-station-2", false)]
        [InlineData("", false)]
        [InlineData("line1.io-7", false)]
        [InlineData("PN-Station", true)]
        [InlineData("-station", true)]
        [InlineData("port-001", true)]
        [InlineData("192.168.0.9", true)]
        public void ScanListRefusesStationNamesThatAreNoProfinetNames(string stName, bool bRefused)
        {
            // CheckInput returns true when it refuses the text. Lowercase names with dots and
            // hyphens, and the empty text, pass. Uppercase, a leading hyphen, "port-001" and an
            // address in dotted numbers are refused.
            IDeviceScannerFactory factory = (IDeviceScannerFactory)ComponentManager.Singleton.CreateInstance(GUID_PNIOSCANFACTORY);
            DeviceScanAdditionalParameters stationName = new DeviceScanAdditionalParameters { lParameterID = ScanStationNameId, nIndex = 0 };

            Assert.Equal(bRefused, factory.CheckInput(stationName, stName));
        }

        [Fact]
        public void ScanListRefusesASubnetMaskThatIsNoAddress()
        {
            // The subnet mask is checked as an address: three parts are refused and four are
            // accepted.
            IDeviceScannerFactory factory = (IDeviceScannerFactory)ComponentManager.Singleton.CreateInstance(GUID_PNIOSCANFACTORY);
            DeviceScanAdditionalParameters mask = new DeviceScanAdditionalParameters { lParameterID = ScanSubnetMaskId, nIndex = 4 };

            Assert.True(factory.CheckInput(mask, "255.255.0"));
            Assert.False(factory.CheckInput(mask, "255.255.255.0"));
        }
    }
}
