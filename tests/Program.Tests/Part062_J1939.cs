using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 062, the J1939 editors: the manager's database page takes a J1939 database (SQLite, tables PG,
    /// Signal, PG_Signal) of the folder "J1939 Databases", and the Tx page of an ECU below the manager adds a
    /// parameter group of that database with its signals; the device keeps them after saving.
    /// </summary>
    public class Part062_J1939 : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private const long FIRST_TXPG_OFFLINE_ID = (0x0100 << 16) + 0x1000;

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p062_" + Guid.NewGuid().ToString("N"));
        private readonly string _stDatabase;
        private IProject _project;
        private MainFrame _frame;

        public Part062_J1939()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestJ1939Manager", "TestJ1939ECU" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            string stDatabases = Path.Combine(ComponentManager.Singleton.RootFolder, "J1939 Databases");
            Directory.CreateDirectory(stDatabases);
            _stDatabase = Path.Combine(stDatabases, "Part062_" + Guid.NewGuid().ToString("N") + ".db");
            // The sample database (bin/Data/J1939/Sample.py, README): cruise control/vehicle speed (broadcast) with two
            // signals; a request (peer to peer).
            PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", _stDatabase);
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "J1939", "Sample.py"));
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "J1939", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            CloseFrame();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
            File.Delete(_stDatabase);
        }

        private void CloseFrame()
        {
            if (_frame == null)
                return;
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _frame = null;
        }

        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>The page of the device's default editor in a shown main window.</summary>
        private IEditorPage OpenPage(Guid device, string stPageName, out DeviceEditorView view)
        {
            if (_frame == null)
            {
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
                _frame.Show();
            }
            view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Pump(300);
            IEditorPage page = view.ConnectorEditors.Pages.Single(p => p.PageName == stPageName);
            // The page's tab in front, as when the user picks it.
            BringToFront(page.Control);
            return page;
        }

        private static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static T Find<T>(Control control, string stName) where T : Control
        {
            return (T)control.Controls.Find(stName, true).Single();
        }

        private void SaveAndReopen(DeviceEditorView view)
        {
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
        }

        private static void BringToFront(Control control)
        {
            while (control != null && !(control is TabPage))
                control = control.Parent;
            ((TabControl)control.Parent).SelectedTab = (TabPage)control;
            Pump(200);
        }

        /// <summary>Clicks Add PG on the page; in the dialog that opens, the rows of the PGNs are picked and OK clicked.</summary>
        private static string[] AddPG(IEditorPage txPage, params string[] astPGNs)
        {
            string[] astOffered = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "AddPGDialog");
                if (dialog == null)
                    return;
                timer.Stop();
                TreeTableView tree = Find<TreeTableView>(dialog, "_treePGs");
                astOffered = tree.Nodes.Cast<TreeTableViewNode>().Select(n => (string)n.CellValues[0]).ToArray();
                foreach (TreeTableViewNode node in tree.Nodes)
                    node.Selected = astPGNs.Contains((string)node.CellValues[0]);
                Find<Button>(dialog, "_btOK").PerformClick();
            };
            timer.Start();
            Find<Button>(txPage.Control, "_btAddPG").PerformClick();
            timer.Dispose();
            return astOffered;
        }

        /// <summary>The PGNs of the page's list, each with the SPNs of its signals.</summary>
        private static string[] Listed(IEditorPage page)
        {
            TreeTableView list = Find<TreeTableView>(page.Control, "_PGList");
            foreach (TreeTableViewNode node in list.Nodes.Cast<TreeTableViewNode>().ToList())
                node.Expand();
            return list.Nodes.Cast<TreeTableViewNode>().Select(n => n.CellValues[1] + ":" + string.Join(",", n.Nodes.Cast<TreeTableViewNode>().Select(s => s.CellValues[1]))).ToArray();
        }

        [Fact]
        public void EcuTxPageAddsADatabasePgWithItsSignalsAndKeepsItAfterSave()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid manager = Add(Add(plc, "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
            Guid ecu = Add(manager, "25", "0000 0019", "ECU");

            // The manager's database page (its tab in front) offers the databases of the folder in its combo box; the
            // test's is picked, and the box's validation (as when it is left) hands the choice to the page's model.
            DeviceEditorView view;
            IEditorPage databasePage = OpenPage(manager, "J1939 Database", out view);
            ComboBox database = Find<ComboBox>(databasePage.Control, "_cbDatabase");
            Assert.Contains(Path.GetFileNameWithoutExtension(_stDatabase), database.Items.Cast<object>().Select(database.GetItemText));
            database.SelectedValue = Path.GetFileName(_stDatabase);
            _frame.ValidateChildren();
            SaveAndReopen(view);

            Assert.Equal(Path.GetFileName(_stDatabase), ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, manager).Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet.GetParameter(0).Value);
            IEditorPage txPage = OpenPage(ecu, "Tx Signals", out view);
            // Another ECU sends broadcast PGs only: the request (peer to peer) isn't offered.
            Assert.Equal(new[] { "65265" }, AddPG(txPage, "65265"));
            Assert.Equal(new[] { "65265:84,595" }, Listed(txPage));
            SaveAndReopen(view);

            IParameterSet host = ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, ecu).Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 0).HostParameterSet;
            Assert.Equal("65265", host.GetParameter(FIRST_TXPG_OFFLINE_ID + 1).SubElements["PGN"].Value);
            txPage = OpenPage(ecu, "Tx Signals", out view);
            Assert.Equal(new[] { "65265:84,595" }, Listed(txPage));
            // Added enabled, it is still enabled (the parameter's custom item EnablePG was saved with the device).
            Assert.Equal(true, Find<TreeTableView>(txPage.Control, "_PGList").Nodes[0].CellValues[0]);
        }

        [Fact]
        public void EcuTxSignalSavedInAGermanCultureShowsItsMaximumWhenOpenedAgain()
        {
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Guid manager = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
                Guid ecu = Add(manager, "25", "0000 0019", "ECU");
                DeviceEditorView view;
                Find<ComboBox>(OpenPage(manager, "J1939 Database", out view).Control, "_cbDatabase").SelectedValue = Path.GetFileName(_stDatabase);
                _frame.ValidateChildren();
                SaveAndReopen(view);
                AddPG(OpenPage(ecu, "Tx Signals", out view), "65265");
                SaveAndReopen(view);

                // Opened again, the page reads the saved signal back: its properties show its maximum (property 11), as saved.
                IEditorPage txPage = OpenPage(ecu, "Tx Signals", out view);
                TreeTableView list = Find<TreeTableView>(txPage.Control, "_PGList");
                list.Nodes[0].Expand();
                list.Nodes[0].Nodes[0].Selected = true;
                object max = ((System.Collections.IDictionary)Find<PropertyGrid>(txPage.Control, "_propertyGrid").SelectedObject)[11u];
                Assert.Equal(250.996, max.GetType().GetProperty("Value").GetValue(max));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EcuTxSignalOfAFineResolutionGetsItsIecTypeWhenItsConversionIsSwitchedOn()
        {
            // The database's vehicle speed group gets a latitude (SPN 584) of resolution 0.0000001 deg/bit.
            string stScript = Path.Combine(_stFolder, "latitude.py");
            File.WriteAllText(stScript, "import clr\nclr.AddReference('Mono.Data.Sqlite')\nfrom Mono.Data.Sqlite import SqliteConnection\n" +
                "db = SqliteConnection('Data Source=' + target)\ndb.Open()\ncommand = db.CreateCommand()\n" +
                "command.CommandText = \"INSERT INTO Signal VALUES (584, 'Latitude', 'Latitude', 'deg', 0, 32, 0, -210, 211.1008122, 0.0000001, -210); INSERT INTO PG_Signal VALUES (65265, 584, 32)\"\n" +
                "command.ExecuteNonQuery()\ndb.Close()\n");
            PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", _stDatabase);
            executor.ExecuteFile(stScript);
            Guid manager = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
            Guid ecu = Add(manager, "25", "0000 0019", "ECU");
            DeviceEditorView view;
            Find<ComboBox>(OpenPage(manager, "J1939 Database", out view).Control, "_cbDatabase").SelectedValue = Path.GetFileName(_stDatabase);
            _frame.ValidateChildren();
            SaveAndReopen(view);
            IEditorPage txPage = OpenPage(ecu, "Tx Signals", out view);
            AddPG(txPage, "65265");

            // The latitude picked in the list; in its properties, Enable conversion (property 9) set to True as the
            // grid sets it: the IEC data type (property 14) follows.
            TreeTableView list = Find<TreeTableView>(txPage.Control, "_PGList");
            list.Nodes[0].Expand();
            list.Nodes[0].Nodes.Cast<TreeTableViewNode>().Single(n => (string)n.CellValues[1] == "584").Selected = true;
            System.Collections.IDictionary properties = (System.Collections.IDictionary)Find<PropertyGrid>(txPage.Control, "_propertyGrid").SelectedObject;
            object enable = properties[9u], iecType = properties[14u];
            enable.GetType().GetProperty("Value").SetValue(enable, "True");
            Assert.Equal("REAL", iecType.GetType().GetProperty("Value").GetValue(iecType));
        }

        [Fact]
        public void EcuTickedLocalDeviceShowsTheRxSignalsPage()
        {
            Guid ecu = Add(Add(Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager"), "25", "0000 0019", "ECU");
            DeviceEditorView view;
            CheckBox local = Find<CheckBox>(OpenPage(ecu, "General", out view).Control, "_ckLocalDevice");

            // The PLC itself receives too (ticked as a click does: Mono's Checked raises no CheckStateChanged): the editor's
            // pages are made again, with the Rx page.
            local.CheckState = CheckState.Checked;
            Assert.Equal(new[] { "General", "Tx Signals", "Rx Signals" }, view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(t => t.Text));
        }

        [Fact]
        public void ManagersDatabasePageShowsTheSavedDatabaseAtEachOpening()
        {
            // A second database beside the test's; the one saved is not the first of the folder's list.
            string stFolder = Path.GetDirectoryName(_stDatabase);
            string stOther = Path.Combine(stFolder, "Part062_" + Guid.NewGuid().ToString("N") + ".db");
            File.Copy(_stDatabase, stOther);
            try
            {
                string stSaved = Path.GetFileName(Directory.GetFiles(stFolder, "*.db")[0] == _stDatabase ? stOther : _stDatabase);
                Guid manager = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
                DeviceEditorView view;
                ComboBox database = Find<ComboBox>(OpenPage(manager, "J1939 Database", out view).Control, "_cbDatabase");
                database.SelectedValue = stSaved;
                _frame.ValidateChildren();
                SaveAndReopen(view);

                // The editor opened, closed and opened again in the session: both times the saved database.
                for (int i = 0; i < 2; i++)
                {
                    database = Find<ComboBox>(OpenPage(manager, "J1939 Database", out view).Control, "_cbDatabase");
                    Assert.Equal(Path.GetFileNameWithoutExtension(stSaved), database.Text);
                    _frame.CloseView(view);
                    Pump(200);
                }
            }
            finally
            {
                File.Delete(stOther);
            }
        }

        [Fact]
        public void FileSaveProjectTakesTheDatabaseJustPickedInTheManagersEditor()
        {
            Guid manager = Add(Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
            DeviceEditorView view;
            ComboBox database = Find<ComboBox>(OpenPage(manager, "J1939 Database", out view).Control, "_cbDatabase");
            // Picked in the box, which keeps the focus: the menu's click takes none.
            database.Focus();
            database.SelectedValue = Path.GetFileName(_stDatabase);
            _frame.Menus.Single(m => m.Text == "File").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Save Project").PerformClick();

            Assert.Equal(Path.GetFileName(_stDatabase), ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, manager).Object).Connectors.Cast<IConnector>().Single(c => c.ConnectorId == 1).HostParameterSet.GetParameter(0).Value);
        }

        [Fact]
        public void EcuAddPgListsTheDatabaseJustPickedInTheManagersEditorLeftOpen()
        {
            Guid plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            Guid manager = Add(Add(plc, "15", "0000 000F", "CANbus"), "24", "0000 0018", "J1939_Manager");
            Guid ecu = Add(manager, "25", "0000 0019", "ECU");

            // The ECU's editor is open; the manager's is opened beside it and a database picked there.
            DeviceEditorView ecuView, managerView;
            IEditorPage txPage = OpenPage(ecu, "Tx Signals", out ecuView);
            ComboBox database = Find<ComboBox>(OpenPage(manager, "J1939 Database", out managerView).Control, "_cbDatabase");
            database.SelectedValue = Path.GetFileName(_stDatabase);
            _frame.ValidateChildren();

            // The ECU's editor tab is clicked: the manager's editor, left, commits its choice, which Add PG reads.
            BringToFront(ecuView.Control);
            Assert.Equal(new[] { "65265" }, AddPG(txPage, "65265"));
        }
    }
}
