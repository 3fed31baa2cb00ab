/*
 * Drives the project information command as the menu does and checks its dialog. Typed values
 * reach a script's get_project_info, a bad version is refused with the dialog left open, the
 * statistics name a GVL rightly, the categories sub-dialog reopens at one spot, and category files
 * that name each other are parsed once. RunWithDialog's timer hands each open modal form to a
 * test's handler, and RunScript collects only the lines a script prints. The constructor swaps a
 * message recorder in for the engine's message service, and Dispose puts it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Parts 056 and 048: File > Project Information opens the dialog over the project's project
    /// information object; what is typed there is what the scripts' get_project_info() reads, and
    /// with the accessors on the project gets the generated functions (GetTitle, ...).
    /// </summary>
    public class Part056_ProjectInfoEditor : IDisposable
    {
        static readonly Guid ProjectInfoCommand = new Guid("{4581A3AE-8888-4afa-8C65-4DB81CB66597}");
        static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p056_" + Guid.NewGuid().ToString("N"));
        readonly MainFrame _frame;
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _original;

        public Part056_ProjectInfoEditor()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            // With the recorder in place, errors the dialog reports can be counted in
            // _messages.Errors, as the refused-version test does.
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            Directory.Delete(_stFolder, true);
        }

        static T Field<T>(Form dialog, string stName)
        {
            // Reads a private instance field of the dialog by name through reflection; a misspelt
            // name makes GetField return null and the GetValue call throw, which fails the test.
            return (T)dialog.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        /// <summary>Runs the command as the menu does; its modal dialog is answered by handler.</summary>
        static void RunWithDialog(ICommand command, Action<Form> handler)
        {
            // A Windows Forms timer ticks on the UI thread, and the modal dialog's message loop
            // keeps pumping those ticks while ExecuteBatch is blocked showing it, so the handler
            // runs inside that loop.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last modal open form is the innermost dialog; the handler is called again on
                // every tick while any modal form stays open, so handlers must track what they
                // have already done.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog != null)
                    handler(dialog);
            };
            timer.Start();
            try
            {
                command.ExecuteBatch(new string[0]);
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        static List<string> RunScript(string stSource)
        {
            string stPath = Path.Combine(Path.GetTempPath(), "p056_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, stSource);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                // Only messages filed under the script category count, so messages that other
                // parts add while the script runs are skipped.
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
                File.Delete(stPath);
            }
            return texts;
        }

        [Fact]
        public void ValuesTypedInProjectInformationAreReadByScriptsAndAccessorsAreGenerated()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Info", ProjectAttributes.Primary);
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(ProjectInfoCommand);
            Assert.Equal(new[] { "file", "projectinfo" }, command.BatchCommand);

            RunWithDialog(command, dialog =>
            {
                Field<TextBox>(dialog, "_titleTextBox").Text = "Line Control";
                Field<TextBox>(dialog, "_companyTextBox").Text = "ACME";
                Field<TextBox>(dialog, "_versionTextBox").Text = "1.2.3.4";
                Field<CheckBox>(dialog, "_generateAccessorsCheckBox").Checked = true;
                ((Button)dialog.AcceptButton).PerformClick();
            });
            project.Save();

            // The first print joins the four fields with bars, and the second counts the objects
            // found named GetTitle; Python prints the check box's value as True.
            List<string> texts = RunScript(
                "info = projects.primary.get_project_info()\n" +
                "print('%s|%s|%s|%s' % (info.title, info.company, info.version, info.generate_accessors))\n" +
                "print(len(projects.primary.find('GetTitle', True)))\n");

            // Expected: the three typed texts and True, then exactly one GetTitle object made by
            // the accessor generation.
            Assert.Equal(new[] { "Line Control|ACME|1.2.3.4|True", "1" }, texts);
        }

        [Fact]
        public void AWrongVersionIsRefusedAndTheDialogStaysOpenWithItsTextThenARightOneIsKept()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Refused", ProjectAttributes.Primary);
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(ProjectInfoCommand);
            List<string> steps = new List<string>();
            RunWithDialog(command, dialog =>
            {
                // Under Mono a modal form closes as soon as its OK button carries a DialogResult.
                TextBox version = Field<TextBox>(dialog, "_versionTextBox");
                // steps.Count tells which tick this is: 0 means first sight, 1 means the dialog is
                // still open after the refused OK, and 2 or more means nothing further is done.
                if (steps.Count == 0)
                {
                    Field<TextBox>(dialog, "_titleTextBox").Text = "Line";
                    // abc is no version, so the OK click is refused and the dialog stays open with
                    // its text.
                    version.Text = "abc";
                    ((Button)dialog.AcceptButton).PerformClick();
                    steps.Add("refused");
                }
                else if (steps.Count == 1)
                {
                    steps.Add("open with " + version.Text);
                    version.Text = "1.2.0.0";
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            });

            // Two steps mean the first OK was refused and the dialog was seen again still holding
            // abc; the command returning at all means the second OK closed it.
            Assert.Equal(new[] { "refused", "open with abc" }, steps);
            Assert.Single(_messages.Errors);
            List<string> texts = RunScript("info = projects.primary.get_project_info()\nprint('%s|%s' % (info.title, info.version))\n");
            // The title typed in the first, refused attempt is kept together with the version of
            // the accepted one.
            Assert.Equal(new[] { "Line|1.2.0.0" }, texts);
        }

        /// <summary>Statistics count a GVL as a Global Variable List (they had no such row and counted it under Network
        /// Variable List (Sender), the first of the three factories of a GVL in the plug-in cache).</summary>
        [Fact]
        public void StatisticsCountAGvlAsGlobalVariableList()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The object is added under the application and the factory is then told of it, as
                // happens when a GVL is created.
                PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = (PELTELOR.ElreVia.Core.Objects.IObjectFactory)ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
                factory.ObjectCreated(p.Project.Handle, SystemInstances.ObjectMgr.AddObject(p.Project.Handle, p.Application, Guid.NewGuid(), factory.Create(), "GVL", -1));
                string[] rows = null;
                RunWithDialog((ICommand)ComponentManager.Singleton.CreateInstance(ProjectInfoCommand), dialog =>
                {
                    // Each statistics row becomes its text, a colon and its second column, and
                    // Close ends the dialog after this one reading.
                    rows = ((ListView)dialog.Controls.Find("_objectCountListView", true).Single()).Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
                    dialog.Close();
                });
                Assert.Contains("Global Variable List: 1", rows);
            }
        }

        [Fact]
        public void CategoriesDialogOpensAtTheSamePlaceEachTime()
        {
            // Project Information, Summary: "..." of Categories twice, each time cancelled.
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Categories", ProjectAttributes.Primary);
            _frame.Show();
            List<System.Drawing.Point> places = new List<System.Drawing.Point>();
            Form seen = null;
            // While fewer than two places are recorded, the information dialog's categories button
            // is clicked through BeginInvoke, which queues the click so the nested modal loop
            // starts after this tick returns; after that the information dialog is cancelled.
            RunWithDialog((ICommand)ComponentManager.Singleton.CreateInstance(ProjectInfoCommand), dialog =>
            {
                // The categories dialog opens over the information dialog, so while it is up it is
                // the last modal form and this branch runs.
                if (dialog.GetType().Name == "LibraryCategoriesDialog")
                {
                    // A tick that comes before the dialog is shown, or after it was already
                    // measured while it closes, must not add a place.
                    if (dialog == seen || !dialog.Visible)
                        return;
                    seen = dialog;
                    places.Add(dialog.Location);
                    dialog.DialogResult = DialogResult.Cancel;
                }
                else if (places.Count < 2)
                    dialog.BeginInvoke(new Action(() => Field<Button>(dialog, "_categoriesButton").PerformClick()));
                else
                    dialog.DialogResult = DialogResult.Cancel;
            });
            Assert.Equal(2, places.Count);
            Assert.Equal(places[0], places[1]);
        }

        static string Category(string stId, string stParent)
        {
            // Builds one category element; stParent goes between Version and DefaultName and is
            // empty for a root category, and the id doubles as the default name.
            return "<LibraryCategory><Id>" + stId + "</Id><Version>1.0.0.0</Version>" + stParent + "<DefaultName>" + stId + "</DefaultName></LibraryCategory>";
        }

        [Fact]
        public void CategoryFilesThatNameEachOtherThroughAParentFolderAreReadOnce()
        {
            // a.xml: A, its parent B in s...s\b.xml; b.xml: B and C, C's parent A in ..\a.xml. The
            // folder's long name makes a reading of them round and round soon fail on the path.
            string stA = "{00000000-0000-0000-0000-00000000000a}", stB = "{00000000-0000-0000-0000-00000000000b}", stSub = new string('s', 200);
            Directory.CreateDirectory(Path.Combine(_stFolder, stSub));
            File.WriteAllText(Path.Combine(_stFolder, "a.xml"), "<LibraryCategories>" + Category(stA, "<ParentCategory><Id>" + stB + "</Id><Path>" + stSub + "/b.xml</Path></ParentCategory>") + "</LibraryCategories>");
            // b.xml holds B, which has no parent, and C, whose parent A is reached through
            // ../a.xml, closing the loop back to the first file.
            File.WriteAllText(Path.Combine(_stFolder, stSub, "b.xml"), "<LibraryCategories>" + Category(stB, "") +
                Category("{00000000-0000-0000-0000-00000000000c}", "<ParentCategory><Id>" + stA + "</Id><Path>../a.xml</Path></ParentCategory>") + "</LibraryCategories>");
            MethodInfo parse = ComponentManager.Singleton.CreateInstance(ProjectInfoCommand).GetType().Assembly.GetType("PELTELOR.ElreVia.ProjectInfoEditor.LibraryCategoryUtil")
                .GetMethod("ParseLibraryCategoriesFile", BindingFlags.Public | BindingFlags.Static);
            // The second slot receives the method's out value, which Invoke writes back into this
            // array.
            object[] arguments = { Path.Combine(_stFolder, "a.xml"), null };
            // A, B and C are each read once, giving three categories, and the out array then holds
            // only A's id.
            Assert.Equal(3, ((Array)parse.Invoke(null, arguments)).Length);
            Assert.Equal(new[] { new Guid(stA) }, (Guid[])arguments[1]);
        }
    }
}
