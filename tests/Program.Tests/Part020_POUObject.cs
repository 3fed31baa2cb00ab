/*
 * Tests POU objects under an Application. The constructor starts the platform, imports the test
 * PLC's device description, creates a primary project in a fresh temp folder, adds a PLC device
 * and keeps the project's single Application as the parent for the tests. Objects are added in two
 * ways: directly through a factory's batch arguments (Add, AddPou), or through the UI's Add Object
 * list command (RunAddObject). RunWithDialog answers that command's modal dialogs from a polling
 * timer. A MainFrame is created lazily, set as the engine's frame and shared by later steps;
 * Dispose closes the projects, detaches and disposes that frame, then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 020 POUObject: POUs under an Application, added by Add Object with the POU wizard or by
    // the factory's batch arguments; their language model; the POUs for implicit checks.
    public class Part020_POUObject : IDisposable
    {
        /// <summary>
        /// Type GUIDs by which components are created through ComponentManager.Singleton or run
        /// through the command manager; the field names are how this file refers to each.
        /// </summary>
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid AddObject = new Guid("{C03A1A6F-D66E-4bca-8866-E281F901CCE6}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        static readonly Guid PouFactory = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        static readonly Guid CheckPouFactory = new Guid("{D4955C6E-C670-4d2e-8BDB-DD1CC034A9E4}");
        static readonly Guid StFactory = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid InterfaceMethodFactory = new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}");
        static readonly Guid ImplementInterfaces = new Guid("{33A0DD76-F43A-4e2c-BBC6-113810643A0A}");

        /// <summary>
        /// A folder unique to each test instance, because the "N" format gives 32 hex digits with
        /// no hyphens; Dispose deletes it with everything in it.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p020_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;
        readonly Guid _app;
        /// <summary>
        /// Null until a test needs a window; RunWithDialog creates it once and later calls reuse
        /// it, and some tests set it directly so that Dispose still tears it down.
        /// </summary>
        MainFrame _frame;

        public Part020_POUObject()
        {
            // Must run before any SystemInstances service below is used.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // Puts the test PLC's description into the device repository before AddDevice runs.
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            // The primary project lives in the per-test folder, so deleting that folder in Dispose
            // removes its files.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "POUs", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
            // Single() throws if the added device yields no Application or more than one, so the
            // tests never start with an ambiguous parent.
            _app = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
        }

        public void Dispose()
        {
            // Closes every open project, not only _project, so a project reopened by a test is
            // closed too.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_frame != null)
            {
                // The engine is detached from the frame before the frame is disposed, so the
                // engine never keeps a disposed window.
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            // Comes last, after the projects stored in the folder are closed; the recursive flag
            // removes the saved project files as well.
            Directory.Delete(_stFolder, true);
        }

        string[] Children(Guid parent)
        {
            // Maps each sub-object GUID of the parent to its name, in SubObjectGuids order, and
            // returns an empty array when there are none; tests compare these names with expected
            // arrays.
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, parent).SubObjectGuids
                .Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).Name).ToArray();
        }

        /// <summary>Adds an object as its factory's batch arguments give it, as Add Object does.</summary>
        Guid Add(Guid factoryGuid, Guid parent, string stName, params string[] args)
        {
            // Each call creates a new factory instance. Create turns the batch arguments into the
            // object, AddObject inserts it under the parent with a new GUID at position -1, and
            // ObjectCreated then gets the same arguments. ObjectCreated needs the GUID that
            // AddObject returns, so it can only run after the object is in the project; the
            // interface test expects method children to exist once this returns.
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_project.Handle, parent, Guid.NewGuid(), factory.Create(args), stName, -1);
            factory.ObjectCreated(_project.Handle, guid, args);
            return guid;
        }

        /// <summary>A POU under the Application with an ST body, level 0; methods of interfaces in ST.</summary>
        Guid AddPou(string stName, string stDeclaration)
        {
            // The five batch entries are an empty GUID, the ST factory twice, the declaration and
            // the level "0". BatchArgumentsNeedFiveEntriesAndAnIntegerLevel shows that four
            // entries, or a non-integer fifth entry, are refused.
            return Add(PouFactory, _app, stName, Guid.Empty.ToString(), StFactory.ToString(), StFactory.ToString(), stDeclaration, "0");
        }

        void SetDeclaration(Guid guid, string stDeclaration)
        {
            // Edits the copy obtained for modification; the new text is stored only when SetObject
            // writes that copy back.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, guid);
            ((ITextVarDeclObject)((IPOUObject)mo.Object).Interface).TextDocument.Text = stDeclaration;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        ISVNode Node(Guid guid)
        {
            // POUs and the Application are looked up in the devices view; tests select the
            // returned nodes before running commands.
            return SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, DevicesView).GetNode(guid);
        }

        /// <summary>The control of the dialog with the name.</summary>
        static T Find<T>(Form dialog, string stName) where T : Control
        {
            // Searches all nested controls. Single() throws when no control, or more than one, has
            // the name, so a renamed control fails the test at this point.
            return (T)dialog.Controls.Find(stName, true).Single();
        }

        static string Declaration(IMetaObject mo)
        {
            // The casts throw if the object is not a POU whose interface is a text declaration.
            return ((ITextVarDeclObject)((IPOUObject)mo.Object).Interface).TextDocument.Text;
        }

        /// <summary>Selects the node and runs the entry of Add Object as the menu does; its dialog is answered by handler.</summary>
        void RunAddObject(Guid selected, string stEntry, Action<Form> handler)
        {
            // The node is selected first, so the list command runs with it as the current
            // selection, the same way the menu runs it.
            _project.SelectedSVNodes = new[] { Node(selected) };
            IListCommand add = (IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList);
            // Entries are matched by their exact menu text; IndexOf gives -1 when the entry is not
            // offered, and the assertion reports that.
            int nIndex = Array.IndexOf(add.Subcommands, stEntry);
            Assert.True(nIndex >= 0, stEntry + " is offered");
            // The entry's index, in string form, is the command's only batch argument.
            RunWithDialog(() => add.ExecuteBatch(new[] { nIndex.ToString() }), handler);
        }

        /// <summary>Runs the action in the frame; each modal dialog it opens is answered by handler.</summary>
        void RunWithDialog(Action action, Action<Form> handler)
        {
            // The engine needs a frame for interactive commands; the other test class shows Add
            // Object throwing BatchInteractiveException when no frame is set.
            if (_frame == null)
            {
                _frame = new MainFrame();
                SystemInstances.Engine.Frame = _frame;
            }
            // A Windows Forms timer ticks on the UI thread's message loop, which keeps running
            // while action() is blocked in a modal dialog, so the handler can fill in and close
            // that dialog. It ticks every 200 ms for as long as a modal form is open, so a handler
            // may be called several times and must tolerate that.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last modal form is the one opened most recently, so a message box shown over
                // a wizard is the one handed to the handler.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog != null)
                    handler(dialog);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposed in finally so the timer cannot fire into a later test, even when
                // action() throws.
                timer.Dispose();
            }
        }

        [Fact]
        public void ActionAddedInTheWindowTakesTheNameAndLanguageOfItsPage()
        {
            // The program is the parent under which the action is added.
            Guid prg = AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
            string stLanguage = null;
            RunAddObject(prg, "Action...", dialog =>
            {
                // Read before OK to see the language the page proposes; the POU's body was created
                // with the ST factory.
                stLanguage = Find<ComboBox>(dialog, "_languageComboBox").Text;
                Find<TextBox>(dialog, "_nameTextBox").Text = "Count";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.Equal("Structured Text (ST)", stLanguage);
            Assert.Equal(new[] { "Count" }, Children(prg));
            // The action is found by its name across the project; Single() also checks that only
            // one object is named Count.
            IMetaObject action = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Count").Single());
            // The action's implementation must be an ST implementation object, matching the
            // language the page showed.
            Assert.IsAssignableFrom<ISTImplementationObject>(((PELTELOR.ElreVia.ActionObject.IActionObject)action.Object).Implementation);
        }

        [Fact]
        public void FunctionBlockWithMethodAndPropertyAddedInTheWindowStayAfterReopening()
        {
            bool bLanguageShown = false;
            RunAddObject(_app, "POU...", dialog =>
            {
                // The dialog grows its page's panel to the page: the language combo lies inside it.
                ComboBox language = Find<ComboBox>(dialog, "_languageComboBox");
                // Combines the combo's bottom with its parent's top, giving the combo's bottom in
                // the coordinates of the parent's parent. For example, a panel at Top 10 and a
                // combo with Bottom 200 give 210, which must not exceed that control's client
                // height.
                bLanguageShown = language.Parent.Top + language.Bottom <= language.Parent.Parent.ClientSize.Height;
                Find<TextBox>(dialog, "_nameTextBox").Text = "FB1";
                Find<RadioButton>(dialog, "_functionBlockRadioButton").Checked = true;
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.True(bLanguageShown);
            Guid fb = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "FB1").Single();
            // The method dialog is accepted with its defaults; after reopening, the test expects
            // the method to be named METH.
            RunAddObject(fb, "Method...", dialog => ((Button)dialog.AcceptButton).PerformClick());
            // The property needs a return type to be accepted; the test expects it to be named
            // Prop and to get Get and Set children.
            RunAddObject(fb, "Property...", dialog =>
            {
                Find<TextBox>(dialog, "_returnTypeTextBox").Text = "INT";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            // The path is read before Close, so the same file can be opened again.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();

            // Reopening loads from the saved file; the FB's GUID is the same as before the save,
            // so it is used to find the node.
            IProject reopened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            ISVNode node = SystemInstances.ObjectMgr.GetStructuredView(reopened.Handle, DevicesView).GetNode(fb);
            Assert.Equal("FB1", node.GetMetaObjectStub().Name);
            // Children are sorted by name because their order is not part of what is checked.
            ISVNode[] children = node.Children.OrderBy(n => n.GetMetaObjectStub().Name).ToArray();
            Assert.Equal(new[] { "METH", "Prop" }, children.Select(n => n.GetMetaObjectStub().Name));
            Assert.Equal(new[] { "Get", "Set" }, children[1].Children.Select(n => n.GetMetaObjectStub().Name).OrderBy(n => n));
            // TrimStart allows leading whitespace before the header.
            Assert.StartsWith("FUNCTION_BLOCK FB1", Declaration(SystemInstances.ObjectMgr.GetObjectToRead(reopened.Handle, fb)).TrimStart());
        }

        [Fact]
        public void FunctionBlockGetsTheMethodsOfItsInterfaceAlsoWhenImplementsIsTypedLater()
        {
            // An interface whose single method M1 has one INT input; both FBs below implement it.
            Guid itf = Add(InterfaceFactory, _app, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1\n");
            Add(InterfaceMethodFactory, itf, "M1", Guid.Empty.ToString(), "METHOD M1 : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n");

            Guid fb1 = AddPou("FB1", "FUNCTION_BLOCK FB1 IMPLEMENTS ITF1\nVAR\nEND_VAR\n");
            // When IMPLEMENTS is already in the declaration given at creation, M1 is added as a
            // child as soon as the POU is added.
            Assert.Equal(new[] { "M1" }, Children(fb1));
            Guid m1 = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, fb1).SubObjectGuids.Single();
            Assert.Contains("METHOD M1 : BOOL", ((ITextVarDeclObject)((PELTELOR.ElreVia.MethodObject.IPOUMethodObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, m1).Object).Interface).TextDocument.Text);

            Guid fb2 = AddPou("FB2", "FUNCTION_BLOCK FB2\nVAR\nEND_VAR\n");
            // FB2 starts without IMPLEMENTS, so it has no children yet.
            Assert.Empty(Children(fb2));
            // Only the stored declaration changes; the command run below is what is expected to
            // add the methods.
            SetDeclaration(fb2, "FUNCTION_BLOCK FB2 IMPLEMENTS ITF1\nVAR\nEND_VAR\n");
            _project.SelectedSVNodes = new[] { Node(fb2) };
            // Picked from a context menu (as a navigator runs it), the command asks for the language; the menu bar
            // doesn't offer it (it is visible in context menus only).
            RunWithDialog(() => ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(ImplementInterfaces, true),
                dialog => ((Button)dialog.AcceptButton).PerformClick());

            // Running the command adds the interface's method, just as creation did for FB1.
            Assert.Equal(new[] { "M1" }, Children(fb2));
            // The frame is shown so its menus exist, and the Object menu is opened so that each
            // item's Available state is set.
            _frame.Show();
            ToolStripMenuItem objectMenu = _frame.Menus.Single(m => m.Text == "Object");
            objectMenu.ShowDropDown();
            Assert.False(objectMenu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag is ImplementInterfacesCommand).Available);
            objectMenu.HideDropDown();
        }

        [Fact]
        public void ImplementsTypedIntoTheOpenEditorIsImplementedWithoutASave()
        {
            Guid itf = Add(InterfaceFactory, _app, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1\n");
            Add(InterfaceMethodFactory, itf, "M1", Guid.Empty.ToString(), "METHOD M1 : BOOL\n");
            Guid fb3 = AddPou("FB3", "FUNCTION_BLOCK FB3\nVAR\nEND_VAR\n");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            IEditorView view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, fb3), Guid.Empty, null);
            EditorFrame.Pump();
            // Inserts at offset 18, the length of "FUNCTION_BLOCK FB3", right after the name, so
            // the editor holds "FUNCTION_BLOCK FB3 IMPLEMENTS ITF1" while the stored declaration
            // is still unchanged.
            EditorFrame.SynEd(view.Panes[0]).Buffer.Insert("FUNCTION_BLOCK FB3".Length, " IMPLEMENTS ITF1");
            // Pump processes the pending messages so the editor sees the insertion before the
            // command reads it.
            EditorFrame.Pump();

            _project.SelectedSVNodes = new[] { Node(fb3) };
            RunWithDialog(() => ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(ImplementInterfaces, true),
                dialog => ((Button)dialog.AcceptButton).PerformClick());
            // M1 is added even though the edit was never written back with SetObject.
            Assert.Equal(new[] { "M1" }, Children(fb3));
        }

        [Fact]
        public void RenamingAPouWhoseEditorHoldsATypedChangeKeepsTheNewNameInItsHeader()
        {
            Guid prg = AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            IEditorView view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, prg), Guid.Empty, null);
            EditorFrame.Pump();
            // The typed comment is a change held only in the editor; the expected texts show it
            // ends up after END_VAR.
            EditorFrame.Type(view.Panes[0], "(* typed *)");

            // The rename happens while the editor holds that change. The header becomes PROGRAM
            // MAIN and the typed text is kept, both in the editor and in the object written when
            // the view closes.
            SystemInstances.ObjectMgr.RenameObject(_project.Handle, prg, "MAIN");
            Assert.Equal("PROGRAM MAIN\nVAR\nEND_VAR\n(* typed *)", EditorFrame.Text(view.Panes[0]));
            _frame.CloseView(view);
            Assert.Equal("PROGRAM MAIN\nVAR\nEND_VAR\n(* typed *)", Declaration(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, prg)));
        }

        [Fact]
        public void WizardRefusesANameThatIsNoIdentifierAndAddsNothing()
        {
            // Error messages are recorded instead of shown. The original service is restored in
            // finally, so a failure here does not leave later tests with the recorder.
            RecordingMessages messages = new RecordingMessages();
            IMessageService original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                // Counts the handler's calls. On the first call the invalid name is typed and OK
                // pressed; on every later call the dialog, which stayed open, is cancelled.
                int nTries = 0;
                RunAddObject(_app, "POU...", dialog =>
                {
                    // First the name is typed and OK pressed; the dialog stays, then it is cancelled.
                    if (nTries++ == 0)
                    {
                        dialog.Controls.Find("_nameTextBox", true).Single().Text = "1abc";
                        ((Button)dialog.AcceptButton).PerformClick();
                    }
                    else
                        ((Button)dialog.CancelButton).PerformClick();
                });
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            // "1abc" starts with a digit, so exactly one error is expected.
            Assert.Equal(new[] { "The name must be an identifier." }, messages.Errors);
            // Choosing the Application gives it its library manager (part 123 through 027), no POU.
            Assert.Equal(new[] { "Library Administration" }, Children(_app));
        }

        [Fact]
        public void ProgramFromBatchArgumentsGivesItsLanguageModelWithALineIdAtEachStatement()
        {
            // The whole declaration is on one line; the interface element of the model must
            // contain it unchanged.
            Guid pou = AddPou("P", "PROGRAM P VAR x : INT; END_VAR");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := x + 1;\n(* a comment\n   on two lines *)\nx := 0;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stModel = ((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, pou).Object).GetLanguageModel();

            XElement model = XElement.Parse(stModel);
            Assert.Equal("language-model", model.Name.LocalName);
            Assert.Equal(_app, new Guid(model.Attribute("application-id").Value));
            XElement element = model.Element("pou");
            Assert.Equal("P", element.Attribute("name").Value);
            Assert.Equal(pou, new Guid(element.Attribute("id").Value));
            Assert.Contains("PROGRAM P VAR x : INT; END_VAR", element.Element("interface").Value);
            // Splits on both CRLF and LF, so the checks work with either line ending.
            string[] body = element.Element("body").Value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Each statement line begins with a marker of the form {p N}, where N is a number,
            // before the statement text.
            Assert.Matches(@"^\{p \d+\}\s*x := x \+ 1;", body.Single(l => l.Contains("x := x + 1;")));
            Assert.Matches(@"^\{p \d+\}\s*x := 0;", body.Single(l => l.Contains("x := 0;")));
            // A line inside the comment carries no marker.
            Assert.DoesNotMatch(@"\{p \d+\}", body.Single(l => l.Contains("on two lines")));
        }

        [Fact]
        public void ChecksAreAddedWithTheirDeclarations()
        {
            // The check factory's wizard page is used without a dialog: its check boxes are ticked
            // directly.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CheckPouFactory);
            Assert.True(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _app).Object));
            foreach (string stBox in new[] { "_cbCheckBounds", "_cbCheckDivInt32" })
                ((CheckBox)factory.WizardPage.Controls.Find(stBox, true).Single()).Checked = true;

            // as Add Object adds it: create, add with the name of the name control, tell the factory
            Guid first = SystemInstances.ObjectMgr.AddObject(_project.Handle, _app, Guid.NewGuid(), factory.Create(), factory.ObjectNameControl.Text, -1);
            // After ObjectCreated, the test expects both ticked checks to be under the
            // Application.
            factory.ObjectCreated(_project.Handle, first);

            // The library manager that the Application has from the start is filtered out before
            // the names are compared.
            Assert.Equal(new[] { "CheckBounds", "CheckDivDInt" }, Children(_app).Where(n => n != "Library Administration").OrderBy(n => n));
            IMetaObject bounds = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, first);
            Assert.Contains("FUNCTION CheckBounds : DINT", Declaration(bounds));
            Assert.Contains("index, lower, upper: DINT;", Declaration(bounds));
            IMetaObject div = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "CheckDivDInt").Single());
            Assert.Contains("FUNCTION CheckDivDInt : DINT", Declaration(div));
            Assert.Contains("divisor:DINT;", Declaration(div));
        }

        [Fact]
        public void BatchArgumentsNeedFiveEntriesAndAnIntegerLevel()
        {
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(PouFactory);
            // Four entries are one too few, so this is refused before the declaration is used.
            Assert.Throws<BatchTooFewArgumentsException>(() => factory.Create(new[] { "", StFactory.ToString(), "", "PROGRAM P" }));
            // Five entries, but the level "POU" is not an integer, so the argument type is
            // refused.
            Assert.Throws<BatchWrongArgumentTypeException>(() => factory.Create(new[] { "", StFactory.ToString(), "", "PROGRAM P", "POU" }));
        }

        [Fact]
        public void LanguageModelNamesTheObjectWhoseHeaderNamesAnotherPou()
        {
            // The object is named Renamed while its header names P. The model carries the object's
            // name in an attribute inside the interface text.
            Guid pou = AddPou("Renamed", "PROGRAM P\nVAR\nEND_VAR\n");

            string stModel = ((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, pou).Object).GetLanguageModel();

            Assert.Contains("{attribute '" + CompileAttributes.ATTRIBUTE_OBJECT_NAME + "' := 'Renamed'}", XElement.Parse(stModel).Element("pou").Element("interface").Value);
        }

        [Fact]
        public void ImplicitChecksPageShowsItsTextWrappedAtTheWidthOfItsBox()
        {
            // Picked in Object > Add Object, the page's text fills the three lines its box shows (it was wrapped at the
            // box's default width, its start above them).
            int nFourthLine = 0;
            // With the Application selected, the dialog lists the object types that can be added
            // to it.
            _project.SelectedSVNodes = new[] { Node(_app) };
            RunWithDialog(() => ((ICommand)ComponentManager.Singleton.CreateInstance(AddObject)).ExecuteBatch(new[] { "false" }), dialog =>
            {
                // The handler runs on several ticks. On the first tick it only selects the entry
                // and returns, so the page can appear; on a later tick it reads the page's text
                // box.
                ListViewItem item = Find<ListView>(dialog, "_listView").Items.Cast<ListViewItem>().Single(i => i.Text == "POUs for implicit checks");
                if (!item.Selected)
                {
                    item.Selected = true;
                    return;
                }
                // Line indexes start at 0, so index 3 is the fourth line; the method returns -1
                // when the box has no fourth line.
                nFourthLine = Find<TextBox>(dialog, "textBox1").GetFirstCharIndexFromLine(3);
                // Setting DialogResult on a modal form closes it, which ends ExecuteBatch.
                dialog.DialogResult = DialogResult.Cancel;
            });
            Assert.Equal(-1, nFourthLine);
        }

        [Fact]
        public void ACheckThatTheApplicationHasIsNotOfferedAgain()
        {
            IObject app = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _app).Object;
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CheckPouFactory);
            Assert.True(factory.AcceptsParentObject(app));
            ((CheckBox)factory.WizardPage.Controls.Find("_cbCheckBounds", true).Single()).Checked = true;
            // Adds CheckBounds to the Application without calling ObjectCreated.
            SystemInstances.ObjectMgr.AddObject(_project.Handle, _app, Guid.NewGuid(), factory.Create(), factory.ObjectNameControl.Text, -1);

            // A new factory instance builds its page for the same Application. It disables the box
            // for the check that the Application already has and keeps the other box enabled.
            IObjectFactory next = (IObjectFactory)ComponentManager.Singleton.CreateInstance(CheckPouFactory);
            Assert.True(next.AcceptsParentObject(app));
            Assert.False(next.WizardPage.Controls.Find("_cbCheckBounds", true).Single().Enabled);
            Assert.True(next.WizardPage.Controls.Find("_cbCheckDivInt32", true).Single().Enabled);
        }

        [Fact]
        public void ImplementInterfacesTakesOneFlag()
        {
            // Taken from the command manager by its GUID; its batch name is the two words "object
            // implementinterfaces".
            ICommand command = SystemInstances.Engine.CommandManager.GetCommand(ImplementInterfaces);
            Assert.Equal(new[] { "object", "implementinterfaces" }, command.BatchCommand);
            // "maybe" is not a boolean, and two flags are one too many.
            Assert.Throws<BatchWrongArgumentTypeException>(() => command.ExecuteBatch(new[] { "maybe" }));
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "true", "true" }));
        }

        /// <summary>
        /// A message service for tests: errors are collected in order, warnings and information are
        /// dropped, and every prompt returns its default result.
        /// </summary>
        class RecordingMessages : IMessageService
        {
            public readonly System.Collections.Generic.List<string> Errors = new System.Collections.Generic.List<string>();

            public void Error(string stMessage) { Errors.Add(stMessage); }
            public void Warning(string stMessage) { }
            public void Information(string stMessage) { }
            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult) { return defaultResult; }

            public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
            {
                // The selection array matches the items in length and leaves every item
                // unselected.
                selection = new bool[items.Length];
                return defaultResult;
            }

            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey) { return defaultResult; }
            public void ResetStoredResult(string stStoredResultKey) { }
        }
    }
}
