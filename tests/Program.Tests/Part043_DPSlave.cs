/*
 * Tests the PROFIBUS DP slave support: its configuration page, its parameters after save and
 * reopen, and the I/O size check at build. Each test imports four device descriptions from the
 * Data/Devices folder under BinFolder and creates a primary project in a fresh temp folder.
 * Dispose closes the frame and every open project, then deletes that folder. Devices are added by
 * running the add-device command with string arguments and found again by their name. Editor tests
 * show a MainFrame, open the device's editor view, and pump the WinForms message loop so that
 * control changes reach the parameters. Build tests compile the application and keep the error
 * messages of the build category.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 043 DeviceEditorProfibusSlave: the controller as a PROFIBUS DP slave (a device whose child connector
    // has module type 34, under a PLC; its modules under its parent connector of module type 37). Its page opens
    // in the stand-in device editor; its system service checks the modules' I/O sizes before each compile.
    public class Part043_DPSlave : IDisposable
    {
        /// <summary>
        /// GUID_ADDDEVICE is run through the command manager. BuildCategoryGuid is compared with
        /// each message category's type guid.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid BuildCategoryGuid = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");

        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p043_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;

        public Part043_DPSlave()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestDpSlave", "TestDpSlaveCompact", "TestDpSlaveModule" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "DPSlave", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            if (_frame == null)
                return;
            // The engine's frame is cleared before disposing, so the engine never points at a
            // disposed frame. Nulling _frame makes a second call, such as Dispose after a test's
            // own CloseFrame, do nothing.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            // Single throws unless exactly one object in the project has this name.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private Guid AddSlave()
        {
            // The PLC of type 4096 goes at the project root (empty parent guid), and the slave of
            // type 34 goes under it.
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            return Add(plc, "34", "0000 0022", "DPSlave");
        }

        private DeviceEditorView Open(Guid device)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // IsType fails the test if the editor opened for the device is not a DeviceEditorView.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // 300 ms of pumping lets the view build its pages before they are read.
            Pump(300);
            return view;
        }

        /// <summary>
        /// Calls DoEvents every 20 ms until the time is up, so queued events such as value-changed
        /// handlers run on the test thread.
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

        private static NumericUpDown Address(IEditorPage page)
        {
            // Searches child controls recursively by name; Single requires exactly one match.
            return (NumericUpDown)page.Control.Controls.Find("addressNumericUpDown", true).Single();
        }

        private IParameterSet Host(Guid device)
        {
            IDeviceObject slave = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            // The host parameter set of the device's only connector with module type 34; Single
            // throws if there is none or more than one.
            return slave.Connectors.Cast<IConnector>().Single(c => c.ModuleType == 34).HostParameterSet;
        }

        [Fact]
        public void ConfigPageKeepsTheStationAddressAfterSaveAndReopen()
        {
            Guid slave = AddSlave();
            // The engine's message service is a MessageRecorder here; its information count is
            // taken before the editor opens.
            int nInformations = ((MessageRecorder)SystemInstances.Engine.MessageService).Informations.Count;
            DeviceEditorView view = Open(slave);
            // The modular station's page binds its lengths (244 bytes) without an exception told.
            Assert.Equal(nInformations, ((MessageRecorder)SystemInstances.Engine.MessageService).Informations.Count);
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Assert.Equal("DPSlaveDeviceConfigPage", ((IEditorPageAppearance)page).PageIdentifier);
            // A new slave shows station address 2.
            Assert.Equal(2, Address(page).Value);

            // The new address is pumped and the view closed before saving, so the value reaches
            // the parameter.
            Address(page).Value = 17;
            Pump(100);
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            // The device guid stays valid after reopening the project from its path.
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // Parameter 100 holds the address as a string.
            Assert.Equal("17", Host(slave).GetParameter(100).Value);
            Assert.Equal(17, Address(Open(slave).ConnectorEditors.Pages.Single()).Value);
        }

        [Fact]
        public void ConfigPageOffersTheBaudRatesAndKeepsTheOneChosen()
        {
            Guid slave = AddSlave();
            DeviceEditorView view = Open(slave);
            ComboBox baudrate = (ComboBox)view.ConnectorEditors.Pages.Single().Control.Controls.Find("baudrateComboBox", true).Single();
            // Nine baud rates are offered, with "1500" shown by default.
            Assert.Equal(9, baudrate.Items.Count);
            Assert.Equal("1500", baudrate.Text);

            // Index 8 is the last entry; it is stored in parameter 101 as "12000000" once the view
            // closes.
            baudrate.SelectedIndex = 8;
            Pump(100);
            _frame.CloseView(view);

            Assert.Equal("12000000", Host(slave).GetParameter(101).Value);
        }

        [Fact]
        public void DeletingTheSlaveWhoseEditorHoldsAChangeClosesTheEditor()
        {
            Guid slave = AddSlave();
            DeviceEditorView view = Open(slave);
            Address(view.ConnectorEditors.Pages.Single()).Value = 17;
            Pump(100);

            // Removed while the editor still holds the unsaved address change; the frame must drop
            // the view.
            SystemInstances.ObjectMgr.RemoveObject(_project.Handle, slave);

            Assert.DoesNotContain(view, _frame.GetEditorViews());
        }

        private static IMessage[] Build(Guid application)
        {
            SystemInstances.LanguageModelMgr.Compile(application);
            // First throws if no category carries the build guid. Only messages of Error severity
            // are returned.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.First(c => TypeGuidAttribute.FromObject(c).Guid == BuildCategoryGuid);
            return SystemInstances.MessageStorage.GetMessages(category).Where(m => m.Severity == Severity.Error).ToArray();
        }

        [Fact]
        public void ModuleWith300InputBytesGivesTheMaximumInputsErrorAtBuild()
        {
            Guid slave = AddSlave();
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            // A slave without modules builds without errors.
            Assert.Empty(Build(application));

            // The type 37 module named Inputs300 produces exactly one error, attached to the slave
            // object.
            Add(slave, "37", "0000 0025", "Inputs300");
            IMessage error = Build(application).Single();
            Assert.Equal("The inputs of the DP slave exceed the maximum of 244 bytes.", error.Text);
            Assert.Equal(slave, error.ObjectGuid);
        }

        [Fact]
        public void NewCompactStationGetsItsInputAndOutputBytesAndAModularOneNone()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid compact = Add(plc, "34", "0000 0023", "Compact");
            // A compact station (id "0000 0023") gets four input parameters (1000 to 1003) and two
            // outputs (2000, 2001). A modular one ("0000 0022") gets no I/O parameters.
            Guid modular = Add(plc, "34", "0000 0022", "Modular");

            IParameter[] io = Host(compact).Cast<IParameter>().Where(p => p.ChannelType != ChannelType.None).ToArray();
            Assert.Equal(new long[] { 1000, 1001, 1002, 1003 }, io.Where(p => p.ChannelType == ChannelType.Input).Select(p => p.Id).ToArray());
            Assert.Equal(new long[] { 2000, 2001 }, io.Where(p => p.ChannelType == ChannelType.Output).Select(p => p.Id).ToArray());
            Assert.Empty(Host(modular).Cast<IParameter>().Where(p => p.ChannelType != ChannelType.None));
        }

        /// <summary>The arrows of a size box step through the allowed sizes from the one typed in.</summary>
        [Fact]
        public void SizeArrowStepsFromTheSizeTypedIn()
        {
            // The size box type is loaded by name; GetType with true throws if it is missing.
            Type type = System.Reflection.Assembly.Load("PELTELOR.ElreVia.DeviceEditorProfibusSlave").GetType("PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages.ExtNumericUpDown", true);
            // Passing true to CreateInstance lets it use a non-public constructor.
            using (NumericUpDown sizes = (NumericUpDown)Activator.CreateInstance(type, true))
            {
                type.GetMethod("RestrictValues").Invoke(sizes, new object[] { new ushort[] { 8, 16, 32, 64 }, (ushort)8 });
                sizes.Value = 32;
                // From 32, the up arrow goes to the next allowed size, 64, not to 33.
                sizes.UpButton();
                Assert.Equal(64m, sizes.Value);
            }
        }
    }
}
