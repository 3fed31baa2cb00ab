/*
 * Drives the Edit commands as the frame's menu does. Each command is looked up by guid from the
 * engine's command manager, checked for Enabled, then run with its own batch arguments. Most tests
 * show a MainFrame, open a view or text box and give it real focus. Objects are then changed
 * through the object manager of a project in a per-test temp folder, and the test reads back names
 * and existence after undo, redo or delete. Other tests check enabled and context-menu visibility
 * with no frame, no active view, or a focused text box. They also check how the batch path refuses
 * arguments. Dispose closes every project, detaches and disposes the frame, and deletes the
 * folder.
 */
using System;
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
using PELTELOR.ElreVia.NavigatorControl;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 044, the Edit menu: undo, redo, cut, copy, paste, delete and select all run on the focused
    /// text box or on the frame's active view (e.g. a navigator, which undoes on the project's undo
    /// manager), as the frame runs them.
    /// </summary>
    public class Part044_EditCommands : IDisposable
    {
        private static readonly Guid GUID_UNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        private static readonly Guid GUID_REDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        private static readonly Guid GUID_CUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        private static readonly Guid GUID_COPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        private static readonly Guid GUID_PASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        private static readonly Guid GUID_DELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
        private static readonly Guid GUID_SELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
        private static readonly Guid GUID_VIEWPOUSCOMMAND = new Guid("{92D4EBF6-B699-42ee-AC5E-3C533024EB69}");
        private static readonly Guid GUID_FOLDEROBJECTFACTORY = new Guid("{BA66A801-C738-4176-B072-DFE26ACE36D3}");
        private static readonly Guid GUID_POUSVIEW = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");

        /// <summary>
        /// The seven Edit commands whose disabled state is checked together.
        /// </summary>
        private static readonly Guid[] ALL = { GUID_UNDO, GUID_REDO, GUID_CUT, GUID_COPY, GUID_PASTE, GUID_DELETE, GUID_SELECTALL };

        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part044_" + Guid.NewGuid().ToString("N"));
        private MainFrame _frame;

        public Part044_EditCommands()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            Directory.Delete(_stFolder, true);
        }

        private static ICommand Command(Guid guid)
        {
            return SystemInstances.Engine.CommandManager.GetCommand(guid);
        }

        /// <summary>Runs the command as the frame's menu does.</summary>
        private static void Run(Guid guid)
        {
            ICommand command = Command(guid);
            // Checking first makes a disabled command fail with its name instead of not running.
            Assert.True(command.Enabled, command.Name + " is disabled");
            command.ExecuteBatch(command.CreateBatchArguments());
        }

        /// <summary>
        /// Activates the form, then calls Focus again every 20 ms, pumping events in between, for
        /// up to 5 seconds. Focus arrives through window messages. The test fails if the control
        /// never contains the focus.
        /// </summary>
        private static void Focus(Control control)
        {
            Stopwatch watch = Stopwatch.StartNew();
            control.FindForm().Activate();
            control.Focus();
            while (!control.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
                control.Focus();
            }
            Assert.True(control.ContainsFocus);
        }

        /// <summary>
        /// The frame is set on the engine before it is shown, so commands find their active view
        /// through it.
        /// </summary>
        private MainFrame ShowFrame()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            Application.DoEvents();
            return _frame;
        }

        [Fact]
        public void UndoAndRedoOfAnAddAndARenameInTheProject()
        {
            ShowFrame();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "EditUndo", ProjectAttributes.Primary);
            int h = project.Handle;
            // Opens the view, which becomes the frame's active view. The view then gets focus so
            // the edit commands act on it.
            Run(GUID_VIEWPOUSCOMMAND);
            Assert.NotNull(_frame.ActiveView);
            Focus(_frame.ActiveView.Control);

            IObject folder = ((IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECTFACTORY)).Create();
            Guid g = SystemInstances.ObjectMgr.AddObject(h, Guid.Empty, Guid.NewGuid(), folder, "Folder", -1);
            // The add and the rename are two undo steps. Redo stays disabled because nothing has
            // been undone yet.
            SystemInstances.ObjectMgr.RenameObject(h, g, "Renamed");
            Assert.False(Command(GUID_REDO).Enabled);

            // The first undo reverts the rename and the second removes the folder, leaving nothing
            // to undo. Redo then replays both steps in the same order.
            Run(GUID_UNDO);
            Assert.Equal("Folder", SystemInstances.ObjectMgr.GetMetaObjectStub(h, g).Name);
            Run(GUID_UNDO);
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(h, g));
            Assert.False(Command(GUID_UNDO).Enabled);

            Run(GUID_REDO);
            Assert.Equal("Folder", SystemInstances.ObjectMgr.GetMetaObjectStub(h, g).Name);
            Run(GUID_REDO);
            Assert.Equal("Renamed", SystemInstances.ObjectMgr.GetMetaObjectStub(h, g).Name);
        }

        [Fact]
        public void TheUndoRedoMenuOffersUndoOfTheViewThatHadTheFocusBeforeAWindowLeftItNowhere()
        {
            ShowFrame();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "EditUndoMenu", ProjectAttributes.Primary);
            Run(GUID_VIEWPOUSCOMMAND);
            Focus(_frame.ActiveView.Control);
            IObject folder = ((IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECTFACTORY)).Create();
            SystemInstances.ObjectMgr.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(), folder, "Folder", -1);
            // Closed with OK, a refused drop's message ("The name ... is already used.") leaves the focus in no window (Mono
            // without a window manager), as another window that took it does.
            using (Form other = new Form())
            {
                other.Show();
                Focus(other);
            }
            // The frame has no focus once the other form is disposed.
            Assert.False(_frame.ContainsFocus);
            ToolStripMenuItem menu = _frame.Menus.Single(m => m.Text == "Undo/Redo");
            // The drop-down is shown before Enabled is read. The undo item is found by its Tag
            // having the undo command's type.
            menu.ShowDropDown();
            Assert.True(menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag.GetType() == Command(GUID_UNDO).GetType()).Enabled);
            menu.HideDropDown();
        }

        [Fact]
        public void UndoRightAfterDeletingAnObjectWhoseEditorIsInFrontTakesTheDeleteBack()
        {
            using (EditorFrame f = new EditorFrame())
            {
                // P_Del's editor is opened last, so it is in front when its object is deleted.
                f.Open(f.P.AddPou("P_Next", "PROGRAM P_Next\nVAR\nEND_VAR\n"));
                Guid pou = f.P.AddPou("P_Del", "PROGRAM P_Del\nVAR\nEND_VAR\n");
                f.Open(pou);
                // This view is opened by guid and used as a navigator. Its node for P_Del is
                // selected before Delete runs.
                INavigatorControl devices = (INavigatorControl)f.Frame.OpenView(new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}"), null);
                Focus(devices.Control);
                devices.SelectedSVNodes = devices.AllSVNodes.Where(n => n.ObjectGuid == pou).ToArray();
                Run(GUID_DELETE);
                Assert.False(SystemInstances.ObjectMgr.ExistsObject(f.P.Project.Handle, pou));
                // The closed editor's page hands the front to P_Next's; the Devices tree keeps the focus.
                Run(GUID_UNDO);
                // The undo reaches the delete although its editor closed and another page came to
                // the front.
                Assert.True(SystemInstances.ObjectMgr.ExistsObject(f.P.Project.Handle, pou));
            }
        }

        [Fact]
        public void DeleteOnTheNavigatorRemovesTheSelectedFolderAndUndoBringsItBack()
        {
            ShowFrame();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "EditDelete", ProjectAttributes.Primary);
            Run(GUID_VIEWPOUSCOMMAND);
            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
            Focus(navigator.Control);
            IFolderObject folder = (IFolderObject)((IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECTFACTORY)).Create();
            folder.StructuredViewGuid = GUID_POUSVIEW;
            Guid g = Guid.NewGuid();
            // The folder is added through the structured view of GUID_POUSVIEW. With nothing
            // selected, Delete stays disabled.
            SystemInstances.ObjectMgr.GetStructuredView(project.Handle, GUID_POUSVIEW).AddObject(g, folder, "Folder");
            Assert.False(Command(GUID_DELETE).Enabled);

            navigator.SelectedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == g).ToArray();
            // With the folder node selected, Copy is enabled but Select All stays disabled on the
            // navigator.
            Assert.True(Command(GUID_COPY).Enabled);
            Assert.False(Command(GUID_SELECTALL).Enabled);
            Run(GUID_DELETE);
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(project.Handle, g));
            Run(GUID_UNDO);
            Assert.True(SystemInstances.ObjectMgr.ExistsObject(project.Handle, g));
        }

        [Fact]
        public void EditCommandsAreDisabledWithoutAFocusedViewThatSupportsThem()
        {
            // With no frame, and then with a frame but no active view, none of the seven commands
            // is enabled.
            SystemInstances.Engine.Frame = null;
            Assert.All(ALL, guid => Assert.False(Command(guid).Enabled));
            ShowFrame();
            Assert.Null(_frame.ActiveView);
            Assert.All(ALL, guid => Assert.False(Command(guid).Enabled));
            // Nothing enabled in the clipboard category: cut, copy and paste leave the context menu.
            Assert.False(((IStandardCommand)Command(GUID_CUT)).IsVisible(true));
            // Outside the context menu, Cut stays visible.
            Assert.True(((IStandardCommand)Command(GUID_CUT)).IsVisible(false));
        }

        [Fact]
        public void ClipboardCommandsWorkOnTheFocusedTextBox()
        {
            ShowFrame();
            TextBox box = new TextBox { Text = "some text" };
            _frame.OpenView(box, "Text");
            Focus(box);
            // With an empty selection, Copy and Delete are disabled and Paste is enabled.
            box.Select(0, 0);

            Assert.False(Command(GUID_COPY).Enabled);
            Assert.False(Command(GUID_DELETE).Enabled);
            Assert.True(Command(GUID_PASTE).Enabled);
            // Select all is enabled, so cut shows in the context menu although it is disabled itself.
            Assert.True(((IStandardCommand)Command(GUID_CUT)).IsVisible(true));
            // Undo is hidden from the context menu of the text box.
            Assert.False(((IStandardCommand)Command(GUID_UNDO)).IsVisible(true));

            Run(GUID_SELECTALL);
            // Select All selects the whole text, which enables Copy; Delete then empties the box.
            Assert.Equal(box.TextLength, box.SelectionLength);
            Assert.True(Command(GUID_COPY).Enabled);
            Run(GUID_DELETE);
            Assert.Equal("", box.Text);
        }

        [Fact]
        public void ViewPathRefusesArgumentsAndABatchWithoutFrame()
        {
            // The undo command is fetched while a frame may still exist. The batch path "edit
            // selectall" resolves to the same instance as the guid.
            ICommand undo = Command(GUID_UNDO);
            Assert.Same(Command(GUID_SELECTALL), SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "edit", "selectall" }));
            SystemInstances.Engine.Frame = null;
            // With no frame, an extra argument throws BatchTooManyArgumentsException. An empty
            // list throws BatchInteractiveException.
            Assert.Throws<BatchTooManyArgumentsException>(() => undo.ExecuteBatch(new[] { "x" }));
            Assert.Throws<BatchInteractiveException>(() => undo.ExecuteBatch(new string[0]));
        }
    }
}
