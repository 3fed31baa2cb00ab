/*
 * Tests which trace objects Add Object offers under PLCs with and without a trace manager, and
 * that a trace keeps its settings when the project is saved and reopened. The constructor starts
 * the platform, imports two device descriptions and creates a primary project in a new temp
 * folder. Dispose closes all open projects, including ones reopened by a test, and deletes that
 * folder. AddPlc, AddObjectEntries and Application are helpers used together: add a PLC, find its
 * application, select a node, then read the offered entries.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace Program.Tests
{
    // Part 086 TraceObject: "Trace" under an application, "Device Trace" under the PLC itself where its
    // target settings name a trace manager (trace\tracemanager of the stand-in PLC TestPlc).
    public class Part086_TraceObject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid TraceFactory = new Guid("{8AAB342B-2B2B-47c1-8735-10E4CF3C6D8E}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// The folder name is unique for each test instance, so tests never share project files.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;

        public Part086_TraceObject()
        {
            // The platform is started before the device repository or the engine is used.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // Both descriptions are imported so that PLCs with ids "1000 0001" and "1000 0002" can
            // be added.
            foreach (string stFile in new[] { "TestPlc", "TestPlcSingleApp" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Traces", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        Guid AddPlc(string stName, string stId)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", stId, "1.0.0.0", stName);
            // Single fails if another object already has stName as its name, so each PLC in a test
            // needs a unique name.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        string[] AddObjectEntries(Guid selected)
        {
            // The entries of Add Object depend on the selection, so the node is selected in the
            // devices view before the subcommands are read.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, DevicesView).GetNode(selected) };
            return ((IListCommand)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(AddObjectList)).Subcommands;
        }

        Guid Application(Guid plc)
        {
            // Picks the one "Application" whose grandparent is the given PLC. Single throws if
            // there is none or more than one.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application")
                .Single(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ParentObjectGuid).ParentObjectGuid == plc);
        }

        [Fact]
        public void DeviceTraceIsOfferedOnlyUnderAPlcWithATraceManager()
        {
            Guid withManager = AddPlc("PLC", "1000 0001");
            Guid without = AddPlc("Single", "1000 0002");

            // Entries are matched by prefix, so trailing text in an entry's caption does not
            // matter.
            Assert.Contains(AddObjectEntries(withManager), e => e.StartsWith("Device Trace"));
            Assert.DoesNotContain(AddObjectEntries(without), e => e.StartsWith("Device Trace"));
            // under an application the trace is offered where the PLC has a trace manager or several applications
            Assert.Contains(AddObjectEntries(Application(withManager)), e => e.StartsWith("Trace"));
            Assert.DoesNotContain(AddObjectEntries(Application(without)), e => e.StartsWith("Trace"));
            Assert.DoesNotContain(AddObjectEntries(Application(withManager)), e => e.StartsWith("Device Trace"));
        }

        [Fact]
        public void TraceUnderTheApplicationKeepsItsVariableAndRecordSettingsAfterReopening()
        {
            Guid app = Application(AddPlc("PLC", "1000 0001"));
            IObjectFactory factory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(TraceFactory);
            // The factory must accept the application as a parent before the trace is created
            // under it.
            Assert.True(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, app).Object));
            Guid trace = SystemInstances.ObjectMgr.AddObject(_project.Handle, app, Guid.NewGuid(), factory.Create(), "Trace", -1);
            // ObjectCreated is called only after AddObject, once the trace exists in the project.
            factory.ObjectCreated(_project.Handle, trace);

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, trace);
            ITraceObject6 to = (ITraceObject6)mo.Object;
            ITraceVariable tv = to.CreateTraceVariable();
            tv.stVariableName = "PLC_PRG.x";
            to.Record.VariableList.Add(tv);
            // Records every 5th cycle. The value is unsigned, so the reopened value is compared
            // with 5u.
            to.Record.uiEveryNCycles = 5;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The path is kept before Close so the project can be opened again from the same file.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            IProject project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            Guid reopened = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Trace").Single();
            ITraceObject6 loaded = (ITraceObject6)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, reopened).Object;
            // The record name equals the object name "Trace", although the test never sets
            // stRecordName.
            Assert.Equal("Trace", loaded.Record.stRecordName);
            Assert.Equal(new[] { "PLC_PRG.x" }, loaded.Record.VariableList.Cast<ITraceVariable>().Select(v => v.stVariableName));
            Assert.Equal(5u, loaded.Record.uiEveryNCycles);
        }
    }
}
