/*
 * Tests of the navigator views. Each test starts the platform and works in its own temporary
 * folder; tests that need windows build a main frame or an editor frame, open a view by executing
 * its command by GUID, and then check the view, the object manager or the command states. Folders
 * come from the folder object factory and are put into the POUs structured view of a project
 * through the object manager. Dispose closes every open project, detaches and disposes any frame
 * kept in _frame, and deletes the folder. Some tests send real key and mouse input, through
 * TreeTableCells.Xdo or xdotool.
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
using PELTELOR.ElreVia.NavigatorControl;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 068, the default navigators: the POUs view opened by its View command in the frame shows
    /// the folders of the open project; the folder object is stored with the project; the Add Folder
    /// command needs a navigator in front. The navigator itself is the control of part 090.
    /// </summary>
    public class Part068_DefaultNavigators : IDisposable
    {
        private static readonly Guid GUID_VIEWPOUSCOMMAND = new Guid("{92D4EBF6-B699-42ee-AC5E-3C533024EB69}");
        private static readonly Guid GUID_ADDFOLDERCOMMAND = new Guid("{10DE7ED7-34FE-4ac3-97D1-97ED66E7874E}");
        private static readonly Guid GUID_FOLDEROBJECTFACTORY = new Guid("{BA66A801-C738-4176-B072-DFE26ACE36D3}");
        private static readonly Guid GUID_POUSVIEW = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");

        /// <summary>
        /// A fresh name per instance. xUnit creates a new instance for each test, so each test's
        /// projects get their own folder, and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part068_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by tests that build the main frame themselves; Dispose uses null to skip the
        /// frame. Tests with an EditorFrame leave it null and dispose that frame in their using
        /// block.
        /// </summary>
        private MainFrame _frame;

        public Part068_DefaultNavigators()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // Every project the engine has open is closed, not only the one the test created, so
            // no project carries over to the next test in the shared engine.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_frame != null)
            {
                // The engine lets go of the frame before it is disposed, so the engine is not left
                // holding a disposed frame.
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            Directory.Delete(_stFolder, true);
        }

        private static IObject NewFolder()
        {
            // The factory is found by its GUID, and each call to Create gives a new folder object
            // that belongs to no project yet.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECTFACTORY);
            return factory.Create();
        }

        /// <summary>Adds a folder to the POUs view of the project, as Add Folder does without a selection.</summary>
        private static Guid AddFolder(int nProject, string stName)
        {
            IFolderObject folder = (IFolderObject)NewFolder();
            // Tying the folder to the POUs view is what
            // FolderIsSavedAndOpenedWithItsStructuredView later reads back after a reopen.
            folder.StructuredViewGuid = GUID_POUSVIEW;
            Guid guid = Guid.NewGuid();
            // A fresh GUID with no parent node puts the folder at the top level of the view. Tests
            // use the returned GUID to find the folder again in the navigator and in the object
            // manager.
            SystemInstances.ObjectMgr.GetStructuredView(nProject, GUID_POUSVIEW).AddObject(guid, folder, stName);
            return guid;
        }

        [Fact]
        public void PousViewOfTheFrameShowsAFolderAddedToTheProject()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            // The navigator follows the project once its window exists, as in the shown frame of the program.
            _frame.Show();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Navigators", ProjectAttributes.Primary);

            ICommand viewPous = SystemInstances.Engine.CommandManager.GetCommand(GUID_VIEWPOUSCOMMAND);
            Assert.True(viewPous.Enabled);
            // Executing the command with no arguments opens the POUs view and brings it to the
            // front, so the frame's ActiveView is the navigator checked next.
            viewPous.ExecuteBatch(new string[0]);

            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
            Assert.Equal(project.Handle, navigator.ProjectHandle);
            Guid folder = AddFolder(project.Handle, "Library");
            // The folder is added after the view was opened and with no refresh call, so finding
            // its GUID among the navigator's nodes shows the navigator follows changes to the
            // structured view.
            Assert.Contains(folder, navigator.AllSVNodes.Select(n => n.ObjectGuid));

            // With the navigator in front and nothing selected, Add Folder may add to its top level.
            Assert.True(SystemInstances.Engine.CommandManager.GetCommand(GUID_ADDFOLDERCOMMAND).Enabled);
        }

        [Fact]
        public void ARenameBoxOfThePousViewEndsWithItsTypedNameWhenADialogOpens()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Navigators", ProjectAttributes.Primary);
            SystemInstances.Engine.CommandManager.GetCommand(GUID_VIEWPOUSCOMMAND).ExecuteBatch(new string[0]);
            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
            Guid folder = AddFolder(project.Handle, "Library");
            // Lets the tree build its rows for the new folder before they are searched.
            EditorFrame.Pump();
            PELTELOR.ElreVia.Controls.Controls.TreeTableView tree = navigator.Control.Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
            // The row is found by the text drawn in column 0 among the visible rows; Single fails
            // if "Library" is not shown or is shown twice.
            PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode row = Enumerable.Range(0, tree.VisibleRowCount).Select(i => tree.GetNodeAtRow(i))
                .Single(n => tree.Model.GetColumnRenderer(0).GetStringRepresentation(n, 0) == "Library");
            // The click selects the row. F2 then opens the rename box, the pause gives it time to
            // appear before "Ab" is typed, and exactly one TextBox in the tree shows the box is
            // open.
            TreeTableCells.Click(tree, row, 0);
            TreeTableCells.Xdo("key F2 sleep 0.3 type Ab");
            Assert.Single(tree.Controls.OfType<TextBox>());

            // A later dialog (Help > About, Add Object...) takes the focus: the box ends as on leaving it.
            string stNameInDialog = null;
            using (Form dialog = new Form())
            {
                // The tick handler runs on the UI thread inside the modal loop of ShowDialog. It
                // reads the folder's stored name while the dialog has the focus, then closes the
                // dialog and ends that loop.
                Timer timer = new Timer { Interval = 500 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    stNameInDialog = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, folder).Name;
                    dialog.Close();
                };
                // Starting the timer on Shown, not before ShowDialog, counts the 500 ms from the
                // moment the dialog is on screen.
                dialog.Shown += (s, e) => timer.Start();
                dialog.ShowDialog(_frame);
                timer.Dispose();
            }

            // "Ab" was read while the dialog was still open, so the name was committed as the
            // focus left the box, not only when the box was removed later.
            Assert.Equal("Ab", stNameInDialog);
            Assert.Empty(tree.Controls.OfType<TextBox>());
        }

        [Fact]
        public void ARightClickOnTheDevicesTreeWhileAnEditorIsInFrontMakesTheTreeTheActiveViewOfItsMenu()
        {
            using (EditorFrame f = new EditorFrame())
            {
                Guid pou = f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
                // This command brings a navigator to the front, checked on the next line. The test
                // then opens an editor over it.
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")).ExecuteBatch(new string[0]);
                INavigatorControl devices = Assert.IsAssignableFrom<INavigatorControl>(f.Frame.ActiveView);
                IEditorView editor = f.Open(pou);
                IStandardCommand editObject = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}"));
                Assert.Same(editor, f.Frame.ActiveView);
                // The edit-object command serves as a probe: with the editor in front it is not
                // visible for IsVisible(true), and it becomes visible once the tree is the active
                // view.
                Assert.False(editObject.IsVisible(true));

                // Shows the context menu for the tree's control at (5, 5), as a right click does.
                // The call alone must make the tree the active view.
                f.Frame.DisplayContextMenu(Guid.Empty, null, null, devices.Control, new System.Drawing.Point(5, 5));

                Assert.Same(devices, f.Frame.ActiveView);
                Assert.True(editObject.IsVisible(true));
            }
        }

        [Fact]
        public void TheDevicesTreeLiesBelowItsBarAndAPressOnItWhileAnEditorIsInFrontMakesItTheActiveView()
        {
            using (EditorFrame f = new EditorFrame())
            {
                Guid pou = f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")).ExecuteBatch(new string[0]);
                INavigatorControl devices = Assert.IsAssignableFrom<INavigatorControl>(f.Frame.ActiveView);
                EditorFrame.Pump();
                // Each of the bar and the tree must be the only child of its type; their bounds
                // are compared after the pump above has laid them out.
                Control bar = devices.Control.Controls.OfType<TD.SandBar.MenuBar>().Single();
                Control tree = devices.Control.Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
                Assert.True(tree.Top >= bar.Bottom, "the tree's first row lies under the bar");

                // The editor comes to the front while the tree keeps the focus (a press then gives it no Enter).
                IEditorView editor = f.Open(pou);
                // The tree gets the focus first and the editor is then made active without taking
                // it, so the tree keeps the focus. A press on the tree then brings no Enter event,
                // and the tree must still become active.
                tree.Focus();
                EditorFrame.Pump();
                f.Frame.ActiveView = editor;
                Assert.Same(editor, f.Frame.ActiveView);
                // A point in the middle of the tree's width, 5 pixels above its bottom, converted
                // to screen coordinates for xdotool. WaitForExit makes sure the click has been
                // sent before the pump handles it.
                System.Drawing.Point pt = tree.PointToScreen(new System.Drawing.Point(tree.Width / 2, tree.Height - 5));
                System.Diagnostics.Process.Start("xdotool", "mousemove " + pt.X + " " + pt.Y + " click 1").WaitForExit();
                EditorFrame.Pump();

                Assert.Same(devices, f.Frame.ActiveView);
            }
        }

        [Fact]
        public void TheDevicesTreeOfAReopenedProjectShowsTheApplicationWithItsLibraryAdministration()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // The Test PLC is added with the frame shown, as Add Device adds it; its application puts in its
            // Library Administration once the frame's parser has read it.
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                EditorFrame.Pump();
                // Reopen loads the project again after the pump has let the shown frame handle the
                // application first.
                p.Reopen();
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")).ExecuteBatch(new string[0]);
                INavigatorControl devices = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
                EditorFrame.Pump();
                PELTELOR.ElreVia.Controls.Controls.TreeTableView tree = devices.Control.Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
                // The path goes from the application's model node to its view node, then maps each
                // child view node back to its model node. Equal on the whole array means Library
                // Administration is the application's only child.
                Assert.Equal(new[] { "Library Administration" }, tree.GetViewNode(((TreeTableModel)tree.Model).GetObjectNode(p.Application)).Nodes
                    .Select(n => ((ObjectNode)tree.GetModelNode(n)).OrgName).ToArray());
            }
        }

        [Fact]
        public void TheDevicesTreeShownWhileTheProjectIsReopenedIsExpandedAsTheUserLeftIt()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")).ExecuteBatch(new string[0]);
                INavigatorControl devices = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
                EditorFrame.Pump();
                PELTELOR.ElreVia.Controls.Controls.TreeTableView tree = devices.Control.Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
                // The lambda reads the visible rows again on every call, so the call after Reopen
                // shows the tree as it is then.
                Func<string[]> rows = () => Enumerable.Range(0, tree.VisibleRowCount).Select(i => tree.Model.GetColumnRenderer(0).GetStringRepresentation(tree.GetNodeAtRow(i), 0)).ToArray();
                // The Application is shown expanded, as the user left it.
                Assert.Contains("Library Administration", rows());

                // The same tree instance is read after the reopen, so the row must still show
                // without the test expanding anything.
                p.Reopen();
                EditorFrame.Pump();

                Assert.Contains("Library Administration", rows());
            }
        }

        [Fact]
        public void FolderIsSavedAndOpenedWithItsStructuredView()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Folders", ProjectAttributes.Primary);
            Guid folder = AddFolder(project.Handle, "Library");
            string stPath = project.Path;
            // Saving, closing and opening by path makes the object manager read the folder back
            // from the file.
            project.Save();
            project.Close();

            IProject opened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            // The folder is found by the GUID it was given before saving, so the GUID, the name
            // and the view GUID all survive the round trip.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(opened.Handle, folder);
            Assert.Equal("Library", mo.Name);
            Assert.Equal(GUID_POUSVIEW, Assert.IsAssignableFrom<IFolderObject>(mo.Object).StructuredViewGuid);
            // A node for the folder in the POUs view shows the folder was put back into its view
            // on opening, not only loaded as an object.
            Assert.NotNull(SystemInstances.ObjectMgr.GetStructuredView(opened.Handle, GUID_POUSVIEW).GetNode(folder));
        }

        [Theory]
        [InlineData("Library", true)]
        [InlineData(" a ", true)]
        [InlineData("   ", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void FolderNameNeedsAVisibleCharacter(string stName, bool bValid)
        {
            // A name with at least one non-blank character passes even with spaces around it;
            // blanks only, empty and null fail.
            Assert.Equal(bValid, NewFolder().CheckName(stName));
        }

        [Fact]
        public void FolderFitsOnlyAtTheTopLevel()
        {
            IObject folder = NewFolder();
            // A null parent stands for the top level. A folder refuses another folder as its
            // parent, so folders do not nest.
            Assert.True(folder.AcceptsParentObject(null));
            Assert.False(folder.AcceptsParentObject(NewFolder()));
        }

        [Fact]
        public void AddFolderNeedsANavigatorInFront()
        {
            IStandardCommand addFolder = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_ADDFOLDERCOMMAND);
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "NoNavigator", ProjectAttributes.Primary);
            _frame = new MainFrame();
            // The frame is set but not shown and no view is opened, so no navigator is in front.
            SystemInstances.Engine.Frame = _frame;

            Assert.False(addFolder.Enabled);
            // With no navigator in front the command is hidden for IsVisible(true) yet visible for
            // IsVisible(false).
            Assert.False(addFolder.IsVisible(true));
            Assert.True(addFolder.IsVisible(false));
        }

        [Fact]
        public void AddFolderCommandAddsTheNamedFolderToThePousViewInFront()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "AddFolder", ProjectAttributes.Primary);
            SystemInstances.Engine.CommandManager.GetCommand(GUID_VIEWPOUSCOMMAND).ExecuteBatch(new string[0]);
            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);

            // The dialog is answered as a user does: the name typed, then Enter (its accept button).
            bool bLabelDrawn = false;
            // Run blocks while the command's dialog is open, so the timer looks for it every 200
            // ms. A tick that finds no modal form returns and leaves the timer running.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The first open modal form is taken to be the command's dialog.
                System.Windows.Forms.Form dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null)
                    return;
                timer.Stop();
                // Its label shows its text (a label lower than its font's line shows none under Mono).
                Label label = dialog.Controls.OfType<Label>().Single();
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(label.Width, label.Height))
                {
                    label.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, label.Width, label.Height));
                    // Any pixel with brightness below 0.3 counts as drawn text. A label that draws
                    // only its background leaves bLabelDrawn false; Single above requires the
                    // dialog to have exactly one label.
                    bLabelDrawn = Enumerable.Range(0, label.Width * label.Height).Any(n => bitmap.GetPixel(n % label.Width, n / label.Width).GetBrightness() < 0.3);
                }
                // Keys go to the focused control: typing fills a text box, Enter clicks a focused button, else the accept button.
                System.Windows.Forms.Control focused = dialog.ActiveControl;
                if (focused is System.Windows.Forms.TextBoxBase)
                    focused.Text = "Folder1";
                ((System.Windows.Forms.IButtonControl)(focused as System.Windows.Forms.IButtonControl ?? dialog.AcceptButton)).PerformClick();
            };
            timer.Start();
            // Returns only after the tick handler's click has closed the dialog, so the folder
            // exists when it is looked up below.
            _frame.Run(SystemInstances.Engine.CommandManager.GetCommand(GUID_ADDFOLDERCOMMAND));
            timer.Dispose();

            // The folder is found by the name typed in the dialog, among all nodes the navigator
            // shows.
            Assert.Contains("Folder1", navigator.AllSVNodes.Select(n => n.GetMetaObjectStub().Name));
            Assert.True(bLabelDrawn);
        }
    }
}
