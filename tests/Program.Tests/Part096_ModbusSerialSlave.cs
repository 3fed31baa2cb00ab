using System;
using System.IO;
using System.Linq;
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
    // Part 096 DeviceEditorModbusSerialSlave: the connector editor of a Modbus serial slave (module type 94)
    // in the stand-in device editor, and its device update, run by the device update command.
    public class Part096_ModbusSerialSlave : IDisposable
    {
        /// <summary>
        /// Both command GUIDs are run through ICommandManager2.ExecuteCommand, which takes all of
        /// its arguments as strings, so handles and GUIDs are passed with ToString.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_UPDATE = new Guid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}");

        /// <summary>
        /// A new GUID in the folder name gives each test its own project folder, and Dispose
        /// deletes that folder with everything in it.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p096_" + Guid.NewGuid().ToString("N"));
        private readonly IProject _project;
        private MainFrame _frame;

        public Part096_ModbusSerialSlave()
        {
            // xUnit makes a new instance for each test, so every test starts the platform, imports
            // the four test descriptions and creates a fresh primary project.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestModbusSerialMaster", "TestModbusSerialSlave", "TestModbusSerialSlave3500" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "ModbusSerial", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // The frame is detached from the engine before it is disposed, and all open projects
            // are closed before Directory.Delete removes the folder their files are in.
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private Guid Add(Guid parent, string stType, string stId, string stVersion, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, stVersion, stName);
            // The lookup is by name, so Single needs stName to be unique in the project; a second
            // device with the same name makes it throw.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        private Guid AddSlave(string stVersion)
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid master = Add(plc, "95", "0000 0095", "1.0.0.0", "Master");
            return Add(master, "94", "0000 0094", stVersion, "Slave");
        }

        private IParameterSet Host(Guid device, IMetaObject mo = null)
        {
            // When a modifiable meta object is passed in, parameters are read and changed on that
            // object before SetObject; without one, the stored object is read again on each call.
            IDeviceObject slave = (IDeviceObject)(mo ?? SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device)).Object;
            return slave.Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet;
        }

        [Fact]
        public void ConfigPageSizesTheArraysOfTheSlave()
        {
            Guid slave = AddSlave("3.5.1.0");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // OpenEditorView is called only once the frame is both the engine's frame and shown,
            // and IsType fails the test if the view is not a DeviceEditorView.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave), Guid.Empty, null));
            IEditorPage page = view.ConnectorEditors.Pages.Single();
            Assert.Equal("ModbusSerialSlaveConfigPage", ((IEditorPageAppearance)page).PageIdentifier);
            ((NumericUpDown)page.Control.Controls.Find("unitIDNumericUpDown", true).Single()).Value = 17;
            ((NumericUpDown)page.Control.Controls.Find("inputAssemblySize", true).Single()).Value = 6;
            // The queued value-changed events run here, before the view is closed. The reads below
            // go through the stored object, so they expect the page's values to be written by the
            // time the view closes.
            Application.DoEvents();
            _frame.CloseView(view);

            Assert.Equal("17", Host(slave).GetParameter(10).Value);
            // Six registers of 16 bits give 96 bits for parameter 1000. The output array 2000 is
            // not changed on the page, so it is expected at four words, which is 64 bits.
            Assert.Equal(6 * 16, Host(slave).GetParameter(1000).GetBitSize());
            Assert.Equal(4 * 16, Host(slave).GetParameter(2000).GetBitSize());
        }

        [Fact]
        public void TickedTimeoutTakesTheTimeoutTypedAndKeepsIt()
        {
            Guid slave = AddSlave("3.5.1.0");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, slave), Guid.Empty, null));
            Control page = view.ConnectorEditors.Pages.Single().Control;
            ((CheckBox)page.Controls.Find("enableTimeOut", true).Single()).Checked = true;
            // The tick on the check box has to be processed before the timeout field is enabled,
            // and the assertion below depends on it.
            Application.DoEvents();
            NumericUpDown timeout = (NumericUpDown)page.Controls.Find("timeOut", true).Single();
            Assert.True(timeout.Enabled);
            timeout.Value = 40;
            Application.DoEvents();
            _frame.CloseView(view);

            Assert.Equal("40", Host(slave).GetParameter(11).Value);
        }

        [Fact]
        public void MasterEditorShowsTheResponseTimeoutAndKeepsTheOneTyped()
        {
            Guid master = Add(Add(Guid.Empty, "4096", "1000 0001", "1.0.0.0", "PLC"), "95", "0000 0095", "1.0.0.0", "Master");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master), Guid.Empty, null));
            // The parameter grid is reached through the view's only TabControl, then the tab whose
            // Tag is a ParameterEditorPage, then that page's first control.
            DataGridView grid = view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single(t => t.Tag is ParameterEditorPage).Controls[0].Controls.OfType<DataGridView>().Single();
            Assert.Equal("1000", grid.Rows[0].Cells[1].Value);
            grid.CurrentCell = grid.Rows[0].Cells[1];
            grid.BeginEdit(false);
            // The edit goes through the editing control between BeginEdit and EndEdit, so the
            // value reaches the cell as a typed value would.
            grid.EditingControl.Text = "250";
            grid.EndEdit();
            _frame.CloseView(view);

            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, master).Object;
            // The text "250" typed in row 0 is expected in parameter 1 of the master's connector
            // 1.
            Assert.Equal("250", device.Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet.GetParameter(1).Value);
        }

        [Fact]
        public void UpdateFrom3500To3510MakesThePerRegisterParametersArrays()
        {
            Guid slave = AddSlave("3.5.0.0");
            // One parameter a register, as the editors of older versions made them.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, slave);
            IParameterSet2 host = (IParameterSet2)Host(slave, mo);
            for (int i = 0; i < 4; i++)
            {
                // Parameters 1000 to 1003 are input words and 2000 to 2003 are output words, all
                // of type TBitFieldWord.
                host.AddParameter(1000 + i, host.StringTable.CreateStringRef("", "", "IW" + i), null, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.Input, "localTypes:TBitFieldWord", null);
                host.AddParameter(2000 + i, host.StringTable.CreateStringRef("", "", "QW" + i), null, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.Output, "localTypes:TBitFieldWord", null);
            }
            // Bit 4 of output word 2001 is mapped to a variable, so the update's handling of
            // existing mappings can be checked.
            host.GetParameter(2001).SubElements[4].IoMapping.VariableMappings.AddMapping("outBit1_4", true);
            // SetObject stores the hand-made parameters before the update runs, because the update
            // works on the stored device.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_UPDATE,
                _project.Handle.ToString(), "94", "0000 0094", "3.5.1.0", slave.ToString());

            // After the update, the four words sit in the one array parameter 2000. Mapping 2001
            // has moved to element 2001 − 2000 = 1, and its bit 4 is sub-element 4 of that
            // element.
            IParameter outputs = Host(slave).GetParameter(2000);
            Assert.Equal("std:ARRAY[0..3] OF WORD", outputs.GetTypeString());
            Assert.Equal("std:ARRAY[0..3] OF WORD", Host(slave).GetParameter(1000).GetTypeString());
            Assert.Null(Host(slave).GetParameter(2001));
            Assert.Equal("outBit1_4", outputs.SubElements[1].SubElements[4].IoMapping.VariableMappings[0].Variable);
        }
    }
}
