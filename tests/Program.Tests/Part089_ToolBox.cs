/*
 * Tests of the tool box view. Each test opens an editor in the shared EditorFrame, runs the tool
 * box command through the engine's command manager, and pumps messages so the tool box can look at
 * the editor in front. It then reads the trimmed item texts from the ListView of the tool box's
 * first pane. The CAM test first imports a device description and adds a device, then creates the
 * CAM object under the one application the CAM factory accepts. The SFC test adds a POU made with
 * the SFC factory's Guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ToolBox;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 089 ToolBox: View > ToolBox (batch "view toolbox") lists, by category, the items of the
    /// editor in front: the CAM editor's (075) and the SFC editor's (118).
    /// </summary>
    public class Part089_ToolBox : IDisposable
    {
        static readonly Guid ToolBoxCommand = new Guid("{E5A57296-AC20-41b8-86CA-0E997A2DDAE9}");
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid CamFactory = new Guid("{9EA20181-797F-4230-BF5B-53D2E2B7932E}");
        static readonly Guid SfcFactory = new Guid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets an EditorFrame of its
        /// own, disposed in Dispose.
        /// </summary>
        readonly EditorFrame _ef = new EditorFrame();

        public void Dispose()
        {
            _ef.Dispose();
        }

        /// <summary>
        /// Runs a command by its Guid with batch-style string arguments; the cast requires the
        /// engine's command manager to implement ICommandManager2.
        /// </summary>
        static void Run(Guid command, params string[] arguments)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(command, arguments);
        }

        /// <summary>View > ToolBox, then the rows the tool box shows once its timer has looked at the editor in front.</summary>
        IToolBoxView2 OpenToolBox()
        {
            Run(ToolBoxCommand);
            // The command must leave the tool box as the frame's active view; IsAssignableFrom
            // fails the test otherwise and hands back the typed view.
            IToolBoxView2 view = Assert.IsAssignableFrom<IToolBoxView2>(_ef.Frame.ActiveView);
            // The tool box looks at the editor in front every 250 ms.
            EditorFrame.Pump();
            EditorFrame.Pump();
            return view;
        }

        static string[] Rows(IToolBoxView view)
        {
            // Single fails unless the first pane holds exactly one ListView; the texts are trimmed
            // so the checks ignore leading and trailing blanks.
            ListView list = view.Panes[0].Controls.OfType<ListView>().Single();
            return list.Items.Cast<ListViewItem>().Select(i => i.Text.Trim()).ToArray();
        }

        [Fact]
        public void ViewToolBoxListsThePointItemOfTheCamEditorAndTheTappetItemOnItsTappetTab()
        {
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestMotionPlc.devdesc.xml"), null);
            int nProject = _ef.P.Project.Handle;
            // Guid.Empty as the parent puts the device at the top of the project; the other
            // strings go to the command as given.
            Run(AddDevice, nProject.ToString(), Guid.Empty.ToString(), "-1", "4102", "1006 0001", "1.0.0.0", "Motion");
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CamFactory);
            // Single fails unless exactly one of the project's Application objects is a parent
            // that the CAM factory accepts.
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(nProject, "Application")
                .Single(a => factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(nProject, a).Object));
            // The object is added at position -1 under that application, then ObjectCreated tells
            // the factory about it.
            Guid cam = SystemInstances.ObjectMgr.AddObject(nProject, application, Guid.NewGuid(), factory.Create(), "Cam1", -1);
            factory.ObjectCreated(nProject, cam);
            IEditorView editor = _ef.Open(cam);

            IToolBoxView2 toolBox = OpenToolBox();
            Assert.True(toolBox.IsVisible);
            string[] rows = Rows(toolBox);
            // The point item is looked for in the third row (index 2), matched case-insensitively.
            Assert.Equal(3, rows.Length);
            Assert.Contains("Point", rows[2], StringComparison.OrdinalIgnoreCase);

            // The tappet tab offers the tappet instead of the point.
            TabControl tabs = editor.Control.Controls.OfType<TabControl>().Single();
            // Selecting the third tab changes the rows without another pump: they are read again
            // at once.
            tabs.SelectedIndex = 2;
            rows = Rows(toolBox);
            Assert.Equal(3, rows.Length);
            Assert.Contains("Tappet", rows[2], StringComparison.OrdinalIgnoreCase);
            // Opening the tool box must not have displaced the CAM editor as the editor in front.
            Assert.Same(editor, _ef.Frame.EditorViewInFront);
        }

        [Fact]
        public void ViewToolBoxListsTheStepTransitionAndBranchItemsOfTheSfcEditor()
        {
            // The POU is made under the application with the SFC factory's Guid among the POU
            // factory's string arguments.
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            _ef.Open(pou);

            string[] rows = Rows(OpenToolBox());
            // Seven rows in all; Skip(1) leaves the first row out of the search for each item
            // name.
            Assert.Equal(7, rows.Length);
            foreach (string stItem in new[] { "Step", "Transition", "Branch" })
                Assert.Contains(rows.Skip(1), r => r.IndexOf(stItem, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
