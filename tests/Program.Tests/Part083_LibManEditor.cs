/*
 * Tests the Library Manager editor and its dialogs by opening them in a live editor frame. Modal
 * dialogs are driven from Application.Idle or Timer callbacks, and private fields are read through
 * reflection. Each test gets its own temporary folder with a "repo" subfolder. Most tests use the
 * Part018 script helper to create a library, install it into a repository named Part083 and add it
 * to the application's library manager, then open the "Library Administration" object. Dispose
 * removes that repository by script before it disposes the frame and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManEditor;
using PELTELOR.ElreVia.LibManObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 083, the Library Manager editor: it lists the libraries of an application's library
    /// manager, the Library Repository lists the installed ones, and its commands are in the menus
    /// and in batch.
    /// </summary>
    public class Part083_LibManEditor : IDisposable
    {
        static readonly Guid LibraryRepositoryCommand = new Guid("{C748310A-0784-46c2-8475-0439C495869B}");

        private readonly EditorFrame _frame;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder. The "N"
        /// format gives 32 hex digits with no hyphens, which keeps the path free of braces and
        /// dashes.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part083_" + Guid.NewGuid().ToString("N"));

        public Part083_LibManEditor()
        {
            Platform.Start();
            // CreateDirectory also creates _stFolder itself. The repo subfolder has to exist
            // before a test's insert_repository script points a repository at it.
            Directory.CreateDirectory(Path.Combine(_stFolder, "repo"));
            _frame = new EditorFrame();
        }

        public void Dispose()
        {
            // The repository is removed by name before the folder is deleted, so no registered
            // repository is left pointing at a deleted directory. Tests that never insert it
            // simply loop over the existing repositories and remove nothing.
            Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part083':\n        librarymanager.remove_repository(r, False)\n");
            _frame.Dispose();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>The texts of all cells of the model's nodes.</summary>
        /// <summary>The row of MyLib (the application's implicit libraries are listed beside it).</summary>
        static TreeTableViewNode MyLibRow(TreeTableView tree)
        {
            // Only visible rows are scanned, and each is matched on its first column's string
            // representation. First throws InvalidOperationException if no row's text contains
            // "MyLib", so the row must already be shown when this is called.
            return Enumerable.Range(0, tree.VisibleRowCount).Select(tree.GetNodeAtRow)
                .First(n => tree.Model.GetColumnRenderer(0).GetStringRepresentation(n, 0).Contains("MyLib"));
        }

        /// <summary>
        /// Flattens the model into one string per cell, in depth-first pre-order, without the
        /// sentinel root. For example, two root nodes with one child each in a 3-column model give
        /// 12 strings: node, its child, next node, its child, each contributing 3 cells.
        /// </summary>
        internal static List<string> Texts(ITreeTableModel model)
        {
            List<string> texts = new List<string>();
            Collect(model.Sentinel, model.ColumnCount, texts);
            return texts;
        }

        /// <summary>
        /// Walks the children of node, adding each child's cells before recursing into that child.
        /// A node with no children adds nothing, which ends the recursion.
        /// </summary>
        private static void Collect(ITreeTableNode node, int nColumns, List<string> texts)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                ITreeTableNode child = node.GetChild(i);
                for (int nColumn = 0; nColumn < nColumns; nColumn++)
                    texts.Add(Convert.ToString(child.GetValue(nColumn)));
                Collect(child, nColumns, texts);
            }
        }

        private static T Field<T>(object owner, string stName)
        {
            // GetField with NonPublic | Instance finds private fields declared on the runtime type
            // itself but not private fields of its base classes. An unknown name makes GetField
            // return null and GetValue then throws. A field of another type makes the cast throw
            // InvalidCastException.
            return (T)owner.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void TheLibraryManagerCommandsInBatchWithNoLibraryManagerInFrontGiveABatchError()
        {
            // The frame is shown with no editor open: the commands say so, they don't fail on the missing editor.
            Assert.Throws<BatchInteractiveException>(() => new PropertiesCommand().ExecuteBatch(new string[0]));
            // Each command runs with no arguments except AddManagedLibraryCommand. That one is
            // given a single library display name and still raises the same
            // BatchInteractiveException.
            Assert.Throws<BatchInteractiveException>(() => new TryToReloadLibraryCommand().ExecuteBatch(new string[0]));
            Assert.Throws<BatchInteractiveException>(() => new PlaceholdersCommand().ExecuteBatch(new string[0]));
            Assert.Throws<BatchInteractiveException>(() => new AddManagedLibraryCommand().ExecuteBatch(new[] { "Util, 1.0.0.0 (Acme)" }));
        }

        [Fact]
        public void TheLibraryBrowserSortsATitleBeforeTheLongerTitlesThatBeginWithIt()
        {
            // "Util" of Zeta comes before "Utils" of Acme (title and company nodes), "Util" 1.0.0.0 before "Util Ext" 1.0.0.0.
            Assembly part = typeof(LibManControl).Assembly;
            // The browser's internal types are reached by full name from the assembly holding
            // LibManControl. GetType returns null for a mistyped name, and the two false values go
            // to the model's constructor.
            object model = Activator.CreateInstance(part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryBrowserModel"), false, false);
            Type titleCompany = part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryTitleCompanyNode");
            Type titleVersionCompany = part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryTitleVersionCompanyNode");
            // The comparer is read from its public static Singleton field, hence the null
            // instance.
            System.Collections.IComparer comparer = (System.Collections.IComparer)part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryBrowserComparer").GetField("Singleton").GetValue(null);
            // A negative result means the first node sorts first. Here "Util" with company "Zeta"
            // must come before "Utils" with "Acme". The shorter title wins even though its company
            // would sort later.
            Assert.True(comparer.Compare(Activator.CreateInstance(titleCompany, model, null, "Util", "Zeta"), Activator.CreateInstance(titleCompany, model, null, "Utils", "Acme")) < 0);
            // Same version and company, so only the titles "Util" and "Util Ext" decide the order,
            // and the shorter title must come first.
            Assert.True(comparer.Compare(Activator.CreateInstance(titleVersionCompany, model, null, "Util", "1.0.0.0", "Acme", null, null, false),
                Activator.CreateInstance(titleVersionCompany, model, null, "Util Ext", "1.0.0.0", "Acme", null, null, false)) < 0);
        }

        [Fact]
        public void AnEmptySubcategoryThatEmptiedIsShownAgainForTheNextLibrary()
        {
            // Category "IEC|" gives the subcategory "" (shown as Miscellaneous) under "IEC": its only library is uninstalled, then another comes.
            Assembly part = typeof(LibManControl).Assembly;
            object model = Activator.CreateInstance(part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryBrowserModel"), false, false);
            Type categoryType = part.GetType("PELTELOR.ElreVia.LibManEditor.LibraryCategoryNode");
            // The IEC category is built on the model directly and is not attached to any view, so
            // its ChildCount reflects only the calls below.
            ITreeTableNode iec = (ITreeTableNode)Activator.CreateInstance(categoryType, model, null, "IEC");
            MethodInfo addCategory = categoryType.GetMethod("AddCategory");
            MethodInfo addLibrary = categoryType.GetMethod("AddTitleVersionCompany");
            // Subcategory "Test" with library "Other" keeps IEC non-empty. Trace of the counts: 1
            // child after this line, 2 after the "" subcategory is added, and back to 1 once its
            // only library is removed.
            addLibrary.Invoke(addCategory.Invoke(iec, new object[] { "Test" }), new object[] { "Other", "1.0.0.0", "Acme", null, null });
            object first = addLibrary.Invoke(addCategory.Invoke(iec, new object[] { "" }), new object[] { "Util", "1.0.0.0", "Acme", null, null });
            // Remove takes no parameters, hence the null argument array. Removing the last library
            // of the "" subcategory drops that subcategory from IEC.
            first.GetType().GetMethod("Remove").Invoke(first, null);
            Assert.Equal(1, iec.ChildCount);

            // AddCategory for "" after it was dropped must create and attach a node again, not
            // reuse a detached one. The two asserts below check it is appended after "Test" at
            // index 1 and that it is the returned node.
            ITreeTableNode again = (ITreeTableNode)addCategory.Invoke(iec, new object[] { "" });
            Assert.Equal(2, iec.ChildCount);
            Assert.Same(again, iec.GetChild(1));
        }

        [Fact]
        public void TheEditorListsTheReferencedLibraryAndTheRepositoryShowsItInstalled()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            // Paths are embedded as Python raw strings (r'...') so the backslashes of Windows
            // paths are not read as escapes. The library is added to the application's manager by
            // the installed library's displayname.
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n" +
                "installed = librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "app = projects.primary.find('Application', True)[0]\n" +
                "app.get_library_manager().add_library(installed.displayname)\n");
            // Child looks up the object named "Library Administration" under the application and
            // returns its Guid. Open and Read use that Guid.
            Guid libMan = _frame.P.Child(_frame.P.Application, "Library Administration");

            // Opened as a double click in the navigator opens it: the editor of the Library Manager object.
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(libMan));
            // The editor's tree lists a library as its title followed by its company in
            // parentheses.
            Assert.Contains("MyLib (ACME)", Texts(Field<TreeTableView>(editor, "_libraryTree").Model));

            // installation libraryrepository: the repository dialog (its feature setting is turned on by the Standard profile).
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "libraryrepository" });
            Assert.IsType<LibraryRepositoryCommand>(command);
            List<string> listed = null;
            // A Windows Forms Timer ticks on the UI thread, and the modal dialog's message loop
            // keeps dispatching its ticks while ExecuteBatch blocks. Closing the dialog from the
            // tick lets ExecuteBatch return.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                LibraryRepositoryDialog dialog = Application.OpenForms.OfType<LibraryRepositoryDialog>().FirstOrDefault();
                if (dialog == null)
                    return;
                // Stopping before touching the dialog keeps later ticks from acting on it again
                // while it closes.
                timer.Stop();
                // The location the test installed into (others, such as the system location, may come first).
                ComboBox locations = Field<ComboBox>(dialog, "_locationComboBox");
                // Single requires exactly one repository named Part083. Dispose removing it after
                // each test keeps that count at one.
                locations.SelectedItem = locations.Items.OfType<IManagedLibraryRepository>().Single(r => r.Name == "Part083");
                LibraryBrowserControl browser = Field<LibraryBrowserControl>(dialog, "_browser");
                // The list is read after the location is set, so it reflects the Part083
                // repository.
                listed = Texts(Field<TreeTableView>(browser, "_libraryView").Model);
                dialog.Close();
            };
            timer.Start();
            ((IStandardCommand)command).ExecuteBatch(new string[0]);
            timer.Dispose();
            // A matching cell must name MyLib and must not contain "Part083", so a cell naming the
            // repository itself does not count. If the dialog never opened, listed stays null and
            // the assertion fails.
            Assert.Contains(listed, t => t.Contains("MyLib") && !t.Contains("Part083"));
        }

        [Fact]
        public void PropertiesOnALibraryShowsItsDialogAndOkKeepsTheNamespace()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n" +
                "installed = librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "projects.primary.find('Application', True)[0].get_library_manager().add_library(installed.displayname)\n");
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(_frame.P.Child(_frame.P.Application, "Library Administration")));
            TreeTableView tree = Field<TreeTableView>(editor, "_libraryTree");
            // Selecting the MyLib row gives Properties a library to act on.
            MyLibRow(tree).Selected = true;

            // The simplified handling (083's default) shows the namespace dialog, laid out from its resources.
            string stTitle = null;
            // Idle is raised whenever the message queue empties, including inside the dialog's
            // modal loop. The stTitle check makes the handler act on the first visible dialog only
            // once.
            EventHandler idle = (s, e) =>
            {
                SimplePropertiesDialog dialog = Application.OpenForms.OfType<SimplePropertiesDialog>().FirstOrDefault(f => f.Visible);
                if (dialog == null || stTitle != null)
                    return;
                stTitle = dialog.Text;
                TextBox name = Field<TextBox>(dialog, "_namespaceTextBox");
                // The namespace box must start below the dialog's top edge and the OK button below
                // the box. This rejects controls left piled at the origin.
                Assert.True(name.Top > 0 && Field<Button>(dialog, "_okButton").Top > name.Bottom);
                name.Text = "MyNs";
                Field<Button>(dialog, "_okButton").PerformClick();
            };
            Application.Idle += idle;
            try
            {
                // Properties blocks in the dialog's modal loop until the idle handler clicks OK.
                editor.Properties();
            }
            finally
            {
                // Idle is a static event, so the handler is removed in finally even if Properties
                // throws, keeping it from firing in later tests.
                Application.Idle -= idle;
            }
            Assert.Equal("Properties - MyLib (ACME)", stTitle);
            // The namespace appears among the tree's cell texts once OK applies it.
            Assert.Contains("MyNs", Texts(tree.Model));
        }

        [Fact]
        public void ANamespaceSetInPropertiesIsKeptInTheSavedProject()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n" +
                "installed = librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "projects.primary.find('Application', True)[0].get_library_manager().add_library(installed.displayname)\n");
            Guid libMan = _frame.P.Child(_frame.P.Application, "Library Administration");
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(libMan));
            MyLibRow(Field<TreeTableView>(editor, "_libraryTree")).Selected = true;
            // No guard is needed here: after OK the dialog is no longer visible, so later idle
            // passes find nothing to act on.
            EventHandler idle = (s, e) =>
            {
                SimplePropertiesDialog dialog = Application.OpenForms.OfType<SimplePropertiesDialog>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                Field<TextBox>(dialog, "_namespaceTextBox").Text = "MyNs";
                Field<Button>(dialog, "_okButton").PerformClick();
            };
            Application.Idle += idle;
            try
            {
                editor.Properties();
            }
            finally
            {
                Application.Idle -= idle;
            }

            // File > Save, close and open: the project holds the namespace given.
            _frame.P.Reopen();
            // The reopened project is read again through the same Guid. Single requires exactly
            // one library whose name starts with "MyLib" and checks the namespace stored with it.
            Assert.Equal("MyNs", ((ILibManObject)_frame.P.Read(libMan).Object).GetAllLibraries(false).Single(i => i.Name.StartsWith("MyLib")).Namespace);
        }

        [Fact]
        public void AddLibraryThroughAdvancedAddsTheLibraryChosenInTheLaidOutDialog()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            // The library is only installed here and not added, so MyLib can reach the editor's
            // list only through the dialog.
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n" +
                "librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "projects.primary.find('Application', True)[0].get_library_manager()\n");
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(_frame.P.Child(_frame.P.Application, "Library Administration")));

            // Add Library's Advanced... gives the older dialog: the library list fills it above the buttons.
            bool bAdvanced = false, bChosen = false;
            // A two-stage handler. bAdvanced makes the newer dialog's Advanced button be clicked
            // once, and bChosen makes the older dialog be answered once.
            EventHandler idle = (s, e) =>
            {
                AddManagedLibraryDialog2 first = Application.OpenForms.OfType<AddManagedLibraryDialog2>().FirstOrDefault(f => f.Visible);
                if (first != null && !bAdvanced)
                {
                    bAdvanced = true;
                    Field<Button>(first, "_advancedButton").PerformClick();
                    return;
                }
                AddManagedLibraryDialog advanced = Application.OpenForms.OfType<AddManagedLibraryDialog>().FirstOrDefault(f => f.Visible);
                if (advanced == null || bChosen)
                    return;
                LibraryBrowserControl browser = Field<LibraryBrowserControl>(advanced, "_libraryBrowser");
                TreeTableView list = Field<TreeTableView>(browser, "_libraryView");
                // The search covers top-level nodes and their direct children only. If the list
                // has not filled yet, node is null and the handler retries on the next idle pass.
                TreeTableViewNode node = list.Nodes.Cast<TreeTableViewNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeTableViewNode>()))
                    .FirstOrDefault(n => n.CellValues.Any(v => Convert.ToString(v).Contains("MyLib")));
                if (node == null)
                    return;
                bChosen = true;
                Button ok = Field<Button>(advanced, "_okButton");
                // The library browser must sit inside the dialog, between its top edge and the OK
                // button, and be wider than half the client area.
                Assert.True(browser.Parent == advanced && browser.Top > 0 && browser.Bottom < ok.Top && browser.Width > advanced.ClientSize.Width / 2);
                node.Selected = true;
                ok.PerformClick();
            };
            Application.Idle += idle;
            string[] args;
            try
            {
                // CreateBatchArguments runs the dialogs and turns the chosen library into batch
                // arguments. A separate command instance then executes them below.
                args = ((AddManagedLibraryCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "libman", "add" })).CreateBatchArguments();
            }
            finally
            {
                Application.Idle -= idle;
            }
            // bChosen proves the handler selected MyLib and clicked OK, so args come from that
            // choice.
            Assert.True(bChosen);
            new AddManagedLibraryCommand().ExecuteBatch(args);
            Assert.Contains("MyLib (ACME)", Texts(Field<TreeTableView>(editor, "_libraryTree").Model));
        }

        [Fact]
        public void InstallInTheRepositoryDialogInstallsTheChosenLibraryFile()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            // Only the repository is created; the library file reaches it through the dialog's
            // Install button.
            Part018_ScriptDriverLibMan.RunScript("librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n");

            // The dialog's Install... opens the file dialog (its filters the part's own), a user types the file and opens it.
            string stFilter = null;
            List<string> listed = null;
            bool bInstalling = false, bOpened = false;
            // The stopwatch bounds how long the handler waits for the browser to list the new
            // library, at 20000 ms.
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            EventHandler idle = (s, e) =>
            {
                // The file dialog is found among the open forms by its title. bOpened makes it be
                // filled in and confirmed once.
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Install Library");
                if (open != null && !bOpened)
                {
                    bOpened = true;
                    ComboBox[] combos = AllControls(open).OfType<ComboBox>().ToArray();
                    // The filter box is the drop-down list whose text contains "*.", and the file
                    // name box is the editable DropDown combo.
                    stFilter = combos.First(c => c.DropDownStyle == ComboBoxStyle.DropDownList && c.Text.Contains("*.")).Text;
                    combos.First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = stLibrary;
                    // Replace strips the mnemonic marker, so a caption of "&Open" still matches.
                    AllControls(open).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                    return;
                }
                LibraryRepositoryDialog dialog = Application.OpenForms.OfType<LibraryRepositoryDialog>().FirstOrDefault(f => f.Visible);
                // While the file dialog is open, the repository dialog is left alone.
                if (dialog == null || open != null)
                    return;
                // First pass: pick the Part083 location and click Install. Later passes, after the
                // file dialog was confirmed, wait for the list and then close the dialog.
                if (!bInstalling)
                {
                    bInstalling = true;
                    ComboBox locations = Field<ComboBox>(dialog, "_locationComboBox");
                    locations.SelectedItem = locations.Items.OfType<IManagedLibraryRepository>().Single(r => r.Name == "Part083");
                    Field<Button>(dialog, "_installButton").PerformClick();
                }
                else if (bOpened && listed == null)
                {
                    // The browser refills on its timer after the installation.
                    List<string> texts = Texts(Field<TreeTableView>(Field<LibraryBrowserControl>(dialog, "_browser"), "_libraryView").Model);
                    // The handler keeps returning until MyLib appears or 20 seconds pass. After
                    // the timeout the list is taken as it is, and the assertion below fails.
                    if (!texts.Any(t => t.Contains("MyLib")) && watch.ElapsedMilliseconds < 20000)
                        return;
                    listed = texts;
                    dialog.Close();
                }
            };
            Application.Idle += idle;
            try
            {
                ((IStandardCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "libraryrepository" })).ExecuteBatch(new string[0]);
            }
            finally
            {
                Application.Idle -= idle;
            }

            Assert.Equal("Compiled libraries (*.compiled-library)", stFilter);
            Assert.Contains(listed, t => t.Contains("MyLib"));
            Assert.True(File.Exists(Path.Combine(_stFolder, "repo", "ACME", "MyLib", "1.2.3.4", "MyLib.library")));
        }

        /// <summary>
        /// Yields every descendant lazily in depth-first pre-order, each control before its own
        /// children.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        [Fact]
        public void MoreDetailsOfAnInstalledLibraryShowItsSizeInKilobytesAndItsBytes()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            Part018_ScriptDriverLibMan.RunScript("librarymanager.install_library(r'" + stLibrary + "', librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1), True)\n");
            IManagedLibraryManager manager = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"));
            IManagedLibraryRepository repository = manager.GetAllRepositories().Single(r => r.Name == "Part083");
            using (ManagedLibraryMoreDetailsDialog dialog = new ManagedLibraryMoreDetailsDialog())
            {
                // Initialize is non-public, so it is invoked by reflection with the repository and
                // its only library. Single requires that library to be the only one installed
                // there.
                typeof(ManagedLibraryMoreDetailsDialog).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { repository, manager.GetAllLibraries(repository).Single() });
                dialog.Show();
                long nBytes = new FileInfo(Path.Combine(_stFolder, "repo", "ACME", "MyLib", "1.2.3.4", "MyLib.library")).Length;
                // Keeping the size between 1 KB and just under 1 MB puts it in the range the regex
                // expects. A file of 2560 bytes would match as "2.5 KB (2560 bytes)": digits, an
                // optional dot with one or two digits, then the exact byte count.
                Assert.InRange(nBytes, 1024, 1024 * 1024 - 1);
                Assert.Matches(@"^\d+(\.\d\d?)? KB \(" + nBytes + @" bytes\)$", Field<TextBox>(dialog, "_sizeTextBox").Text);
            }
        }

        [Fact]
        public void WithNoLibraryChosenThePaneBelowShowsNoProject()
        {
            // The pane below the list shows the chosen library's contents; none is chosen in an editor just opened.
            Part018_ScriptDriverLibMan.RunScript("projects.primary.find('Application', True)[0].get_library_manager()\n");
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(_frame.P.Child(_frame.P.Application, "Library Administration")));
            // The contents control is read as an object, and its own private navigator field is
            // read from it in turn.
            object contents = Field<object>(editor, "_contentsControl");
            Assert.Empty(Field<PELTELOR.ElreVia.NavigatorControl.INavigatorControl>(contents, "_navigatorControl").AllSVNodes);
        }

        [Fact]
        public void PrintingTheLibrariesOnSmallPagesPrintsEveryLineOnce()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.CreateLibrary(stLibrary);
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part083', -1)\n" +
                "installed = librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "projects.primary.find('Application', True)[0].get_library_manager().add_library(installed.displayname)\n");
            LibManControl editor = Assert.IsType<LibManControl>(_frame.Open(_frame.P.Child(_frame.P.Application, "Library Administration")));
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, 100))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // On one tall page the whole text takes nHeight; pages half as high take the same lines in all.
                int nHeight;
                // A 100000-pixel page holds everything, so PrintPage reports no further page and
                // nHeight receives the full height used.
                Assert.False(editor.CreatePrintPainter(0, 0).PrintPage(g, new System.Drawing.Rectangle(0, 0, 500, 100000), out nHeight));
                // A fresh painter starts again from the first line, since the first one has
                // already printed all its content.
                PELTELOR.ElreVia.Core.Printing.IPrintPainter painter = editor.CreatePrintPainter(0, 0);
                int nPrinted = 0, nPages = 0, nConsumed;
                // Each call that returns true adds its consumed height. The loop stops on the last
                // page, which returns false, or after 100 pages.
                while (painter.PrintPage(g, new System.Drawing.Rectangle(0, 0, 500, nHeight / 2), out nConsumed) && ++nPages < 100)
                    nPrinted += nConsumed;
                // The final page's nConsumed is added here. For nHeight 300 and pages 150 high,
                // consumed heights such as 140, 140 and 20 sum to 300, so no line was printed
                // twice or skipped.
                Assert.Equal(nHeight, nPrinted + nConsumed);
                // At least one call returned true, so the text did break across pages.
                Assert.True(nPages > 0);
            }
        }

        [Fact]
        public void TheDocumentationPaneOffersNoCopyBeforeAPageIsShown()
        {
            // Edit > Copy and Select All ask the pane while its browser has no document yet.
            using (DocumentationView view = new DocumentationView())
            {
                // The view is created but never shown, so its browser has loaded no document when
                // both command ids are checked.
                Assert.False(view.CanExecuteStandardCommand(new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}")));
                Assert.False(view.CanExecuteStandardCommand(new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}")));
            }
        }

        [Fact]
        public void TheLibraryManagerCommandsAreInTheMenuAndInBatch()
        {
            string[][] batch = { new[] { "libman", "add" }, new[] { "libman", "placeholders" }, new[] { "libman", "properties" },
                new[] { "libman", "reload" }, new[] { "installation", "libraryrepository" } };
            Type[] types = { typeof(AddManagedLibraryCommand), typeof(PlaceholdersCommand), typeof(PropertiesCommand),
                typeof(TryToReloadLibraryCommand), typeof(LibraryRepositoryCommand) };
            // Word paths and types are paired by index, and Assert.Equal compares the two
            // sequences in order.
            Assert.Equal(types, batch.Select(words => SystemInstances.Engine.CommandManager.GetBatchCommand(words).GetType()));

            // Only the first-level items of each top menu are searched, and each command is
            // recognized by the type of the item's Tag. Items in nested submenus are not seen.
            Type[] inMenus = _frame.Frame.Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Where(i => i.Tag != null).Select(i => i.Tag.GetType()).ToArray();
            Assert.All(types, t => Assert.Contains(t, inMenus));

            // The commands on the editor's items need a Library Manager editor in front and take no arguments.
            Assert.Throws<BatchTooManyArgumentsException>(() => new PlaceholdersCommand().ExecuteBatch(new[] { "x" }));
        }
    }
}
