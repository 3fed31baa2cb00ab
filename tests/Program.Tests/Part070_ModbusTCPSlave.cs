/*
 * Tests the Modbus TCP slave's connector editor against a project kept in a fresh temporary
 * folder. The constructor starts the platform, imports the device descriptions and creates a
 * primary project, and Dispose removes the frame, every open project and the folder. Each test
 * builds a PLC, master and slave tree with Add. It then changes the slave either through the
 * editor page that Open shows, or directly through Map or the update command. Finally it reads the
 * result back from the slave's first connector with Host. Pump runs the message loop so the page's
 * edits and validation settle before each assertion.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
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
    // Part 070 DeviceEditorModbusTCPSlave: the connector editor of a Modbus TCP slave (module type 16#73),
    // opened as a double click opens a device (the frame's default editor view of the device, the stand-in
    // device editor with the pages of the best connector editor factory of each connector).
    public class Part070_ModbusTCPSlave : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_UPDATE = new Guid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}");

        /// <summary>
        /// A new GUID per test instance keeps each test's project files in a folder of its own,
        /// which Dispose deletes with everything under it.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p070_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;

        public Part070_ModbusTCPSlave()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // The PLC, master and slave types that Add and AddSlave ask for must be in the
            // repository before any device is added, so all four descriptions are imported here.
            foreach (string stFile in new[] { "TestPlc", "TestModbusTcpMaster", "TestModbusTcpSlave", "TestModbusTcpSlave3500" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Modbus", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The frame goes first, then every project, and only then the folder, so nothing still
            // open uses the files being deleted.
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private void CloseFrame()
        {
            if (_frame == null)
                return;
            // The engine's frame is cleared before the frame is disposed, so the engine never
            // keeps a disposed frame; _frame is nulled so a second call returns at once.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        /// <summary>
        /// Runs the add-device command with all arguments as strings: project handle, parent
        /// (Guid.Empty for a top-level device), "-1" as the position, then type, id, version and
        /// name. It finds the new device by its name, and Single throws unless that name occurs
        /// exactly once in the project, so each name is used once per project.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>A PLC with a Modbus TCP master and, under it, a slave of the version.</summary>
        private Guid AddSlave(string stVersion)
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "88", "0000 0088", "1.0.0.0", "Master");
            return Add(master, "115", "0000 0073", stVersion, "Slave");
        }

        /// <summary>Opens the device's default editor in a shown main window.</summary>
        private DeviceEditorView Open(Guid device)
        {
            // The editor is opened in a real, shown frame set as the engine's frame; Guid.Empty
            // asks for the default view, and Assert.IsType fails unless that is a
            // DeviceEditorView.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view;
        }

        /// <summary>
        /// Runs the message loop for the full time given, with 20 ms sleeps between DoEvents calls;
        /// it never ends early.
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

        private static T Find<T>(IEditorPage page, string stName) where T : Control
        {
            // Searches all nested controls by name; Single throws if the name matches none or
            // several.
            return (T)page.Control.Controls.Find(stName, true).Single();
        }

        private IParameterSet Host(Guid device)
        {
            IDeviceObject slave = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).Object;
            // Reads the slave without opening it for modification and takes connector 1; Single
            // throws if there is no such connector.
            return slave.Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
        }

        [Fact]
        public void ConfigPageRejectsUnitIdZeroAndKeepsAUnitIdAfterSaveAndReopen()
        {
            Guid slave = AddSlave("3.5.1.0");
            DeviceEditorView view = Open(slave);
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Assert.Equal("ModbusTCPSlaveConfigPage", ((IEditorPageAppearance)page).PageIdentifier);
            TextBox unitId = Find<TextBox>(page, "unitIDTextBox");
            // The output registers' field has its own cell beside its label; the page's error provider shows the
            // model's message on the unit ID.
            TableLayoutPanel table = Find<TableLayoutPanel>(page, "tableLayoutPanel1");
            // Column 1, row 7 of the table.
            Assert.Equal(new TableLayoutPanelCellPosition(1, 7), table.GetCellPosition(Find<NumericUpDown>(page, "outputAssemblySize")));
            // The error provider is a private field read by reflection, so renaming it in the page
            // breaks this line.
            ErrorProvider errors = (ErrorProvider)page.Control.GetType().GetField("errorProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page.Control);
            Assert.Equal("1", unitId.Text);

            // Setting Text and then pumping lets the page pass the value to the model and show its
            // validation result.
            unitId.Text = "0";
            Pump(100);
            Assert.Equal("The value is not in range (1 to 247).", errors.GetError(unitId));

            unitId.Text = "17";
            Pump(100);
            Assert.Equal("", errors.GetError(unitId));
            _frame.CloseView(view);
            string stPath = _project.Path;
            // Saving and closing the project, and then dropping the frame, makes the reopened
            // project and its editor load the unit ID from disk rather than from memory.
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // Parameter 7 of the host set holds the unit ID, which the reopened page shows again.
            Assert.Equal("17", Host(slave).GetParameter(7).Value);
            Assert.Equal("17", Find<TextBox>(Open(slave).ConnectorEditors.Pages.Single(), "unitIDTextBox").Text);
        }

        /// <summary>Maps the element (by its path of sub element indexes) of the parameter to a new variable.</summary>
        private void Map(Guid device, long lParameterId, int nRegister, string stVariable)
        {
            // The device is opened for modification and written back with SetObject; a negative
            // register maps the whole parameter, otherwise the sub element with that index.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, device);
            IParameterSet host = ((IDeviceObject)mo.Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
            IParameter parameter = host.GetParameter(lParameterId);
            IDataElement element = nRegister < 0 ? parameter : parameter.SubElements[nRegister];
            element.IoMapping.VariableMappings.AddMapping(stVariable, true);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        [Fact]
        public void InputAndOutputSizesResizeTheArraysAndKeepTheirMappings()
        {
            Guid slave = AddSlave("3.5.1.0");
            Assert.Equal("std:ARRAY[0..7] OF WORD", Host(slave).GetParameter(1000).GetTypeString());
            Map(slave, 1000, 2, "inWord2");
            Map(slave, 2000, 5, "outWord5");

            DeviceEditorView view = Open(slave);
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Find<NumericUpDown>(page, "inputAssemblySize").Value = 10;
            Find<NumericUpDown>(page, "outputAssemblySize").Value = 20;
            Pump(100);
            _frame.CloseView(view);

            IParameter inputs = Host(slave).GetParameter(1000);
            IParameter outputs = Host(slave).GetParameter(2000);
            // A WORD is 16 bits, so 10 inputs give 160 bits and 20 outputs give 320.
            Assert.Equal(10 * 16, inputs.GetBitSize());
            Assert.Equal(20 * 16, outputs.GetBitSize());
            Assert.Equal("inWord2", inputs.SubElements[2].IoMapping.VariableMappings[0].Variable);
            Assert.Equal("outWord5", outputs.SubElements[5].IoMapping.VariableMappings[0].Variable);
            // Element 9 exists only after the resize and has no mapping, while the mappings on
            // input 2 and output 5 survive.
            Assert.Equal(0, inputs.SubElements[9].IoMapping.VariableMappings.Count);
        }

        [Fact]
        public void UpdateFrom3500To3510MakesThePerRegisterParametersArrays()
        {
            Guid slave = AddSlave("3.5.0.0");
            Assert.Equal("localTypes:TBitFieldWord", Host(slave).GetParameter(1003).GetTypeString());
            Map(slave, 1003, -1, "inWord3");

            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_UPDATE,
                _project.Handle.ToString(), "115", "0000 0073", "3.5.1.0", slave.ToString());

            IParameter inputs = Host(slave).GetParameter(1000);
            Assert.Equal("std:ARRAY[0..7] OF WORD", inputs.GetTypeString());
            // After the update the per-register parameter is gone, and its mapping sits on element
            // 3 of the input array.
            Assert.Null(Host(slave).GetParameter(1003));
            Assert.Equal("std:ARRAY[0..7] OF WORD", Host(slave).GetParameter(2000).GetTypeString());
            Assert.Equal("inWord3", inputs.SubElements[3].IoMapping.VariableMappings[0].Variable);
        }
    }
}
