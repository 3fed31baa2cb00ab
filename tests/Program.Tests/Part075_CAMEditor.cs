/*
 * Tests the CAM editor and the CAM file commands on a project whose motion controller has an
 * Application. The constructor starts the platform, imports two device descriptions, creates a
 * primary project in a unique temp folder, adds a type 4102 device through the Add Device command,
 * and shows a MainFrame set as the engine's frame. AddCam, Open, Read and Shape are the shared
 * steps: AddCam creates a CAM as Add Object does, Open brings its editor to the front, Shape adds
 * points and a tappet track, and Read fetches the stored object for checks. The file commands act
 * on the CAM of the editor in front, so each test calls Open before running them. Dispose closes
 * every editor view, clears the frame, closes all projects and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.CAMEditor;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia._PlotLib;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Parts 075 CAMEditor, 115 CAMObject and 087 PlotLib: a CAM added under the application of a
    /// motion controller (type 4102) as Add Object adds it, its editor in the shown main frame, and
    /// the CAM commands, which work on the CAM of the editor in front.
    /// </summary>
    public class Part075_CAMEditor : IDisposable
    {
        /// <summary>
        /// Component ids of the Add Device command, the CAM factory, and the four file commands run
        /// through Run.
        /// </summary>
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid CamFactory = new Guid("{9EA20181-797F-4230-BF5B-53D2E2B7932E}");
        static readonly Guid ReadCamFile = new Guid("{894AA1F7-7E5B-4a72-BB74-93E5BB829D06}");
        static readonly Guid WriteCamFile = new Guid("{85E190B2-8534-4041-A719-185616504303}");
        static readonly Guid ReadAscii = new Guid("{3CF0021B-6732-4212-95FF-B8800D92DE14}");
        static readonly Guid WriteAscii = new Guid("{18917806-7809-4176-9840-9170C61C4DB5}");

        /// <summary>
        /// A unique folder for each test instance, deleted in Dispose.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "cam_" + Guid.NewGuid().ToString("N"));
        readonly MainFrame _frame;
        /// <summary>
        /// Not readonly: the save test closes the project and assigns the reopened one.
        /// </summary>
        IProject _project;
        readonly Guid _application;

        public Part075_CAMEditor()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestMotionPlc", "TestPlc" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Cams", ProjectAttributes.Primary);
            // Adds a device of type 4102 named Motion with Guid.Empty as parent; all arguments are
            // passed to the command as strings.
            Run(AddDevice, _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4102", "1006 0001", "1.0.0.0", "Motion");
            // Single requires exactly one Application at this point; the test that adds a PLC
            // device later picks the other one with a predicate.
            _application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            // The frame is shown so that opened editors become the active view and the grid can
            // take a real mouse click.
            _frame.Show();
        }

        public void Dispose()
        {
            // No page selected while one goes: Mono's tab control fails where the selected index is left behind.
            foreach (IEditorView view in TaskEditorFrame.Field<System.Collections.Generic.List<IEditorView>>(_frame, "_editorViews").ToArray())
            {
                // Iterates over a copy of _editorViews, so closing views does not disturb the
                // loop.
                TaskEditorFrame.Field<TabControl>(_frame, "_viewArea").SelectedIndex = -1;
                _frame.CloseView(view);
            }
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            // Includes a project reopened by a test, so every project is closed before its folder
            // is deleted.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            // Deletes the folder only after the projects are closed.
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Runs a command by its id with string arguments, as the command line would.
        /// </summary>
        static void Run(Guid command, params string[] arguments)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(command, arguments);
        }

        /// <summary>Adds a CAM as Add Object does: the factory that accepts the parent creates it.</summary>
        Guid AddCam(Guid parent, string stName)
        {
            // The factory must accept the parent before the CAM is added at index -1 under a new
            // guid; ObjectCreated is called only after the object manager has added it.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CamFactory);
            Assert.True(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, parent).Object));
            Guid guid = SystemInstances.ObjectMgr.AddObject(_project.Handle, parent, Guid.NewGuid(), factory.Create(), stName, -1);
            factory.ObjectCreated(_project.Handle, guid);
            return guid;
        }

        CAMEditor Open(Guid cam)
        {
            // Pump processes pending messages so the opened view becomes the active one; IsType
            // both checks the type and casts.
            IEditorView view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, cam), Guid.Empty, null);
            EditorFrame.Pump();
            Assert.Same(view, _frame.ActiveView);
            return Assert.IsType<CAMEditor>(view);
        }

        ICAMObject3 Read(Guid cam)
        {
            // The stored object, read back after editor actions or commands.
            return (ICAMObject3)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, cam).Object;
        }

        /// <summary>Two more points and a tappet track with a tappet on both passes and one on the positive pass.</summary>
        void Shape(Guid cam)
        {
            // Changes are made on the object taken for modification and take effect only through
            // SetObject at the end.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, cam);
            ICAMObject3 co = (ICAMObject3)mo.Object;
            // Adds points at X 90 and 270 between the existing 0 and 360, giving the four X values
            // 0, 90, 270, 360 that later tests expect.
            co.InsertPoint(90, 50, 0.5, 0, 0);
            co.InsertPoint(270, 300, 1.25, 0, 0);
            // Track id 3 is how the tests find this track again.
            co.AppendTappetTrack(3);
            ICAMTappetTrack track = co.GetTappetTrackByID(3);
            // The tappet at 45 acts on both passes; the one at 200 inverts on the positive pass
            // and does nothing on the negative pass.
            ICAMTappet both = track.GetTappet(track.InsertTappet(45));
            both.PositivePass.ActionType = CAMTappetActionType.Pass;
            both.NegativePass.ActionType = CAMTappetActionType.Pass;
            ICAMTappet positive = track.GetTappet(track.InsertTappet(200));
            positive.PositivePass.ActionType = CAMTappetActionType.Invert;
            positive.NegativePass.ActionType = CAMTappetActionType.CAM_TAPPET_NONE;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        [Fact]
        public void EditorShowsTheGraphsAndAPointAddedInTheTableChangesTheCurveAndIsKeptAfterReopening()
        {
            Guid cam = AddCam(_application, "Cam1");
            CAMEditor editor = Open(cam);
            CAMGraphWindow graphs = TaskEditorFrame.Field<CAMGraphWindow>(editor, "_graphWindow");
            foreach (string stPlot in new[] { "_plPosition", "_plVelocity", "_plAcceleration", "_plJerk" })
                Assert.NotEmpty(TaskEditorFrame.Field<PlotLib>(graphs, stPlot).GetGraph());
            // The slave value at X 90 before the edit, which the new point must change.
            double dBefore = ((ICAMObject)editor.GetObjectToRead().Object).CalcSlaveValue(90);

            CAMGraphTableWindow table = TaskEditorFrame.Field<CAMGraphTableWindow>(editor, "_graphTableWindow");
            DataGridView grid = TaskEditorFrame.Field<DataGridView>(table, "_grid");
            // A new CAM has two points; inserting at the first row adds one at X 180, midway
            // between 0 and 360.
            Assert.Equal(2, grid.Rows.Count);
            grid.CurrentCell = grid.Rows[0].Cells[0];
            TaskEditorFrame.Field<ToolStripMenuItem>(table, "_miInsertPoint").PerformClick();
            EditorFrame.Pump();
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal("180", grid.Rows[1].Cells["X"].Value);
            // The Y value is entered through the cell; Pump lets the edit reach the CAM object.
            grid.Rows[1].Cells["Y"].Value = "300";
            EditorFrame.Pump();

            ICAMObject co = ((ICAMObject)editor.GetObjectToRead().Object);
            // The curve must pass through (180, 300) to 9 digits, while the value at 90 must
            // differ from before to 3 digits.
            Assert.Equal(300, co.CalcSlaveValue(180), 9);
            Assert.NotEqual(dBefore, co.CalcSlaveValue(90), 3);
            Assert.Equal("300", grid.Rows[1].Cells["Y"].Value);
            // The path is kept before closing, since _project is replaced by the reopened project.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();

            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            ICAMObject3 reopened = Read(cam);
            Assert.Equal(new[] { 0.0, 180, 360 }, Enumerable.Range(0, reopened.NumberOfPoints).Select(i => reopened.GetPoint(i).X));
            Assert.Equal(300, reopened.GetPoint(1).Y);
            Assert.Equal(300, reopened.CalcSlaveValue(180), 9);
        }

        [Fact]
        public void GraphsShareTheEditorAndACellClickedInTheTableStaysCurrent()
        {
            Guid cam = AddCam(_application, "Cam1");
            CAMEditor editor = Open(cam);
            CAMGraphWindow graphs = TaskEditorFrame.Field<CAMGraphWindow>(editor, "_graphWindow");
            // Each of the three plots must get at least a sixth of the editor's height; the box
            // name is the failure message.
            foreach (string stBox in new[] { "_pbPosition", "_pbVelocity", "_pbAcceleration" })
                Assert.True(TaskEditorFrame.Field<PictureBox>(graphs, stBox).Height >= editor.Height / 6, stBox);

            // Switches to the table tab so the grid is on screen for the click.
            TaskEditorFrame.Field<TabControl>(editor, "_tabControl").SelectedTab = TaskEditorFrame.Field<TabPage>(editor, "_graphTableTab");
            CAMGraphTableWindow table = TaskEditorFrame.Field<CAMGraphTableWindow>(editor, "_graphTableWindow");
            DataGridView grid = TaskEditorFrame.Field<DataGridView>(table, "_grid");
            grid.CurrentCell = grid.Rows[0].Cells[0];
            TaskEditorFrame.Field<ToolStripMenuItem>(table, "_miInsertPoint").PerformClick();
            EditorFrame.Pump();
            // A click on the Y cell of the new point selects the point, and the rows filled again keep that cell current,
            // so that the keys typed next edit Y (in the window: Y 200 and X 150 typed into their cells are kept).
            System.Drawing.Rectangle bounds = grid.GetCellDisplayRectangle(grid.Columns["Y"].Index, 1, false);
            // Screen coordinates of the centre of the Y cell in row 1, the newly inserted point.
            System.Drawing.Point point = grid.PointToScreen(new System.Drawing.Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
            // Moves the current cell away first, so only the click can make the Y cell current.
            grid.CurrentCell = grid.Rows[0].Cells[0];
            // A real mouse move and click at that point, followed by a half-second wait for the
            // grid to react.
            TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1 sleep 0.5");

            Assert.Equal(new[] { grid.Columns["Y"].Index, 1 }, new[] { grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex });
        }

        [Fact]
        public void ACamIsOfferedOnlyUnderTheApplicationOfAMotionController()
        {
            // Adds a second device of type 4096 named PLC, whose Application is the one that
            // differs from _application.
            Run(AddDevice, _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
            Guid plcApplication = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application")
                .Single(g => g != _application);
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CamFactory);

            // The factory accepts the motion controller's Application, but neither the PLC's
            // Application nor the Motion device itself.
            Assert.True(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _application).Object));
            Assert.False(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plcApplication).Object));
            Assert.False(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle,
                SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Motion").Single()).Object));
        }

        [Fact]
        public void WriteCamFileThenReadCamFileGivesAnotherCamTheSamePointsSegmentsAndTappets()
        {
            // Only Cam1 is shaped; Cam2 keeps its default two points until the file is read into
            // it.
            Guid cam1 = AddCam(_application, "Cam1"), cam2 = AddCam(_application, "Cam2");
            Shape(cam1);
            string stFile = Path.Combine(_stFolder, "Cam1.cam");
            // Each command is run with the matching editor in front, so the write uses Cam1 and
            // the read fills Cam2.
            Open(cam1);
            Run(WriteCamFile, stFile);
            Open(cam2);
            Run(ReadCamFile, stFile);

            ICAMObject3 source = Read(cam1), target = Read(cam2);
            // Four points, 0, 90, 270 and 360, as Shape left Cam1.
            Assert.Equal(4, target.NumberOfPoints);
            for (int i = 0; i < source.NumberOfPoints; i++)
            {
                ICAMPoint p = source.GetPoint(i), q = target.GetPoint(i);
                Assert.Equal(new[] { p.X, p.Y, p.V, p.A }, new[] { q.X, q.Y, q.V, q.A });
            }
            // Segment types must match one by one, in order.
            Assert.Equal(Enumerable.Range(0, source.NumberOfSegments).Select(i => source.GetSegment(i).SegmentType),
                Enumerable.Range(0, target.NumberOfSegments).Select(i => target.GetSegment(i).SegmentType));
            // Track id 3 must exist on the target, as the only track, holding both tappets.
            ICAMTappetTrack track = target.GetTappetTrackByID(3);
            Assert.Equal(1, target.NumberOfTappetTracks);
            Assert.Equal(2, track.NumberOfTappets);
            for (int i = 0; i < 2; i++)
                Assert.Equal(source.GetTappetTrackByID(3).GetTappet(i), track.GetTappet(i));
        }

        [Fact]
        public void ReadCamFileOfAFileThatIsNoCamShowsImportNotSuccessfulAndLeavesTheCam()
        {
            Guid cam = AddCam(_application, "Cam1");
            Shape(cam);
            string stFile = Path.Combine(_stFolder, "NoCam.cam");
            // Semicolon-separated text that is not a CAM file.
            File.WriteAllText(stFile, "x;y\r\n1;2\r\n");
            Open(cam);
            // The original message service is restored in finally, even if the command throws.
            IMessageService original = SystemInstances.Engine.MessageService;
            MessageRecorder recorder = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(recorder);
            try
            {
                Run(ReadCamFile, stFile);
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            // Exactly one error, with this text.
            Assert.Equal(new[] { "The import was not successful." }, recorder.Errors);
            ICAMObject3 co = Read(cam);
            // The points and tappets are still those made by Shape, so the failed import changed
            // nothing.
            Assert.Equal(new[] { 0.0, 90, 270, 360 }, Enumerable.Range(0, co.NumberOfPoints).Select(i => co.GetPoint(i).X));
            Assert.Equal(2, co.GetTappetTrackByID(3).NumberOfTappets);
        }

        [Fact]
        public void WriteCamFileIntoAFolderThatDoesNotExistShowsAnError()
        {
            Guid cam = AddCam(_application, "Cam1");
            // The NoFolder subfolder is never created.
            string stFile = Path.Combine(_stFolder, "NoFolder", "Cam1.cam");
            Open(cam);
            IMessageService original = SystemInstances.Engine.MessageService;
            MessageRecorder recorder = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(recorder);
            try
            {
                Run(WriteCamFile, stFile);
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            // One error is reported and no file is written.
            Assert.Single(recorder.Errors);
            Assert.False(File.Exists(stFile));
        }

        [Fact]
        public void WriteAsciiThenReadAsciiKeepsThePromptsNumberOfPoints()
        {
            Guid cam1 = AddCam(_application, "Cam1"), cam2 = AddCam(_application, "Cam2");
            Shape(cam1);
            string stFile = Path.Combine(_stFolder, "Cam1.txt");
            Open(cam1);
            Run(WriteAscii, stFile, "10");
            string[] lines = File.ReadAllLines(stFile);
            Assert.Equal(10, lines.Length);
            Assert.Equal("40.0; " + Read(cam1).CalcSlaveValue(40).ToString("R", System.Globalization.CultureInfo.InvariantCulture), lines[1]);

            Open(cam2);
            // The dialog offers the line count of the file (10); the test sets it to 4 and
            // confirms with OK.
            TaskEditorFrame.WithDialog("NumberPointsDialog", dialog =>
            {
                Assert.Equal(10, ((NumberPointsDialog)dialog).Value);
                ((NumberPointsDialog)dialog).Value = 4;
                TaskEditorFrame.Field<Button>(dialog, "bOK").PerformClick();
            }, () => Run(ReadAscii, stFile));

            ICAMObject3 co = Read(cam2);
            // Reading with 4 points still spans 0 to 360.
            Assert.Equal(4, co.NumberOfPoints);
            Assert.Equal(0, co.GetPoint(0).X);
            Assert.Equal(360, co.GetPoint(3).X);
        }
    }
}
