/*
 * Tests the AS-i master configuration page and the Scan AS-i dialog against the running platform.
 * The constructor gives each test a fresh temporary folder and a primary project, and imports the
 * PLC, master and slave device descriptions first. Dispose disposes any main window, closes every
 * open project and deletes the folder. Devices are added through the add-device command (Add,
 * AddMaster, AddMasterWithModuleNumber). Open shows the editor in a new MainFrame. Pump runs the
 * Windows Forms message loop so the page and dialog can build and react before their values are
 * read. The scan tests register a gateway to localhost and remove it again in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    // Part 028 DeviceEditorASInterface: the master configuration page of an AS-i master (connector module type
    // 130), opened as a double click opens a device (the stand-in device editor with the pages of the best
    // connector editor factory of each connector).
    public class Part028_ASInterface : IDisposable
    {
        /// <summary>
        /// Add runs the add-device command, and the scan tests run the Scan AS-i command. The scan
        /// tests select the master's node in the devices structured view before that command runs.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_SCANASI = new Guid("{9e09762c-94a5-4651-a413-1a614eeeed80}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// A new Guid in "N" form (32 hex digits, no dashes) gives every test instance its own
        /// folder. Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p028_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;
        private DeviceEditorView _view;

        public Part028_ASInterface()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // The three descriptions are imported before any device is added, because Add refers
            // to their type and id strings.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestASiMaster", "TestASiSlave" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            // The save test replaces _project with the reopened project.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "ASi", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The main window goes first, then every open project is closed, and only then is the
            // folder removed.
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            // Calling it again does nothing, since the first call leaves _frame null.
            if (_frame == null)
                return;
            // The engine's frame reference is cleared before the window is disposed, so the engine
            // holds no disposed frame.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>A PLC with an AS-i master under it.</summary>
        private Guid AddMaster()
        {
            // The inner call adds the PLC with an empty parent Guid. Its returned Guid becomes the
            // parent of the master.
            return Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "130", "0000 0130", "Master");
        }

        /// <summary>Opens the device's default editor in a shown main window: its one page, the master configuration.</summary>
        private IEditorPage Open(Guid device)
        {
            // A new frame is made on each call and set as the engine's frame before OpenEditorView
            // runs. Callers that open twice must run CloseFrame in between.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // Gives the view time to create its connector pages before they are read. _view is
            // kept so the save test can close it and the range test can read its object.
            Pump(300);
            _view = view;
            // Single fails if the editor shows no page or more than one.
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Assert.Equal("ASiMasterConfigPage", ((IEditorPageAppearance)page).PageIdentifier);
            return page;
        }

        private static void Pump(int nMilliseconds)
        {
            // Runs the message loop on the test thread for about nMilliseconds, calling DoEvents
            // and then sleeping 20 ms. Pump(300) therefore makes roughly 15 rounds, and Pump(0)
            // makes none.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            // Searches every nested control by Name. Single throws when no control or several
            // match, and the cast throws if the control has another type.
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        private IParameterSet Host(Guid device)
        {
            // Reads the master without taking it for change and returns the host parameter set of
            // its connector with id 1. In these tests, parameter 2 holds the module number and
            // parameter 1 the auto addressing flag.
            IDeviceObject master = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            return master.Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
        }

        [Fact]
        public void MasterConfigPageKeepsModuleNumberAndAutoAddressingAfterSaveAndReopen()
        {
            Guid master = AddMaster();
            IEditorPage page = Open(master);
            NumericUpDown moduleNumber = Find<NumericUpDown>(page, "moduleNumberNumericUpDown");
            CheckBox autoAddressing = Find<CheckBox>(page, "EnableAutoAddressingCheckBox");
            // A new master starts with module number 1, a maximum of 8, and auto addressing on.
            Assert.Equal(1m, moduleNumber.Value);
            Assert.Equal(8m, moduleNumber.Maximum);
            Assert.True(autoAddressing.Checked);

            moduleNumber.Value = 5;
            autoAddressing.Checked = false;
            // Lets the page handle the change events before its view is closed.
            Pump(100);
            _frame.CloseView(_view);
            // The path is taken before Close so that the same project file is reopened.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            // Clears _frame so the second Open can make a new frame. Dispose later disposes that
            // one.
            CloseFrame();
            // Later calls to Host and Open use the handle of the reopened project.
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // The reloaded master stores "5" for the number and "FALSE" for the unchecked box.
            Assert.Equal("5", Host(master).GetParameter(2).Value);
            Assert.Equal("FALSE", Host(master).GetParameter(1).Value);
            page = Open(master);
            Assert.Equal(5m, Find<NumericUpDown>(page, "moduleNumberNumericUpDown").Value);
            Assert.False(Find<CheckBox>(page, "EnableAutoAddressingCheckBox").Checked);
        }
        /// <summary>An AS-i master whose module number parameter holds the IEC literal.</summary>
        private Guid AddMasterWithModuleNumber(string stLiteral)
        {
            Guid master = AddMaster();
            // Takes the master for change, writes the literal into parameter 2 as text, and
            // commits it with SetObject without going through the page.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, master);
            ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet.GetParameter(2).Value = stLiteral;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return master;
        }

        [Fact]
        public void ModuleNumberGivenAsAHexLiteralIsShownAsItsValue()
        {
            // 16#7 is an IEC base-16 literal with the digit 7, so the page shows 7.
            Assert.Equal(7m, Find<NumericUpDown>(Open(AddMasterWithModuleNumber("16#7")), "moduleNumberNumericUpDown").Value);
        }

        [Fact]
        public void ModuleNumberOutOfTheParameterRangeShowsTheRangeError()
        {
            IEditorPage page = Open(AddMasterWithModuleNumber("9"));
            NumericUpDown moduleNumber = Find<NumericUpDown>(page, "moduleNumberNumericUpDown");
            // The page keeps its ErrorProvider in a non-public instance field, read here by
            // reflection. 9 is above the maximum of 8, so the message gives the range 1 to 8.
            ErrorProvider errors = (ErrorProvider)page.Control.GetType().GetField("errorProvider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page.Control);
            Assert.Equal("The value is not in range (1 to 8).", errors.GetError(moduleNumber));
        }
        /// <summary>A master whose module number range (here 1 to 200) goes beyond 100, with the number 150.</summary>
        [Fact]
        public void ModuleNumberAboveAHundredInItsRangeIsShownAsItIsAndNotChanged()
        {
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // Writes a copy of the master description into the test folder with Max 8 changed to
            // 200, then imports it. Masters added afterward get the wider range, and the copy is
            // deleted with the folder.
            string stOriginal = Path.Combine(Platform.BinFolder, "Data", "Devices", "TestASiMaster.devdesc.xml");
            string stWide = Path.Combine(_stFolder, "TestASiMaster.devdesc.xml");
            File.WriteAllText(stWide, File.ReadAllText(stOriginal).Replace("<Max>8</Max>", "<Max>200</Max>"));
            repository.ImportDevice(stWide, null);
            try
            {
                Guid master = AddMasterWithModuleNumber("150");
                // 150 lies inside 1 to 200 and appears unchanged.
                Assert.Equal(150m, Find<NumericUpDown>(Open(master), "moduleNumberNumericUpDown").Value);
                // Opening the page changes nothing: the device is not taken for change.
                Assert.False(SystemInstances.ObjectMgr.IsObjectToModify(_view.GetObjectToRead()));
            }
            finally
            {
                // Importing the original again restores the maximum of 8 for the other tests, even
                // when an assertion has failed.
                repository.ImportDevice(stOriginal, null);
            }
        }
        /// <summary>The scan's address cell edited (5 to 9, as the address editor gives it) and Change address: the rescan lists the slave at 9.</summary>
        [Fact]
        public void ChangedAddressOfAScannedSlaveIsListedByTheRescan()
        {
            // Registers a gateway to localhost through the first listed driver. It is removed in
            // finally so later tests don't find it.
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part028 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            Form dialog = null;
            try
            {
                Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
                Guid master = Add(plc, "130", "0000 0130", "Master");
                // The PLC is bound to that gateway and to device address 0001 before the scan.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
                // Selecting the master's node gives the Scan AS-i command its target.
                _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
                ((IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_SCANASI)).ExecuteBatch(new string[0]);
                Pump(300);
                // Found by Name among the open forms. Single fails if the dialog did not open
                // during the pump.
                dialog = Application.OpenForms.Cast<Form>().Single(f => f.Name == "DeviceScanForm");
                TreeTableView table = (TreeTableView)dialog.Controls.Find("_parametersTree", true).Single();
                // Reads column 0 of each top-level row as text, in row order.
                Func<string[]> addresses = () => Enumerable.Range(0, table.Model.Sentinel.ChildCount).Select(i => table.Model.Sentinel.GetChild(i).GetValue(0).ToString()).ToArray();
                Action<byte> change = address =>
                {
                    // Row 1 is the second row, which holds the slave at 5 after the first scan. It
                    // is selected, its address cell is set to the new byte, and Change address is
                    // clicked. addresses() then reads the table as the rescan left it.
                    ITreeTableNode row = table.Model.Sentinel.GetChild(1);
                    table.GetViewNode(row).Selected = true;
                    row.SetValue(0, address);
                    ((Button)dialog.Controls.Find("ReAddressButton", true).Single()).PerformClick();
                };

                change(9);
                // The first row keeps address 1 and the slave now reads 9.
                Assert.Equal(new[] { "1", "9" }, addresses());
                // (the stand-in bus keeps its slaves for the whole test run: the slave goes back to 5)
                change(5);
                Assert.Equal(new[] { "1", "5" }, addresses());
            }
            finally
            {
                // Closes the scan dialog if it is still open, including after a failed assertion.
                if (dialog != null && !dialog.IsDisposed)
                    dialog.Close();
                // Removes the gateway whether or not the test passed.
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void ScanAsiListsTheSlavesOfTheStandInBusAndAddsTheSelectedOneBelowTheMaster()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part028 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            Form dialog = null;
            try
            {
                Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
                Guid master = Add(plc, "130", "0000 0130", "Master");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // Scan AS-i on the selected master, as its context menu runs it: the dialog scans at once.
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
                _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
                IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_SCANASI);
                // The command is enabled once the master node is selected.
                Assert.True(scan.Enabled);
                scan.ExecuteBatch(new string[0]);
                Pump(300);
                dialog = Application.OpenForms.Cast<Form>().Single(f => f.Name == "DeviceScanForm");
                TreeTableView table = (TreeTableView)dialog.Controls.Find("_parametersTree", true).Single();
                ITreeTableNode[] rows = Enumerable.Range(0, table.Model.Sentinel.ChildCount).Select(i => table.Model.Sentinel.GetChild(i)).ToArray();
                // Joins each row's six columns with spaces. The slave's row reads 5 0 1 F F.
                Assert.Equal(new[] { "1 7 F F E New", "5 0 1 F F New" }, rows.Select(r => string.Join(" ", Enumerable.Range(0, 6).Select(c => r.GetValue(c)))).ToArray());

                // The slave at address 5, selected and copied to the project: a generic slave below the master.
                table.GetViewNode(rows[1]).Selected = true;
                // Lets the dialog react to the selection before the copy button is clicked.
                Pump(100);
                ((Button)dialog.Controls.Find("_btCopyAllProject", true).Single()).PerformClick();
                Pump(100);
                // The copied slave is the one device object among the master's sub-objects. Single
                // fails if none or several were added.
                IDeviceObject slave = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids
                    .Select(g => SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, g).Object).OfType<IDeviceObject>().Single();
                Assert.Equal("0000 0131", slave.DeviceIdentification.Id);
                IParameterSet asi = slave.Connectors.Cast<IConnector>().Single(c => c.ModuleType == 131).HostParameterSet;
                // Its connector of module type 131 holds parameters 1 to 5 with the row's values.
                // The table's hex F is stored as 15.
                Assert.Equal(new[] { "5", "0", "1", "15", "15" }, new long[] { 1, 2, 3, 4, 5 }.Select(id => asi.GetParameter(id).Value).ToArray());
            }
            finally
            {
                if (dialog != null && !dialog.IsDisposed)
                    dialog.Close();
                // Removes the gateway whether or not the test passed.
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }
    }
}
