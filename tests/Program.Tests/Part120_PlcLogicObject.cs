/*
 * Checks that adding a PLC whose target settings carry a fixed application name gives it exactly
 * one Plc Logic holding one application of that name, and that telling the Plc Logic factory again
 * about that Plc Logic adds nothing. The constructor starts the platform and creates a primary
 * project in a fresh temporary folder. InstallPlcWithFixedAppName edits a copy of the
 * single-application test device description and imports it, remembering its identification.
 * Dispose closes every open project, removes the imported device if there is one, then deletes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 120 PlcLogicObject: the Plc Logic that a PLC's description lists; its factory adds the first
    // Application, named as the target settings say.
    public class Part120_PlcLogicObject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid PlcLogicFactory = new Guid("{8ceeba4e-ac7a-4fbd-9415-bfb2d98668ab}");

        /// <summary>
        /// The GUID in N format gives 32 hex digits without dashes, so each test instance gets its
        /// own folder and project.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p120_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;

        public Part120_PlcLogicObject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "PlcLogic", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The open projects are closed before Directory.Delete, so their files inside the
            // folder are released first.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // This stays null when a test failed before the import finished, and then no removal
            // is attempted.
            if (_installed != null)
                repository.RemoveDevice(_installed, null);
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// This is set by InstallPlcWithFixedAppName and read by Dispose to remove the device
        /// again.
        /// </summary>
        PELTELOR.ElreVia.Core.Device.IDeviceIdentification _installed;

        /// <summary>Installs the single-application test PLC under another id, its target giving the
        /// applications the fixed name.</summary>
        string InstallPlcWithFixedAppName(string stFixedName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlcSingleApp.devdesc.xml"));
            // The copy gets its own id, so that it is told apart from the unmodified description;
            // the helper returns the same string for the add command.
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = "1000 0120";
            XmlElement setting = doc.CreateElement("setting");
            setting.SetAttribute("name", "fixed_app_name");
            setting.SetAttribute("type", "string");
            setting.InnerText = stFixedName;
            // SelectSingleNode returns null if the description has no runtime_features section,
            // and then AppendChild throws instead of adding the setting.
            doc.SelectSingleNode("//section[@name='runtime_features']").AppendChild(setting);
            string stFile = Path.Combine(_stFolder, "FixedAppName.devdesc.xml");
            doc.Save(stFile);
            // The edited copy is saved in the test folder and imported from there, leaving the
            // file in bin untouched.
            _installed = ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(stFile, null);
            return "1000 0120";
        }

        string[] ChildNames(Guid parent)
        {
            // Each sub-object guid of parent is resolved to its stub's name, keeping the order in
            // which the stub lists them.
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, parent).SubObjectGuids
                .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).Name).ToArray();
        }

        [Fact]
        public void FirstApplicationTakesTheFixedNameOfATargetWithOneApplication()
        {
            string stId = InstallPlcWithFixedAppName("MainApp");

            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", stId, "1.0.0.0", "PLC");

            // Single throws unless exactly one object is named PLC, so the add command must have
            // created one device.
            Guid plc = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single();
            Assert.Equal(new[] { "Plc Logic" }, ChildNames(plc));
            // The Plc Logic is the PLC's only child, as asserted on the line above, so Single
            // gives its guid.
            Guid plcLogic = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, plc).SubObjectGuids.Single();
            Assert.Equal(new[] { "MainApp" }, ChildNames(plcLogic));
            // Told again that the Plc Logic was created, the factory finds its application and adds none.
            ((IObjectFactory)ComponentManager.Singleton.CreateInstance(PlcLogicFactory)).ObjectCreated(_project.Handle, plcLogic);
            Assert.Equal(new[] { "MainApp" }, ChildNames(plcLogic));
        }
    }
}
