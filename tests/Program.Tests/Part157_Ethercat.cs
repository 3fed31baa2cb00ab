/*
 * Runs the EtherCAT support end to end inside the started platform, using xUnit, which builds a
 * new instance of this class for each test, so each test runs the constructor and Dispose. The
 * constructor imports the PLC and master descriptions, installs the slave description through the
 * converter and creates a fresh project in its own temporary folder. Each test then builds a
 * device tree of PLC, master and slave through Add, and checks editor pages, PDOs, the I/O mapping
 * grid, undo and redo, builds, a bus scan or a login. The fields _project and _frame are shared by
 * the helpers and Dispose; _frame is null whenever no frame is open.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorEthercat;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    // Part 157 Ethercat: an EtherCAT slave description (ESI) installed through the device repository's
    // converter of all formats, a master and that slave added under the test PLC, their connector editors
    // opened as a double click opens a device, the slave's PDOs as the EtherCAT editors read them; online, the
    // scan of the master finds the stand-in device's EtherCAT slave (stubs/native/GWClient.c) and its objects are read.
    public class Part157_Ethercat : IDisposable
    {
        /// <summary>
        /// Command id that Add runs through the command manager. The command takes all its
        /// arguments as strings.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        /// <summary>
        /// Component id that InstallDescription creates and casts to a converter; the code treats
        /// it as accepting any supported description format.
        /// </summary>
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");
        /// <summary>
        /// Command id that the two scan tests fetch from the command manager and run in batch mode,
        /// with no arguments.
        /// </summary>
        private static readonly Guid GUID_DEVICESCANNER = new Guid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}");
        /// <summary>
        /// Structured view from which the scan tests take the master's node, so that the master
        /// becomes the project's selection before the scan runs.
        /// </summary>
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// A new GUID per instance gives every test its own folder for project files and
        /// description copies; Dispose deletes the folder recursively.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p157_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Reassigned when a test saves, closes and reopens the project, so later steps and Dispose
        /// work on the reopened project.
        /// </summary>
        private IProject _project;
        /// <summary>
        /// Null whenever no frame is open; CloseFrame relies on this to return early.
        /// </summary>
        private MainFrame _frame;
        /// <summary>
        /// Identity returned by the repository import of the default slave description; the tests
        /// add the slave with it, and Dispose removes it.
        /// </summary>
        private readonly IDeviceIdentification _slaveId;

        /// <summary>
        /// Order matters here: the platform starts before any repository access, and the folder
        /// exists before InstallDescription copies a file into it. The PLC and master descriptions
        /// must be in the repository before Add can insert those devices.
        /// </summary>
        public Part157_Ethercat()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            foreach (string stFile in new[] { "TestPlc", "TestEtherCATMaster", "TestEtherCATMaster157" })
                Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            // The slave goes through the converter and is not imported as a device description
            // directly, unlike the three files above.
            _slaveId = InstallDescription();
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "EtherCAT", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // Clears Engine.Frame and disposes any editor frame that a failing test left open,
            // before its project is closed.
            CloseFrame();
            // Closes every open project, including one a test reopened, before its files are
            // deleted together with the folder.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            // Removes only the description installed by the constructor; the test that installs a
            // second one removes it in its own finally block.
            Repository.RemoveDevice(_slaveId, null);
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Looks up the service registered under the full name of IDeviceRepository and casts it to
        /// IDeviceRepository3; the cast throws if the registered instance lacks that interface.
        /// </summary>
        private static IDeviceRepository3 Repository
        {
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>Installs the test description (or the text given) as the Device Repository installs a file (through the converter of all formats).</summary>
        private IDeviceIdentification InstallDescription(string stXml = null)
        {
            // The default and the custom text use different file names, so a second description
            // does not overwrite the first one's copy. File.Copy throws if its target exists, so
            // the default can be installed only once per instance.
            string stPath = Path.Combine(_stFolder, stXml == null ? "Part157Slave.xml" : "Part157Slave2.xml");
            if (stXml == null)
                File.Copy(Path.Combine(Platform.BinFolder, "Data", "EtherCAT", "Part157Slave.xml"), stPath);
            else
                File.WriteAllText(stPath, stXml);
            // The converter turns the file into a device description that the repository can
            // import.
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            // Import returns false for content it cannot read, and the assertion then fails the
            // test; the file stream is closed right after the import.
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            // Exactly one converted description is expected, and it is read at index 0.
            Assert.Equal(1, converter.DeviceDescriptionCount);
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                // Writing leaves the stream at its end; without the rewind, ImportDevice would
                // start reading at the end and get nothing.
                stream.Position = 0;
                // Imports into the repository's first source, with the test folder as the third
                // argument, and returns the identity that Add later needs.
                return Repository.ImportDevice(stream, Repository.Sources[0], _stFolder);
            }
        }

        /// <summary>
        /// Safe to call twice: the field is set to null after disposal, so a second call returns
        /// early. Engine.Frame is cleared before the frame is disposed.
        /// </summary>
        private void CloseFrame()
        {
            if (_frame == null)
                return;
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        /// <summary>
        /// Adds a device under the given parent, or at top level when the parent is Guid.Empty, at
        /// position "-1". It then finds the new object by name. Because a master's bus task gets
        /// the same name, the match is narrowed to objects whose type is an IDeviceObject. For
        /// example, "EtherCAT_Master" matches both the master and its task, and only the master is
        /// returned. Single throws if no device, or more than one, has the name, so device names
        /// must be unique within a test.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            // (the EtherCAT notification gives a master its bus task of the same name)
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName)
                .Single(g => typeof(IDeviceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ObjectType));
        }

        /// <summary>
        /// Opens a frame and the device's editor, then returns the names of its connector pages.
        /// The frame is closed before returning, so callers can call this again for another device.
        /// </summary>
        private string[] Pages(Guid device)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Assert.IsType fails the test if the editor opened for a device is not a
            // DeviceEditorView.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps the Windows message queue for about 300 ms, sleeping 20 ms each round (about
            // 15 rounds), before the page names are read.
            while (watch.ElapsedMilliseconds < 300)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            string[] astPages = view.ConnectorEditors.Pages.Select(p => p.PageName).ToArray();
            CloseFrame();
            return astPages;
        }

        /// <summary>The slave's PDOs as the EtherCAT editors read them from its connector ("16#1600 Outputs[16#7000:1 Out1 8]").</summary>
        private string[] Pdos(Guid slave)
        {
            // Reads the slave without taking it for modification. It then picks the one connector
            // whose module type is the slave type; Single throws if there are none or several.
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slave).Object;
            IConnector connector = device.Connectors.Cast<IConnector>().Single(c => c.ModuleType == ETCConstants.SLAVE_TYPE);
            ArrayList pdos = new ArrayList();
            // Fills the list with PDOITEM entries built from the connector's configuration, which
            // is how the EtherCAT editors load them.
            new LoadSavePDOData().LoadDataFromConfig(pdos, connector);
            // Formats each PDO as its index in four hex digits, its name, and its entries joined
            // by commas. For example, index 0x1600 named Outputs, with entry 0x7000 subindex 1
            // Out1 of size 8, gives "16#1600 Outputs[16#7000:1 Out1 8]".
            return pdos.Cast<PDOITEM>().Select(pdo => string.Format("16#{0:X4} {1}[{2}]", pdo.uiIndex, pdo.sName,
                string.Join(",", pdo.Entry.Select(e => string.Format("16#{0:X4}:{1} {2} {3}", e.uiIndex, e.usSubIndex, e.sName, e.uiSize))))).ToArray();
        }

        /// <summary>
        /// Builds PLC, master and slave, then checks the editor pages and PDOs. It saves, closes
        /// and reopens the project at the same path, and reads the PDOs again with the slave's
        /// unchanged GUID in the reopened project.
        /// </summary>
        [Fact]
        public void SlaveOfAnInstalledDescriptionGetsItsEditorAndPdosThatStayAfterReopening()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            Guid slave = Add(master, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Slave1");
            // The id is the vendor id, then product code and revision (eight hex digits each).
            Assert.Equal("157_0000123400010002", _slaveId.Id);

            Assert.Equal(new[] { "EtherCAT Master" }, Pages(master));
            Assert.Equal(new[] { "General", "Online" }, Pages(slave));
            string[] astPdos = { "16#1600 Outputs[16#7000:1 Out1 8]", "16#1A00 Inputs[16#6000:1 In1 16]" };
            Assert.Equal(astPdos, Pdos(slave));

            // The path is read before Close, and _project is replaced by the reopened project, so
            // Dispose closes that one.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            Assert.Equal(astPdos, Pdos(slave));
        }

        /// <summary>
        /// Checks the version string built from the revision number: no revision set gives six
        /// zeros, and the revision text "10002" gives "000002".
        /// </summary>
        [Fact]
        public void DeviceVersionOfAnUnsetOrShortRevisionTakesTheEightDigitRevision()
        {
            Assert.Equal("000000", new ETCDevice().GetDeviceVersionString());
            Assert.Equal("000002", new ETCDevice { sProductRevisionNo = "10002" }.GetDeviceVersionString());
        }

        /// <summary>A clone of a device, and a logical device made from it, keep its timeouts, safety data and EEPROM data.</summary>
        [Fact]
        public void ACloneAndALogicalDeviceKeepTheTimeoutsSafetyAndEepromData()
        {
            // Every value set here differs from a default, so a copy that dropped any of them
            // would fail the checks below.
            ETCDevice device = new ETCDevice { uiPreOpTimeout = 5000, bIsSafety = true, uiEepromByteSize = 2048, uiEepromConfigData = new byte[] { 1, 2 } };
            device.liSafetyModuleIds.Add(new PELTELOR.ElreVia.Ethercat.EtherCATInfoClass.ModuleType());
            // The same checks run on a Clone and on a logical device built from the original with
            // a null second argument.
            foreach (ETCDevice copy in new[] { device.Clone(), new ETCLogicalDevice(device, null) })
            {
                Assert.Equal(5000u, copy.uiPreOpTimeout);
                Assert.True(copy.bIsSafety);
                Assert.Equal(2048u, copy.uiEepromByteSize);
                Assert.Equal(new byte[] { 1, 2 }, copy.uiEepromConfigData);
                Assert.Single(copy.liSafetyModuleIds);
            }
        }

        /// <summary>
        /// Reaches a nonpublic manager through reflection. The type, property, method and field
        /// names in these strings must match exactly; if one is missing, GetType, GetProperty,
        /// GetMethod or GetField returns null and the test throws a NullReferenceException.
        /// </summary>
        [Fact]
        public void PendingUpdateAskedForADeviceNotYetDirtyLetsItsLaterUpdateRun()
        {
            Guid master = Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            Guid slave = Add(master, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Slave1");
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slave).Object;
            Type type = typeof(ETCDevice).Assembly.GetType("PELTELOR.ElreVia.Ethercat.ModularDevice.ModularDeviceManager");
            object manager = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            MethodInfo perform = type.GetMethod("PerformPendingUpdate", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(IDeviceObject) }, null);
            // False while the slave's GUID is not in dirtyDevices; the same call returns true once
            // the GUID has been added to that list.
            Assert.False((bool)perform.Invoke(manager, new object[] { device }));
            ((System.Collections.Generic.List<Guid>)type.GetField("dirtyDevices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Add(slave);
            // (the slave is no modular device: its update is done at once)
            Assert.True((bool)perform.Invoke(manager, new object[] { device }));
        }

        /// <summary>
        /// Opens the slave's editor after a single DoEvents, without the 300 ms loop used by Pages,
        /// and reads the I/O mapping grid. It then searches the messages of every category for the
        /// adapter error text.
        /// </summary>
        [Fact]
        public void SlaveEditorShowsThePdoEntriesAsChannelsOnItsIoMappingPage()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            Guid slave = Add(master, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Slave1");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave), Guid.Empty, null));
            Application.DoEvents();

            // The slave's connector names the page; its rows: variable, channel, direction, type, IEC address (automatic: none).
            Assert.Equal(new[] { " | Out1 | Output | USINT | ", " | In1 | Input | UINT | " }, MappingRows(view));
            // Adding the master (which selects its network adapter by name) left no error on its source address.
            Assert.DoesNotContain(SystemInstances.MessageStorage.Categories.SelectMany(c => SystemInstances.MessageStorage.GetMessages(c)), m => m.Text.Contains("No network adapter is set."));
        }

        /// <summary>
        /// Types a variable name into the grid, saves the editor, then saves, closes and reopens
        /// the project, and checks that the name is still in the row.
        /// </summary>
        [Fact]
        public void VariableTypedForAChannelStaysAfterSaveAndReopening()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            Guid slave = Add(master, _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Slave1");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave), Guid.Empty, null));
            Application.DoEvents();
            // Finds the grid the same way MappingRows does: the tab whose Tag is the mapping page,
            // its first child control, and the single grid inside it.
            DataGridView grid = view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single(t => t.Tag is IoMappingEditorPage).Controls[0].Controls.OfType<DataGridView>().Single();
            // Row 1 is the second row, the In1 input, and cell 0 is its variable column.
            grid.CurrentCell = grid.Rows[1].Cells[0];
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = "bIn1";
            // EndEdit commits the text to the grid. view.Save then writes the editor's state to
            // the device object before the frame is closed.
            Assert.True(grid.EndEdit());
            view.Save(true);
            // The frame is closed before the project is saved and closed, and a new frame is
            // opened afterwards for the reopened project.
            CloseFrame();

            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave), Guid.Empty, null));
            Application.DoEvents();
            Assert.Equal(new[] { " | Out1 | Output | USINT | ", "bIn1 | In1 | Input | UINT | " }, MappingRows(view));
        }

        /// <summary>
        /// Maps a variable to In1 in the device object, without the editor, then adds a program
        /// that reads that variable. The build must report no errors, which holds only if the
        /// mapping declares bIn1 for the application.
        /// </summary>
        [Fact]
        public void AVariableCreatedForAChannelIsDeclaredForTheBuild()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid slave = Add(Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master"), _slaveId.Type.ToString(), _slaveId.Id, _slaveId.Version, "Slave1");
            // Taken for modification and written back with SetObject; a change made without
            // SetObject would not be stored.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, slave);
            ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().SelectMany(c => c.HostParameterSet.Cast<IParameter>()).Single(p => p.VisibleName == "In1" && p.ChannelType == ChannelType.Input).IoMapping.VariableMappings.AddMapping("bIn1", true);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Single requires exactly one object named "Application" in the project.
            Guid app = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}"));
            // The declaration makes n a UINT, the same type the In1 row shows, so the assignment
            // below needs no conversion.
            string[] args = { Guid.Empty.ToString(), "{CC393387-A21C-4f68-A3E3-84C36951965D}", string.Empty, "PROGRAM PLC_PRG\nVAR\n\tn : UINT;\nEND_VAR\n", "0" };
            // The object is created by the factory, added under the application, and then passed
            // to ObjectCreated with the same arguments.
            Guid prg = SystemInstances.ObjectMgr.AddObject(_project.Handle, app, Guid.NewGuid(), factory.Create(args), "PLC_PRG", -1);
            factory.ObjectCreated(_project.Handle, prg, args);
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, prg);
            ((PELTELOR.ElreVia.STObject.ISTImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation).TextDocument.Text = "n := bIn1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.LanguageModelMgr.Compile(app);
            // Only error-severity messages fail the test; warnings are ignored.
            Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(app).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));
        }

        /// <summary>
        /// Installs a second slave description whose input PDO has an extra 64-bit entry, maps In1,
        /// and checks that the mapping is read back on In1 and not on the entry before it.
        /// </summary>
        [Fact]
        public void MappingOfAChannelAfterA64BitEntryIsReadBackFromItsChannel()
        {
            // A second slave whose input PDO has a 64-bit ULINT entry before In1: one channel each.
            string stXml = File.ReadAllText(Path.Combine(Platform.BinFolder, "Data", "EtherCAT", "Part157Slave.xml"))
                .Replace("#x00001234", "#x00001235").Replace("<Sm DefaultSize=\"2\"", "<Sm DefaultSize=\"10\"")
                .Replace("<Entry>\n            <Index>#x6000</Index>", "<Entry><Index>#x6000</Index><SubIndex>2</SubIndex><BitLen>64</BitLen><Name>Count</Name><DataType>ULINT</DataType></Entry>\n          <Entry>\n            <Index>#x6000</Index>");
            // Changing "#x00001234" gives the second description an identity different from the
            // installed one. DefaultSize grows from 2 to 10, that is 2 bytes for In1 plus 8 bytes
            // for the 64-bit entry. The inserted entry matches only if the file has exactly a
            // newline and twelve spaces there. Replace changes every match, not only the first.
            IDeviceIdentification slaveId = InstallDescription(stXml);
            // The finally block removes the second description even when an assertion fails.
            try
            {
                Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
                Guid slave = Add(Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master"), slaveId.Type.ToString(), slaveId.Id, slaveId.Version, "Slave2");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, slave);
                ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().SelectMany(c => c.HostParameterSet.Cast<IParameter>()).Single(p => p.VisibleName == "In1" && p.ChannelType == ChannelType.Input).IoMapping.VariableMappings.AddMapping("bIn1", true);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // The PDOs as the EtherCAT editors read them: In1 takes its variable from its own channel.
                IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slave).Object;
                ArrayList pdos = new ArrayList();
                new LoadSavePDOData().LoadDataFromConfig(pdos, device.Connectors.Cast<IConnector>().Single(c => c.ModuleType == ETCConstants.SLAVE_TYPE));
                // Only PDO 0x1A00 is checked. Count has no mapping, and concatenating a null
                // variable gives "Count:".
                Assert.Equal(new[] { "Count:", "In1:bIn1" }, pdos.Cast<PDOITEM>().Where(p => p.uiIndex == 0x1A00).SelectMany(p => p.Entry).Select(e => e.sName + ":" + e.stMappingVariable).ToArray());
            }
            finally
            {
                Repository.RemoveDevice(slaveId, null);
            }
        }

        /// <summary>The rows of the device editor's I/O Mapping page, its cells joined by " | ".</summary>
        private static string[] MappingRows(DeviceEditorView view)
        {
            // string.Join writes null cell values as empty strings, which is why an unmapped row
            // starts with " | " and ends with " | ".
            TabPage tab = view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single(t => t.Tag is IoMappingEditorPage);
            return tab.Controls[0].Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
        }

        /// <summary>
        /// Opens the master's editor and finds controls by name; Find with true also searches
        /// nested controls. Both values must come from the master's description, because nothing
        /// sets them first.
        /// </summary>
        [Fact]
        public void MasterPageShowsTheHostParametersOfTheMastersDescription()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master), Guid.Empty, null));
            Application.DoEvents();
            Control page = view.ConnectorEditors.Pages.Single().Control;

            // The destination MAC address (broadcast) and the cycle time come from the description's parameters.
            Assert.Equal("FF-FF-FF-FF-FF-FF", page.Controls.Find("_DeviceDest", true).Single().Text);
            // 4000 is the cycle time in microseconds, the same value that becomes 4 ms in the bus
            // task test further down.
            Assert.Equal(4000m, ((NumericUpDown)page.Controls.Find("numericUpDown1", true).Single()).Value);
        }

        /// <summary>
        /// Adds the sync window parameter with value 5000 to the master's connector, stores the
        /// device, and only then opens the editor, so the page reads the stored value when it
        /// loads.
        /// </summary>
        [Fact]
        public void MasterPageShowsTheSyncWindowMonitoringTimeItStored()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
            // The page stores the time it shows in ms as µs: 5 as 5000.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, master);
            IConnector connector = ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ModuleType == ETCConstants.MASTER_TYPE);
            // The parameter has read/write access both times, no channel, and type std:DWORD; its
            // value is set on the parameter returned by AddParameter.
            connector.HostParameterSet.AddParameter(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING, "SyncWindowMonitoring", AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD").Value = "5000";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master), Guid.Empty, null));
            Application.DoEvents();
            Control page = view.ConnectorEditors.Pages.Single().Control;

            Assert.True(((CheckBox)page.Controls.Find("_ckbSyncMonitoring", true).Single()).Checked);
            Assert.Equal(5m, ((NumericUpDown)page.Controls.Find("_numSyncMonitoring", true).Single()).Value);
        }

        /// <summary>
        /// The master with id "0000 0040" is a different description from "0000 0157", and its page
        /// reads its own parameters.
        /// </summary>
        [Fact]
        public void MasterPageOfTheSmallSampleMasterReadsItsParameters()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "64", "0000 0040", "1.0.0.0", "EtherCAT_Master");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master), Guid.Empty, null));
            Application.DoEvents();
            Control page = view.ConnectorEditors.Pages.Single().Control;

            // The page reads the image addresses and the autoconfig bit, which the sample description sets.
            Assert.True(((CheckBox)page.Controls.Find("_checkAutoconfig", true).Single()).Checked);
            Assert.Equal("FF-FF-FF-FF-FF-FF", page.Controls.Find("_DeviceDest", true).Single().Text);
        }

        /// <summary>
        /// Counts the project's objects before and after adding a master. One Undo must restore the
        /// first count, and one Redo the second, bus task included.
        /// </summary>
        [Fact]
        public void AddingAMasterIsOneUndoStepAndRedoBringsBackItsBusTaskWithItsCallOnce()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            int nObjects = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length;
            Add(plc, "64", "0000 0040", "1.0.0.0", "ECM");
            int nAdded = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length;
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_project.Handle);
            undoMgr.Undo();
            Assert.Equal(nObjects, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length);
            undoMgr.Redo();
            Assert.Equal(nAdded, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle).Length);
            // The task is found by the master's name, narrowed to task objects; after Redo it must
            // call exactly one POU, the master's EtherCAT_Task.
            Guid task = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "ECM").Single(g => typeof(PELTELOR.ElreVia.TaskConfig.ITaskObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ObjectType));
            PELTELOR.ElreVia.TaskConfig.ITaskObject busTask = (PELTELOR.ElreVia.TaskConfig.ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, task).Object;
            Assert.Equal(new[] { "ECM.EtherCAT_Task" }, busTask.POUs.Cast<PELTELOR.ElreVia.TaskConfig.IPouObject>().Select(p => p.Name).ToArray());
        }

        /// <summary>
        /// Registers a gateway on localhost with the first driver, and points the PLC at it with
        /// address "0001". It then scans from the selected master, reads objects of the slave that
        /// was found, and opens four connections. The finally block removes the gateway even when
        /// an assertion fails.
        /// </summary>
        [Fact]
        public void ScanOfTheMasterAddsTheSlaveOfTheDeviceWhoseObjectsEthercatServiceReads()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part157 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            try
            {
                Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
                Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "EtherCAT_Master");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // Scan for Devices on the selected master, as the batch "device scan" runs it in the program's frame
                // (without dialog): all found are added.
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
                // The scan command works on the project's selection, so the master's node from the
                // devices view is selected before the command runs.
                _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
                IStandardCommand scan = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER);
                scan.ExecuteBatch(new string[0]);

                // Single requires the scan to have added exactly one device under the master.
                IDeviceObject slave = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids
                    .Select(g => SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, g).Object).OfType<IDeviceObject>().Single();
                Assert.Equal(_slaveId.Id, slave.DeviceIdentification.Id);

                // Its product code (16#1018:2), read by CoE; an object it doesn't have gives the abort code.
                IEtherCATCoEServices coe = (IEtherCATCoEServices)SystemInstances.Get(typeof(IEtherCATCoEServices).FullName);
                byte[] abyData;
                uint uiAbortCode;
                Assert.True(coe.CoE_SdoRead(slave, 0x1018, 2, out abyData, out uiAbortCode));
                // The first four returned bytes are read with the machine's byte order; on a
                // little-endian machine, bytes 34 12 00 00 give 0x1234.
                Assert.Equal(0x1234u, BitConverter.ToUInt32(abyData, 0));
                Assert.False(coe.CoE_SdoRead(slave, 0x3000, 0, out abyData, out uiAbortCode));
                Assert.Equal(0x06020000u, uiAbortCode);
                // The scan without dialog keeps none of the stand-in device's four channels: four connections open.
                IOnlineDevice[] devices = Enumerable.Range(0, 4).Select(i => onlineMgr.CreateOnlineDevice(plc)).ToArray();
                try { foreach (IOnlineDevice device in devices) device.Connect(); }
                finally { foreach (IOnlineDevice device in devices.Where(d => d.IsConnected)) device.Disconnect(); }
            }
            finally
            {
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>
        /// Imports a PLC description whose task settings name no microseconds. It adds a master
        /// under it, checks that the bus task takes the cycle time in milliseconds (4000 µs gives 4
        /// ms), and builds the application.
        /// </summary>
        [Fact]
        public void TheBusTaskOfAMasterOnAPlcThatNamesNoMicrosecondsTakesMillisecondsAndBuilds()
        {
            // The Test PLC Single App sets no task configuration: its tasks take no microseconds (the task configuration's
            // default), so the master's cycle time (4000 µs) is 4 ms.
            Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlcSingleApp.devdesc.xml"), null);
            Guid plc = Add(Guid.Empty, "4096", "1000 0002", "1.0.0.0", "PLC");
            Add(plc, "64", "0000 0157", "1.0.0.0", "ECM");
            Guid task = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "ECM").Single(g => typeof(PELTELOR.ElreVia.TaskConfig.ITaskObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ObjectType));
            PELTELOR.ElreVia.TaskConfig.ITaskObject busTask = (PELTELOR.ElreVia.TaskConfig.ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, task).Object;
            // Interval and unit are joined with a space, so the expected text "4 ms" checks both
            // at once.
            Assert.Equal("4 ms", busTask.Interval + " " + busTask.IntervalUnit);
            Guid app = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            SystemInstances.LanguageModelMgr.Compile(app);
            Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(app).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));
        }

        [Fact]
        public void AProjectWithTheMasterAndAScannedSlaveBuildsWithoutErrorsAndLogsIn()
        {
            // The test PLC 3.5.4.0, whose tasks take intervals in microseconds (the master's bus task).
            Repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc354.devdesc.xml"), null);
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part157 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            // Stays null if the test fails before the application is fetched; the finally block
            // then skips Logout.
            IOnlineApplication application = null;
            try
            {
                Guid plc = Add(Guid.Empty, "4096", "1000 0001", "3.5.4.0", "PLC");
                Guid master = Add(plc, "64", "0000 0157", "1.0.0.0", "ECM");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
                ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
                ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
                _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(master) };
                ((IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_DEVICESCANNER)).ExecuteBatch(new string[0]);
                // The scan must add exactly one sub-object under the master.
                Assert.Single(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids);

                // The bus task named as the master calls its driver instance's method ECM.EtherCAT_Task.
                Guid app = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
                Guid task = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "ECM").Single(g => typeof(PELTELOR.ElreVia.TaskConfig.ITaskObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).ObjectType));
                PELTELOR.ElreVia.TaskConfig.ITaskObject busTask = (PELTELOR.ElreVia.TaskConfig.ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, task).Object;
                Assert.Equal(new[] { "ECM.EtherCAT_Task" }, busTask.POUs.Cast<PELTELOR.ElreVia.TaskConfig.IPouObject>().Select(p => p.Name).ToArray());
                // Compile must return true, and, separately, must leave no error messages.
                Assert.True(SystemInstances.LanguageModelMgr.Compile(app));
                Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(app).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));

                // The application is made active before the batch command runs; the command is
                // then expected to leave that same application logged in.
                _project.ActiveApplication = app;
                ((ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"))).ExecuteBatch(new string[0]);
                application = SystemInstances.OnlineMgr.GetApplication(app);
                Assert.True(application.IsLoggedIn);
            }
            finally
            {
                // Logs out only an application that is still logged in, then removes the gateway
                // in any case.
                if (application != null && application.IsLoggedIn)
                    application.Logout();
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
            }
        }
    }
}
