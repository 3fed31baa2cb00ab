/*
 * Two tests of a device editor part, which share a temp folder, a project and a main window. The
 * first test reads a configuration XML into masterType with XmlSerializer, spot-checks a few
 * values, then writes it back and compares the result with the file once namespace declarations
 * are stripped. The second test builds a project holding a PLC with a module under it, opens the
 * module's init page, and edits the IDN of phase CP3 through a dialog that a timer fills in. It
 * then saves, closes and reopens the project, and checks both the stored parameter and the page's
 * rows. Dispose closes the window and every open project, and deletes the folder only when a
 * project was created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorSercos3;
using PELTELOR.ElreVia.DeviceEditorSercos3.LORVARA;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 138 DeviceEditorSercos3: the Sercos III configuration XML (LORVARA masterType), and the init
    // page (startup IDNs of the phases) of a Sercos III module, opened as a double click opens a device.
    public class Part138_Sercos3 : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        /// <summary>
        /// The folder name is unique for each test instance, but only the second test creates the
        /// folder on disk.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p138_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private MainFrame _frame;

        public void Dispose()
        {
            CloseFrame();
            // Only the second test sets _project and creates the folder, so the first test would
            // reach Directory.Delete on a missing folder without this check.
            if (_project != null)
            {
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                    project.Close();
                Directory.Delete(_stFolder, true);
            }
        }

        /// <summary>
        /// CloseFrame does nothing when no window is open, so both the save-and-reopen step and
        /// Dispose can call it. It detaches the window from the engine before disposing it.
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
        /// XmlSerializer writes its own xmlns declarations, which may differ from the file's.
        /// Removing the declaration attributes leaves each element's resolved XName unchanged, so
        /// only names, values and the other attributes are compared.
        /// </summary>
        private static XElement WithoutNamespaceDeclarations(XElement element)
        {
            foreach (XElement e in element.DescendantsAndSelf())
                e.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            return element;
        }

        [Fact]
        public void ConfigurationXmlReadAndWrittenBackIsEqual()
        {
            string stFile = Path.Combine(Platform.BinFolder, "Data", "Sercos3", "TestSercosIIIConfig.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(masterType));
            masterType master;
            using (XmlReader reader = XmlReader.Create(stFile))
                master = (masterType)serializer.Deserialize(reader);

            // These checks fail early if deserialization left the enum, list or byte-array members
            // unfilled, before the round trip is compared.
            Assert.Equal(topologyType.ring, master.config.topologyCheck.topology);
            Assert.Equal(2, master.slaveCollection.Count);
            Assert.Equal(actionType.compare, master.slaveCollection[0].cp2.parameterCollection[0].action);
            Assert.Equal(new byte[] { 0xFF, 0xFF }, master.slaveCollection[0].cp2.parameterCollection[0].dataMask);

            StringBuilder written = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(written))
                serializer.Serialize(writer, master);

            XElement expected = WithoutNamespaceDeclarations(XElement.Load(stFile));
            XElement actual = WithoutNamespaceDeclarations(XElement.Parse(written.ToString()));
            // DeepEquals compares attributes in order, while whitespace is dropped by both Load
            // and Parse under default options. On failure the message shows the written XML.
            Assert.True(XNode.DeepEquals(expected, actual), actual.ToString());
        }

        /// <summary>
        /// The project handle, the parent and the type, id, version and name strings are passed to
        /// the add-device command. A parent of Guid.Empty places the device at the top. The new
        /// object is then found by name, and Single throws unless exactly one object has that name.
        /// </summary>
        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>
        /// DoEvents runs the message loop for about 300 ms so that queued UI work, such as a tab
        /// switch or a dialog closing, is finished before the asserts.
        /// </summary>
        private static void Wait()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 300)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>The init page of the module's default editor in a shown main window, its tab selected.</summary>
        private IEditorPage OpenInitPage(Guid device, out DeviceEditorView view)
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // Single throws unless exactly one page carries the init page identifier. The page's
            // control sits in a TabPage, and selecting that tab shows it.
            IEditorPage page = view.ConnectorEditors.Pages.Single(p => p is IEditorPageAppearance && ((IEditorPageAppearance)p).PageIdentifier == Sercos3Constants.SERCOSIIIMODULEINITPAGE);
            TabPage tab = (TabPage)page.Control.Parent;
            ((TabControl)tab.Parent).SelectedTab = tab;
            Wait();
            return page;
        }

        /// <summary>The rows of the page's tree: phase, then "IDN=value" of each of its IDNs.</summary>
        private static string[] Rows(IEditorPage page)
        {
            TreeTableView tree = (TreeTableView)page.Control.Controls.Find("_parametersTree", true).Single();
            // Each child of the sentinel is a phase and gives its column 0 text, followed by one
            // row per IDN child made of column 0 "=" column 2. For example, CP3 with one IDN gives
            // "Phase CP3" and then "S-0-1050.0.8=8".
            return Enumerable.Range(0, tree.Model.Sentinel.ChildCount).Select(i => tree.Model.Sentinel.GetChild(i))
                .SelectMany(phase => new[] { (string)phase.GetValue(0) }.Concat(Enumerable.Range(0, phase.ChildCount)
                    .Select(i => phase.GetChild(i).GetValue(0) + "=" + phase.GetChild(i).GetValue(2)))).ToArray();
        }

        [Fact]
        public void InitPageKeepsAnEditedIDNAfterSaveAndReopen()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestSercos3Module" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Sercos3", ProjectAttributes.Primary);
            // The inner Add creates the PLC at the top level, and its Guid becomes the parent of
            // the module.
            Guid module = Add(Add(Guid.Empty, "4096", "1000 0001", "PLC"), "4993", "0000 1381", "Module");

            DeviceEditorView view;
            IEditorPage page = OpenInitPage(module, out view);
            Assert.Equal(new[] { "Phase CP2", "Phase CP3", "S-0-1050.0.8=8", "Phase CP4" }, Rows(page));

            // Select the IDN of CP3 and edit it in the IDN dialog: another IDN, value 16.
            TreeTableView tree = (TreeTableView)page.Control.Controls.Find("_parametersTree", true).Single();
            // The selection is copied with ToArray before it is cleared, so the loop runs over a
            // snapshot.
            foreach (TreeTableViewNode selected in tree.SelectedNodes.ToArray())
                selected.Selected = false;
            // Child 1 of the sentinel is CP3 (CP2 is child 0), and its child 0 is the only IDN
            // shown above.
            tree.GetViewNode(tree.Model.Sentinel.GetChild(1).GetChild(0)).Selected = true;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The tick runs from the message loop while the Edit click is still under way. It
            // returns until the dialog is open, then stops the timer so the fields are filled and
            // OK is clicked once.
            timer.Tick += delegate
            {
                ModuleIDNSelect dialog = Application.OpenForms.OfType<ModuleIDNSelect>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                dialog.Controls.Find("_tbIDN", true).Single().Text = "S-0-1050.1.8";
                dialog.Controls.Find("_tbValue", true).Single().Text = "16";
                ((Button)dialog.Controls.Find("_btOK", true).Single()).PerformClick();
            };
            timer.Start();
            ((Button)page.Control.Controls.Find("_btEdit", true).Single()).PerformClick();
            timer.Dispose();
            Wait();

            // The view is closed and the project is saved, closed and reopened from the path taken
            // before closing, so the later checks see only what was saved.
            _frame.CloseView(view);
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            CloseFrame();
            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, module).Object;
            IParameterSet host = device.Connectors.Cast<IConnector>().Single().HostParameterSet;
            // The phase 3 host parameter holds one quoted string that starts with the edited IDN
            // and its value, separated by '|'.
            Assert.Equal("'S-0-1050.1.8|16|0|0|'", host.GetParameter(Sercos3Constants.SERCOS_PARAMETERS_PHASE3).Value);
            page = OpenInitPage(module, out view);
            Assert.Equal(new[] { "Phase CP2", "Phase CP3", "S-0-1050.1.8=16", "Phase CP4" }, Rows(page));
        }
    }
}
