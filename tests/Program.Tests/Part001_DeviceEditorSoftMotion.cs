/*
 * Builds device trees in a fresh primary project and checks what the SoftMotion axis commands add,
 * and what the device editor then shows and stores. The constructor starts the platform, imports
 * seven device descriptions, swaps the engine's message service for a MessageRecorder and creates
 * the project in a folder of its own. Dispose closes the frame, restores the service, closes every
 * open project and deletes the folder. Devices are added by the add-device command and found back
 * by name. A command instance is created after the devices-view selection is set, and Open shows a
 * new frame kept in _frame until CloseFrame.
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
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 001 DeviceEditorSoftMotion: "Add SoftMotion DS402 axis" (and its light variant) on an EtherCAT
    // slave or CAN remote device, and the connector editor of the SoftMotion drives and encoders in the
    // stand-in device editor. Devices: TestMotionPlc (4102 = 16#1006) or TestPlc > TestEtherCATMaster >
    // TestEtherCATSlave (16#41); the axis' default module TestSMDriveEtherCAT (16#403), an encoder under it
    // TestSMEncoder (16#483).
    public class Part001_DeviceEditorSoftMotion : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_ADDAXIS = new Guid("{645705C7-5921-4059-BB72-F5DCC6A0BC64}");
        private static readonly Guid GUID_ADDAXISLIGHT = new Guid("{6BACCA9E-B0E1-4D69-934E-6AB2767471FA}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p001_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put the engine's own service back after the recorder has replaced
        /// it.
        /// </summary>
        private readonly IMessageService _messageService;
        /// <summary>
        /// Collects errors and informations instead of showing message boxes, so a command that
        /// reports does not block the run.
        /// </summary>
        private readonly MessageRecorder _messages = new MessageRecorder();
        private IProject _project;
        private MainFrame _frame;

        public Part001_DeviceEditorSoftMotion()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // Every device type the tests add must be in the repository first. Each description is
            // read by its file name from Data/Devices under the bin folder.
            foreach (string stFile in new[] { "TestPlc", "TestMotionPlc", "TestEtherCATMaster", "TestEtherCATSlave", "TestCANRemoteDevice", "TestSMDriveEtherCAT", "TestSMEncoder" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _messageService = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Motion", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The frame goes first, while the project it shows is still open. The loop then closes
            // every project, including one a test reopened, before the folder is deleted.
            CloseFrame();
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messageService);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            // No editor was opened, so there is nothing to close; Dispose and the reopening test
            // can therefore call this unconditionally.
            if (_frame == null)
                return;
            // The engine stops referring to the frame before the frame is disposed, so it never
            // holds a disposed form.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stType == "1155" ? "3.5.4.10" : "1.0.0.0", stName);
            // The new device is found back by its name, so names must be unique among devices.
            return Device(stName);
        }

        /// <summary>The device of the name (an EtherCAT master also gets a task of its name).</summary>
        private Guid Device(string stName)
        {
            // Filtering on the stub's object type drops non-device objects of the same name.
            // Single still throws when two devices share the name.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName)
                .Single(g => typeof(IDeviceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ObjectType));
        }

        /// <summary>A PLC of the type (4102 the motion controller) with an EtherCAT master and a slave under it.</summary>
        private Guid AddSlave(string stPlcType, string stPlcId, string stSuffix = "")
        {
            // The suffix keeps a second chain apart: "2" gives PLC2, Master2 and Slave2 beside
            // PLC, Master and Slave.
            Guid plc = Add(Guid.Empty, stPlcType, stPlcId, "PLC" + stSuffix);
            // Master type 64 and slave type 65 are 16#40 and 16#41, the same numbers as in their
            // id strings. The slave is returned.
            return Add(Add(plc, "64", "0000 0040", "Master" + stSuffix), "65", "0000 0041", "Slave" + stSuffix);
        }

        private IStandardCommand Select(Guid device, Guid command)
        {
            // The selection comes first. The command instance is created afterwards, and its
            // visibility and execution are queried with this node selected.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(device) };
            return (IStandardCommand)ComponentManager.Singleton.CreateInstance(command);
        }

        private IDeviceObject Device(Guid device)
        {
            return (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
        }

        private DeviceEditorView Open(Guid device)
        {
            // Each call makes a new frame and overwrites _frame, so a caller that opens twice
            // first closes the earlier frame with CloseFrame, as the scaling test does.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Assert.IsType fails on null, or on any view type other than DeviceEditorView that
            // the editor factory returns.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // Messages are pumped for 300 ms in 20 ms steps so the editor builds its pages before
            // the test reads them.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 300)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return view;
        }

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            // Searches all nested children. Single requires exactly one control of that name on
            // the page.
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        private static string[] PageIdentifiers(DeviceEditorView view)
        {
            // PageIdentifier is read by reflection on each page's runtime type, in the order the
            // editor holds the pages.
            return view.ConnectorEditors.Pages.Select(p => (string)p.GetType().GetProperty("PageIdentifier").GetValue(p, null)).ToArray();
        }

        private IParameterSet DriveParameters(Guid drive)
        {
            // The drive's parameters hang on its one connector of role Child. Single fails if the
            // drive has none or several.
            return Device(drive).Connectors.Cast<IConnector>().Single(c => c.ConnectorRole == ConnectorRole.Child).HostParameterSet;
        }

        /// <summary>Adds the DS402 axis under the slave; the drive that its slot holds.</summary>
        private Guid AddAxis(Guid slave)
        {
            // Asserting visibility first makes a hidden command fail here rather than later as an
            // empty slave. After the command, the slave must have exactly one sub-object, the
            // drive.
            IStandardCommand command = Select(slave, GUID_ADDAXIS);
            Assert.True(command.IsVisible(false));
            command.ExecuteBatch(new string[0]);
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave).SubObjectGuids.Single();
        }

        [Fact]
        public void AddedDS402AxisOpensItsDrivePagesAndKeepsAChangedScaling()
        {
            Guid slave = AddSlave("4102", "1006 0001");
            Guid drive = AddAxis(slave);

            // Connector 1000 of the slave is where the axis appears. The drive's own type is
            // checked on the drive object.
            IConnector axis = Device(slave).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1000);
            Assert.Equal(ConnectorRole.Parent, axis.ConnectorRole);
            Assert.Equal(0x4FF, axis.ModuleType);
            Assert.Equal("Common.SoftMotion.EtherCAT.DSP402", axis.Interface);
            Assert.Equal(0x403, Device(drive).DeviceIdentification.Type);

            DeviceEditorView view = Open(drive);
            Assert.Equal(new[] { "SM_Basic", "SM_ScalingMapping" }, PageIdentifiers(view));
            IEditorPage scaling = view.ConnectorEditors.Pages[1];
            Assert.Equal("360", Find<TextBox>(scaling, "tbUnits").Text);
            Find<TextBox>(scaling, "tbUnits").Text = "720";
            Find<TextBox>(scaling, "tbGearOutput2").Text = "2";
            // The view is closed before saving. The project is then saved, closed and opened
            // again, so the asserts read stored values rather than the editor's.
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            // The frame is closed only after the project, and before OpenProject.
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // 720 units a turn at a gear of 1:2 over 65536 increments: 720/131072 = 45/8192
            Assert.Equal("720", DriveParameters(drive).GetParameter(0x138D).Value);
            Assert.Equal("45", DriveParameters(drive).GetParameter(0x41C).Value);
            Assert.Equal("8192", DriveParameters(drive).GetParameter(0x41B).Value);
            // A new frame opens the reloaded drive, and its page must show the stored 720.
            Assert.Equal("720", Find<TextBox>(Open(drive).ConnectorEditors.Pages[1], "tbUnits").Text);
        }

        [Fact]
        public void ReloadingTheDriveEditorKeepsItsShownPages()
        {
            // the editor is loaded again (e.g. after the drive was renamed): the same two pages, the ones in the tabs
            DeviceEditorView view = Open(AddAxis(AddSlave("4102", "1006 0001")));
            IEditorPage scaling = view.ConnectorEditors.Pages[1];
            // Assert.Same proves that Reload keeps the page object itself, not only equal
            // identifiers.
            view.Reload();
            Assert.Equal(new[] { "SM_Basic", "SM_ScalingMapping" }, PageIdentifiers(view));
            Assert.Same(scaling, view.ConnectorEditors.Pages[1]);
        }

        [Fact]
        public void ZeroUnitsAreNoPositiveValueAndGiveAnInvalidRatio()
        {
            IEditorPage scaling = Open(AddAxis(AddSlave("4102", "1006 0001"))).ConnectorEditors.Pages[1];
            TextBox units = Find<TextBox>(scaling, "tbUnits");
            TextBox incs = Find<TextBox>(scaling, "tbInc");
            // The error providers are private fields of the text box's parent, read by field name
            // through reflection.
            Func<string, ErrorProvider> provider = stName => (ErrorProvider)units.Parent.GetType().GetField(stName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(units.Parent);

            // Setting Text validates at once. 0 sets both errors; 180 clears them, since an empty
            // string is ErrorProvider's no-error value.
            units.Text = "0";
            Assert.Equal("The value must be positive.", provider("epUnits").GetError(units));
            Assert.Equal("The ratio of units to increments is invalid.", provider("epInc").GetError(incs));
            units.Text = "180";
            Assert.Equal("", provider("epUnits").GetError(units));
            Assert.Equal("", provider("epInc").GetError(incs));
        }

        [Fact]
        public void AddAxisIsShownOnlyForASlaveOrCANDeviceWithoutAxisUnderAMotionController()
        {
            AddSlave("4102", "1006 0001");
            Guid master = Device("Master");
            // A master is neither a slave nor a CAN device, so the command stays hidden.
            Assert.False(Select(master, GUID_ADDAXIS).IsVisible(false));

            // The CAN device, type 18 (16#12), goes straight under the PLC of the first chain,
            // which has no suffix.
            Guid can = Add(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single(), "18", "0000 0012", "CANDevice");
            Assert.True(Select(can, GUID_ADDAXIS).IsVisible(false));
            Select(can, GUID_ADDAXIS).ExecuteBatch(new string[0]);
            Assert.Equal("Common.SoftMotion.CAN.DSP402", Device(can).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1000).Interface);
            // one axis a device, of either variant
            Assert.False(Select(can, GUID_ADDAXIS).IsVisible(false));
            Assert.False(Select(can, GUID_ADDAXISLIGHT).IsVisible(false));

            // the light variant needs no motion controller
            Guid slave = AddSlave("4096", "1000 0001", "2");
            // This PLC is type 4096, not the motion controller, so only the light variant shows.
            Assert.False(Select(slave, GUID_ADDAXIS).IsVisible(false));
            Assert.True(Select(slave, GUID_ADDAXISLIGHT).IsVisible(false));
        }

        [Fact]
        public void EncoderUnderTheDriveShowsItsScalingOnTheEncoderPage()
        {
            Guid drive = AddAxis(AddSlave("4102", "1006 0001"));
            // Type 1155 under the drive takes Add's version 3.5.4.10.
            Guid encoder = Add(drive, "1155", "0000 0002", "Encoder");

            DeviceEditorView view = Open(encoder);
            Assert.Equal(new[] { "SM_EncoderPage" }, PageIdentifiers(view));
            // 4096 increments for 360 units: the stored ratio 45/512
            Assert.Equal("4096", Find<TextBox>(view.ConnectorEditors.Pages[0], "tbInc").Text);
            Assert.Equal("360", Find<TextBox>(view.ConnectorEditors.Pages[0], "tbUnits").Text);
        }
    }
}
