using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The device model of the stand-in platform (stubs/DeviceObject): the device commands run in batch
    /// as the script driver of part 094 runs them, on devices made from the test descriptions installed
    /// in the repository of part 154; functional children come from parts 120 and 123; the target
    /// settings are those of the description.
    /// </summary>
    public class DeviceModel : IDisposable
    {
        private static readonly Guid GUID_ADD = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_INSERT = new Guid("{99c26731-71f6-42cd-8184-434991a5bbc2}");
        private static readonly Guid GUID_PLUG = new Guid("{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}");
        private static readonly Guid GUID_UPDATE = new Guid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}");

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "DeviceModel_" + Guid.NewGuid().ToString("N"));
        private readonly IProject _project;

        public DeviceModel()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestPlcSingleApp", "TestModbusTcpMaster", "TestSlotRack" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Devices", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private static void Run(Guid command, params string[] arguments)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(command, arguments);
        }

        private Guid Find(string stName)
        {
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private IMetaObject Read(Guid guid)
        {
            return SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, guid);
        }

        /// <summary>Adds a device of a test description at the top of the project, as `project.add` of a script does.</summary>
        private Guid AddTopLevel(string stName, string stType, string stId)
        {
            Run(GUID_ADD, _project.Handle.ToString(), Guid.Empty.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return Find(stName);
        }

        /// <summary>The names from the object down its first children, joined by " > ".</summary>
        private string Chain(Guid guid)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, guid);
            return mos.SubObjectGuids.Length == 0 ? mos.Name : mos.Name + " > " + Chain(mos.SubObjectGuids[0]);
        }

        [Fact]
        public void AddDeviceAddsThePlcWithPlcLogicAndApplication()
        {
            int nObjects = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length;
            Guid plc = AddTopLevel("PLC", "4096", "1000 0001");

            Assert.StartsWith("PLC > Plc Logic > Application", Chain(plc));
            IDeviceObject device = Assert.IsAssignableFrom<IDeviceObject>(Read(plc).Object);
            Assert.Equal("1000 0001", device.DeviceIdentification.Id);
            Assert.Equal("Test PLC", device.DeviceInfo.Name);
            // One Undo takes back the device with its children.
            SystemInstances.ObjectMgr.GetUndoManager(_project.Handle).Undo();
            Assert.Equal(nObjects, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length);
        }

        [Fact]
        public void InsertDevicePutsTheMasterAtTheIndexOfAFittingConnectorOnly()
        {
            Guid plc = AddTopLevel("PLC", "4096", "1000 0001");

            Run(GUID_INSERT, _project.Handle.ToString(), plc.ToString(), "0", "88", "0000 0088", "1.0.0.0", "Master");

            IMetaObject mo = Read(plc);
            Assert.Equal(0, ((IOrderedSubObjects)mo.Object).GetChildIndex(Find("Master")));
            Assert.Equal(1, ((IOrderedSubObjects)mo.Object).GetChildIndex(Find("Plc Logic")));
            // A PLC has no child connector of the PLC's PCI bus.
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() =>
                Run(GUID_INSERT, _project.Handle.ToString(), plc.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC2"));
            Assert.Contains("can't be inserted under 'PLC'", e.Message);
        }

        [Fact]
        public void PlugDeviceTurnsTheSlotIntoTheDevice()
        {
            Guid rack = AddTopLevel("Rack", "8000", "1000 0010");
            Guid slot1 = Find("Slot1"), slot2 = Find("Slot2");
            Assert.Null(Assert.IsAssignableFrom<ISlotDeviceObject>(Read(slot2).Object).GetDeviceObject());

            Run(GUID_PLUG, _project.Handle.ToString(), slot2.ToString(), "88", "0000 0088", "1.0.0.0", "Master");

            IMetaObject plugged = Read(slot2);
            Assert.Equal("Master", plugged.Name);
            Assert.Equal(88, ((ISlotDeviceObject)plugged.Object).GetDeviceObject().DeviceIdentification.Type);
            IConnector connector = ((IDeviceObject)Read(rack).Object).Connectors[0];
            Assert.Equal(new[] { slot1, slot2 }, connector.Adapters.OfType<ISlotAdapter>().Single().Modules);
        }

        [Fact]
        public void UpdateDeviceKeepsNameAndChildrenAndTakesTheNewTargetSettings()
        {
            Guid plc = AddTopLevel("PLC", "4096", "1000 0001");

            Run(GUID_UPDATE, _project.Handle.ToString(), "4096", "1000 0002", "1.0.0.0", plc.ToString());

            IDeviceObject device = (IDeviceObject)Read(plc).Object;
            Assert.Equal("1000 0002", device.DeviceIdentification.Id);
            Assert.StartsWith("PLC > Plc Logic > Application", Chain(plc));
            Assert.Equal(1, SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification)
                .GetIntValue("runtime_features\\max_number_of_apps", -1));
        }

        [Fact]
        public void AddDeviceWithoutInstalledDescriptionNamesTheId()
        {
            int nObjects = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length;
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => AddTopLevel("PLC", "4096", "9999 9999"));

            Assert.Contains("'9999 9999'", e.Message);
            Assert.Equal(nObjects, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length);
        }

        [Fact]
        public void DeviceSettingsAndParameterValuesStayAfterReopening()
        {
            Guid plc = AddTopLevel("PLC", "4096", "1000 0001");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            IDeviceObject4 device = (IDeviceObject4)mo.Object;
            device.SimulationMode = true;
            device.Disable = true;
            device.DeviceParameterSet.GetParameter(1001).Value = "'Node7'";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();

            IProject opened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            IDeviceObject4 reopened = (IDeviceObject4)SystemInstances.ObjectMgr.GetObjectToRead(opened.Handle, plc).Object;
            Assert.True(reopened.SimulationMode);
            Assert.True(reopened.Disable);
            Assert.Equal("'Node7'", reopened.DeviceParameterSet.GetParameter(1001).Value);
            Assert.Equal("10", reopened.DeviceParameterSet.GetParameter(1000).Value);
        }
    }
}
