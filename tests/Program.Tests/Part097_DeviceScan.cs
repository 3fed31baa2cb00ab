/*
 * These tests drive Scan for Devices through its command and check what the scan dialog offers.
 * Each test imports the PLC and Modbus TCP master descriptions, creates a project, and replaces
 * the engine's message service with a recorder that Dispose puts back. RunScanCommand shows a new
 * frame and runs the command as a batch, and ExecuteBatch does not return while the modal scan
 * dialog is open. For that reason a WinForms timer looks for the dialog, hands it to the test's
 * inspection callback and then closes it by setting DialogResult. The gateway tests register a
 * localhost gateway with the online manager, point the PLC's communication settings at it, and
 * remove the gateway in finally. The last tests call the custom scan service, the identifier
 * builder and ByteData directly, without the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 097, the device scan: Scan for Devices (batch "device scan") on a device selected in the
    /// devices view opens the scan dialog where the device's description allows a scan; without a
    /// gateway the scan reports so. Devices are made from the test descriptions by Add Device.
    /// </summary>
    public class Part097_DeviceScan : IDisposable
    {
        private static readonly Guid GUID_DEVICESCANNER = new Guid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}");
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_INSERTDEVICE = new Guid("{99c26731-71f6-42cd-8184-434991a5bbc2}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        /// <summary>
        /// This exact text is compared both with the recorded error messages and with the message
        /// of DeviceConnectFailedException.
        /// </summary>
        private const string NO_GATEWAY = "There is currently no active gateway.";

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part097_" + Guid.NewGuid().ToString("N"));
        private readonly IProject _project;
        /// <summary>
        /// The engine's own message service is kept here so that Dispose can restore it, and the
        /// recorder in _messages keeps only the errors.
        /// </summary>
        private readonly IMessageService _originalMessages;
        private readonly RecordingMessageService _messages = new RecordingMessageService();
        private MainFrame _frame;

        public Part097_DeviceScan()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestModbusTcpMaster" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Scan", ProjectAttributes.Primary);
            // The original service has to be read before SetMessageService replaces it.
            _originalMessages = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_originalMessages);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            Directory.Delete(_stFolder, true);
        }

        private Guid AddPlc()
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
            // "PLC" is the only device added under that name, so Single finds it.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single();
        }

        /// <summary>Selects the device in the devices view, as a click in its navigator does.</summary>
        private void Select(Guid device)
        {
            // The selection is replaced by the device's single node in the devices view, and the
            // tests read the scan command's Enabled state and its target after making this
            // selection.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(device) };
        }

        /// <summary>Runs Scan for Devices as the menu does, in a shown frame; the scan dialog that opens is
        /// given to inspect and then closed with the result (OK copies the scanned devices).</summary>
        private void RunScanCommand(Action<Form> inspectDialog, DialogResult result = DialogResult.Cancel)
        {
            // An earlier frame is disposed, so each run starts in a newly shown frame.
            if (_frame != null)
                _frame.Dispose();
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            bool bSeen = false;
            // This is the WinForms timer, whose ticks run on the UI thread. The modal dialog's
            // message loop keeps pumping them while ExecuteBatch is blocked.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The first open form that is both modal and visible is taken as the scan dialog.
                // Until it appears, the tick returns and the timer waits for the next one.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                    return;
                // The timer is stopped before the inspection callback runs, so that the DoEvents
                // calls some callbacks make cannot start another tick for the same dialog.
                timer.Stop();
                bSeen = true;
                inspectDialog(dialog);
                // Setting DialogResult on a modal form closes it, and ExecuteBatch then returns.
                // With OK, the scanned devices are copied.
                dialog.DialogResult = result;
            };
            timer.Start();
            IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
            scan.ExecuteBatch(scan.CreateBatchArguments());
            timer.Dispose();
            // If the command returns without showing any modal dialog, bSeen stays false and the
            // test fails with this message.
            Assert.True(bSeen, "no dialog opened");
        }

        [Fact]
        public void ScanForDevicesOnAPlcThatAllowsItOpensTheScanDialog()
        {
            Guid plc = AddPlc();
            Select(plc);
            ICommand scan = SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
            // The command's batch words are "device" and "scan", and the command has to be enabled
            // for the selected PLC.
            Assert.Equal(new[] { "device", "scan" }, scan.BatchCommand);
            Assert.True(scan.Enabled);

            IObject root = null;
            RunScanCommand(dialog =>
            {
                Assert.IsAssignableFrom<IScanDialogService2>(dialog);
                // RootDevice is read by reflection from the dialog object.
                root = (IObject)dialog.GetType().GetProperty("RootDevice").GetValue(dialog);
            });

            Assert.Equal(plc, root.MetaObject.ObjectGuid);
        }

        [Fact]
        public void ScanForDevicesOnAPlcWithAGatewayListsTheModulesOfTheStandInDevice()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            // The first gateway parameter is set to "localhost" and the first available gateway
            // driver is used.
            IGateway gateway = onlineMgr.AddGateway("Part097 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            try
            {
                Guid plc = AddPlc();
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                // Gateway and address "0001" are set on the modifiable PLC and then stored, so the
                // scan connects through that gateway.
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                Select(plc);

                string[] scanned = null;
                // Each scanned device is reduced to "iDeviceType DeviceType" so that the whole
                // list can be compared in order.
                RunScanCommand(dialog => scanned = ((ScanControl)dialog.Controls.Find("scanControl1", true).Single()).ScannedDevices
                    .Select(d => d.iDeviceType + " " + d.DeviceType).ToArray());

                Assert.Equal(new[] { "64 0000 0157", "130 0000 0130", "80 0000 0050", "160 0000 0140" }, scanned);
                Assert.Empty(_messages.Errors);
            }
            finally
            {
                // The gateway belongs to the online manager rather than to the project, so it is
                // removed here even when an assertion fails.
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void CopyAllDevicesAddsTheScannedMastersAndKeepsThePlcLogic()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part097 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            try
            {
                Guid plc = AddPlc();
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                Select(plc);
                // The device's masters are copied as the installed descriptions of their types.
                IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
                // The four master descriptions are installed, so that copying can create a device
                // for each scanned master.
                foreach (string stFile in new[] { "TestEtherCATMaster157", "TestASiMaster", "TestPnController", "TestIOLinkMaster" })
                    repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
                string[] before = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plc).SubObjectGuids
                    .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).Name).ToArray();

                // OK once the scan has listed the device's four masters.
                RunScanCommand(dialog =>
                {
                    ScanControl control = (ScanControl)dialog.Controls.Find("scanControl1", true).Single();
                    System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                    // The loop pumps messages for up to 10 seconds until four devices are listed.
                    // If the time runs out, OK is still given and the child count check below
                    // fails.
                    while ((control.ScannedDevices == null || control.ScannedDevices.Count() < 4) && watch.ElapsedMilliseconds < 10000)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }
                }, DialogResult.OK);

                string[] children = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plc).SubObjectGuids
                    .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).Name).ToArray();
                // Exactly four children are added. Subset checks that every child name from before
                // the copy is still there.
                Assert.Equal(before.Length + 4, children.Length);
                Assert.Subset(new HashSet<string>(children), new HashSet<string>(before));
                Assert.Empty(_messages.Errors);
            }
            finally
            {
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void ACopyOfDevicesWithoutDescriptionsLeavesTheUndoStepsAsTheyWere()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part097 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            try
            {
                Guid plc = AddPlc();
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                // Three of the four masters' descriptions are installed, whatever the earlier tests left: the
                // first copy adds those three at the scanned positions, the second copy none.
                IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
                foreach (string stFile in new[] { "TestEtherCATMaster157", "TestASiMaster", "TestPnController", "TestIOLinkMaster" })
                {
                    IDeviceIdentification id = repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
                    // TestIOLinkMaster is imported and then removed, so it ends up uninstalled
                    // even if an earlier test left it installed. That leaves exactly three
                    // installed masters.
                    if (stFile == "TestIOLinkMaster")
                        repository.RemoveDevice(id, null);
                }
                // OK once the scan has listed the device's four masters.
                Action scanAndCopy = () =>
                {
                    Select(plc);
                    RunScanCommand(dialog =>
                    {
                        ScanControl control = (ScanControl)dialog.Controls.Find("scanControl1", true).Single();
                        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                        while ((control.ScannedDevices == null || control.ScannedDevices.Count() < 4) && watch.ElapsedMilliseconds < 10000)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(50);
                        }
                    }, DialogResult.OK);
                };
                scanAndCopy();
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                    _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC2");
                // PLC2 is the last undo step before the second copy. If that copy had pushed an
                // undo step of its own, Undo would take back that step instead and PLC2 would
                // remain.
                scanAndCopy();
                SystemInstances.ObjectMgr.GetUndoManager(_project.Handle).Undo();

                // The scan added nothing, so Undo takes back the step before it.
                Assert.Empty(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC2"));
            }
            finally
            {
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void ScanForDevicesIsOffForADeviceWhoseDescriptionDoesNotAllowIt()
        {
            Guid plc = AddPlc();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_INSERTDEVICE,
                _project.Handle.ToString(), plc.ToString(), "0", "88", "0000 0088", "1.0.0.0", "Master");
            Select(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Master").Single());

            Assert.False(SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER).Enabled);
        }

        [Fact]
        public void ScanningWithoutAGatewayReportsTheNoGatewayError()
        {
            Guid plc = AddPlc();
            Select(plc);

            // The value −1 shows that the callback never ran, because any run stores a count of 0
            // or more.
            int nErrorsWhileOpen = -1;
            RunScanCommand(dialog => nErrorsWhileOpen = _messages.Errors.Count);

            Assert.Equal(new[] { NO_GATEWAY }, _messages.Errors);
            // The dialog scans as it opens, so the error is there before it is closed.
            Assert.Equal(1, nErrorsWhileOpen);
        }

        [Fact]
        public void CustomScanServiceDoesNotConnectToADeviceWithoutGateway()
        {
            Guid plc = AddPlc();
            ICustomScanService service = (ICustomScanService)SystemInstances.Get("PELTELOR.ElreVia.DeviceScan.ICustomScanService");
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plc).Object;

            // Without gateway settings, Connect fails with the same text as the dialog's error.
            DeviceConnectFailedException e = Assert.Throws<DeviceConnectFailedException>(() => service.Connect(device));

            Assert.Equal(NO_GATEWAY, e.Message);
            // Once the connect has failed, opening the scan service with 0 throws
            // OnlineManagerException.
            Assert.Throws<OnlineManagerException>(() => service.OpenScanService(0));
        }

        [Theory]
        [InlineData("Drive", "Drive")]
        [InlineData("3 phase-A", "_3_phase_A")]
        [InlineData("a__b c", "a_b_c")]
        [InlineData("PROGRAM", "PROGRAM_")]
        public void ScannedNamesBecomeIecIdentifiers(string stName, string stIdentifier)
        {
            // The command component is created only to get its type, because BuildIecIdentifier is
            // invoked as a static method on a null target.
            Type scanner = ComponentManager.Singleton.CreateInstance(GUID_DEVICESCANNER).GetType();

            // As the cases show, a leading digit gets a "_" in front, spaces and hyphens become
            // "_", a run of underscores turns into one, and a name equal to PROGRAM gets a
            // trailing "_".
            Assert.Equal(stIdentifier, scanner.GetMethod("BuildIecIdentifier").Invoke(null, new object[] { stName }));
        }

        [Fact]
        public void TheScanDialogListsTheDevicesConfiguredUnderThePlc()
        {
            Guid plc = AddPlc();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_INSERTDEVICE,
                _project.Handle.ToString(), plc.ToString(), "0", "88", "0000 0088", "1.0.0.0", "Master");
            Select(plc);

            string[] configured = null;
            // Each configured device is given as "DeviceName Id", so the master inserted above is
            // expected as "Master 0000 0088".
            RunScanCommand(dialog => configured = ((ScanControl)dialog.Controls.Find("scanControl1", true).Single()).ConfigDevices
                .Select(d => d.DeviceName + " " + d.devIdent.Id).ToArray());

            Assert.Contains("Master 0000 0088", configured);
        }

        [Fact]
        public void AStringParameterReadFromTheDeviceEndsAtItsTerminator()
        {
            // The bytes hold "Drive", then a NUL, then more text. ReadString stops at the NUL, so
            // "old name" is not returned.
            ByteData data = new ByteData(System.Text.Encoding.ASCII.GetBytes("Drive\0old name"), PELTELOR.ElreVia.Core.LanguageModel.TypeClass.String, TargetByteOrder.LittleEndian);

            Assert.Equal("Drive", data.ReadString());
        }

        /// <summary>
        /// The recorder keeps only the messages given to Error. Warnings and information are
        /// dropped, and every Prompt returns the default result it is given.
        /// </summary>
        private class RecordingMessageService : IMessageService
        {
            public readonly List<string> Errors = new List<string>();

            public void Error(string stMessage) { Errors.Add(stMessage); }
            public void Warning(string stMessage) { }
            public void Information(string stMessage) { }
            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult) { return defaultResult; }

            public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
            {
                // The selection prompt gives back one false flag for each item, so nothing is
                // selected.
                selection = new bool[items.Length];
                return defaultResult;
            }

            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey) { return defaultResult; }
            public void ResetStoredResult(string stStoredResultKey) { }
        }
    }
}
