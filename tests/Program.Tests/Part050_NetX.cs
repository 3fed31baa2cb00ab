/*
 * Tests the netX connector page of the device editor and the task-mapping sorter against a project
 * created for each test. The constructor starts the platform, imports three device descriptions
 * into the repository and creates a primary project in a fresh temporary folder. Dispose closes
 * the main window if one is open, closes every open project and deletes the folder. Devices are
 * added through the add-device command and found again by name, so each name must be unique in the
 * project. OpenPage creates and shows a MainFrame that it stores in _frame; CloseFrame later
 * detaches it from the engine and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using Xunit;

namespace Program.Tests
{
    // Part 050 DeviceEditorNetX: the page of a netX connector (board, channel, auto init), opened as a
    // double click opens a device, and the task-mapping sorter (TypeGuid {D634EE64-...}) that merges the
    // I/O mappings below a netX master (the masters found by the system instance NetxInstances), which a build hands
    // each task's mappings.
    public class Part050_NetX : IDisposable
    {
        /// <summary>
        /// Ids of the add-device command, the task-mapping sorter component and the build command,
        /// in that order.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_IOMAPPING = new Guid("{D634EE64-827B-4519-B48C-950A39D0CFDF}");
        private static readonly Guid GUID_BUILD = new Guid("{A0DA4287-64ED-459e-81F0-98AB3667A58F}");

        /// <summary>
        /// A uniquely named folder per test instance, so that repeated runs do not share project
        /// files.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p050_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;

        public Part050_NetX()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // Every test adds devices of these types, so their descriptions must be in the
            // repository before any Add runs.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestNetxMaster", "TestNetxSlave" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            // The project is replaced later when a test reopens it from disk or uses a
            // TaskProject, which is why _project is not readonly.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "NetX", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            CloseFrame();
            // Closes every project the engine holds, not just _project. That covers the project
            // reopened in the save test and the TaskProject's project in the build test.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            if (_frame == null)
                return;
            // The engine's frame is cleared before the window is disposed, so the engine no longer
            // refers to the window once it is gone.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        /// <summary>
        /// Runs the add-device command with the project handle, the parent (Guid.Empty for a
        /// top-level device), position -1, type, id, a fixed version and the name, then finds the
        /// new object by its name. Single throws if the name already existed or the command added
        /// nothing.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private IDeviceObject Read(Guid device)
        {
            return (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
        }

        /// <summary>The netX page of the device's default editor in a shown main window.</summary>
        private IEditorPage OpenPage(Guid device, out DeviceEditorView view)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Opening with Guid.Empty is expected to give the device's default editor, and the
            // test fails unless that is a DeviceEditorView.
            view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // Messages are pumped for 300 ms so the view can build its connector pages before they
            // are searched.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 300)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Single: the device must have exactly one connector page whose identifier is
            // NetXPage.
            return view.ConnectorEditors.Pages.Single(p => ((IEditorPageAppearance)p).PageIdentifier == "NetXPage");
        }

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            // Searches the page's controls recursively by name; Single throws if no control, or
            // more than one, has that name.
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        [Fact]
        public void NetXPageKeepsBoardChannelAndAutoInitAfterSaveAndReopen()
        {
            // A PLC at top level with a netX master below it; the inner Add returns the PLC's
            // guid, which becomes the master's parent.
            Guid master = Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "50", "0000 0050", "Master");
            DeviceEditorView view;
            IEditorPage page = OpenPage(master, out view);
            // Auto init starts checked, so unchecking it is a real change that the save must keep.
            Assert.True(Find<CheckBox>(page, "autoInitCheckBox").Checked);
            Find<NumericUpDown>(page, "_numBoardNumber").Value = 2;
            Find<NumericUpDown>(page, "_numChannelNumber").Value = 3;
            Find<CheckBox>(page, "autoInitCheckBox").Checked = false;
            // Closing the view, saving, closing the project and the window, then reopening from
            // the same path makes the checks below read the device as loaded from disk.
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // The page's values live in the host parameter set of connector 1, each parameter's
            // Value as a string.
            IParameterSet host = Read(master).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
            Assert.Equal("2", host.GetParameter(0x70002002).Value);
            Assert.Equal("3", host.GetParameter(0x70002003).Value);
            Assert.Equal("TRUE", host.GetParameter(2147483650L).Value);
            // Opening the page again checks that the controls read those stored values back.
            page = OpenPage(master, out view);
            Assert.Equal(2, Find<NumericUpDown>(page, "_numBoardNumber").Value);
            Assert.Equal(3, Find<NumericUpDown>(page, "_numChannelNumber").Value);
            Assert.False(Find<CheckBox>(page, "autoInitCheckBox").Checked);
        }

        [Fact]
        public void NetXPageTakesTheNumbersTypedWhenTheEditorCloses()
        {
            Guid master = Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "50", "0000 0050", "Master");
            DeviceEditorView view;
            IEditorPage page = OpenPage(master, out view);
            // Typed into the boxes just set (Mono takes the first change of a box's text then for its own: no ValueChanged).
            Find<NumericUpDown>(page, "_numBoardNumber").Controls.OfType<TextBox>().Single().Text = "2";
            Find<NumericUpDown>(page, "_numChannelNumber").Controls.OfType<TextBox>().Single().Text = "3";
            // No save or reopen here: closing the view alone must write the typed text into the
            // parameters.
            _frame.CloseView(view);

            IParameterSet host = Read(master).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
            Assert.Equal("2", host.GetParameter(0x70002002).Value);
            Assert.Equal("3", host.GetParameter(0x70002003).Value);
        }

        /// <summary>
        /// A plain ITaskMapping whose properties the sorter reads and rewrites, so the test can
        /// check BitSize and DataType on the same instances afterwards.
        /// </summary>
        private class Mapping : ITaskMapping
        {
            public long ParameterId { get; set; }
            public int ParameterBitOffset { get; set; }
            public int BitSize { get; set; }
            public int BitOffset { get; set; }
            public int IecAddrBitOffset { get; set; }
            public bool MapToExisiting { get; set; }
            public string MappedAddress { get; set; }
            public string DataType { get; set; }
        }

        private class Info : ITaskMappingInfo
        {
            public IIoProvider IoProvider { get; set; }
        }

        /// <summary>
        /// Every entry uses parameter 100. A mapped address sets MapToExisiting, and the data type
        /// is BOOL for one bit and USINT otherwise. For example, Entry(8, 8, 24) is eight bits at
        /// parameter bit 8 and target bit 24.
        /// </summary>
        private static Mapping Entry(int nParameterBitOffset, int nBitSize, int nBitOffset, string stMappedAddress = null)
        {
            return new Mapping { ParameterId = 100, ParameterBitOffset = nParameterBitOffset, BitSize = nBitSize, BitOffset = nBitOffset,
                MapToExisiting = stMappedAddress != null, MappedAddress = stMappedAddress, DataType = nBitSize == 1 ? "BOOL" : "USINT" };
        }

        [Fact]
        public void CompressingAMastersMappingsMergesAdjacentBytesAndKeepsBits()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid slave = Add(Add(plc, "50", "0000 0050", "Master"), "51", "0000 0051", "Slave");
            // a and b follow each other at both ends (parameter bits 0 and 8, target bits 16 and
            // 24), while c's target bit 40 leaves a gap after b ends at bit 32. x and y map to the
            // same address and z to another.
            Mapping a = Entry(0, 8, 16), b = Entry(8, 8, 24), c = Entry(16, 8, 40), bit = Entry(24, 1, 48);
            Mapping x = Entry(32, 8, 0, "%IB10"), y = Entry(40, 8, 0, "%IB10"), z = Entry(48, 8, 0, "%IB12");
            // The list starts in reverse, so the expected order can only come from the sort and
            // not from the input order.
            List<ITaskMapping> mappings = new List<ITaskMapping> { bit, c, b, a, z, y, x };
            // One task info whose I/O provider is the slave's first connector, keyed to the list
            // that the sorter rewrites in place.
            Dictionary<ITaskMappingInfo, List<ITaskMapping>> taskMappings = new Dictionary<ITaskMappingInfo, List<ITaskMapping>>
            {
                { new Info { IoProvider = (IIoProvider)Read(slave).Connectors[0] }, mappings }
            };

            ISortTaskMapFactory factory = Assert.IsAssignableFrom<ISortTaskMapFactory>(ComponentManager.Singleton.CreateInstance(GUID_IOMAPPING));
            // The sorter is given the PLC device; it changes the list in place, dropping merged
            // entries and widening the ones that absorb them.
            factory.SortTaskMappings(Read(plc), taskMappings, true, Guid.NewGuid());

            // a and b lie next to each other in the parameter and at the target: one BYTE entry of 16 bits;
            // c leaves a gap at the target; x and y share their variable; the bit stays as it was, last.
            Assert.Equal(new ITaskMapping[] { a, c, x, z, bit }, mappings);
            // a now covers b's bits as well: 8 + 8 = 16, and its type becomes BYTE.
            Assert.Equal(16, a.BitSize);
            Assert.Equal("BYTE", a.DataType);
            Assert.Equal(8, c.BitSize);
            // x absorbed y, which maps to the same address: 8 + 8 = 16 bits.
            Assert.Equal(16, x.BitSize);
            Assert.Equal(1, bit.BitSize);
            Assert.Equal("BOOL", bit.DataType);
        }

        /// <summary>The task of the kind calls the program.</summary>
        private void SetTask(Guid task, KindOfTask kind, string stProgram)
        {
            // Opens the task for change, sets its kind, adds a call of the program to its POU list
            // and writes the object back.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.KindOf = kind;
            taskObject.POUs.Add(taskObject.CreatePOU(stProgram));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        [Fact]
        public void BuildGivesEachTasksChannelsToTheSorterAndTheDeviceTheirOrder()
        {
            // TaskProject(2) brings its own project, which replaces _project so that Add and Read
            // work on it.
            using (TaskProject tasks = new TaskProject(2))
            {
                _project = tasks.Project;
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single();
                Guid slave = Add(Add(plc, "50", "0000 0050", "Master"), "51", "0000 0051", "Slave");
                tasks.AddPou("PRG_A", "PROGRAM PRG_A VAR a : DWORD; r : BOOL; END_VAR");
                tasks.AddPou("PRG_B", "PROGRAM PRG_B VAR s : BYTE; END_VAR");
                // A task configuration is added under the application; its existing child named
                // Task serves as the first task, and TaskB is added beside it.
                Guid config = tasks.Add(TaskProject.TaskConfigFactory, tasks.Application, "Task Configuration");
                Guid taskA = tasks.Child(config, "Task");
                Guid taskB = tasks.Add(TaskProject.TaskFactory, config, "TaskB");
                SetTask(taskA, KindOfTask.Cyclic, "PRG_A");
                SetTask(taskB, KindOfTask.Freewheeling, "PRG_B");
                // Inputs and Ready are read by PRG_A, Status by PRG_B; Counter by no program: by the bus cycle task, the cyclic one.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, slave);
                // Parameters 100 and 102 are mapped to PRG_A's variables and 101 to PRG_B's, while
                // 103 gets no mapping.
                IParameterSet host = ((IDeviceObject)mo.Object).Connectors[0].HostParameterSet;
                host.GetParameter(100).IoMapping.VariableMappings.AddMapping("Application.PRG_A.a", false);
                host.GetParameter(101).IoMapping.VariableMappings.AddMapping("Application.PRG_B.s", false);
                host.GetParameter(102).IoMapping.VariableMappings.AddMapping("Application.PRG_A.r", false);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                // The build works on the active application, so it is set first.
                _project.ActiveApplication = tasks.Application;

                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_BUILD);

                // Task's channels as the master's options (16#0C) have 050 give them: the byte and larger ones not mapped to a
                // variable, those mapped to one, the bit last; then TaskB's.
                List<IIOTaskUsage> usages = ((IDeviceObject10)Read(slave)).GetTaskMappings(tasks.Application);
                // The order the build handed to the slave; each usage must name exactly one task,
                // or Single throws.
                Assert.Equal(new long[] { 103, 100, 102, 101 }, usages.Select(u => u.Parameter.Id));
                Assert.Equal(new[] { taskA, taskA, taskA, taskB }, usages.Select(u => u.UsedTasks.Single().TaskGuid));
                // The PLC reports the same parameter order as the slave.
                Assert.Equal(usages.Select(u => u.Parameter.Id), ((IDeviceObject10)Read(plc)).GetTaskMappings(tasks.Application).Select(u => u.Parameter.Id));
            }
        }
    }
}
