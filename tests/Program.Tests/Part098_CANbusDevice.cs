using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 098, the editor of the controller as a CANopen device: its object dictionary, read from an
    /// EDS as the general page's Import EDS File does, kept in the device's connector, exported again as
    /// Export EDS File does (written and installed through the EDS converter of part 040), the "$NODEID + offset" defaults of its objects, and
    /// its editor (factory {96B1AC91-...}, module type 17) opened for a local CANopen device below a CAN bus.
    /// </summary>
    public class Part098_CANbusDevice : IDisposable
    {
        private static readonly Guid EdsConverterGuid = new Guid("{9D85D9DF-EDB2-4e13-A1B2-09E24D558CBB}");

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part098_" + Guid.NewGuid().ToString("N"));

        public Part098_CANbusDevice()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository Repository
        {
            get { return (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>An instance of the part's internal class of the object dictionary's namespace.</summary>
        private static object Create(string stClass, params object[] args)
        {
            Type type = typeof(CANObjectDictionary).Assembly.GetType(typeof(CANObjectDictionary).Namespace + "." + stClass, true);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        /// <summary>The description that the EDS converter makes of the file.</summary>
        private static XmlDocument Describe(string stPath)
        {
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(EdsConverterGuid);
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            XmlDocument doc = new XmlDocument();
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                stream.Position = 0;
                doc.Load(stream);
            }
            return doc;
        }

        private static string[] Texts(XmlDocument doc, string stXPath)
        {
            return doc.SelectNodes(stXPath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void DeviceWithTwoTxPdosExportsAnEdsThatTheEdsConverterReadsBackEqual()
        {
            string stEds = Path.Combine(Platform.BinFolder, "Data", "Eds", "Part098Device.eds");
            object import = Create("EDSImport", stEds);
            object[] args = { null };
            CANObjectDictionary od = (CANObjectDictionary)import.GetType().GetMethod("GetObjectDictionary").Invoke(import, args);
            Assert.Empty((List<string>)args[0]);
            Assert.Equal(2u, new PDOInfo(od).uiNrOfTxPDOs);

            // The editor keeps the imported dictionary in the local device's connector and reads it back from there
            // (its Save and Reload), as the object dictionary's offline information that the description's types hold.
            IProject project = AddLocalDevice();
            IMetaObject device = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Device").Single());
            IConnector connector = ((IDeviceObject)device.Object).Connectors.Cast<IConnector>().Single();
            ConfigHelper.SaveConfig(connector, new CANSlaveParams { OD = od, stVendorName = "Part098 Vendor", stProductName = "Part098 Local Device" });
            CANSlaveParams slave = new CANSlaveParams();
            ConfigHelper.ReadConfig(connector, slave);
            SystemInstances.ObjectMgr.SetObject(device, true, null);
            Assert.Equal(od.ObjectCount, slave.OD.ObjectCount);

            // Export EDS File after its file dialog: the file is written and installed in the repository.
            string stExported = Path.Combine(_stFolder, "Exported.eds");
            object export = Create("EDSExport");
            Assert.True((bool)export.GetType().GetMethod("SaveEdsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { stExported, slave }));
            IDeviceDescription installed = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceInfo.Name == "Part098 Local Device");
            try
            {
                Assert.Equal("Part098 Vendor", installed.DeviceInfo.Vendor);
                Assert.Equal("00000398_00000098", installed.DeviceIdentification.Id);

                // The converter reads the exported EDS as the original one: the same device and parameters,
                // the two TxPDOs' mapped objects among them.
                XmlDocument original = Describe(stEds);
                XmlDocument exported = Describe(stExported);
                Assert.Equal(Texts(original, "//DeviceIdentification"), Texts(exported, "//DeviceIdentification"));
                Assert.Equal(Texts(original, "//Parameter/Name"), Texts(exported, "//Parameter/Name"));
                Assert.Contains("Status byte", Texts(exported, "//Parameter/Name"));
                Assert.Contains("Counter value", Texts(exported, "//Parameter/Name"));
            }
            finally
            {
                Repository.RemoveDevice(installed.DeviceIdentification, null);
            }
        }

        /// <summary>A new local device (no EDS imported) gets its dictionary from its description's EDS when it is added:
        /// with an input area set, Export EDS File writes the identity and the area's TxPDO, which the EDS converter reads.</summary>
        [Fact]
        public void NewLocalDeviceWithAnInputAreaExportsAnEdsWithItsVendorAndTxPdo()
        {
            IProject project = AddLocalDevice();
            IConnector connector = ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Device").Single()).Object).Connectors.Cast<IConnector>().Single();
            CANSlaveParams slave = new CANSlaveParams();
            ConfigHelper.ReadConfig(connector, slave);
            Assert.NotNull(slave.OD.GetObject(0x1018));

            // The general page's Edit I/O area: one input area of two bytes.
            slave.liIoRange.Add(new IORange { IOType = IORangeEnum.Input, stRangeName = "Inputs", stDatatype = "USINT", nCount = 2, uiIndex = 0x2000 });
            object helper = Activator.CreateInstance(typeof(ConfigHelper).Assembly.GetType("PELTELOR.ElreVia.DeviceEditorCANbusDevice.IoRangeHelper", true), slave.OD, slave.liIoRange);
            helper.GetType().GetMethod("CreatePDOMappings").Invoke(helper, null);
            helper.GetType().GetMethod("SaveToOD").Invoke(helper, null);
            // The Edit I/O Area dialog counts the PDOs of its areas: the two bytes take one of 512.
            using (PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.FormEditIORange form = new PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.FormEditIORange(slave))
            {
                form.Show();
                Pump(100);
                Assert.Equal("1/512", form.Controls.Find("_tbUsedTxPDOs", true).Single().Text);
            }

            string stExported = Path.Combine(_stFolder, "Local.eds");
            object export = Create("EDSExport");
            Assert.True((bool)export.GetType().GetMethod("SaveEdsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { stExported, slave }));
            IDeviceDescription installed = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceInfo.Name == "Test Local Device");
            Repository.RemoveDevice(installed.DeviceIdentification, null);
            Assert.Equal("Test Vendor", installed.DeviceInfo.Vendor);
            string[] names = Texts(Describe(stExported), "//Parameter/Name");
            Assert.Contains("Vendor ID", names);
            Assert.Contains("Inputs_1", names);
        }

        /// <summary>Edit I/O area: an input area of twelve bytes takes two TxPDOs; the area's object counts its twelve
        /// entries in sub-index 0.</summary>
        [Fact]
        public void InputAreaInTwoPdosCountsAllItsEntries()
        {
            CANObjectDictionary od = new CANObjectDictionary();
            List<IORange> ranges = new List<IORange> { new IORange { IOType = IORangeEnum.Input, stRangeName = "Inputs", stDatatype = "USINT", nCount = 12 } };
            object helper = Activator.CreateInstance(typeof(ConfigHelper).Assembly.GetType("PELTELOR.ElreVia.DeviceEditorCANbusDevice.IoRangeHelper", true), od, ranges);
            helper.GetType().GetMethod("CreatePDOMappings").Invoke(helper, null);
            helper.GetType().GetMethod("SaveToOD").Invoke(helper, null);
            Assert.Equal(2u, new PDOInfo(od).uiNrOfTxPDOs);
            Assert.Equal("12", ((IODStructuredObject)od.GetObject(0x3800)).SubObjectList.GetSubObject(0).DefaultValue);
        }

        /// <summary>The Edit I/O area dialogs count the PDO bytes of the areas as the PDOs lay them out: a double word
        /// that would pass a PDO's 8 bytes starts the next PDO.</summary>
        [Fact]
        public void PdoBytesOfInputAreasStartTheNextPdoWhereAnItemPassesEightBytes()
        {
            List<IORange> ranges = new List<IORange>
            {
                new IORange { IOType = IORangeEnum.Input, stRangeName = "Status", stDatatype = "USINT", nCount = 1 },
                new IORange { IOType = IORangeEnum.Input, stRangeName = "Counters", stDatatype = "UDINT", nCount = 3, bForceNewPdo = false },
            };
            Assert.Equal(16u, PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation.SimpleSlaveODCreator.GetNumberBytesTxPdos(ranges));
        }

        [Theory]
        [InlineData("$NODEID+384")]
        [InlineData("$NODEID + 0x180")]
        public void NodeIdFormulaGivesItsOffset(string stDefault)
        {
            IODSimpleObject cobId = new CANObjectDictionary().AddSimpleObject("COB-ID", 0x1800, ObjectTypes.VAR, DataTypes.UNSIGNED32, AccessTypes.ACCESS_RW, ObjectOwner.User);
            cobId.DefaultValue = stDefault;
            bool bIsFormula;

            Assert.Equal(384u, ODValueConverter.GetUIntValue(cobId, 0, out bIsFormula));
            Assert.True(bIsFormula);
        }

        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        private static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>The pages of the device's default editor in a shown main window.</summary>
        private static IEditorPage[] Open(IProject project, Guid device, MainFrame frame, out DeviceEditorView view)
        {
            view = Assert.IsType<DeviceEditorView>(frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, device), Guid.Empty, null));
            Pump(300);
            return view.ConnectorEditors.Pages;
        }

        /// <summary>A project with the test PLC, a CAN bus below it and the local device "Device" below that.</summary>
        private IProject AddLocalDevice()
        {
            IDeviceRepository repository = Repository;
            foreach (string stFile in new[] { "TestPlc", "TestCANbus", "TestCANLocalDevice" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "CANDevice", ProjectAttributes.Primary);
            Guid parent = Guid.Empty;
            foreach (string[] device in new[] { new[] { "4096", "1000 0001", "PLC" }, new[] { "15", "0000 000F", "CANbus" }, new[] { "17", "0000 0011", "Device" } })
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE, project.Handle.ToString(), parent.ToString(), "-1", device[0], device[1], "1.0.0.0", device[2]);
                parent = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, device[2]).Single();
            }
            return project;
        }

        private static PELTELOR.ElreVia.Controls.Controls.TreeTableView Tree(Control control)
        {
            return control as PELTELOR.ElreVia.Controls.Controls.TreeTableView ?? control.Controls.Cast<Control>().Select(Tree).FirstOrDefault(t => t != null);
        }

        /// <summary>The root rows' texts of a page's tree table, in the column.</summary>
        private static string[] Roots(IEditorPage page, int nColumn)
        {
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode sentinel = Tree(page.Control).Model.Sentinel;
            return Enumerable.Range(0, sentinel.ChildCount).Select(i => Convert.ToString(sentinel.GetChild(i).GetValue(nColumn))).ToArray();
        }

        /// <summary>Edit I/O Area, Add (the proposed input area), OK: the open editor's dictionary and Send PDOs pages show the area's objects.</summary>
        [Fact]
        public void EditIOAreaShowsTheAreasObjectsOnTheOpenEditorsPages()
        {
            IProject project = AddLocalDevice();
            Guid device = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Device").Single();
            using (MainFrame frame = new MainFrame())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                DeviceEditorView view;
                IEditorPage[] pages = Open(project, device, frame, out view);
                Assert.Empty(Roots(pages[3], 0));
                bool bAddClicked = false;
                timer.Tick += delegate
                {
                    Form add = Application.OpenForms.OfType<PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.FormAddIORange>().FirstOrDefault();
                    Form edit = Application.OpenForms.OfType<PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.FormEditIORange>().FirstOrDefault();
                    if (add != null)
                        ((Button)add.Controls.Find("_btOK", true).Single()).PerformClick();
                    else if (edit != null && !bAddClicked)
                    {
                        bAddClicked = true;
                        // Posted, so that the timer ticks again while the add dialog is shown.
                        Button addArea = (Button)edit.Controls.Find("_btAddArea", true).Single();
                        edit.BeginInvoke((MethodInvoker)addArea.PerformClick);
                    }
                    else if (edit != null)
                        ((Button)edit.Controls.Find("_btOk", true).Single()).PerformClick();
                };
                timer.Start();
                ((Button)pages[0].Control.Controls.Find("_btEditIO", true).Single()).PerformClick();
                timer.Stop();
                Pump(100);
                Assert.Contains("Inputs1_1", Roots(pages[1], 1));
                Assert.Single(Roots(pages[3], 0));
                frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
            }
        }

        [Fact]
        public void LocalDeviceEditorShowsItsPagesAndKeepsTheNodeIdAfterSave()
        {
            IProject project = AddLocalDevice();
            Guid parent = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Device").Single();
            using (MainFrame frame = new MainFrame())
            {
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                DeviceEditorView view;
                IEditorPage[] pages = Open(project, parent, frame, out view);
                Assert.Equal(new[] { "General", "Object Dictionary", "Receive PDOs", "Send PDOs" }, pages.Select(p => p.PageName));
                // The PDO list fills the view of its page (it kept a default size of 150 x 150 in the corner).
                Control pdoView = pages[3].Control.Controls.Find("_pdoView", true).First();
                pdoView.PerformLayout();
                Assert.Equal(pdoView.ClientSize, pdoView.Controls.Find("_pdoView", false).Single().Size);
                NumericUpDown nodeId = (NumericUpDown)pages[0].Control.Controls.Find("_numNodeId", true).Single();
                Assert.Equal(16, nodeId.Value);
                nodeId.Value = 5;
                frame.CloseView(view);
                string stPath = project.Path;
                project.Save();
                project.Close();
                project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
                IConnector connector = ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, parent).Object).Connectors.Cast<IConnector>().Single();
                Assert.Equal("5", connector.HostParameterSet.GetParameter(1).Value);
                SystemInstances.Engine.Frame = null;
            }
        }
    }
}
