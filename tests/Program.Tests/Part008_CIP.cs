/*
 * Sets up a project in a temporary folder with a PLC and a scanner device under it, then tests the
 * scanner's connector editor. The editor tests open the scanner's default editor in a shown main
 * window and change controls on its one page. Some of them then close the view, save, close and
 * reopen the project, and check that the change was kept. The parsing tests load the CIP editor
 * assembly by reflection and call its EDS line, link path and DeviceNet mapping code directly.
 * Each test gets a new instance, folder and project, and Dispose removes all three.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 008 DeviceEditorCIP: the connector editor of an EtherNet/IP scanner (module type 100), opened as
    // a double click opens a device (the frame's default editor view of the device, the stand-in device
    // editor with the pages of the best connector editor factory of each connector: CIPEditorFactory).
    public class Part008_CIP : IDisposable
    {
        /// <summary>
        /// Command id that Add passes to the command manager; the command takes all of its
        /// arguments as strings.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        /// <summary>
        /// A new Guid per instance, so each test's project lands in its own folder, which Dispose
        /// deletes with all its contents.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p008_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Tests that reopen the project replace this field, and Dispose closes every open project
        /// rather than only this one.
        /// </summary>
        private IProject _project;
        /// <summary>
        /// Null while no main window is open; Open sets it and CloseFrame clears it.
        /// </summary>
        private MainFrame _frame;

        public Part008_CIP()
        {
            // Device descriptions are imported before the project is created, so that Add can find
            // the PLC and scanner types.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // The repository is looked up by the full name of its interface.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // The PLC is needed as the scanner's parent, so both descriptions are imported.
            foreach (string stFile in new[] { "TestPlc", "TestEtherNetIPScanner" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "CIP", ProjectAttributes.Primary);
        }

        /// <summary>
        /// Order matters here: first the window, then every project the engine holds (including one
        /// a test reopened), then the folder.
        /// </summary>
        public void Dispose()
        {
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Does nothing when no window is open, so Dispose can call it after a test has already
        /// closed the frame.
        /// </summary>
        private void CloseFrame()
        {
            if (_frame == null)
                return;
            // The frame is detached from the engine before it is disposed.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        /// <summary>
        /// Adds a device under parent (Guid.Empty for a top-level device) with the add command,
        /// then returns the new object's Guid.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            // The new device is found by its name, so names must be unique in the project: Single
            // fails on zero or several matches.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>Opens the device's default editor in a shown main window.</summary>
        private DeviceEditorView Open(Guid device)
        {
            // A new window is created on each call and registered as the engine's frame before the
            // editor is opened in it.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // Fails the test unless the device's default editor is a DeviceEditorView.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // Runs the message loop for about 300 ms, so the shown pages are laid out before tests
            // read their controls.
            Pump(300);
            return view;
        }

        /// <summary>
        /// Runs the message loop for at least nMilliseconds, handling messages every 20 ms; 100
        /// gives about five rounds, and zero or less gives none.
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

        /// <summary>
        /// Searches every nested control of the page by name; Single requires exactly one match.
        /// </summary>
        private static IPAddressControlLib.IPAddressControl Find(IEditorPage page, string stName)
        {
            return (IPAddressControlLib.IPAddressControl)page.Control.Controls.Find(stName, true).Single();
        }

        /// <summary>
        /// Reads the scanner object and returns the host parameters of its connector with id 1;
        /// Single fails on zero or several such connectors.
        /// </summary>
        private IParameterSet Host(Guid device)
        {
            IDeviceObject scanner = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            return scanner.Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
        }

        [Fact]
        public void ScannerPageKeepsAnIPAddressAfterSaveAndReopen()
        {
            // A top-level PLC, with the scanner then added under it.
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid scanner = Add(plc, "100", "0000 0100", "1.0.0.0", "Scanner");
            DeviceEditorView view = Open(scanner);
            // Single also asserts that the scanner's editor has exactly one connector page.
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Assert.Equal("PELTELOR.ElreVia.DeviceEditorCIP.ScannerEditorPage", page.GetType().FullName);
            // The address shown before any edit.
            Assert.Equal("192.168.0.1", Find(page, "_ipAddressCtrl").Text);
            // The page's panel fills the page, so the whole address control shows (its last option at the bottom).
            Control panel = page.Control.Controls.Find("_pnScanner", true).Single();
            Control option = page.Control.Controls.Find("_cbAutoReestablishConnections", true).Single();
            // The option's rectangle is moved from its own coordinates to screen coordinates and
            // then into the panel's, and must lie wholly inside the panel's client area.
            Assert.True(panel.ClientRectangle.Contains(panel.RectangleToClient(option.RectangleToScreen(option.ClientRectangle))));

            Find(page, "_ipAddressCtrl").Text = "10.0.3.17";
            // Lets the text change be handled before the view closes.
            Pump(100);
            // The view is closed before the save.
            _frame.CloseView(view);
            // The path is taken now, because _project is replaced on reopening.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // After reopening, parameter 256 of connector 1 holds a value other than its default,
            // so the edit was stored and not only shown.
            Assert.NotEqual(Host(scanner).GetParameter(256).DefaultValue, Host(scanner).GetParameter(256).Value);
            // A fresh window on the reopened project shows the edited address.
            Assert.Equal("10.0.3.17", Find(Open(scanner).ConnectorEditors.Pages.Single(), "_ipAddressCtrl").Text);
        }

        [Fact]
        public void ScannerPageShowsReestablishTickedAndKeepsItUntickedAfterSaveAndReopen()
        {
            Guid scanner = Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "100", "0000 0100", "1.0.0.0", "Scanner");
            DeviceEditorView view = Open(scanner);
            CheckBox option = (CheckBox)view.ConnectorEditors.Pages.Single().Control.Controls.Find("_cbAutoReestablishConnections", true).Single();
            // Ticked by default on a new scanner.
            Assert.True(option.Checked);
            option.Checked = false;
            Pump(100);
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // A new editor on the reopened project shows the option unticked.
            Assert.False(((CheckBox)Open(scanner).ConnectorEditors.Pages.Single().Control.Controls.Find("_cbAutoReestablishConnections", true).Single()).Checked);
        }

        /// <summary>An EDS parameter line's hexadecimal minimum, maximum and default are kept as IEC literals.</summary>
        [Fact]
        public void AParameterLinesHexLimitsAreKeptAsIecLiterals()
        {
            // The editor assembly is loaded from the bin folder; passing true makes GetType throw
            // if the type is missing.
            Type tParam = System.Reflection.Assembly.LoadFrom(Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.DeviceEditorCIP.dll")).GetType("PELTELOR.ElreVia.DeviceEditorCIP.CIPParameter", true);
            object param = Activator.CreateInstance(tParam);
            // The last three fields 0x0A, 0xFF and 0x10 are the hex limits and default;
            // ParseParamLine must accept the line.
            Assert.True((bool)tParam.GetMethod("ParseParamLine").Invoke(param, new object[] { "0,6,\"20 0F 24 01 30 01\",0x0000,0xC7,2,\"Speed\",\"\",\"\",0x0A,0xFF,0x10" }));
            // Read from public fields by name, they come back lower case with a 16# prefix: 0x0A
            // becomes 16#0a.
            Assert.Equal(new[] { "16#0a", "16#ff", "16#10" }, new[] { "stMinimum", "stMaximum", "stDefault" }.Select(st => (string)tParam.GetField(st).GetValue(param)));
        }

        /// <summary>An EDS assembly line keeps its size field where it lists no members; member bits that fill no whole byte round up.</summary>
        [Fact]
        public void AnAssemblyLineKeepsItsSizeAndRoundsMemberBitsUp()
        {
            Type tAssem = System.Reflection.Assembly.LoadFrom(Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.DeviceEditorCIP.dll")).GetType("PELTELOR.ElreVia.DeviceEditorCIP.CIPAssembly", true);
            // The EDS file object is made without running any constructor and is only passed
            // through to the parser.
            object edsfile = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(tAssem.Assembly.GetType("PELTELOR.ElreVia.DeviceEditorCIP.CIPEDSFile", true));
            // First line: size field 4 and no members gives 4. Second line: empty size field and a
            // 12-bit member gives 12 / 8 = 1.5, rounded up to 2 bytes.
            foreach (var c in new[] { new { stLine = "\"In\",\"\",4,0x0000,,", uiSize = 4u }, new { stLine = "\"In\",\"\",,0x0000,,,12,x", uiSize = 2u } })
            {
                object assem = Activator.CreateInstance(tAssem);
                tAssem.GetMethod("ParseAssemblyLine").Invoke(assem, new object[] { "assem100", c.stLine, edsfile });
                Assert.Equal(c.uiSize, (uint)tAssem.GetField("uiSize").GetValue(assem));
            }
        }

        /// <summary>A strobed DeviceNet connection's output bit is an output channel, at the first output ID.</summary>
        [Fact]
        public void AStrobedConnectionsOutputBitIsAnOutputChannel()
        {
            Guid scanner = Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "100", "0000 0100", "1.0.0.0", "Scanner");
            // The scanner's connector 1, whose host parameters receive the mapping.
            IConnector con = ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, scanner).Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1);
            System.Reflection.Assembly cip = System.Reflection.Assembly.LoadFrom(Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.DeviceEditorCIP.dll"));
            // Both types are reached by reflection from the editor assembly.
            Type tConn = cip.GetType("PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet.DeviceNetConnection", true), tDev = cip.GetType("PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet.DeviceNetDevice", true);
            object conn = Activator.CreateInstance(tConn);
            // The enum value is parsed by name from the connection's nested ConnectionType enum.
            tConn.GetProperty("Type").SetValue(conn, Enum.Parse(tConn.GetNestedType("ConnectionType"), "STROBED"));
            tConn.GetField("bUseOutputBit").SetValue(conn, true);
            // The mapping method is called on a device made without a constructor, with the
            // connector and a list holding the one connection.
            tDev.GetMethod("CreateConnectionMapping").Invoke(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(tDev), new object[] { con, new System.Collections.ArrayList { conn } });
            // The parameter with id 0x10070000 that the mapping creates must be an output channel.
            Assert.Equal(ChannelType.Output, con.HostParameterSet.GetParameter(0x10070000).ChannelType);
        }

        /// <summary>Automatic picked, then the page reloaded (as an undo does): the stored fixed IP is shown again.</summary>
        [Fact]
        public void ScannerPageShowsTheStoredFixedIPAgainAfterAReload()
        {
            Guid scanner = Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "100", "0000 0100", "1.0.0.0", "Scanner");
            IEditorPage page = Open(scanner).ConnectorEditors.Pages.Single();
            ((RadioButton)page.Control.Controls.Find("_rbAutomaticIP", true).Single()).Checked = true;
            // Lets the radio change be handled before the reload.
            Pump(100);
            // Reload is public on the page's own type but is reached by reflection, because
            // IEditorPage does not expose it.
            page.GetType().GetMethod("Reload").Invoke(page, null);

            // Fixed is chosen again and automatic is cleared, so the page shows the stored choice
            // and not the click made above.
            Assert.True(((RadioButton)page.Control.Controls.Find("_rbFixedIP", true).Single()).Checked);
            Assert.False(((RadioButton)page.Control.Controls.Find("_rbAutomaticIP", true).Single()).Checked);
        }

        /// <summary>An EDS link path's class and instance (16 bit, least significant byte first; a padded 8-bit class with a hex letter).</summary>
        [Fact]
        public void ALinkPathGivesItsClassAndInstance()
        {
            Type tPath = System.Reflection.Assembly.LoadFrom(Path.Combine(Platform.BinFolder, "PELTELOR.ElreVia.DeviceEditorCIP.dll")).GetType("PELTELOR.ElreVia.DeviceEditorCIP.EPath", true);
            // Packed "21 04 01 25 34 12 30 03": class bytes 04 01 read low byte first give 0x0104,
            // and 34 12 give instance 0x1234. Padded "20 0A 24 01 30 03": the 8-bit class 0x0A,
            // instance 1.
            foreach (var c in new[] { new { stPath = "21 04 01 25 34 12 30 03", nType = 1 /* PACKED */, usClass = 0x0104, uiInstance = 0x1234 }, new { stPath = "20 0A 24 01 30 03", nType = 0 /* PADDED */, usClass = 0x0A, uiInstance = 1 } })
            {
                // The path type is passed to the constructor as a value of its nested EPathType
                // enum.
                object path = Activator.CreateInstance(tPath, Enum.ToObject(tPath.GetNestedType("EPathType"), c.nType));
                // The (string, bool) overload is chosen explicitly; it must accept the path.
                Assert.True((bool)tPath.GetMethod("SetEPath", new[] { typeof(string), typeof(bool) }).Invoke(path, new object[] { c.stPath, true }));
                // Only the first CIP object the path yields is checked.
                object cip = ((Array)tPath.GetMethod("GetCIPObjects").Invoke(path, null)).GetValue(0);
                Assert.Equal(c.usClass, (int)(ushort)cip.GetType().GetField("usClass").GetValue(cip));
                Assert.Equal((uint)c.uiInstance, (uint)cip.GetType().GetField("uiInstance").GetValue(cip));
            }
        }

        [Fact]
        public void CopiedScannerIsPastedUnderThePlc()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Add(plc, "100", "0000 0100", "1.0.0.0", "Scanner");
            // The structured view is looked up by its Guid in the project.
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}"));
            using (MemoryStream stream = new MemoryStream())
            {
                // as Object > Copy and Paste in the device tree do
                sv.CopyToStream(new[] { sv.GetNode(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Scanner").Single()) }, stream, true);
                // The stream is rewound so that the paste reads from the start of what was copied.
                stream.Position = 0;
                // The copy is pasted under the scanner's own PLC.
                sv.PasteFromStream(sv.GetNode(plc), stream, null, null);
            }

            // Counts the PLC's children that are devices: the original scanner plus its copy makes
            // 2.
            Assert.Equal(2, SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plc).SubObjectGuids
                .Count(g => SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, g).Object is IDeviceObject));
        }
    }
}
