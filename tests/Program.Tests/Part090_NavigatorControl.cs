/*
 * Tests of the navigator control against a running engine. The constructor starts the platform,
 * sets a MainFrame as the engine's frame and creates a primary project in a temporary folder;
 * Dispose closes every project, unsets the frame and deletes the folder. Helpers build content:
 * folders and test objects in the POUs view, and devices through the Add Device command. They show
 * a navigator for a structured view in the frame and reach the navigator's private members by
 * reflection, so that double clicks, drags, drops and cell edits are raised as the UI would raise
 * them. Results are checked through the object manager, the structured views and the navigator's
 * node lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 090, the navigator control (created by its TypeGuid, as the navigators of 068 make it):
    /// the tree of a project's structured view shows its folders and objects; a double click on an
    /// object raises PerformAction (068's navigators run Edit Object on it), on a folder it opens or closes the folder.
    /// </summary>
    public class Part090_NavigatorControl : IDisposable
    {
        /// <summary>
        /// The component, view and command Guids are used as given; the three command Guids go to
        /// ExecuteStandardCommand as Copy, Paste and Undo.
        /// </summary>
        private static readonly Guid GUID_NAVIGATORCONTROL = new Guid("{37311807-6228-42fd-8258-23B4C2669F54}");
        private static readonly Guid GUID_FOLDERFACTORY = new Guid("{BA66A801-C738-4176-B072-DFE26ACE36D3}");
        private static readonly Guid GUID_POUSVIEW = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

        /// <summary>
        /// Each test instance gets a folder of its own under the temp path, removed with everything
        /// the project wrote into it in Dispose.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part090_" + Guid.NewGuid().ToString("N"));
        private readonly MainFrame _frame;
        /// <summary>
        /// Not readonly: some tests close _project themselves, and Dispose closes whatever projects
        /// remain through the engine's project list.
        /// </summary>
        private IProject _project;

        public Part090_NavigatorControl()
        {
            // The platform is started before anything below reads SystemInstances.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // The program's frame gives the navigator the icons of the objects.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Navigator", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // Every project in the engine's list is closed, not only _project, so projects a test
            // opened are closed too; the frame is unset from the engine before it is disposed.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>A folder of the POUs view at its top level.</summary>
        private Guid AddFolder(string stName)
        {
            // The folder factory is created by its Guid; its Create result is cast to
            // IFolderObject so that its structured view can be set before the folder is added.
            IFolderObject folder = (IFolderObject)((IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_FOLDERFACTORY)).Create();
            folder.StructuredViewGuid = GUID_POUSVIEW;
            Guid guid = Guid.NewGuid();
            // The folder is added at the top level of the POUs view under a new Guid, which is
            // returned so tests can find its node.
            SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_POUSVIEW).AddObject(guid, folder, stName);
            return guid;
        }

        /// <summary>An object (the stored test object of part 132's tests) in the folder.</summary>
        private Guid AddObject(Guid folder, string stName)
        {
            // When the component manager does not yet know the test object's type, the private
            // AddTypes of the plug-in cache is invoked with the test assembly; the check keeps it
            // from being registered a second time in later tests.
            if (ComponentManager.Singleton.GetPlugInType(TypeGuidAttribute.FromType(typeof(Part132_ObjectManager.Part132TestObject)).Guid) == null)
                typeof(PlugInCache).GetMethod("AddTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ComponentManager.Singleton.PlugInCache, new object[] { typeof(Part132_ObjectManager.Part132TestObject).Assembly, null });
            Guid guid = Guid.NewGuid();
            // The object is added inside the folder's node at position -1 under a new Guid.
            SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_POUSVIEW).GetNode(folder).AddObject(guid, new Part132_ObjectManager.Part132TestObject(), stName, -1);
            return guid;
        }

        /// <summary>The navigator of the POUs view of the project, shown in a window.</summary>
        private INavigatorControl ShowNavigator()
        {
            // The control is made by the component manager from its Guid; SetContent binds it to
            // the project's handle and the POUs view, with the last two arguments left null.
            INavigatorControl navigator = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
            navigator.SetContent(_project.Handle, GUID_POUSVIEW, null, null);
            _frame.OpenView(navigator.Control, "POUs");
            _frame.Show();
            // DoEvents handles the pending messages so that the tree is filled before the test
            // reads it.
            Application.DoEvents();
            return navigator;
        }

        /// <summary>A double click on the tree of the navigator, as the mouse gives it.</summary>
        private static void DoubleClick(INavigatorControl navigator, Guid objectGuid)
        {
            // The node is selected first, as a mouse press would select the row before the double
            // click.
            navigator.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(navigator.ProjectHandle, GUID_POUSVIEW).GetNode(objectGuid) };
            // The tree is the navigator's private _treeTableView field, read by reflection;
            // invoking Control's protected OnDoubleClick on it raises the double click without a
            // real mouse.
            Control tree = (Control)navigator.GetType().GetField("_treeTableView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void TreeShowsTheFolderWithItsObjectAndADoubleClickOnTheObjectRaisesPerformAction()
        {
            Guid library = AddFolder("Library");
            Guid program = AddObject(library, "Program");
            INavigatorControl navigator = ShowNavigator();
            // One row at the top, the project; the folder below it and the object in the folder.
            Assert.Equal(1, navigator.TopLevelObjectCount);
            // Subset checks that the folder's and the object's Guids are both among the nodes; the
            // project row and any other nodes may be there too.
            Assert.Subset(new HashSet<Guid>(navigator.AllSVNodes.Select(n => n.ObjectGuid)), new HashSet<Guid> { library, program });

            // The navigators of part 068 run the Edit Object command on PerformAction.
            INavigatorControl performed = null;
            // The handler keeps the sender, so the test can check that the event came from this
            // navigator and that its selection is the double-clicked object.
            navigator.PerformAction += (s, e) => performed = (INavigatorControl)s;
            DoubleClick(navigator, program);
            Assert.Same(navigator, performed);
            Assert.Equal(program, performed.SelectedSVNodes.Single().ObjectGuid);
        }

        [Fact]
        public void ACopyDroppedWhereNothingTakesItIsRefused()
        {
            // Ctrl+drag of GVL_X onto a DUT (which takes no GVL): nothing is pasted, so the drop is refused (beep), and the
            // navigator rolls it back, leaving no step for the next Undo to take back as nothing.
            Guid plc;
            // The Devices navigator with its devices, from ShowDevices; the PLC's Guid is not
            // needed here.
            INavigatorControl navigator = ShowDevices(out plc);
            Guid application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            IObjectFactory gvlFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}"));
            // The GVL and the DUT are both added directly under the project's single Application,
            // through factories created by their Guids.
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_project.Handle, application, Guid.NewGuid(), gvlFactory.Create(new string[0]), "GVL_X", -1);
            IObjectFactory2 dutFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"));
            Guid dut = SystemInstances.ObjectMgr.AddObject(_project.Handle, application, Guid.NewGuid(), dutFactory.Create(new[] { "TYPE T_Arr : ARRAY[0..2] OF WORD; END_TYPE\n" }), "T_Arr", -1);
            Application.DoEvents();
            // The navigator's private _model is read by reflection so the drop can be made on the
            // model without a drag in the UI.
            PELTELOR.ElreVia.NavigatorControl.TreeTableModel model = (PELTELOR.ElreVia.NavigatorControl.TreeTableModel)navigator.GetType().GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
            bool bDragDropOk;
            // The DUT's node is the target and the GVL's node is the dragged set; bDragDropOk
            // comes back from the model with its verdict.
            model.DragDrop(model.GetObjectNode(dut), model.NodesDrag(new[] { model.GetObjectNode(gvl) }), false, out bDragDropOk);
            // Nothing landed below the DUT, and the flag says the drop did not take.
            Assert.Empty(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, dut).SubObjectGuids);
            Assert.False(bDragDropOk);
        }

        [Fact]
        public void ADragOfNoObjectLeavesTheUndoStepsAsTheyWere()
        {
            // A drag that starts with nothing selected (Ctrl+press on the only selected row) drags nothing: the next Undo takes
            // back the rename before it (it took back nothing).
            Guid library = AddFolder("Library");
            Guid program = AddObject(library, "Program");
            INavigatorControl navigator = ShowNavigator();
            // This rename is the undo step that must still be on top after the empty drag.
            SystemInstances.ObjectMgr.RenameObject(_project.Handle, program, "Renamed");
            navigator.SelectedSVNodes = new ISVNode[0];
            // The private drag handler is invoked directly, with an empty node array and the left
            // button.
            navigator.GetType().GetMethod("OnTreeTableViewNodeDrag", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(navigator, new object[] { null, new TreeTableViewDragEventArgs(new TreeTableViewNode[0], MouseButtons.Left) });
            // Exactly one Undo: had the drag left a step of its own, this Undo would take that
            // step and the name would stay "Renamed".
            SystemInstances.ObjectMgr.GetUndoManager(_project.Handle).Undo();
            Assert.Equal("Program", SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, program).Name);
        }

        [Fact]
        public void DeleteOfAnObjectOfUnknownTypeAnsweredNoKeepsItAndDeletesTheOthers()
        {
            // Delete asks before it deletes an object whose type no plug-in knows ("Delete it anyway?"): No keeps it.
            Guid library = AddFolder("Library");
            Guid program = AddObject(library, "Program");
            Guid unknown = Guid.NewGuid();
            // The object is made by the component manager from its Guid and added unchecked into
            // the folder, beside the known test object.
            IObject unknownObject = (IObject)ComponentManager.Singleton.CreateInstance(new Guid("{5B880F90-ED88-492b-9DEC-5E72801AA77C}"));
            SystemInstances.ObjectMgr.AddObjectUnchecked(_project.Handle, library, unknown, unknownObject, "Unknown", -1);
            INavigatorControl navigator = ShowNavigator();
            // Both nodes are selected, so one Delete covers the known and the unknown object
            // together.
            navigator.SelectedSVNodes = new[] { program, unknown }.Select(g => SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_POUSVIEW).GetNode(g)).ToArray();
            using (Part014_ProjectCompare.AnswerNo answerNo = new Part014_ProjectCompare.AnswerNo())
            {
                ((IView)navigator).ExecuteStandardCommand(new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}"));
                // Exactly one question is asked while AnswerNo is in scope, for the unknown object
                // only.
                Assert.Single(answerNo.Prompts);
            }
            Assert.True(SystemInstances.ObjectMgr.ExistsObject(_project.Handle, unknown));
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(_project.Handle, program));
        }

        [Fact]
        public void TreeIsFilledAgainWhenItsWindowIsMadeAnew()
        {
            // Docking the view elsewhere makes its window anew: the tree shows the objects again.
            Guid library = AddFolder("Library");
            Guid program = AddObject(library, "Program");
            INavigatorControl navigator = ShowNavigator();
            // Control's protected RecreateHandle destroys the navigator's window handle and makes
            // it anew.
            typeof(Control).GetMethod("RecreateHandle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(navigator.Control, null);
            Application.DoEvents();
            // After the messages are handled, the object must be back among the navigator's nodes.
            Assert.Contains(program, navigator.AllSVNodes.Select(n => n.ObjectGuid));
        }

        [Fact]
        public void DoubleClickOnOneFolderOpensOrClosesItInsteadOfPerformingTheAction()
        {
            Guid library = AddFolder("Library");
            AddObject(library, "Program");
            INavigatorControl navigator = ShowNavigator();
            int nPerformed = 0;
            navigator.PerformAction += (s, e) => nPerformed++;

            // The starting state is read rather than assumed, so the test holds whether the folder
            // starts open or closed.
            bool bExpanded = navigator.Expanded(library);
            DoubleClick(navigator, library);
            Assert.Equal(!bExpanded, navigator.Expanded(library));
            DoubleClick(navigator, library);
            Assert.Equal(bExpanded, navigator.Expanded(library));
            // Neither double click on the folder raised PerformAction.
            Assert.Equal(0, nPerformed);
        }

        [Fact]
        public void MouseOverTheTreeRightAfterTheProjectClosesRedrawsNoNodeOfIt()
        {
            // A navigator with no project of its own follows the primary project.
            INavigatorControl navigator = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
            // Handle -1 instead of a project's handle, so the navigator shows the primary project,
            // _project here.
            navigator.SetContent(-1, GUID_POUSVIEW, null, null);
            _frame.OpenView(navigator.Control, "POUs");
            _frame.Show();
            Guid library = AddFolder("Library");
            Application.DoEvents();
            object model = navigator.GetType().GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
            // SetHoveredNode and GetObjectNode are looked up by name on the model's runtime type;
            // the folder's node is then set as the hovered node.
            MethodInfo setHoveredNode = model.GetType().GetMethod("SetHoveredNode");
            setHoveredNode.Invoke(model, new[] { model.GetType().GetMethod("GetObjectNode").Invoke(model, new object[] { library }) });

            // The project closes while its folder's node is still hovered.
            _project.Close();
            // The mouse leaves the node before the program is idle again.
            setHoveredNode.Invoke(model, new object[] { null });
            // The messages are handled only after the hover is cleared; the tree must then show no
            // node of the closed project.
            Application.DoEvents();

            Assert.Empty(navigator.AllSVNodes);
        }

        [Fact]
        public void EveryObjectsSmallIconIsOfTheSizeTheTreeLeavesForIt()
        {
            // A wider icon puts the node's text further right than its siblings' (a DataServer, an alarm group).
            List<string> wrong = new List<string>();
            // Every object factory the plug-in cache lists; a factory that throws while it is
            // created or while it gives its icon is skipped.
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectFactory).FullName, null))
            {
                System.Drawing.Icon icon;
                try
                {
                    icon = ((IObjectFactory)ComponentManager.Singleton.CreateInstance(guid)).SmallIcon;
                }
                catch (Exception)
                {
                    continue;
                }
                // Only a non-null icon whose width is not 16 is collected, with its factory's Guid
                // and width, so the failure message lists each one.
                if (icon != null && icon.Width != 16)
                    wrong.Add(guid + " " + icon.Width);
            }
            Assert.Empty(wrong);
        }

        [Fact]
        public void FolderAddedLaterAppearsAndARemovedOneGoes()
        {
            INavigatorControl navigator = ShowNavigator();
            // Before any folder is added, the view shows none.
            Assert.DoesNotContain(navigator.AllSVNodes, n => n.IsFolder);
            Guid library = AddFolder("Library");
            // The folder is added after the navigator is shown; handling the messages lets the
            // navigator pick up the change.
            Application.DoEvents();
            Assert.Contains(library, navigator.AllSVNodes.Select(n => n.ObjectGuid));

            // The removal is picked up the same way, after the next DoEvents.
            SystemInstances.ObjectMgr.RemoveObject(_project.Handle, library);
            Application.DoEvents();
            Assert.DoesNotContain(library, navigator.AllSVNodes.Select(n => n.ObjectGuid));
        }

        [Fact]
        public void ObjectRemovedWhileTheTreeAwaitsARebuildLeavesItAtOnce_TheNextSelectionIsPassedOn()
        {
            // Undo of Add Object > Visualization moves and removes objects at once; the selection that Undo then made drew
            // the removed object's node and failed, and the navigator passed on no later selection of the user.
            Guid library = AddFolder("Library");
            Guid program = AddObject(library, "Program");
            Guid gone = AddObject(library, "Gone");
            Guid target = AddFolder("Target");
            Guid moved = AddObject(library, "Moved");
            INavigatorControl navigator = ShowNavigator();
            // The folder is collapsed, so its objects are not shown while they are moved and
            // removed.
            navigator.Collapse(library);
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_POUSVIEW);
            // Moved to the first place in Target (index 0), then Gone is removed right after, with
            // no messages handled in between.
            sv.GetNode(moved).MoveObject(sv.GetNode(target), 0);
            SystemInstances.ObjectMgr.RemoveObject(_project.Handle, gone);

            int nChanged = 0;
            navigator.SelectionChanged += (s, e) => nChanged++;
            // Each of the two selections set one after the other must raise SelectionChanged, so
            // two events are counted.
            navigator.SelectedSVNodes = new[] { sv.GetNode(program) };
            navigator.SelectedSVNodes = new[] { sv.GetNode(target) };
            Assert.Equal(2, nChanged);
        }

        [Fact]
        public void ObjectAddedLaterTakesItsSortedPlaceAmongTheShownOnes()
        {
            // Folder B is there before the navigator is shown, and A is added only afterwards; the
            // folders must still come out as A, B.
            Guid second = AddFolder("B");
            INavigatorControl navigator = ShowNavigator();
            Guid first = AddFolder("A");
            Application.DoEvents();
            Assert.Equal(new[] { first, second }, navigator.AllSVNodes.Where(n => n.IsFolder).Select(n => n.ObjectGuid));
        }

        [Fact]
        public void PouCopiedInTheDevicesViewAndPastedOnItsApplicationGivesASecondPouEqualToIt()
        {
            // _project is closed before the test's own project is made.
            _project.Close();
            MessageRecorder messages = new MessageRecorder();
            IMessageService messageService = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                using (LanguageObjectProject lang = new LanguageObjectProject())
                {
                    Guid pou = lang.AddPou("Prog", "PROGRAM Prog\nVAR\n\tx : INT;\nEND_VAR\n");
                    // The implementation's text is set through an object taken for modifying and
                    // stored with SetObject, so the copy has a body to compare.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(lang.Project.Handle, pou);
                    ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := x + 1;";
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    INavigatorControl navigator = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
                    // This navigator shows the Devices view of the test's own project, not of
                    // _project.
                    navigator.SetContent(lang.Project.Handle, GUID_DEVICESVIEW, null, null);
                    _frame.OpenView(navigator.Control, "Devices");
                    _frame.Show();
                    Application.DoEvents();
                    IStructuredView devices = SystemInstances.ObjectMgr.GetStructuredView(lang.Project.Handle, GUID_DEVICESVIEW);

                    navigator.SelectedSVNodes = new[] { devices.GetNode(pou) };
                    navigator.ExecuteStandardCommand(GUID_EDITCOPY);
                    // The POU is copied from its node in the Devices view and pasted on the
                    // Application's node there.
                    navigator.SelectedSVNodes = new[] { devices.GetNode(lang.Application) };
                    navigator.ExecuteStandardCommand(GUID_EDITPASTE);

                    Assert.Empty(messages.Errors);
                    // The copy is the only child of the Application, other than the original,
                    // whose type is a POU.
                    Guid copy = SystemInstances.ObjectMgr.GetMetaObjectStub(lang.Project.Handle, lang.Application).SubObjectGuids
                        .Single(g => g != pou && typeof(IPOUObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(lang.Project.Handle, g).ObjectType));
                    IPOUObject original = (IPOUObject)lang.Read(pou).Object;
                    IPOUObject pasted = (IPOUObject)lang.Read(copy).Object;
                    // The copy is named apart from the POU, in its declaration too.
                    Assert.Equal("Prog_1", lang.Read(copy).Name);
                    // The declarations must match once the original's header "PROGRAM Prog" is
                    // replaced by "PROGRAM Prog_1".
                    Assert.Equal(((ITextVarDeclObject)original.Interface).TextDocument.Text.Replace("PROGRAM Prog", "PROGRAM Prog_1"), ((ITextVarDeclObject)pasted.Interface).TextDocument.Text);
                    Assert.Equal(((ISTImplementationObject)original.Implementation).TextDocument.Text, ((ISTImplementationObject)pasted.Implementation).TextDocument.Text);
                }
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(messageService);
            }
        }

        /// <summary>A device of a test description added by Add Device in batch (parent Guid.Empty: at the top).</summary>
        private Guid AddDevice(Guid parent, string stName, string stType, string stId)
        {
            ((PELTELOR.ElreVia.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}"),
                new[] { _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName });
            // The new device is found by its name; Single fails if the project has that name
            // twice.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>A PLC with the netX masters NX1 (with the slave S1) and NX2, and the navigator of the Devices view.</summary>
        private INavigatorControl ShowDevices(out Guid plc)
        {
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestNetxMaster", "TestNetxSlave", "TestSlotRack" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            // The PLC goes at the top, NX1 under it with S1 under NX1, and NX2 under the PLC; the
            // type and id strings go to the command as given.
            plc = AddDevice(Guid.Empty, "PLC", "4096", "1000 0001");
            AddDevice(AddDevice(plc, "NX1", "50", "0000 0050"), "S1", "51", "0000 0051");
            AddDevice(plc, "NX2", "50", "0000 0050");
            INavigatorControl navigator = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
            // The navigator is bound to the Devices view of _project and shown in the frame.
            navigator.SetContent(_project.Handle, GUID_DEVICESVIEW, null, null);
            _frame.OpenView(navigator.Control, "Devices");
            _frame.Show();
            Application.DoEvents();
            return navigator;
        }

        /// <summary>Copy of the object and Paste on the target, as Edit > Copy and Paste in the navigator.</summary>
        private void CopyAndPaste(INavigatorControl navigator, Guid copied, Guid target)
        {
            // The selection is set to the copied node for Copy, then to the target node for Paste,
            // as a user would select them.
            IStructuredView devices = SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW);
            navigator.SelectedSVNodes = new[] { devices.GetNode(copied) };
            navigator.ExecuteStandardCommand(GUID_EDITCOPY);
            navigator.SelectedSVNodes = new[] { devices.GetNode(target) };
            navigator.ExecuteStandardCommand(GUID_EDITPASTE);
        }

        [Fact]
        public void PastedDeviceGoesOnlyWhereAddDeviceTakesItAndPlugsAnEmptySlot()
        {
            Guid plc;
            INavigatorControl navigator = ShowDevices(out plc);
            Guid master = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "NX1").Single();
            // Two more masters, NX3 and NX4, go under the PLC beside NX1 and NX2; the Rack at the
            // top brings the slot objects, of which Slot1 is found by name.
            AddDevice(plc, "NX3", "50", "0000 0050");
            AddDevice(plc, "NX4", "50", "0000 0050");
            AddDevice(Guid.Empty, "Rack", "8000", "1000 0010");
            Guid slot = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Slot1").Single();

            // The PLC's connector takes four devices: Add Device offers no fifth.
            CopyAndPaste(navigator, master, plc);
            Assert.Equal(5, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, plc).SubObjectGuids.Length);
            // A drop beside every node is refused with a beep, and nothing runs on after the beep: the idle program takes
            // (nearly) no processor time.
            navigator.GetType().GetMethod("OnTreeTableViewDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(navigator, new object[] { null, new DragEventArgs(new DataObject(), 0, -1000, -1000, DragDropEffects.Copy, DragDropEffects.Copy) });
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            // Processor time is measured over half a second of sleep: more than 250 ms of it would
            // mean work kept running after the refused drop.
            TimeSpan before = process.TotalProcessorTime;
            System.Threading.Thread.Sleep(500);
            // Refresh drops the process information read before the sleep.
            process.Refresh();
            Assert.InRange((process.TotalProcessorTime - before).TotalMilliseconds, 0, 250);

            // Pasted on the empty slot, NX1 plugs it: the slot object takes the master's name,
            // identification and slave.
            CopyAndPaste(navigator, master, slot);
            IMetaObject plugged = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slot);
            Assert.Equal("NX1", plugged.Name);
            Assert.Equal("0000 0050", ((IDeviceObject)plugged.Object).DeviceIdentification.Id);
            Assert.Equal("S1", SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, plugged.SubObjectGuids.Single()).Name);
        }

        /// <summary>Redo in the Devices navigator of a folder added to the POUs view brings the POUs navigator (opened by its
        /// factory, as View > POUs does), which shows the folder, forward with the folder selected.</summary>
        [Fact]
        public void RedoInOneNavigatorBringsTheNavigatorShowingTheObjectForward()
        {
            _frame.Show();
            // The POUs navigator is opened by the view's Guid through the frame, then the Devices
            // navigator, which ends up in front.
            INavigatorControl pous = (INavigatorControl)_frame.OpenView(GUID_POUSVIEW, null);
            Application.DoEvents();
            INavigatorControl devices = (INavigatorControl)_frame.OpenView(GUID_DEVICESVIEW, null);
            Application.DoEvents();
            Guid folder = AddFolder("F");
            // Undo in the Devices navigator takes back the folder's addition; the command after it
            // redoes it.
            devices.ExecuteStandardCommand(GUID_EDITUNDO);
            devices.ExecuteStandardCommand(new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}"));
            Application.DoEvents();
            // The Redo, though run in the Devices navigator, must have made the POUs navigator
            // visible with the folder selected.
            Assert.True(pous.Control.Visible);
            Assert.Equal(folder, pous.SelectedSVNodes.Single().ObjectGuid);
        }

        [Fact]
        public void UndoOfPlugDeviceAndOfItsDevicePastedOnAnEmptySlotEmptiesTheSlotsAgain()
        {
            Guid plc;
            INavigatorControl navigator = ShowDevices(out plc);
            AddDevice(Guid.Empty, "Rack", "8000", "1000 0010");
            // Slot1 and Slot2 of the rack, found by name.
            Guid[] slots = { SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Slot1").Single(), SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Slot2").Single() };
            ((PELTELOR.ElreVia.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}"),
                new[] { _project.Handle.ToString(), slots[1].ToString(), "50", "0000 0050", "1.0.0.0", "NX9" });
            // The device plugged is pasted on the other slot: it plugs that one too.
            CopyAndPaste(navigator, slots[1], slots[0]);
            // After the paste, Slot1 holds a device object as well.
            Assert.NotNull(((ISlotDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slots[0]).Object).GetDeviceObject());

            // Two Undos: the first takes back the paste, the second the plugging of Slot2.
            navigator.ExecuteStandardCommand(GUID_EDITUNDO);
            navigator.ExecuteStandardCommand(GUID_EDITUNDO);

            // Each slot keeps its name (Slot1, Slot2) but holds no device and no children again.
            for (int i = 0; i < 2; i++)
            {
                IMetaObject slot = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, slots[i]);
                Assert.Equal("Slot" + (i + 1), slot.Name);
                Assert.Null(((ISlotDeviceObject)slot.Object).GetDeviceObject());
                Assert.Empty(slot.SubObjectGuids);
            }
        }

        [Fact]
        public void UndoOfUpdateDeviceGivesTheDeviceItsDescriptionBack()
        {
            Guid plc;
            INavigatorControl navigator = ShowDevices(out plc);
            ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlcSingleApp.devdesc.xml"), null);
            ((PELTELOR.ElreVia.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}"),
                new[] { _project.Handle.ToString(), "4096", "1000 0002", "1.0.0.0", plc.ToString() });

            // A single Undo takes back the update of the PLC's description.
            navigator.ExecuteStandardCommand(GUID_EDITUNDO);

            // The PLC's identification is its first one again, and NX2 is back under it.
            Assert.Equal("1000 0001", ((IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, plc).Object).DeviceIdentification.Id);
            Assert.Single(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "NX2"));
        }

        [Fact]
        public void DevicePastedInItsPlcIsRenamedWhereAnotherDeviceOfThePlcHasItsName()
        {
            Guid plc;
            INavigatorControl navigator = ShowDevices(out plc);
            Guid other = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "NX2").Single();

            // S1 is copied from under NX1 and pasted under NX2; the name S1 is already taken in
            // this PLC, so the pasted device becomes S1_1.
            CopyAndPaste(navigator, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "S1").Single(), other);

            Assert.Equal("S1_1", SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, other).SubObjectGuids.Single()).Name);
        }

        [Fact]
        public void DeviceMovedIntoAnotherPlcWhereAChildNameIsTakenIsRefusedAndKeepsItsChild()
        {
            Guid plc;
            ShowDevices(out plc);
            Guid plc2 = AddDevice(Guid.Empty, "PLC2", "4096", "1000 0001");
            // A second PLC with NX5 and its slave S5, which is renamed S1, so NX1's slave name is
            // already taken there.
            SystemInstances.ObjectMgr.RenameObject(_project.Handle, AddDevice(AddDevice(plc2, "NX5", "50", "0000 0050"), "S5", "51", "0000 0051"), "S1");
            Guid master = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "NX1").Single();
            IStructuredView devices = SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW);
            IProjectStructure structure = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(_project.Handle);

            // Dropped on PLC2 in the Devices tree, and moved there by a script (copy, remove, paste).
            Assert.Throws<ObjectNameInvalidException>(() => devices.GetNode(master).MoveObject(devices.GetNode(plc2), -1));
            Assert.Throws<MoveObjectConstraintException>(() => structure.FindNode(master, true).Move(structure.FindNode(plc2, true), -1));

            // After both refusals, NX1 is still under the first PLC with its slave S1.
            Assert.Equal(plc, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).ParentObjectGuid);
            Assert.Equal("S1", SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids.Single()).Name);
        }

        [Fact]
        public void DeviceRefusedAtTheTopNamesTheProjectAsTheTreeShowsIt()
        {
            Guid plc;
            ShowDevices(out plc);
            IStructuredView devices = SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW);
            Guid master = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "NX1").Single();

            // A null target moves the node to the top; the message names the project "Navigator",
            // the name given to CreateProject.
            MoveObjectConstraintException e = Assert.Throws<MoveObjectConstraintException>(() => devices.GetNode(master).MoveObject(null, -1));
            Assert.Equal("The object 'NX1' can't be moved below 'Navigator'.", e.Message);
            // A script's move (copy, remove, paste) is refused alike, and keeps the master with its slave.
            IProjectStructure structure = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(_project.Handle);
            // FindNode with Guid.Empty stands for the top of the project structure here.
            Assert.Throws<MoveObjectConstraintException>(() => structure.FindNode(master, true).Move(structure.FindNode(Guid.Empty, true), -1));
            Assert.False(SystemInstances.ObjectMgr.GetUndoManager(_project.Handle).CanRedo); // a Redo would remove it again
            Assert.Equal(plc, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).ParentObjectGuid);
            Assert.Single(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, master).SubObjectGuids);
        }

        [Fact]
        public void RenameOfTheApplicationAnsweredNoShowsNoErrorAndKeepsItsName()
        {
            Guid plc;
            INavigatorControl navigator = ShowDevices(out plc);
            Guid app = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
            navigator.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, GUID_DEVICESVIEW).GetNode(app) };
            // The private tree field is read by reflection; F2, raised through its ListView's
            // protected OnKeyDown, starts the cell edit, whose single TextBox takes the new name.
            TreeTableView tree = (TreeTableView)navigator.GetType().GetField("_treeTableView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
            // F2, a new name, Enter: 123 asks whether to rename it, which the tests' message service answers No.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree.Controls.OfType<ListView>().Single(), new object[] { new KeyEventArgs(Keys.F2) });
            tree.Controls.OfType<TextBox>().Single().Text = "App2";
            bool bMessageBox = false;
            // A Windows Forms timer ticks only while messages are pumped, for example inside a
            // modal box's loop; each tick closes any open form of type MessageBoxForm and records
            // that one was shown.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray()) { bMessageBox = true; box.Close(); } };
                timer.Start();
                // The private EndEditCell ends the edit with the new name while the timer runs.
                typeof(TreeTableView).GetMethod("EndEditCell", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { false });
            }

            // No message box was shown, and the application keeps its name.
            Assert.False(bMessageBox);
            Assert.Equal("Application", SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, app).Name);
        }

        [Fact]
        public void CodeIndicatorServiceShowsNoStateBeforeACompileAndNeedsAStub()
        {
            // 068's navigators draw every node with the state of the system instance.
            ICodeIndicatorService service = Assert.IsAssignableFrom<ICodeIndicatorService>(SystemInstances.Get(typeof(ICodeIndicatorService).FullName));
            // The instance registered under the interface's full name must be the navigator
            // library's own CodeIndicatorService.
            Assert.Equal("PELTELOR.ElreVia.NavigatorControl.CodeIndicatorService", service.GetType().FullName);
            IMetaObjectStub folder = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, AddFolder("Library"));
            // A new folder's stub has the state None before any compile, and a null stub throws
            // ArgumentNullException.
            Assert.Equal(CodeIndicatorState.None, service.GetState(folder));
            Assert.Throws<ArgumentNullException>(() => service.GetState(null));
        }
    }
}
