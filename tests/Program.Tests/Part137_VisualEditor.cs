/*
 * Exercises the visual editor end to end. A class fixture runs the sample element script once,
 * building libraries and installing one element type into a repository location and a profile;
 * every test instance then activates that profile, shows a main frame and adds a visualization to
 * its own task project. Tests open the visualization, add elements built by the element creator
 * through reflection, simulate mouse and drag input by invoking protected Control handlers, and
 * run standard commands by GUID. Results are checked through element rectangles, Element
 * Properties grid rows, or pixels from DrawToBitmap or the screen. Dispose closes editor views and
 * detaches the frame before disposing it and the project; the fixture's Dispose removes the
 * repository source, the library repository and the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 137 VisualEditor: a visualization (Add Object > Visualization of part 073) opens in the visual editor as
    /// a double click opens it; the editor draws its elements through the element painter as offline paint
    /// commands of part 007, moves them by drag with undo, and runs the part's commands (select all, align left,
    /// background). The elements are made by part 064's creators of the type VisuFbElemSimple, installed once for the
    /// class in a visual element repository (part 122) from the sample element library (bin/Data/VisualElements).
    /// </summary>
    public class Part137_VisualEditor : IDisposable, IClassFixture<Part137_VisualEditor.Elements>
    {
        /// <summary>
        /// VisualObjectFactory is the object type passed to TaskProject.Add; the other GUIDs are
        /// commands, created through ComponentManager by Run or passed to the editor's
        /// standard-command methods.
        /// </summary>
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");
        static readonly Guid SelectAll = new Guid("{04F25B75-8EBF-41f2-86B5-8A7B4153C1D2}");
        static readonly Guid AlignLeft = new Guid("{C2B51FC7-2F6A-4035-9E17-15A524FE49C0}");
        static readonly Guid Background = new Guid("{DF2EB79B-29DA-4c1c-84AF-CC6D606890CC}");
        static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        static readonly Guid Redo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        static readonly Guid Copy = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        static readonly Guid Paste = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        static readonly Guid Delete = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

        /// <summary>
        /// The element type VisuFbElemSimple (a rectangle with position, fill colour and text) of the sample element
        /// library (bin/Data/VisualElements, README), its libraries made by its script into a library repository of
        /// this class, installed with the converter device into the visual element repository "Part137" whose profile
        /// "Part137" holds the element.
        /// </summary>
        public class Elements : IDisposable
        {
            /// <summary>
            /// Passed together with MainLibrary to InstallElement for every element name Install is
            /// given.
            /// </summary>
            public const string Library = "VisuSampleElems, 3.5.0.0 (Program)";
            /// <summary>The main library of the profile, as the script's own install names it.</summary>
            public const string MainLibrary = "VisuElems, 3.5.4.0 (System)";
            /// <summary>
            /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each fixture instance its
            /// own temporary folder, which Uninstall deletes.
            /// </summary>
            readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part137_" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Kept so Dispose removes exactly the repository location that the constructor added.
            /// </summary>
            readonly PELTELOR.ElreVia.VisualElemRepository.IRepositorySource _source;

            /// <summary>
            /// Resolved through SystemInstances on each access, so it is only usable after
            /// Libraries has called Platform.Start.
            /// </summary>
            static IVisualElementRepository Repository
            {
                get { return (IVisualElementRepository)SystemInstances.Get(typeof(IVisualElementRepository).FullName); }
            }

            public Elements()
            {
                // Only VisuFbElemSimple is installed; the tool box test relies on the editor
                // offering exactly one item.
                _source = Install(_stFolder, "Part137", "VisuFbElemSimple");
            }

            /// <summary>
            /// Runs the sample element library's script (bin/Data/VisualElements/SampleElements.py) with the folder and
            /// name given: its libraries go into the library repository "name + Libs" in the folder; then the elements
            /// named are installed into the location "name" (folder/elements) under the profile "name".
            /// </summary>
            internal static PELTELOR.ElreVia.VisualElemRepository.IRepositorySource Install(string stFolder, string stName, params string[] elements)
            {
                // Runs first because it starts the platform, and the device and element
                // repositories below are looked up through SystemInstances.
                Libraries(stFolder, stName);
                ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml"), null);
                // The elements folder is created before the repository source is pointed at it.
                Directory.CreateDirectory(Path.Combine(stFolder, "elements"));
                PELTELOR.ElreVia.VisualElemRepository.IRepositorySource source = Repository.Sources.AddRepositorySource(stName, Path.Combine(stFolder, "elements"), false);
                // The installs are bracketed by BeginUpdate and EndUpdate; with no element names
                // the bracket is empty and the new source is still returned.
                Repository.BeginUpdate();
                foreach (string stElement in elements)
                    Repository.InstallElement(source, stName, Library, MainLibrary, stElement);
                Repository.EndUpdate();
                return source;
            }

            /// <summary>The script's part: the libraries VisuElemBase.library and VisuSampleElems.library made in the folder
            /// and installed into the library repository "name + Libs" there.</summary>
            internal static void Libraries(string stFolder, string stName)
            {
                // The platform must be running before the script engine can be resolved from
                // SystemInstances.
                Platform.Start();
                PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
                executor.LoadDrivers();
                // The script reads the objects "target" and "name", so both are provided before
                // ExecuteFile runs it.
                executor.ProvideObjectForScript("target", stFolder);
                executor.ProvideObjectForScript("name", stName);
                executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "VisualElements", "SampleElements.py"));
            }

            /// <summary>Removes what Install added (the location, the library repository) and the folder.</summary>
            internal static void Uninstall(string stFolder, string stName, PELTELOR.ElreVia.VisualElemRepository.IRepositorySource source)
            {
                // The null check lets Uninstall still remove the library repository and folder
                // when no source was created.
                if (source != null)
                    Repository.Sources.RemoveRepositorySource(source, false);
                // The Python loop removes every library repository named stName plus "Libs", for
                // example "Part137Libs" for this fixture, passing False to remove_repository.
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == '" + stName + "Libs':\n        librarymanager.remove_repository(r, False)\n");
                // The folder is deleted recursively only after the source and library repository
                // that point into it are removed.
                if (Directory.Exists(stFolder))
                    Directory.Delete(stFolder, true);
            }

            /// <summary>
            /// Undoes the constructor's Install with the same folder, name and source.
            /// </summary>
            public void Dispose()
            {
                Uninstall(_stFolder, "Part137", _source);
            }
        }

        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own project and
        /// frame.
        /// </summary>
        readonly TaskProject _p = new TaskProject(4);
        readonly MainFrame _frame = new MainFrame();
        /// <summary>
        /// Identifies the visualization that Open loads into the editor and that the background
        /// test reads back after reopening.
        /// </summary>
        readonly Guid _visu;

        public Part137_VisualEditor(Elements elements)
        {
            // Single requires exactly one available profile named Part137, which the fixture's
            // install provides; the lambda compares names exactly.
            VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
            profiles.ActiveProfile = profiles.AvailableProfiles.Single(profile => profile.Name == "Part137");
            // The frame is handed to the engine and shown before the visualization is added, so
            // later OpenEditorView calls have a live frame.
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            _visu = _p.Add(VisualObjectFactory, _p.Application, "Visualization");
        }

        public void Dispose()
        {
            // All editor views are closed while the engine still holds the frame; only then is the
            // frame detached and disposed, and the project disposed last.
            foreach (IEditorView view in _frame.GetEditorViews())
                _frame.CloseView(view);
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _p.Dispose();
        }

        /// <summary>A rectangle of part 064's creator of VisuFbElemSimple, with its fill colour and text (where given).</summary>
        static IVisualElem Element(Rectangle rect, Color fill, string stText)
        {
            // The creator factory is made from its component GUID and asked for the
            // VisuFbElemSimple creator; Position, Color and Text are set by reflection on the
            // creator's runtime type, and GetProperty returning null would end in a
            // NullReferenceException.
            IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"))).CreateInstance("VisuFbElemSimple");
            creator.GetType().GetProperty("Position").SetValue(creator, rect);
            creator.GetType().GetProperty("Color").SetValue(creator, fill);
            if (stText != null)
                creator.GetType().GetProperty("Text").SetValue(creator, stText);
            // The element's name argument is the text when given, otherwise "Rectangle"; Text
            // itself is only set when non-null.
            return creator.CreateVisualElement(stText ?? "Rectangle");
        }

        static Rectangle Rect(IVisualElem elem)
        {
            // GetRect writes the element's rectangle into the ref argument, starting from
            // Rectangle.Empty.
            Rectangle rect = Rectangle.Empty;
            elem.GetRect(ref rect, false, false);
            return rect;
        }

        VisualEditor Open()
        {
            // Opens the editor for the visualization's meta object stub; Pump processes pending
            // messages so the new view can become the active one before the assertion.
            IEditorView view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _visu), Guid.Empty, null);
            EditorFrame.Pump();
            Assert.Same(view, _frame.ActiveView);
            // IsType both checks and returns the view cast to VisualEditor.
            return Assert.IsType<VisualEditor>(view);
        }

        static IVisualElem Add(VisualEditor editor, IVisualElem elem)
        {
            ((IVisualObject)editor.GetObjectToModify().Object).VisualElemList.Add(elem);
            // The element goes straight into the visual object's list, not through an editor
            // command; Invalidate requests a repaint so the next DrawToBitmap includes it.
            editor.Invalidate();
            return elem;
        }

        static void Run(Guid command)
        {
            // A new command instance is created for each call; Enabled is asserted before
            // ExecuteBatch so that a disabled command fails the test instead of doing nothing, and
            // Pump then processes what the command posted.
            IStandardCommand cmd = (IStandardCommand)ComponentManager.Singleton.CreateInstance(command);
            Assert.True(cmd.Enabled);
            cmd.ExecuteBatch(new string[0]);
            EditorFrame.Pump();
        }

        static void Mouse(VisualEditor editor, string stEvent, int x, int y)
        {
            // Reflection reaches the protected handler, for example OnMouseDown, on Control;
            // Invoke dispatches virtually, so the editor's override runs with a single left-button
            // event at client point (x, y).
            typeof(Control).GetMethod("On" + stEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// The red box covers x 20..119 and y 20..79, so (70, 50) is inside its fill, (20, 50) lies
        /// on its left edge and is expected black, and (150, 50) is outside and white. The yellow
        /// box covers x 20..219 and y 120..159; the text scan covers x 60..179 and y 125..154.
        /// </summary>
        [Fact]
        public void OpenedVisualizationShowsItsRectangleAndText()
        {
            VisualEditor editor = Open();
            Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Add(editor, Element(new Rectangle(20, 120, 200, 40), Color.Yellow, "Hello"));

            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(20, 50).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(150, 50).ToArgb());
                // The text is drawn in black over the yellow fill, in the middle of its box.
                int nDark = Enumerable.Range(60, 120).SelectMany(x => Enumerable.Range(125, 30).Select(y => bmp.GetPixel(x, y)))
                    .Count(c => c.R < 128 && c.G < 128);
                // A pixel counts as dark only when both red and green are below 128, which
                // excludes yellow and white, so more than 10 such pixels means text was drawn.
                Assert.True(nDark > 10, "text pixels: " + nDark);
                // (30, 125) lies inside the yellow box but left of the scanned text area, so it
                // must keep the plain fill colour.
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(30, 125).ToArgb());
            }
        }

        /// <summary>
        /// Clicking (50, 40) lands inside the red box at 20,20 100x60 and selects it before Element
        /// Properties is opened for it.
        /// </summary>
        [Fact]
        public void ElementPropertiesShowsTheSelectedRectangleAndANewFillColourRepaintsIt()
        {
            Guid propertyViewFactory = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
            VisualEditor editor = Open();
            Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Add(editor, Element(new Rectangle(20, 120, 200, 40), Color.Yellow, "Hello"));

            // The user clicks the red rectangle, then picks View > Element Properties.
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 50, 40);
            // The batch command is looked up by its menu path words and run with its own default
            // arguments.
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            // Single requires exactly one open view from the property view factory.
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(propertyViewFactory).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // The view binds to the editor asynchronously; the loop pumps messages with 20 ms
            // sleeps for at most 5 s, and the assertions after it report a timeout.
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.Same(view, _frame.ActiveView);
            Assert.Same(editor, view.GetPropertyModelProvider());
            // The grid is searched recursively among the view control's descendants, and exactly
            // one TreeTableView is required.
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            // 064's tree of the element: its position, and its colours by state (Normal state > Fill color).
            Func<TreeTableViewNode, string> name = row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0);
            // Rows flattens the whole tree, so the row "X" is found at any depth; column 0 holds
            // the name and column 1 the value.
            Assert.Equal("20", grid.Model.GetColumnRenderer(1).GetStringRepresentation(Rows(grid.Nodes).Single(row => name(row) == "X"), 1));
            // "Colors" is searched through all rows and "Normalstate" through its whole subtree,
            // but "Fillcolor" only among that row's direct children.
            TreeTableViewNode fillRow = Rows(Rows(grid.Nodes).Single(row => name(row) == "Colors").Nodes).Single(row => name(row) == "Normalstate").Nodes.Cast<TreeTableViewNode>().Single(row => name(row) == "Fillcolor");
            Assert.Equal(Color.Red.ToArgb(), ((Color)grid.GetModelNode(fillRow).GetValue(1)).ToArgb());

            // The colour editor's dialog gives blue: the grid sets the accepted value into the node.
            grid.GetModelNode(fillRow).SetValue(1, Color.Blue);
            // Setting the node's value stands in for the colour dialog; the pump lets the editor
            // repaint before the bitmap is taken.
            EditorFrame.Pump();

            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                // The red box is now blue at (70, 50) while the unselected yellow box at (30, 125)
                // is unchanged.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(30, 125).ToArgb());
            }
        }

        /// <summary>X typed after an undone drag is an undo step of its own: Redo redoes no older drag (it added the drag's
        /// offset to the typed X), Undo takes X back.</summary>
        [Fact]
        public void XTypedInTheElementPropertiesMovesTheRectangle()
        {
            // The drag from (50, 40) to (97, 40) moves the box by 47 to X 67, and Undo takes it
            // back to 20, leaving the drag as a redo step until X is typed.
            Guid propertyViewFactory = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
            VisualEditor editor = Open();
            IVisualElem box = Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 97, 40);
            editor.ExecuteStandardCommand(Undo);
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(propertyViewFactory).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
                EditorFrame.Pump();
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            Func<TreeTableViewNode, string> name = row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0);
            // The cell's text box gives the typed text.
            grid.GetModelNode(Rows(grid.Nodes).Single(row => name(row) == "X")).SetValue(1, "200");
            EditorFrame.Pump();
            // Typing X starts a new undo step, so Redo is disabled; executing it anyway must leave
            // X at 200 rather than 200 plus 47.
            Assert.False(editor.CanExecuteStandardCommand(Redo));
            editor.ExecuteStandardCommand(Redo);
            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                // With X at 200 the box spans x 200..299, so (250, 50) is red and (70, 50), inside
                // its original place, is not.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(250, 50).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
            }
            editor.ExecuteStandardCommand(Undo);
            // Undo of the typed X restores both the element's rectangle and the grid's X text.
            Assert.Equal(new Rectangle(20, 20, 100, 60), Rect(box));
            Assert.Equal("20", grid.Model.GetColumnRenderer(1).GetStringRepresentation(Rows(grid.Nodes).Single(row => name(row) == "X"), 1));
        }

        /// <summary>Element Properties follow a drag of the selected rectangle (X kept its old value until another element
        /// was selected).</summary>
        [Fact]
        public void ElementPropertiesShowThePositionOfADraggedRectangle()
        {
            // Dragging from (50, 40) to (350, 40) is an offset of 300, so X goes from 20 to 320.
            VisualEditor editor = Open();
            Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 50, 40);
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}")).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
                EditorFrame.Pump();
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            Func<TreeTableViewNode, string> name = row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0);

            // The X cell as the screen shows it (measured each time: the menu bar may take a row more or less meanwhile).
            Func<string> capture = () =>
            {
                // The cell rectangle is converted to screen coordinates and re-read on every
                // capture, because the grid can move between captures.
                Rectangle cell = grid.RectangleToScreen(Rows(grid.Nodes).Single(row => name(row) == "X").GetBounds(1, CellBoundsPortion.Cell));
                using (Bitmap bmp = new Bitmap(cell.Width, cell.Height))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                        g.CopyFromScreen(cell.Location, Point.Empty, cell.Size);
                    // Pixels are read row by row: index i maps to x = i % width and y = i / width;
                    // with a width of 50, i = 120 is (20, 2).
                    return string.Join(",", Enumerable.Range(0, cell.Width * cell.Height).Select(i => bmp.GetPixel(i % cell.Width, i / cell.Width).ToArgb()));
                }
            };
            // painted as wanted and the same twice in a row (up to 3 s: a loaded machine paints late).
            Func<Func<string, bool>, string> shown = wanted =>
            {
                System.Diagnostics.Stopwatch paint = System.Diagnostics.Stopwatch.StartNew();
                string stLast = null, st = capture();
                // Keeps pumping while the last two captures differ or the predicate fails, up to 3
                // s; the last capture is returned even after a timeout so the following assertion
                // reports it.
                while ((st != stLast || !wanted(st)) && paint.ElapsedMilliseconds < 3000)
                {
                    EditorFrame.Pump();
                    stLast = st;
                    st = capture();
                }
                return st;
            };
            // Any stable picture is accepted as the starting state.
            string stBefore = shown(st => true);

            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 350, 40);
            EditorFrame.Pump();
            // The model text is checked first; the screen capture then waits for a stable picture
            // that differs from the one before the drag.
            Assert.Equal("320", grid.Model.GetColumnRenderer(1).GetStringRepresentation(Rows(grid.Nodes).Single(row => name(row) == "X"), 1));
            string stMoved = shown(st => st != stBefore);
            Assert.NotEqual(stBefore, stMoved);

            // Undo and Redo of the move show its old and new place there too.
            editor.ExecuteStandardCommand(Undo);
            // Undo must restore exactly the earlier pixels, and Redo exactly the moved ones.
            Assert.Equal(stBefore, shown(st => st == stBefore));
            editor.ExecuteStandardCommand(Redo);
            Assert.Equal(stMoved, shown(st => st == stMoved));
        }

        /// <summary>
        /// The fill colour is picked through the real colour dialog, then saved and checked again
        /// after the project is reopened, proving the value is stored and not only shown.
        /// </summary>
        [Fact]
        public void FillColourTypedInTheElementPropertiesIsKept()
        {
            Guid propertyViewFactory = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
            VisualEditor editor = Open();
            Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 50, 40);
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(propertyViewFactory).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
                EditorFrame.Pump();
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            Func<TreeTableViewNode, string> name = row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0);
            TreeTableViewNode fillRow = Rows(Rows(grid.Nodes).Single(row => name(row) == "Colors").Nodes).Single(row => name(row) == "Normalstate").Nodes.Cast<TreeTableViewNode>().Single(row => name(row) == "Fillcolor");
            // A click on the value opens the colour dialog of the cell's editor: the blue field, OK.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // Forms are matched by visibility and the exact title "Color"; until one appears,
                // the tick returns and the timer keeps polling.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Color");
                if (dialog == null)
                    return;
                // Stopped before the external clicks are sent, so the clicks are sent only once.
                timer.Stop();
                Point p = dialog.PointToScreen(Point.Empty);
                // xdotool receives screen positions computed from the dialog's top-left corner,
                // with a 0.3 s pause between the two clicks.
                System.Diagnostics.Process.Start("xdotool", "mousemove " + (p.X + 116) + " " + (p.Y + 107) + " click 1 sleep 0.3 mousemove " + (p.X + 38) + " " + (p.Y + 289) + " click 1");
            };
            timer.Start();
            TreeTableCells.Click(grid, fillRow, 1);
            timer.Dispose();
            Assert.Equal(Color.Blue.ToArgb(), ((Color)grid.GetModelNode(fillRow).GetValue(1)).ToArgb());
            // Saved before the view is closed and the project reopened, so the reopened editor
            // reads the stored colour.
            editor.Save(true);
            _frame.CloseView(editor);
            _p.Reopen();
            editor = Open();
            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
            }
        }

        /// <summary>
        /// Yields controls depth first in pre-order: each child, then that child's whole subtree.
        /// </summary>
        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Flattens a node tree in pre-order, so a row is yielded before all of its descendants.
        /// </summary>
        static IEnumerable<TreeTableViewNode> Rows(IEnumerable<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in nodes)
            {
                yield return node;
                foreach (TreeTableViewNode child in Rows(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>
        /// The command GUID opens the tool box, which becomes the active view immediately after
        /// executing; the two pumps process the layout and activation it triggers.
        /// </summary>
        [Fact]
        public void ToolBoxBesideTheEditorOffersTheRectangleAndADropCreatesItThere()
        {
            VisualEditor editor = Open();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{E5A57296-AC20-41b8-86CA-0E997A2DDAE9}"), new string[0]);
            IView toolBox = _frame.ActiveView;
            EditorFrame.Pump();
            EditorFrame.Pump();
            // The tool box docks at the left: it shows beside the editor, which stays the editor in front.
            Assert.True(toolBox.Control.Visible && editor.Visible);
            // The editor remains the editor view in front, even though the tool box is the active
            // view.
            Assert.Same(editor, _frame.EditorViewInFront);
            ListView rows = toolBox.Panes[0].Controls.OfType<ListView>().Single();
            // Item text is trimmed and compared without regard to case; the list is expected to
            // hold exactly two items.
            Assert.Contains(rows.Items.Cast<ListViewItem>(), row => string.Equals(row.Text.Trim(), "VisuFbElemSimple", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(2, rows.Items.Count);

            // The tool box drags the item itself; dropped at (200, 150) of the editor, a rectangle is made there.
            PELTELOR.ElreVia.ToolBox.IToolBoxItem item = ((PELTELOR.ElreVia.ToolBox.IHasToolBoxItems)editor).ToolBoxItems.Single();
            // DragEventArgs carries screen coordinates, so the editor point (200, 150) is
            // converted before the events are built.
            Point pt = editor.PointToScreen(new Point(200, 150));
            DragEventArgs drop = new DragEventArgs(new DataObject(item), 0, pt.X, pt.Y, DragDropEffects.Copy, DragDropEffects.Copy);
            // OnDragEnter runs first and must accept the data with Copy before OnDragDrop is
            // called with the same arguments.
            typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { drop });
            Assert.Equal(DragDropEffects.Copy, drop.Effect);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { drop });
            // The dropped element is the only selected one, placed at the drop point and named
            // after its type.
            IVisualElem elem = Assert.Single(editor.SelectedElements);
            Assert.Equal(new Point(200, 150), Rect(elem).Location);
            Assert.Equal("VisuFbElemSimple", elem.InstanceName);
            // The drop is one step of the editor's undo history.
            editor.ExecuteStandardCommand(Undo);
            // A single Undo removes the element, showing that the drop is one undo step.
            Assert.DoesNotContain(elem, ((IVisualObject)editor.GetObjectToRead().Object).VisualElemList.Cast<IVisualElem>());
        }

        /// <summary>A rectangle dropped from the tool box belongs to the visualization: the text typed in its properties
        /// goes into the project's global text list (it was owned by no object, and the list was not found).</summary>
        [Fact]
        public void TextOfADroppedRectangleGoesIntoTheGlobalTextList()
        {
            // Only OnDragDrop is invoked here, with the editor's single tool box item at editor
            // point (200, 150).
            VisualEditor editor = Open();
            PELTELOR.ElreVia.ToolBox.IToolBoxItem item = ((PELTELOR.ElreVia.ToolBox.IHasToolBoxItems)editor).ToolBoxItems.Single();
            Point pt = editor.PointToScreen(new Point(200, 150));
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new DragEventArgs(new DataObject(item), 0, pt.X, pt.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}")).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
                EditorFrame.Pump();
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            Func<TreeTableViewNode, string> name = row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0);
            // Setting "Text" to "Motor" through the grid is what must put the text into a global
            // text list.
            grid.GetModelNode(Rows(grid.Nodes).Single(row => name(row) == "Text")).SetValue(1, "Motor");
            EditorFrame.Pump();
            int nRow;
            // Every object in the project is read and tested; the assertion passes if any global
            // text list contains "Motor", and the row number returned through nRow is not checked.
            Assert.Contains(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Select(guid => SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, guid).Object),
                obj => obj is PELTELOR.ElreVia.TextList.IGlobalTextListObject && ((PELTELOR.ElreVia.TextList.IGlobalTextListObject)obj).ContainsText("Motor", 1, out nRow));
        }

        /// <summary>A new project becomes the primary one with its project settings there, into which the profile
        /// manager writes the newest installed profile as the project's.</summary>
        [Fact]
        public void ANewProjectTakesTheNewestInstalledVisualizationProfile()
        {
            // The message service is swapped for a recorder so that errors raised while the
            // project is created can be asserted, and it is restored in finally even when creation
            // throws.
            VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
            IMessageService old = SystemInstances.Engine.MessageService;
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                using (TaskProject p = new TaskProject())
                {
                    // Creating a parameterless TaskProject must record no errors and leave the
                    // newest installed profile as the active one.
                    Assert.Empty(messages.Errors);
                    Assert.NotNull(profiles.ActiveProfile);
                    Assert.Equal(profiles.FindNewestProfile().Name, profiles.ActiveProfile.Name);
                }
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(old);
            }
        }

        /// <summary>
        /// Dragging from (50, 40) to (80, 90) is an offset of (30, 50), which moves 20,20 100x60 to
        /// 50,70 with the same size.
        /// </summary>
        [Fact]
        public void DraggedElementMovesAndUndoMovesItBack()
        {
            VisualEditor editor = Open();
            IVisualElem box = Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));

            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 80, 90);
            Assert.Equal(new Rectangle(50, 70, 100, 60), Rect(box));

            // Undo goes through the frame's active view, which is the editor opened above.
            Assert.True(_frame.ActiveView.CanExecuteStandardCommand(Undo));
            _frame.ActiveView.ExecuteStandardCommand(Undo);
            Assert.Equal(new Rectangle(20, 20, 100, 60), Rect(box));
        }

        /// <summary>Edit > Copy, Paste and Delete (044's commands) of the clicked rectangle; Undo brings the deleted one back.</summary>
        [Fact]
        public void CopyPasteAndDeleteOfTheSelectedRectangle()
        {
            // Clicking (50, 40) selects the box so that Copy has something to copy.
            VisualEditor editor = Open();
            IVisualElem box = Add(editor, Element(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 50, 40);

            Run(Copy);
            Run(Paste);
            // The paste leaves only the copy selected; it gets its own identification and instance
            // name but keeps the original's rectangle.
            IVisualElem copy = Assert.Single(editor.SelectedElements);
            Assert.NotEqual(box.Identification, copy.Identification);
            Assert.NotEqual(box.InstanceName, copy.InstanceName);
            Assert.Equal(Rect(box), Rect(copy));
            Assert.Equal(2, editor.CurrentVisualObject.VisualElemList.Count);

            // Delete removes the selected copy, so the original box is the only element left; Undo
            // through Run brings the list back to two.
            Run(Delete);
            Assert.Same(box, Assert.Single(editor.CurrentVisualObject.VisualElemList.Cast<IVisualElem>()));
            Run(Undo);
            Assert.Equal(2, editor.CurrentVisualObject.VisualElemList.Count);
        }

        /// <summary>
        /// The first box's left edge is 40 and the second's is 90; aligning left moves the second
        /// to 40 and leaves the first unchanged.
        /// </summary>
        [Fact]
        public void SelectAllAndAlignLeftLineUpTheLeftEdges()
        {
            VisualEditor editor = Open();
            IVisualElem first = Add(editor, Element(new Rectangle(40, 20, 100, 60), Color.Red, null));
            IVisualElem second = Add(editor, Element(new Rectangle(90, 120, 80, 40), Color.Yellow, "Hello"));

            Run(SelectAll);
            Assert.Equal(2, editor.SelectedElements.Length);
            Run(AlignLeft);

            Assert.Equal(40, Rect(second).Left);
            Assert.Equal(new Rectangle(40, 20, 100, 60), Rect(first));
        }

        /// <summary>
        /// With only one element, SelectAll selects just that one; Enabled is read directly because
        /// Run would fail on a disabled command.
        /// </summary>
        [Fact]
        public void AlignIsDisabledWithOneSelectedElement()
        {
            VisualEditor editor = Open();
            Add(editor, Element(new Rectangle(40, 20, 100, 60), Color.Red, null));

            Run(SelectAll);

            Assert.Single(editor.SelectedElements);
            Assert.False(((IStandardCommand)ComponentManager.Singleton.CreateInstance(AlignLeft)).Enabled);
        }

        /// <summary>
        /// The editor is opened first so that a visualization without trace elements is active when
        /// the command runs.
        /// </summary>
        [Fact]
        public void ReplaceAllTraceElementsTellsThatNoneWasReplacedWhereThereIsNoTrace()
        {
            Open();
            IMessageService old = SystemInstances.Engine.MessageService;
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                Run(new Guid("{782E71EA-2B8D-400E-A630-404A21FC699B}"));
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(old);
            }

            // Exactly one information message is expected, and it must be this text.
            Assert.Equal("No trace element was replaced.", Assert.Single(messages.Informations));
        }

        /// <summary>A letter typed into Background... > Bitmap stays in the field: 064's image list opens only with entries, without
        /// taking the keys (typing "Logo" gave "L" and left empty lists on the screen), and closes when the focus leaves the field.</summary>
        [Fact]
        public void LetterTypedIntoTheBitmapFieldLeavesItTheFocusAndItsImageListClosesWhenTheFocusLeaves()
        {
            // type(nForms) opens the Background dialog, checks Bitmap, focuses the field's first
            // child and sends 'L'; it waits up to ten pumps for the open-form count minus two to
            // equal nForms, then moves focus to the checkbox and returns that count after up to
            // ten more pumps.
            Open();
            Func<int, int> type = nForms =>
            {
                int nOpen = -1;
                TaskEditorFrame.WithDialog("BackgroundEditor", dialog =>
                {
                    TaskEditorFrame.Field<CheckBox>(dialog, "_cbBitmap").Checked = true;
                    Control field = TaskEditorFrame.Field<Control>(dialog, "_control").Controls[0];
                    field.Focus();
                    EditorFrame.Pump();
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { new KeyPressEventArgs('L') });
                    EditorFrame.Pump();
                    for (int i = 0; i < 10 && Application.OpenForms.Count - 2 != nForms; i++)
                        EditorFrame.Pump();
                    Assert.Equal(nForms, Application.OpenForms.Count - 2);
                    // The typed letter must leave the focus in the field even when an image list
                    // has opened.
                    Assert.True(field.Focused);
                    TaskEditorFrame.Field<CheckBox>(dialog, "_cbBitmap").Focus();
                    EditorFrame.Pump();
                    for (int i = 0; i < 10 && Application.OpenForms.Count - 2 != 0; i++)
                        EditorFrame.Pump();
                    nOpen = Application.OpenForms.Count - 2;
                    dialog.Close();
                }, () => Run(Background));
                return nOpen;
            };
            // Without an image pool no list opens at all (0), and after focus leaves the field no
            // form is left open (0).
            Assert.Equal(0, type(0));
            // An image pool with the single entry "Logo" is added and stored, so the second call
            // expects one list to open on typing and none to remain afterwards.
            Guid pool = _p.Add(new Guid("{394FA7D9-6F2F-4cd0-8FC5-6C3F0BBF1344}"), _p.Application, "ImagePool");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pool);
            ((PELTELOR.ElreVia.ImagePool.ImagePoolObject)mo.Object).AddNewItem("Logo", "logo.png", false, false, PELTELOR.ElreVia.Core.External.AutoUpdateMode.Never);
            // SetObject stores the modified image pool so that the dialog can see the new entry.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.Equal(0, type(1));
        }

        /// <summary>
        /// The colour set in the Background dialog must still be in the visualization after the
        /// project is reopened.
        /// </summary>
        [Fact]
        public void BackgroundColourIsKeptAfterReopening()
        {
            Open();

            TaskEditorFrame.WithDialog("BackgroundEditor", dialog =>
            {
                TaskEditorFrame.Field<CheckBox>(dialog, "_cbColor").Checked = true;
                TaskEditorFrame.Field<ColorPicker>(dialog, "colorPicker").Color = Color.Red;
                // AcceptButton is cleared and DialogResult set to OK; setting DialogResult on a
                // modal form closes it with that result.
                dialog.AcceptButton = null;
                dialog.DialogResult = DialogResult.OK;
            }, () => Run(Background));
            // Reopen reloads the project, so the settings read below come from storage and not
            // from the open editor.
            _p.Reopen();

            IBackgroundSettings settings = ((IVisualElemList3)_p.Read<IVisualObject>(_visu).VisualElemList).Background;
            Assert.True(settings.UseBackgroundColor);
            // BackgroundColor is compared as an ARGB integer against red.
            Assert.Equal(Color.Red.ToArgb(), settings.BackgroundColor);
        }
    }
}
