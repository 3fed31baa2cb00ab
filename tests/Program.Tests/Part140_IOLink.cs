using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Editor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 140, IO-Link: joined at the program's start (its plug service is a system instance; its
    /// IODD converter and its connector editor factory are created by their TypeGuids).
    /// </summary>
    public class Part140_IOLink : IDisposable
    {
        private const string TestIodd = "Part140-TestSensor-20261213-IODD1.1.xml";
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_DEVICESCANNER = new Guid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        /// <summary>Where the editor keeps the value of index 64 (V_Setpoint): 10000 + 64 * 256 + subindex 0.</summary>
        private const long SetpointParameterId = 10000 + 64 * 256;

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part140_" + Guid.NewGuid().ToString("N"));
        private IDeviceIdentification _installed;
        private IProject _project;
        private MainFrame _frame;
        private IGateway _gateway;

        public Part140_IOLink()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            CloseFrame();
            if (_gateway != null)
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_installed != null && Repository.GetDevice(_installed) != null)
                Repository.RemoveDevice(_installed, null);
            Directory.Delete(_stFolder, true);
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

        /// <summary>A project with a PLC, the test IO-Link master in it and the installed test sensor on its first port.</summary>
        private Guid AddSensor(out Guid plc, out Guid master, string stSetpointMenuItems = null)
        {
            IDeviceIdentification id = InstallTestIodd(stSetpointMenuItems);
            foreach (string stFile in new[] { "TestPlc", "TestIOLinkMaster" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "IOLink", ProjectAttributes.Primary);
            plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            master = Add(plc, "160", "0000 0140", "1.0.0.0", "IOLink_Master");
            return Add(master, id.Type.ToString(), id.Id, id.Version, "Sensor");
        }

        /// <summary>The PLC communicates through a gateway on this machine (the stand-in device of stubs/native/GWClient.c).</summary>
        private void Connect(Guid plc)
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            _gateway = onlineMgr.AddGateway("Part140 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        /// <summary>Clicks the button of the editor's parameter page and waits for the services it starts.</summary>
        private static void Click(DeviceEditorView view, string stButton)
        {
            ((Button)ShowParameterPage(view).Controls.Find(stButton, true).Single()).PerformClick();
            Pump(200);
        }

        /// <summary>Brings the editor's parameter page to the front.</summary>
        private static Control ShowParameterPage(DeviceEditorView view)
        {
            Control page = view.ConnectorEditors.Pages.Single(p => p is ParameterPage).Control;
            for (Control c = page; c != null; c = c.Parent)
            {
                if (c is TabPage)
                    ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            }
            Pump(100);
            return page;
        }

        /// <summary>Opens the device's default editor in a shown main window, as a double click does.</summary>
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

        /// <summary>The parameter page with its parameter menu picked: the row of the variable in it.</summary>
        private static ITreeTableNode ParameterMenuRow(DeviceEditorView view, string stVariableId)
        {
            IEditorPage page = view.ConnectorEditors.Pages.Single(p => p is ParameterPage);
            ((RadioButton)page.Control.Controls.Find("rbParameterMenu", true).Single()).Checked = true;
            Pump(100);
            object model = typeof(ParameterPage).GetField("model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            ITreeTableNode menu = (ITreeTableNode)model.GetType().GetProperty("Sentinel").GetValue(model);
            return Enumerable.Range(0, menu.ChildCount).Select(i => menu.GetChild(i))
                .Single(n => n.GetType().Name == "VariableNode" && Variable(n).Id == stVariableId);
        }

        private static VariableInstance Variable(ITreeTableNode row)
        {
            return (VariableInstance)row.GetType().GetField("variableInstance").GetValue(row);
        }

        private static IDeviceRepository3 Repository
        {
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>
        /// Installs the test IODD as the Device Repository dialog does with the file filter of the
        /// IODD converter factory: the factory's converter converts it, the repository imports the
        /// description with the file's name (its folder holds the files the description names).
        /// stSetpointMenuItems, where given, replaces the Setpoint's reference in the parameter menu.
        /// </summary>
        private IDeviceIdentification InstallTestIodd(string stSetpointMenuItems = null)
        {
            string stPath = Path.Combine(_stFolder, TestIodd);
            File.Copy(Path.Combine(Platform.BinFolder, "Data", "IODD", TestIodd), stPath);
            if (stSetpointMenuItems != null)
                File.WriteAllText(stPath, File.ReadAllText(stPath).Replace("<VariableRef variableId=\"V_Setpoint\" />", stSetpointMenuItems));
            IDeviceDescriptionConverterFactory factory = ComponentManager.Singleton.PlugInCache
                .GetTypesFast(typeof(IDeviceDescriptionConverterFactory).FullName, null)
                .Select(g => (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(g))
                .Single(f => f.FileFilter.EndsWith("|*1.1.xml;*1.0.1.xml"));
            IDeviceDescriptionConverter converter = factory.Create();
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            Assert.Equal(1, converter.DeviceDescriptionCount);
            using (MemoryStream stream = new MemoryStream())
            {
                Assert.Equal("Test Sensor 4242", converter.GetDeviceDescription(0, stream));
                stream.Position = 0;
                _installed = Repository.ImportDevice(stream, Repository.Sources[0], stPath);
            }
            return _installed;
        }

        [Fact]
        public void IoddInstalledThroughTheConverterFactoryIsListedAsIOLinkDevice()
        {
            IDeviceIdentification id = InstallTestIodd();

            IDeviceDescription desc = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceIdentification.Equals(id));
            // Vendor 418 and device 4242 in hex; the IO-Link 1.1 device type.
            Assert.Equal("01a2001092", id.Id);
            Assert.Equal(0xA3, id.Type);
            Assert.Equal("Test Sensor 4242", desc.DeviceInfo.Name);
            Assert.Equal("Test Vendor", desc.DeviceInfo.Vendor);
        }

        /// <summary>The "All" filter of Device Repository > Install: the all-formats converter picks the IODD converter by the IODD's profile text.</summary>
        [Fact]
        public void IoddChosenWithTheAllFilterIsConvertedByTheIoddConverter()
        {
            string stPath = Path.Combine(_stFolder, TestIodd);
            File.Copy(Path.Combine(Platform.BinFolder, "Data", "IODD", TestIodd), stPath);
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}"));
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            Assert.Equal(1, converter.DeviceDescriptionCount);
            using (MemoryStream stream = new MemoryStream())
                Assert.Equal("Test Sensor 4242", converter.GetDeviceDescription(0, stream));
        }

        [Fact]
        public void SetpointSetOnTheParameterPageIsKeptAfterSaveAndReopen()
        {
            Guid plc, master;
            Guid sensor = AddSensor(out plc, out master);
            DeviceEditorView view = Open(sensor);
            Assert.Equal(new[] { "IOLinkDeviceInfoPage", "IOLinkParameterPage" }, view.ConnectorEditors.Pages.OfType<IEditorPageAppearance>().Select(p => p.PageIdentifier).Take(2));
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");
            Assert.Equal(new byte[] { 0, 100 }, Variable(setpoint).GetRawValue());

            // 500 as the raw value cell takes it (two bytes, high byte first).
            setpoint.SetValue(ColumnConfig.RAWVALUE, "[1,244]");
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, sensor).Object;
            Assert.Equal("[1,244]", device.Connectors.Cast<IConnector>().Single().HostParameterSet.GetParameter(SetpointParameterId).Value);
            Assert.Equal(new byte[] { 1, 244 }, Variable(ParameterMenuRow(Open(sensor), "V_Setpoint")).GetRawValue());
        }

        [Fact]
        public void SetpointWrittenOnlineIsReadBackFromTheDeviceOnThePort()
        {
            Guid plc, master;
            Guid sensor = AddSensor(out plc, out master);
            Connect(plc);
            DeviceEditorView view = Open(sensor);
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");

            // 600 written, the value in the editor set back to the default, then read from the device.
            setpoint.SetValue(ColumnConfig.RAWVALUE, "[2,88]");
            Click(view, "btnWrite");
            setpoint.SetValue(ColumnConfig.RAWVALUE, "[0,100]");
            Click(view, "btnRead");

            Assert.Equal(new byte[] { 2, 88 }, Variable(setpoint).GetRawValue());
            // (the message storage gives no list where the category has no messages)
            Assert.Null(SystemInstances.MessageStorage.GetMessages(IOLinkMessageCategory.Instance));
        }

        /// <summary>The Value cell edited in place with the part's numeric editor, written, set back to the default and read again.</summary>
        [Fact]
        public void SetpointTypedInTheValueCellIsWrittenAndReadBack()
        {
            Guid plc, master;
            Guid sensor = AddSensor(out plc, out master);
            Connect(plc);
            DeviceEditorView view = Open(sensor);
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");
            TreeTableView table = (TreeTableView)view.ConnectorEditors.Pages.Single(p => p is ParameterPage).Control.Controls.Find("treeTableView", true).Single();
            Click(view, "btnRead");

            TreeTableViewNode row = table.GetViewNode(setpoint);
            row.BeginEdit(ColumnConfig.VALUE);
            Pump(100);
            ((TextBox)table.Controls.Find("textBoxValue", true).Single()).Text = "600";
            row.EndEdit(ColumnConfig.VALUE, false);
            Click(view, "btnWrite");
            Click(view, "btnSetDefaults");
            Assert.Equal(new byte[] { 0, 100 }, Variable(setpoint).GetRawValue());
            Click(view, "btnRead");

            Assert.Equal(new byte[] { 2, 88 }, Variable(setpoint).GetRawValue());
        }

        /// <summary>F2 on the focused row opens the Value cell's editor, though Mono's list takes F2 (code 'q') for its search by typed text.</summary>
        [Fact]
        public void F2OnTheSetpointRowOpensItsValueEditor()
        {
            Guid plc, master;
            DeviceEditorView view = Open(AddSensor(out plc, out master));
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");
            TreeTableView table = (TreeTableView)ShowParameterPage(view).Controls.Find("treeTableView", true).Single();
            TreeTableViewNode row = table.GetViewNode(setpoint);
            row.Selected = true;
            row.Focus();
            Assert.Empty(table.Controls.Find("textBoxValue", true));

            // The key as the list gets it: its KeyDown handlers, Mono's own first.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table.Controls.OfType<ListView>().Single(), new object[] { new KeyEventArgs(Keys.F2) });
            Pump(100);

            Assert.Single(table.Controls.Find("textBoxValue", true));
        }

        /// <summary>A digit typed on the selected Setpoint row opens its Value editor and starts its text (the part's editor shows the value).</summary>
        [Fact]
        public void DigitTypedOnTheSetpointRowStartsItsValue()
        {
            Guid plc, master;
            DeviceEditorView view = Open(AddSensor(out plc, out master));
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");
            TreeTableView table = (TreeTableView)ShowParameterPage(view).Controls.Find("treeTableView", true).Single();
            TreeTableViewNode row = table.GetViewNode(setpoint);
            row.Selected = true;
            row.Focus();

            typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table.Controls.OfType<ListView>().Single(), new object[] { new KeyPressEventArgs('4') });
            Pump(100);

            Assert.Equal("4", table.Controls.Find("textBoxValue", true).Single().Text);
        }

        /// <summary>The Setpoint shown scaled in Hex, typed in lower case: b is a hex digit, and the hex text is the raw value as shown.</summary>
        [Fact]
        public void SetpointTypedInLowerCaseHexIsTakenAsItsRawValue()
        {
            Guid plc, master;
            DeviceEditorView view = Open(AddSensor(out plc, out master, "<VariableRef variableId=\"V_Setpoint\" gradient=\"0.5\" displayFormat=\"Hex\" />"));
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");
            TreeTableView table = (TreeTableView)ShowParameterPage(view).Controls.Find("treeTableView", true).Single();

            TreeTableViewNode row = table.GetViewNode(setpoint);
            row.BeginEdit(ColumnConfig.VALUE);
            Pump(100);
            ((TextBox)table.Controls.Find("textBoxValue", true).Single()).Text = "2bch";
            row.EndEdit(ColumnConfig.VALUE, false);

            Assert.Equal(new byte[] { 2, 188 }, Variable(setpoint).GetRawValue());
        }

        /// <summary>A menu that refers to a menu the IODD does not hold: the reference is left out, the rest of the parameter menu is shown.</summary>
        [Fact]
        public void MenuReferenceToAnUnknownMenuIsLeftOutOfTheParameterPage()
        {
            Guid plc, master;
            DeviceEditorView view = Open(AddSensor(out plc, out master, "<VariableRef variableId=\"V_Setpoint\" /><MenuRef menuId=\"M_Missing\" />"));

            Assert.Equal(new byte[] { 0, 100 }, Variable(ParameterMenuRow(view, "V_Setpoint")).GetRawValue());
        }

        /// <summary>The parameter menu restricts the read-write Setpoint to read only: its Direction cell shows ro.</summary>
        [Fact]
        public void SetpointRestrictedToReadOnlyInTheMenuIsShownReadOnly()
        {
            Guid plc, master;
            DeviceEditorView view = Open(AddSensor(out plc, out master, "<VariableRef variableId=\"V_Setpoint\" accessRightRestriction=\"ro\" />"));
            ITreeTableNode setpoint = ParameterMenuRow(view, "V_Setpoint");

            Assert.Equal("ro", setpoint.GetValue(ColumnConfig.DIRECTION));
        }

        [Fact]
        public void SetpointOutOfTheDevicesRangeIsRefusedWithTheIOLinkErrorText()
        {
            Guid plc, master;
            Guid sensor = AddSensor(out plc, out master);
            Connect(plc);
            DeviceEditorView view = Open(sensor);

            // 2000 is above the device's range (0 to 1000): error 16#80, additional code 16#30.
            ParameterMenuRow(view, "V_Setpoint").SetValue(ColumnConfig.RAWVALUE, "[7,208]");
            Click(view, "btnWrite");

            Assert.Equal(new[] { "Parameter 64.0: Parameter value out of range" },
                SystemInstances.MessageStorage.GetMessages(IOLinkMessageCategory.Instance).Select(m => m.Text));
        }

        [Fact]
        public void ScanOfTheMasterAddsTheSensorOnItsPort()
        {
            IDeviceIdentification id = InstallTestIodd();
            foreach (string stFile in new[] { "TestPlc", "TestIOLinkMaster" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "IOLinkScan", ProjectAttributes.Primary);
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "160", "0000 0140", "1.0.0.0", "IOLink_Master");
            Connect(plc);

            // Scan for Devices on the selected master, as the batch "device scan" runs it in the program's frame
            // (without dialog): all found are added.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
            IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
            Assert.True(scan.Enabled);
            scan.ExecuteBatch(new string[0]);

            IDeviceObject sensor = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids
                .Select(g => SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, g).Object).OfType<IDeviceObject>().Single();
            Assert.Equal(id, sensor.DeviceIdentification);
            Assert.Equal("Test Sensor 4242", sensor.DeviceInfo.Name);
        }

        [Fact]
        public void SignedValueWithoutValueListRangesFromTheLowestValueOfItsBitLength()
        {
            ValueItem range = Assert.Single(ValueItem.FromSimpleDatatype(null, new PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic.IntegerT(8), null));
            Assert.True(range.TestValue(-128L));
            Assert.False(range.TestValue(-129L));
        }

        [Fact]
        public void StartCreatesThePlugServiceAndTheConverterAndEditorFactory()
        {
            Assert.NotNull(SystemInstances.Get("PELTELOR.ElreVia.DeviceEditorIOLink.I_IOLinkDevicePlugService"));
            Assert.IsAssignableFrom<IDeviceDescriptionConverter>(
                ComponentManager.Singleton.CreateInstance(new Guid("{59A66A7A-BB9D-404A-A587-63B66DBEC605}")));
            Assert.IsAssignableFrom<IConnectorEditorFactory>(
                ComponentManager.Singleton.CreateInstance(new Guid("{74BBAEF2-A46C-4F2F-8460-C4F312037E6D}")));
        }
    }
}
