using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace Program.Tests
{
    /// <summary>
    /// A primary project with PLC > Plc Logic > Application of the test description, in which the
    /// tests of the language objects (methods, properties, interfaces) add objects as Add Object
    /// does: the factory made by its TypeGuid creates the object from the batch arguments that its
    /// wizard writes; the object manager adds it; the factory is told.
    /// </summary>
    public class LanguageObjectProject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        public static readonly Guid PouFactory = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        public static readonly Guid StFactory = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "lang_" + Guid.NewGuid().ToString("N"));

        public LanguageObjectProject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            Project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Objects", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
            Application = SystemInstances.ObjectMgr.GetAllObjects(Project.Handle, "Application").Single();
        }

        public IProject Project { get; private set; }

        public Guid Application { get; private set; }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        public Guid Add(Guid factoryGuid, Guid parent, string stName, params string[] args)
        {
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(Project.Handle, parent, Guid.NewGuid(), factory.Create(args), stName, -1);
            factory.ObjectCreated(Project.Handle, guid, args);
            return guid;
        }

        /// <summary>A POU in ST under the Application, as the POU wizard's batch arguments give it.</summary>
        public Guid AddPou(string stName, string stDeclaration)
        {
            return Add(PouFactory, Application, stName, Guid.Empty.ToString(), StFactory.ToString(), string.Empty, stDeclaration, "0");
        }

        public IMetaObject Read(Guid guid)
        {
            return SystemInstances.ObjectMgr.GetObjectToRead(Project.Handle, guid);
        }

        public Guid Child(Guid parent, string stName)
        {
            return SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, parent).SubObjectGuids
                .Single(g => SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, g).Name == stName);
        }

        public string[] Children(Guid parent)
        {
            return SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, parent).SubObjectGuids
                .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, g).Name).OrderBy(s => s).ToArray();
        }

        /// <summary>Saves, closes and opens the project again.</summary>
        public void Reopen()
        {
            string stPath = Project.Path;
            Project.Save();
            Project.Close();
            Project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
        }

        /// <summary>The entries of Add Object with the node selected, as its menu lists them.</summary>
        public string[] AddObjectEntries(Guid selected)
        {
            Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(Project.Handle, DevicesView).GetNode(selected) };
            return ((IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList)).Subcommands;
        }
    }
}
