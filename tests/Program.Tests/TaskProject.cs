/*
 * Builds, for each test, a primary project in its own temp folder whose device is a test PLC with
 * a rewritten description. The constructor loads TestPlc.devdesc.xml from bin/Data/Devices, gives
 * it an Id derived from the task limit, replaces its taskconfiguration settings, saves it, imports
 * it into the device repository, creates the project and adds the PLC through the Add Device
 * command. The helpers all address the current Project.Handle, which Reopen replaces with the
 * reopened project's. Dispose closes the engine's open projects, removes the imported descriptions
 * and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;

namespace Program.Tests
{
    /// <summary>
    /// A primary project with PLC > Plc Logic > Application of a variant of the test PLC whose target
    /// settings describe its tasks (taskconfiguration: one task at most, priorities 0..15, a system
    /// event), for the tests of the task configuration (146), the tasks (010) and their utilities (156).
    /// Objects are added as Add Object adds them: the factory made by its TypeGuid creates the object,
    /// the object manager adds it, the factory is told.
    /// </summary>
    public class TaskProject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        public static readonly Guid TaskConfigFactory = new Guid("{977AAA11-CA74-4883-9815-218B43EEE295}");
        public static readonly Guid TaskFactory = new Guid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}");
        static readonly Guid PouFactory = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        static readonly Guid StFactory = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
        /// <summary>
        /// The maxnumoftasks value must stay written exactly as "&gt;1&lt;" with this attribute
        /// text: the constructor swaps in nMaxTasks by replacing that literal fragment, and any
        /// other spelling would leave the limit at 1.
        /// </summary>
        const string TaskSettings =
            "<section name='taskconfiguration'>" +
            "<setting name='maxnumoftasks' type='integer'>1</setting>" +
            "<setting name='maxtaskpriority' type='integer'>15</setting>" +
            "<section name='systemevents'><section name='systemevent'>" +
            "<setting name='eventname' type='string'>StartDone</setting>" +
            "<setting name='description' type='string'>The application was started.</setting>" +
            "<setting name='component-id' type='string'>16#2</setting>" +
            "<setting name='event-id' type='string'>16#10001</setting>" +
            "<setting name='parameter-id' type='string'>1</setting>" +
            "<setting name='parameter-version' type='string'>16#100</setting>" +
            "<setting name='parameter-struct' type='string'>EVTPARAM_CmpApp</setting>" +
            "</section></section></section>";

        /// <summary>
        /// A new Guid per instance gives each project its own folder; Dispose deletes it
        /// recursively.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "task_" + Guid.NewGuid().ToString("N"));

        public TaskProject() : this(1)
        {
        }

        /// <summary>The PLC allows nMaxTasks tasks (a variant of its own, "1000 0146" with one task).</summary>
        public TaskProject(int nMaxTasks, Action<XmlDocument> edit = null)
        {
            // Platform.Start returns at once after its first call, so every TaskProject shares one
            // engine and component manager.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"));
            // The Id is derived from nMaxTasks. For example, 1 gives "1000 0146", 3 gives "1000
            // 2003" and 12 gives "1000 2012". The "000" format only pads, so 1000 gives "1000
            // 21000".
            string stId = nMaxTasks == 1 ? "1000 0146" : "1000 2" + nMaxTasks.ToString("000");
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = stId;
            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = TaskSettings.Replace("'maxnumoftasks' type='integer'>1<", "'maxnumoftasks' type='integer'>" + nMaxTasks + "<");
            // Any taskconfiguration section the description already has is removed first, so the
            // appended fragment is the only one; the ?. covers a description without such a
            // section.
            XmlNode own = doc.SelectSingleNode("//TargetSettings/section[@name='taskconfiguration']");
            own?.ParentNode.RemoveChild(own);
            doc.SelectSingleNode("//TargetSettings").AppendChild(fragment);
            // edit sees the document with the task settings already in place, so it can change or
            // remove them before the file is saved.
            edit?.Invoke(doc);
            string stFile = Path.Combine(_stFolder, "TaskPlc.devdesc.xml");
            doc.Save(stFile);
            // Recorded so that Dispose uninstalls it.
            Installed.Add(Repository.ImportDevice(stFile, null));
            Project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Tasks", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", stId, "1.0.0.0", "PLC");
            // Single throws unless the added PLC brings exactly one object named Application.
            Application = SystemInstances.ObjectMgr.GetAllObjects(Project.Handle, "Application").Single();
        }

        /// <summary>The descriptions the test installed, uninstalled at its end.</summary>
        public readonly List<IDeviceIdentification> Installed = new List<IDeviceIdentification>();

        private static IDeviceRepository Repository
        {
            // Looked up by the interface's full name on each access.
            get { return (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        public IProject Project { get; private set; }

        public Guid Application { get; private set; }

        public void Dispose()
        {
            // Closes every project the engine has open, not only this one.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            foreach (IDeviceIdentification id in Installed)
                Repository.RemoveDevice(id, null);
            Directory.Delete(_stFolder, true);
        }

        public Guid Add(Guid factoryGuid, Guid parent, string stName)
        {
            // A new factory instance is created from its Guid on each call.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(Project.Handle, parent, Guid.NewGuid(), factory.Create(), stName, -1);
            factory.ObjectCreated(Project.Handle, guid);
            return guid;
        }

        /// <summary>A POU in ST under the Application, as the POU wizard's batch arguments give it.</summary>
        public Guid AddPou(string stName, string stDeclaration)
        {
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(PouFactory);
            // The same array goes to Create and to ObjectCreated; stDeclaration is passed in it as
            // given.
            string[] args = { Guid.Empty.ToString(), StFactory.ToString(), string.Empty, stDeclaration, "0" };
            Guid guid = SystemInstances.ObjectMgr.AddObject(Project.Handle, Application, Guid.NewGuid(), factory.Create(args), stName, -1);
            factory.ObjectCreated(Project.Handle, guid, args);
            return guid;
        }

        /// <summary>
        /// Task Configuration (whose factory adds the first task, "Task") and PLC_PRG; the task becomes
        /// MainTask: cyclic, t#10ms, priority 1, calling PLC_PRG. Gives the task configuration.
        /// </summary>
        public Guid AddMainTask()
        {
            // PLC_PRG exists before the task is set to call it by name.
            AddPou("PLC_PRG", "PROGRAM PLC_PRG VAR x : INT; END_VAR");
            Guid config = Add(TaskConfigFactory, Application, "Task Configuration");
            // Child throws unless the factory created exactly one child named "Task".
            Guid task = Child(config, "Task");
            SystemInstances.ObjectMgr.RenameObject(Project.Handle, task, "MainTask");
            // The changes reach the project only when SetObject stores the modified object back.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(Project.Handle, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.KindOf = KindOfTask.Cyclic;
            taskObject.Interval = "t#10ms";
            taskObject.Priority = "1";
            taskObject.POUs.Add(taskObject.CreatePOU("PLC_PRG"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return config;
        }

        public T Read<T>(Guid guid)
        {
            return (T)SystemInstances.ObjectMgr.GetObjectToRead(Project.Handle, guid).Object;
        }

        public Guid Child(Guid parent, string stName)
        {
            // Single throws InvalidOperationException when no child, or more than one child, has
            // that name.
            return SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, parent).SubObjectGuids
                .Single(g => SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, g).Name == stName);
        }

        public string[] Children(Guid parent)
        {
            // The names are sorted with the default string comparer, so tests can compare the
            // result with a fixed array whatever order the children were added in.
            return SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, parent).SubObjectGuids
                .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(Project.Handle, g).Name).OrderBy(s => s).ToArray();
        }

        /// <summary>The entries of Add Object with the node selected, as its menu lists them.</summary>
        public string[] AddObjectEntries(Guid selected)
        {
            // Add Object's entries depend on the selection, so the node is first selected in the
            // Devices structured view of the project, and then a new list command reads its
            // subcommands.
            Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(Project.Handle, DevicesView).GetNode(selected) };
            return ((IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList)).Subcommands;
        }

        /// <summary>Saves, closes and opens the project again.</summary>
        public void Reopen()
        {
            // The path is read before Close, while Project still refers to the open project.
            string stPath = Project.Path;
            Project.Save();
            Project.Close();
            // Project now refers to the reopened project. The tests keep using object Guids such
            // as Application afterwards; TreeTableCells reads a text list by its Guid after
            // Reopen.
            Project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
        }
    }
}
