/*
 * Tests the object commands: native XML export and import, Add Object, Set Active Application, and
 * the Object menu entries, with each service or command created through ComponentManager by its
 * type GUID. Some tests build their own projects in temp folders made by NewFolder, holding folder
 * objects added to the POUs view by AddFolder; others use the LanguageObjectProject or EditorFrame
 * fixtures. UI tests set a MainFrame as the engine's frame and answer modal dialogs from a Windows
 * Forms timer that polls the open forms. In finally, they restore the frame to null and install a
 * fresh message recorder. Dispose closes every open project after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 021 ObjectCommands: native XML export and import, through the services and commands
    // that the program creates by their TypeGuid.
    public class Part021_ObjectCommands : IDisposable
    {
        /// <summary>
        /// Type GUIDs used to create services and commands, plus the GUIDs of the POUs and devices
        /// views.
        /// </summary>
        static readonly Guid ExportService = new Guid("{44080962-426F-4d1f-951A-FA5ADA0A0550}");
        static readonly Guid ImportService = new Guid("{C8A8DDDB-A7E9-45e9-8BBF-512970C98725}");
        static readonly Guid ExportCommand = new Guid("{2B5CA59B-BA1D-457d-8F49-0016A3F0E4D7}");
        static readonly Guid ImportCommand = new Guid("{97F08523-FF6E-4c15-A0C3-C0084FC5FE55}");
        static readonly Guid FolderFactory = new Guid("{BA66A801-C738-4176-B072-DFE26ACE36D3}");
        static readonly Guid AddObject = new Guid("{C03A1A6F-D66E-4bca-8866-E281F901CCE6}");
        static readonly Guid SetActiveApplication = new Guid("{7E8C3A96-BBF1-441a-B6A2-AA0A08954A76}");
        static readonly Guid PouView = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// Closes every project a test opened, whether it came from a fixture or was created here.
        /// </summary>
        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
        }

        static string NewFolder()
        {
            // Each call makes a new folder, so projects and export files from different tests
            // never share a path.
            string stFolder = Path.Combine(Path.GetTempPath(), "p021_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            return stFolder;
        }

        static Guid AddFolder(IProject project, string stName)
        {
            // as Add Folder does without a selection: the folder belongs to the POUs view
            IFolderObject folder = (IFolderObject)((IObjectFactory)ComponentManager.Singleton.CreateInstance(FolderFactory)).Create();
            // The folder is assigned to the POUs view and added through that view with a new GUID.
            // Callers then find its node with Node, which looks in the same view.
            folder.StructuredViewGuid = PouView;
            Guid guid = Guid.NewGuid();
            SystemInstances.ObjectMgr.GetStructuredView(project.Handle, PouView).AddObject(guid, folder, stName);
            return guid;
        }

        [Fact]
        public void ObjectMenuOpensAfterAnotherProjectIsOpened_ItsExportIsEnabledWithNothingSelected()
        {
            using (EditorFrame f = new EditorFrame())
            {
                // The fixture's project is closed and a new primary project is created, so nothing
                // is selected when the menu opens.
                f.P.Project.Close();
                IProject other = SystemInstances.Engine.Projects.CreateProject(NewFolder(), "E1", ProjectAttributes.Primary);
                Assert.Empty(other.SelectedSVNodes);
                ToolStripMenuItem objectMenu = f.Frame.Menus.Single(m => m.Text == "Object");
                objectMenu.ShowDropDown();
                // The Export item is found by the type GUID of its Tag, and items without a Tag
                // are skipped. It must be enabled even though nothing is selected.
                Assert.True(objectMenu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag != null && TypeGuidAttribute.FromObject(i.Tag).Guid == ExportCommand).Enabled);
                objectMenu.HideDropDown();
            }
        }

        static ISVNode Node(IProject project, Guid objectGuid)
        {
            // Looks up the node in the POUs view, where AddFolder places folders.
            return SystemInstances.ObjectMgr.GetStructuredView(project.Handle, PouView).GetNode(objectGuid);
        }

        [Fact]
        public void ExportedObjectIsImportedEqualIntoAnotherProject()
        {
            Platform.Start();
            string stFolder = NewFolder();
            IProject source = SystemInstances.Engine.Projects.CreateProject(stFolder, "Source", ProjectAttributes.Primary);
            Guid objectGuid = AddFolder(source, "Exported");
            string stFile = Path.Combine(stFolder, "objects.export");

            INativeXmlExportService2 export = (INativeXmlExportService2)ComponentManager.Singleton.CreateInstance(ExportService);
            // Errors are raised as exceptions, so a failing export fails the test here instead of
            // being reported elsewhere.
            export.ErrorHandling = ErrorHandling.Throw;
            export.Export(new[] { Node(source, objectGuid) }, stFile, false, null, null, null);
            Assert.True(File.Exists(stFile));

            IProject target = SystemInstances.Engine.Projects.CreateProject(stFolder, "Target", ProjectAttributes.Primary);
            INativeXmlImportService2 import = (INativeXmlImportService2)ComponentManager.Singleton.CreateInstance(ImportService);
            import.ErrorHandling = ErrorHandling.Throw;
            // The filter returns the entries unchanged, so every exported object is imported.
            NativeXmlImportResult result = import.Import(target.Handle, new[] { stFile }, entries => entries, null);

            Assert.NotEqual(NativeXmlImportResult.Cancel, result);
            Assert.NotEqual(NativeXmlImportResult.CompleteWithErrors, result);
            // The imported object keeps the GUID it had in the source project, so the same GUID
            // finds it in the target.
            Assert.True(SystemInstances.ObjectMgr.ExistsObject(target.Handle, objectGuid));
            IMetaObject exported = SystemInstances.ObjectMgr.GetObjectToRead(source.Handle, objectGuid);
            IMetaObject imported = SystemInstances.ObjectMgr.GetObjectToRead(target.Handle, objectGuid);
            Assert.Equal(exported.Name, imported.Name);
            // Name and object type must match between the exported and imported objects.
            Assert.Equal(exported.Object.GetType(), imported.Object.GetType());
        }

        [Fact]
        public void ImportWhoseFilterKeepsNothingIsCancelled()
        {
            Platform.Start();
            string stFolder = NewFolder();
            IProject source = SystemInstances.Engine.Projects.CreateProject(stFolder, "Source", ProjectAttributes.Primary);
            Guid objectGuid = AddFolder(source, "Dropped");
            string stFile = Path.Combine(stFolder, "dropped.export");
            INativeXmlExportService2 export = (INativeXmlExportService2)ComponentManager.Singleton.CreateInstance(ExportService);
            export.Export(new[] { Node(source, objectGuid) }, stFile, false, null, null, null);

            IProject target = SystemInstances.Engine.Projects.CreateProject(stFolder, "Target", ProjectAttributes.Primary);
            INativeXmlImportService import = (INativeXmlImportService)ComponentManager.Singleton.CreateInstance(ImportService);
            // The filter keeps no entry; the result is Cancel and nothing is added to the target.
            NativeXmlImportResult result = import.Import(target.Handle, new[] { stFile }, entries => new ISVObjectStreamEntry[0], null);

            Assert.Equal(NativeXmlImportResult.Cancel, result);
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(target.Handle, objectGuid));
        }

        [Fact]
        public void ExportOfNodesFromTwoProjectsIsRefused()
        {
            Platform.Start();
            string stFolder = NewFolder();
            IProject first = SystemInstances.Engine.Projects.CreateProject(stFolder, "First", ProjectAttributes.Primary);
            ISVNode a = Node(first, AddFolder(first, "A"));
            IProject second = SystemInstances.Engine.Projects.CreateProject(stFolder, "Second", ProjectAttributes.Primary);
            ISVNode b = Node(second, AddFolder(second, "B"));

            INativeXmlExportService export = (INativeXmlExportService)ComponentManager.Singleton.CreateInstance(ExportService);
            string stFile = Path.Combine(stFolder, "two.export");
            // The two nodes come from two different projects, so the export throws
            // InvalidOperationException and no file is written.
            Assert.Throws<InvalidOperationException>(() => export.Export(new[] { a, b }, stFile, false, null, null, null));
            Assert.False(File.Exists(stFile));
        }

        [Fact]
        public void AddObjectChecksItsFlagAndNeedsTheWindow()
        {
            // The loaded factories (folders) offer no wizard page, so the dialog lists none of them;
            // here only the command's own checks before the dialog.
            Platform.Start();
            ICommand add = (ICommand)ComponentManager.Singleton.CreateInstance(AddObject);
            Assert.Equal(new[] { "object", "add" }, add.BatchCommand);
            // "maybe" is not a boolean, and two arguments are one too many.
            Assert.Throws<BatchWrongArgumentTypeException>(() => add.ExecuteBatch(new[] { "maybe" }));
            Assert.Throws<BatchTooManyArgumentsException>(() => add.ExecuteBatch(new[] { "true", "true" }));
            // The interactive run is checked only when the engine has no frame, because without
            // one the command must refuse to show its dialog.
            if (SystemInstances.Engine.Frame == null)
                Assert.Throws<BatchInteractiveException>(() => add.ExecuteBatch(new[] { "false" }));
        }

        [Fact]
        public void AddObjectAddsTheObjectWhenTheNameIsRightAfterARefusedOne()
        {
            // Object > Add Object... > POU with "1abc": the error's message box, the dialog stays; then "FB1", Open.
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                // The Application is selected in the devices view, so the dialog offers POU.
                p.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(p.Project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(p.Application) };
                SystemInstances.Engine.Frame = frame;
                // the window's message service: its message boxes are modal dialogs in the dialog's loop
                ((IEngine2)SystemInstances.Engine).SetMessageService(null);
                // Records what happened, in order: each name typed, and "message" for each other
                // modal form closed. Once more than three steps are recorded, the handler stops
                // acting.
                string[] steps = new string[0];
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null || steps.Length > 3)
                        return;
                    // Any modal form other than the wizard is taken as the error's message box and
                    // closed.
                    if (dialog.GetType().Name != "AddObjectDialog")
                    {
                        steps = steps.Concat(new[] { "message" }).ToArray();
                        dialog.Close();
                        return;
                    }
                    ListView types = (ListView)dialog.Controls.Find("_listView", true).Single();
                    // POU is selected only on the first pass; the second pass relies on the dialog
                    // still having it selected after the refusal.
                    if (steps.Length == 0)
                        types.Items.Cast<ListViewItem>().Single(i => i.Text == "POU").Selected = true;
                    dialog.Controls.Find("_nameTextBox", true).Single().Text = steps.Length == 0 ? "1abc" : "FB1";
                    steps = steps.Concat(new[] { dialog.Controls.Find("_nameTextBox", true).Single().Text }).ToArray();
                    Button open = (Button)dialog.Controls.Find("_openButton", true).Single();
                    // The click is queued on the dialog's message loop, so the Tick handler
                    // returns first and a message box opened by Open is not shown inside the
                    // handler.
                    dialog.BeginInvoke((Action)open.PerformClick);
                };
                timer.Start();
                try
                {
                    ((ICommand)ComponentManager.Singleton.CreateInstance(AddObject)).ExecuteBatch(new[] { "false" });
                }
                finally
                {
                    timer.Dispose();
                    // Detaches the frame and replaces the null message service with a recorder, so
                    // later tests see neither the window nor its message boxes.
                    SystemInstances.Engine.Frame = null;
                    ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                }

                // The refused name, then its message, then the accepted name, with no other modal
                // form in between.
                Assert.Equal(new[] { "1abc", "message", "FB1" }, steps);
                Assert.Contains("FB1", p.Children(p.Application));
                Assert.DoesNotContain("1abc", p.Children(p.Application));
            }
        }

        [Fact]
        public void AddObjectAddsAPouASecondTime()
        {
            // Object > Add Object... > POU "FB1", Open; again Add Object... > POU "FB2", Open: the POU's page is shown again.
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                p.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(p.Project.Handle, DevicesView).GetNode(p.Application) };
                SystemInstances.Engine.Frame = frame;
                ((IEngine2)SystemInstances.Engine).SetMessageService(null);
                // The name still to be typed. It is set before each run and cleared once used, so
                // each run types exactly one name and further ticks leave the dialog alone.
                string stName = null;
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null || dialog.GetType().Name != "AddObjectDialog" || stName == null)
                    {
                        // Any other modal form is closed; while a name is pending, only the wizard
                        // is filled in.
                        if (dialog != null && dialog.GetType().Name != "AddObjectDialog")
                            dialog.Close();
                        return;
                    }
                    ((ListView)dialog.Controls.Find("_listView", true).Single()).Items.Cast<ListViewItem>().Single(i => i.Text == "POU").Selected = true;
                    dialog.Controls.Find("_nameTextBox", true).Single().Text = stName;
                    stName = null;
                    dialog.BeginInvoke((Action)((Button)dialog.Controls.Find("_openButton", true).Single()).PerformClick);
                };
                timer.Start();
                try
                {
                    foreach (string stPou in new[] { "FB1", "FB2" })
                    {
                        stName = stPou;
                        ((ICommand)ComponentManager.Singleton.CreateInstance(AddObject)).ExecuteBatch(new[] { "false" });
                    }
                }
                finally
                {
                    timer.Dispose();
                    SystemInstances.Engine.Frame = null;
                    ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                }

                Assert.Contains("FB1", p.Children(p.Application));
                Assert.Contains("FB2", p.Children(p.Application));
            }
        }

        [Fact]
        public void AddObjectListWithAnIndexPastTheListIsRefusedAsAWrongArgument()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                p.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(p.Project.Handle, DevicesView).GetNode(p.Application) };
                SystemInstances.Engine.Frame = frame;
                try
                {
                    IListCommand addObject = (IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"));
                    // Valid indexes run from 0 to Length-1, so Length is the first index past the
                    // list. With 5 entries, for example, "5" is passed and refused as a wrong
                    // argument.
                    Assert.Throws<BatchWrongArgumentTypeException>(() => addObject.ExecuteBatch(new[] { addObject.Subcommands.Length.ToString() }));
                }
                finally
                {
                    SystemInstances.Engine.Frame = null;
                }
            }
        }

        [Fact]
        public void AddObjectRefusedForItsNameLeavesTheUndoStepsAsTheyWere()
        {
            // Add Object > Global Variable List named P1 as a POU ("The name 'P1' is already used."), Cancel, Undo: P1 is taken back.
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                // P1 is added before the refused attempt; its addition is the undo step the test
                // takes back at the end.
                Guid pou = p.AddPou("P1", "PROGRAM P1\n");
                MessageRecorder messages = new MessageRecorder();
                ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
                SystemInstances.Engine.Frame = frame;
                try
                {
                    // The fixture's entry list and the command's Subcommands must agree, which the
                    // next assertion checks.
                    int nIndex = Array.IndexOf(p.AddObjectEntries(p.Application), "Global Variable List...");
                    IListCommand addObject = (IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"));
                    Assert.Equal("Global Variable List...", addObject.Subcommands[nIndex]);
                    // The dialog is answered by typing the name already used by the POU, pressing
                    // Open, then closing the dialog, which stays open after the refusal.
                    TaskEditorFrame.WithDialog("AddObjectNoListDialog", dialog =>
                    {
                        dialog.Controls.Find("_nameTextBox", true).Single().Text = "P1";
                        TaskEditorFrame.Field<Button>(dialog, "_openButton").PerformClick();
                        dialog.Close();
                    }, () => addObject.ExecuteBatch(new[] { nIndex.ToString() }));
                }
                finally
                {
                    SystemInstances.Engine.Frame = null;
                    ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                }

                // Exactly one error is expected, naming the duplicate.
                Assert.Contains("'P1' is already used", messages.Errors.Single());
                // One Undo removes P1, so the refused add left no undo step of its own on top of
                // it.
                SystemInstances.ObjectMgr.GetUndoManager(p.Project.Handle).Undo();
                Assert.False(SystemInstances.ObjectMgr.ExistsObject(p.Project.Handle, pou));
            }
        }

        [Fact]
        public void AddObjectOpensAtTheSamePlaceEachTime()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                p.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(p.Project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(p.Application) };
                SystemInstances.Engine.Frame = frame;
                // The frame is shown before the dialogs open, and both runs use the same frame.
                frame.Show();
                System.Collections.Generic.List<System.Drawing.Point> places = new System.Collections.Generic.List<System.Drawing.Point>();
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    // Only a visible modal form is recorded, so a dialog that is still opening is
                    // picked up on a later tick.
                    if (dialog == null || !dialog.Visible)
                        return;
                    places.Add(dialog.Location);
                    // Cancelling through DialogResult closes the modal dialog and ends that run.
                    // The two runs must record one location each, and the locations must be equal.
                    dialog.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                try
                {
                    ((ICommand)ComponentManager.Singleton.CreateInstance(AddObject)).ExecuteBatch(new[] { "false" });
                    ((ICommand)ComponentManager.Singleton.CreateInstance(AddObject)).ExecuteBatch(new[] { "false" });
                }
                finally
                {
                    timer.Dispose();
                    SystemInstances.Engine.Frame = null;
                }
                Assert.Equal(2, places.Count);
                Assert.Equal(places[0], places[1]);
            }
        }

        [Fact]
        public void ExportDialogOpensAtTheSamePlaceEachTime()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (MainFrame frame = new MainFrame())
            {
                // No node is selected; the export dialog still opens in both runs.
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                System.Collections.Generic.List<System.Drawing.Point> places = new System.Collections.Generic.List<System.Drawing.Point>();
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null || !dialog.Visible)
                        return;
                    places.Add(dialog.Location);
                    dialog.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                try
                {
                    ((ICommand)ComponentManager.Singleton.CreateInstance(ExportCommand)).ExecuteBatch(new[] { "false" });
                    ((ICommand)ComponentManager.Singleton.CreateInstance(ExportCommand)).ExecuteBatch(new[] { "false" });
                }
                finally
                {
                    timer.Dispose();
                    SystemInstances.Engine.Frame = null;
                }
                Assert.Equal(2, places.Count);
                Assert.Equal(places[0], places[1]);
            }
        }

        [Fact]
        public void SetActiveApplicationIsOfferedOnlyForApplications()
        {
            Platform.Start();
            IProject project = SystemInstances.Engine.Projects.CreateProject(NewFolder(), "Active", ProjectAttributes.Primary);
            ISVNode folder = Node(project, AddFolder(project, "NoApplication"));
            // The selected node is a folder, not an Application.
            project.SelectedSVNodes = new[] { folder };
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(SetActiveApplication);

            // The command reports itself disabled and refuses an argument, yet a run with no
            // arguments still makes the selected folder the active application.
            Assert.False(command.Enabled);
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "x" }));
            command.ExecuteBatch(new string[0]);
            Assert.Equal(folder.ObjectGuid, project.ActiveApplication);
        }

        [Fact]
        public void ActiveApplicationIsActiveAgainAfterSaveAndReopening_ItsListenersAreTold()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                p.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(p.Project.Handle, DevicesView).GetNode(p.Application) };
                ((ICommand)ComponentManager.Singleton.CreateInstance(SetActiveApplication)).ExecuteBatch(new string[0]);
                int nTold = 0;
                // When the reopened project becomes primary, the handler subscribes to its
                // ActiveApplicationChanged event. Exactly one notification is expected during the
                // reopen.
                PrimaryProjectSwitchedEventHandler switched = (oldProject, newProject) =>
                {
                    if (newProject != null)
                        newProject.ActiveApplicationChanged += project => nTold++;
                };
                SystemInstances.Engine.Projects.PrimaryProjectSwitched += switched;
                try
                {
                    p.Reopen();
                }
                finally
                {
                    // Unsubscribed in finally, so later project switches do not add handlers.
                    SystemInstances.Engine.Projects.PrimaryProjectSwitched -= switched;
                }

                Assert.Equal(p.Application, p.Project.ActiveApplication);
                Assert.Equal(1, nTold);
            }
        }

        [Fact]
        public void TheObjectMenuListsImportOnceTheOlderImportStaysForContextMenus()
        {
            Platform.Start();
            using (MainFrame frame = new MainFrame())
            {
                frame.Show();
                ToolStripMenuItem menu = frame.Menus.Single(m => m.Text == "Object");
                menu.ShowDropDown();
                // Both items titled Import... are collected. Only one of them is available in the
                // menu: the one whose command GUID is the import command run in the import test
                // below.
                ToolStripMenuItem[] imports = menu.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Text == "Import...").ToArray();
                menu.HideDropDown();

                Assert.Equal(2, imports.Length);
                Assert.Equal(new[] { new Guid("{10D76368-2418-4935-B52E-4EEA72CEDBE8}") }, imports.Where(i => i.Available).Select(i => TypeGuidAttribute.FromType(i.Tag.GetType()).Guid));
            }
        }

        [Fact]
        public void ANewProjectsFirstApplicationIsActive_OneSavedWithoutOpensWithItsApplicationActive()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // A new project's first Application is active. After clearing the active
                // application and reopening, it is active again.
                Assert.Equal(p.Application, p.Project.ActiveApplication);
                p.Project.ActiveApplication = Guid.Empty;
                p.Reopen();
                Assert.Equal(p.Application, p.Project.ActiveApplication);
            }
        }

        [Fact]
        public void ImportOfAnObjectThatExistsOverwritesItWhereTickedElseAddsACopy()
        {
            // Object > Import... of P exported before a change, into the Application: the question lists P with a check box.
            using (EditorFrame f = new EditorFrame())
            {
                IStructuredView devices = SystemInstances.ObjectMgr.GetStructuredView(f.P.Project.Handle, DevicesView);
                // P is exported while it declares x, then changed to declare y, so the test can
                // tell whether an import overwrote it.
                Guid pou = f.P.AddPou("P", "PROGRAM P\nVAR x : INT; END_VAR");
                string stFile = Path.Combine(NewFolder(), "p.export");
                ((INativeXmlExportService)ComponentManager.Singleton.CreateInstance(ExportService)).Export(new[] { devices.GetNode(pou) }, stFile, false, null, null, null);
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(f.P.Project.Handle, pou);
                ((ITextVarDeclObject)((IPOUObject)mo.Object).Interface).TextDocument.Text = "PROGRAM P\nVAR y : INT; END_VAR";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                ((INavigatorControl)f.Frame.OpenView(DevicesView, null, true)).SelectedSVNodes = new[] { devices.GetNode(f.P.Application) };
                ((IEngine2)SystemInstances.Engine).SetMessageService(null);
                // Whether the first entry in the import's check list, the existing P, is ticked;
                // ticking it overwrites P, while leaving it unticked adds a copy.
                bool bTick = true;
                string[] listed = null;
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    // Takes the last visible form, not only modal ones, so the file dialog, the
                    // import dialog, the question with its check list and message boxes are all
                    // handled here.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(d => d.Visible);
                    CheckedListBox list = dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<CheckedListBox>()).FirstOrDefault();
                    // A form of this type belongs to a Windows Forms file dialog. Reflection reads
                    // that form's owner field, then the file name combo and the open button, to
                    // type the export file's path and press Open.
                    if (dialog.GetType().Name == "DialogForm")
                    {
                        FileDialog files = (FileDialog)dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(files)).Text = stFile;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(files)).PerformClick();
                    }
                    else if (dialog.GetType().Name == "ImportDialog" && dialog.DialogResult == DialogResult.None)
                        dialog.BeginInvoke((Action)((Button)dialog.Controls.Find("_okButton", true).Single()).PerformClick);
                    else if (list != null)
                    {
                        // The listed entries are recorded, and the first one is ticked according
                        // to bTick before the dialog is accepted.
                        listed = list.Items.Cast<string>().ToArray();
                        list.SetItemChecked(0, bTick);
                        dialog.BeginInvoke((Action)((Button)dialog.AcceptButton).PerformClick);
                    }
                    else if (dialog.GetType().Name == "MessageBoxForm")
                        dialog.Close();
                };
                timer.Start();
                try
                {
                    ((ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{10D76368-2418-4935-B52E-4EEA72CEDBE8}"))).ExecuteBatch(new string[0]);
                    // The question lists P once, followed by its place in the device tree.
                    Assert.Equal("P [PLC: Plc Logic: Application]", listed.Single());
                    Assert.Equal(new[] { "Library Administration", "P" }, f.P.Children(f.P.Application));
                    // Ticked: P is overwritten with the exported declaration, so x is back.
                    Assert.Contains("x : INT", ((ITextVarDeclObject)((IPOUObject)f.P.Read(f.P.Child(f.P.Application, "P")).Object).Interface).TextDocument.Text);
                    // The second import is run with the entry unticked.
                    bTick = false;
                    ((ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{10D76368-2418-4935-B52E-4EEA72CEDBE8}"))).ExecuteBatch(new string[0]);
                    // Unticked, the existing P is kept and the import adds a copy named P_1.
                    Assert.Equal(new[] { "Library Administration", "P", "P_1" }, f.P.Children(f.P.Application));
                }
                finally
                {
                    timer.Dispose();
                    ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                }
            }
        }

        [Fact]
        public void BatchCommandsCheckTheirArguments()
        {
            Platform.Start();
            ICommand export = (ICommand)ComponentManager.Singleton.CreateInstance(ExportCommand);
            ICommand import = (ICommand)ComponentManager.Singleton.CreateInstance(ImportCommand);
            Assert.Equal(new[] { "project", "export" }, export.BatchCommand);
            // Export accepts one flag, so a second argument is too many.
            Assert.Throws<BatchTooManyArgumentsException>(() => export.ExecuteBatch(new[] { "true", "x" }));
            // Import refuses an empty argument list and throws ArgumentNullException for a null
            // one.
            Assert.Throws<BatchTooFewArgumentsException>(() => import.ExecuteBatch(new string[0]));
            Assert.Throws<ArgumentNullException>(() => import.ExecuteBatch(null));
        }
    }
}
