using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.STObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>Project > Compare (part 014): the command that --compare runs, its diff view and taking changes over.</summary>
    public class Part014_ProjectCompare
    {
        static readonly Guid CompareCommand = new Guid("{2ACA1CFD-C5B0-420f-904E-96EE3754D8F4}");
        static readonly Guid DiffViewFactory = new Guid("{D88D5B21-A5A3-44be-9A00-A0C03DAB7E84}");

        static string Body(int nProject, Guid pou)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProject, pou);
            return ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text;
        }

        static void SetBody(int nProject, Guid pou, string stBody)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProject, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = stBody;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        /// <summary>A file with the project as it is with the POU's body, beside the project; the project keeps stOwnBody.</summary>
        static string OtherFile(EditorFrame f, Guid pou, string stBody, string stOwnBody, string stName)
        {
            SetBody(f.P.Project.Handle, pou, stBody);
            f.P.Project.Save();
            string stPath = Path.Combine(Path.GetDirectoryName(f.P.Project.Path), stName);
            File.Copy(f.P.Project.Path, stPath);
            SetBody(f.P.Project.Handle, pou, stOwnBody);
            return stPath;
        }

        static ProjectDiffView Compare(EditorFrame f, string stOther, bool bIgnoreWhitespace)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(CompareCommand, "FILE", stOther, bIgnoreWhitespace.ToString(), "False", "False");
            EditorFrame.Pump();
            IDiffView view = (IDiffView)f.Frame.OpenView(DiffViewFactory, null);
            return Find(view.Control);
        }

        /// <summary>Records the messages (prompts take their default) while it lives.</summary>
        class Messages : IDisposable
        {
            readonly IMessageService _original = SystemInstances.Engine.MessageService;
            public readonly MessageRecorder Recorder = new MessageRecorder();

            public Messages()
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(Recorder);
            }

            public void Dispose()
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            }
        }

        static ProjectDiffView Find(Control control)
        {
            return control as ProjectDiffView ?? control.Controls.Cast<Control>().Select(Find).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void CompareListsTheChangedPouAndTakingItOverMakesItEqual()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "B.project");

                ProjectDiffView diff = Compare(f, stOther, false);
                Assert.NotNull(diff);
                Assert.Equal(1, diff.ChangesCount);
                Assert.Equal(0, diff.AdditionsCount + diff.DeletionsCount);

                Assert.Empty(messages.Recorder.Errors);
                diff.SetAllAcceptStates(AcceptState.Accepted);
                // Closing the view asks whether to apply the accepted changes (the recorder answers Yes).
                f.Frame.CloseView(f.Frame.OpenView(DiffViewFactory, null));
                Assert.Empty(messages.Recorder.Errors);
                Assert.Equal("x := 2;", Body(f.P.Project.Handle, pou));
            }
        }

        [Fact]
        public void CompareWithTheEditorsOfADeviceAndOfPousOpenListsTheChangedPou()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                Guid other = f.P.AddPou("Other", "PROGRAM Other\nVAR\n\ty : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "G.project");
                Guid plcLogic = SystemInstances.ObjectMgr.GetMetaObjectStub(f.P.Project.Handle, f.P.Application).ParentObjectGuid;
                f.Open(SystemInstances.ObjectMgr.GetMetaObjectStub(f.P.Project.Handle, plcLogic).ParentObjectGuid);
                f.Open(other);
                f.Open(pou);

                // The device's editor, unchanged, asks for no change while the compare refuses any: no error, and only the POU differs.
                ProjectDiffView diff = Compare(f, stOther, false);
                Assert.Equal(1, diff.ChangesCount);
                Assert.Empty(messages.Recorder.Errors);

                // Compared again with an editor in front, the open compare comes to the front.
                f.Open(other);
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(CompareCommand, "FILE", stOther, "True", "False", "False");
                EditorFrame.Pump();
                Assert.Same(f.Frame.GetViews(DiffViewFactory).Single(), f.Frame.ActiveView);
            }
        }

        [Fact]
        public void WindowCloseAfterAClickInTheDevicesTreeClosesTheCompareInFrontNotTheEditorBehind()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "W.project");
                f.Open(pou);
                Compare(f, stOther, false);
                // View > Devices: the tree at the side is the view last clicked.
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")).ExecuteBatch(new string[0]);
                f.Frame.Menus.Single(m => m.Text == "Window").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Close").PerformClick();
                EditorFrame.Pump();

                Assert.Empty(f.Frame.GetViews(DiffViewFactory));
                Assert.Single(f.Frame.GetEditorViews());
            }
        }

        [Fact]
        public void CloseProjectFromTheFileMenuTakesTheAcceptedChangeOverBeforeTheProjectCloses()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "E.project");
                string stPath = f.P.Project.Path;
                Compare(f, stOther, false).SetAllAcceptStates(AcceptState.Accepted);

                // The view asks whether to take the accepted change over, then the frame whether to save (the recorder answers Yes).
                f.Frame.Menus.Single(m => m.Text == "File").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Close Project").PerformClick();
                EditorFrame.Pump();
                Assert.Empty(messages.Recorder.Errors);
                Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
                Assert.Empty(f.Frame.GetViews(DiffViewFactory));
                Assert.Equal("x := 2;", Body(SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary).Handle, pou));
            }
        }

        /// <summary>Answers the prompts with No and keeps them (and the errors) while it lives.</summary>
        internal class AnswerNo : MessageRecorder, IMessageService, IDisposable
        {
            readonly IMessageService _original = SystemInstances.Engine.MessageService;
            public readonly System.Collections.Generic.List<string> Prompts = new System.Collections.Generic.List<string>();

            public AnswerNo()
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(this);
            }

            PromptResult IMessageService.Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
            {
                Prompts.Add(stMessage);
                return PromptResult.No;
            }

            public void Dispose()
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            }
        }

        static void CloseProject(EditorFrame f)
        {
            f.Frame.Menus.Single(m => m.Text == "File").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Close Project").PerformClick();
            EditorFrame.Pump();
        }

        [Fact]
        public void AProjectJustOpenedClosesFromTheFileMenuWithoutAskingToSave()
        {
            using (EditorFrame f = new EditorFrame())
            {
                f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR");
                f.P.Reopen();
                Assert.False(f.P.Project.Dirty);
                using (AnswerNo messages = new AnswerNo())
                {
                    CloseProject(f);
                    Assert.Empty(messages.Prompts);
                    Assert.Empty(messages.Errors);
                }
                Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
            }
        }

        [Fact]
        public void CloseProjectAnsweredNoClosesTheReopenedProjectWithoutItsEditorsChange()
        {
            using (EditorFrame f = new EditorFrame())
            {
                Guid pou = f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR");
                // Idle in the window: the POU factory hears of its new POU's signature.
                EditorFrame.Pump();
                f.P.Reopen();
                string stPath = f.P.Project.Path;
                EditorFrame.Type(f.Open(pou).Panes[1], "x := 7;");
                using (AnswerNo messages = new AnswerNo())
                {
                    CloseProject(f);
                    Assert.Empty(messages.Errors);
                    Assert.Single(messages.Prompts);
                }
                Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
                Assert.DoesNotContain("x := 7;", Body(SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary).Handle, pou));
            }
        }

        static T FindControl<T>(Control control) where T : class
        {
            return control as T ?? control.Controls.Cast<Control>().Select(FindControl<T>).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void DoubleClickOnTheChangedPouShowsItsTextsSideBySideWithTheChangedLineMarked()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 0;\nx := 2;", "x := 0;\nx := 1;", "D.project");

                ProjectDiffView diff = Compare(f, stOther, false);
                // A later compare shows the tree as the one before was left: open it and select its first row.
                TreeTableView tree = FindControl<TreeTableView>(diff);
                tree.ExpandAll();
                tree.DeselectAll();
                tree.Nodes[0].Selected = true;
                while (!diff.CanForwardToObject)
                    diff.NextDiff();
                // The compare's timer enables going forward to the selected object.
                EditorFrame.Pump();
                typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(FindControl<ListView>(tree), new object[] { EventArgs.Empty });
                EditorFrame.Pump();

                IDiffView view = (IDiffView)f.Frame.OpenView(DiffViewFactory, null);
                IPOUEmbeddedDiffViewer viewer = FindControl<IPOUEmbeddedDiffViewer>(view.Control);
                Assert.NotNull(viewer);
                // The body: the equal first line, then x := 1; set opposite x := 2; as a change (changes are opposed by default).
                Control[] panes = viewer.ImplementationDiffViewer.Panes;
                Assert.Equal("x := 0;\nx := 1;", EditorFrame.Text(panes[0]));
                Assert.Equal("x := 0;\nx := 2;", EditorFrame.Text(panes[1]));
                Assert.Equal(1, viewer.ChangesCount);
                Assert.Equal(0, viewer.InterfaceDiffViewer.AdditionsCount + viewer.InterfaceDiffViewer.DeletionsCount + viewer.InterfaceDiffViewer.ChangesCount);

                SynEdControl right = EditorFrame.SynEd(panes[1]);
                using (Bitmap bitmap = new Bitmap(right.TextArea.Width, right.TextArea.Height))
                {
                    right.TextArea.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    int x = right.TextArea.Width - 2;
                    Assert.NotEqual(Color.LightGray.ToArgb(), bitmap.GetPixel(x, right.TextArea.LineHeight / 2).ToArgb());
                    Assert.Equal(Color.LightGray.ToArgb(), bitmap.GetPixel(x, right.TextArea.LineHeight + right.TextArea.LineHeight / 2).ToArgb());
                }
            }
        }

        [Fact]
        public void CompareSwitchStartsTheProgramShowingTheCompareWithTheOtherFileAndClosingItEndsWithZero()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "compare_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stA = Path.Combine(stFolder, "A.project");
            string stB = Path.Combine(stFolder, "B.project");
            string stTitle;
            using (EditorFrame f = new EditorFrame())
            {
                stTitle = f.Frame.Text;
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                File.Copy(OtherFile(f, pou, "x := 2;", "x := 1;", "B.project"), stB);
                f.P.Project.Save();
                File.Copy(f.P.Project.Path, stA);
            }
            string[] before = Desktop.Search("^" + stTitle + "$");
            using (System.Diagnostics.Process p = Desktop.StartProgram("--profile=Standard", "--compare", "\"" + stA + "\"", "\"" + stB + "\""))
            {
                Assert.NotEmpty(Desktop.WaitForWindow("^Project Compare$", 60000));
                // The right side of the diff is labelled with the compared file once the compare is done.
                Assert.NotEmpty(Desktop.WaitForWindow("^B\\.project \\(", 60000));
                Desktop.Close(Desktop.Search("^" + stTitle + "$").Except(before).Single());
                Assert.True(p.WaitForExit(60000), "the program did not end");
                Assert.Equal(0, p.ExitCode);
            }
            Directory.Delete(stFolder, true);
        }

        /// <summary>Starts the program comparing A with B, lets pick choose what to accept, then Accept, Ctrl+F4 with Yes,
        /// File > Save Project and closes the window.</summary>
        static void AcceptInTheWindow(string stA, string stB, string stTitle, Action pick)
        {
            string[] before = Desktop.Search("^" + stTitle + "$");
            using (System.Diagnostics.Process p = Desktop.StartProgram("--profile=Standard", "--compare", "\"" + stA + "\"", "\"" + stB + "\""))
            {
                try
                {
                    Assert.NotEmpty(Desktop.WaitForWindow("^B\\.project \\(", 60000));
                    string stMain = Desktop.Search("^" + stTitle + "$").Except(before).Single();
                    pick();
                    Xdotool("mousemove --window " + Desktop.Search("^Project Compare$").Single() + " 496 13 click 1");
                    Xdotool("key ctrl+F4");
                    // Do you want to apply the accepted changes? Yes; then File > Save Project.
                    Xdotool("mousemove --window " + Desktop.WaitForWindow("^Yes$", 10000).Single() + " 10 10 click 1");
                    System.Threading.Thread.Sleep(1000);
                    Assert.Empty(Desktop.Search("^Project Compare$"));
                    Xdotool("mousemove --window " + stMain + " 200 13 click 1");
                    System.Threading.Thread.Sleep(700);
                    Xdotool("mousemove --window " + stMain + " 264 79 click 1");
                    System.Threading.Thread.Sleep(1000);
                    Desktop.Close(stMain);
                    Assert.True(p.WaitForExit(30000), "the program did not end");
                }
                finally
                {
                    if (!p.HasExited)
                        p.Kill();
                }
            }
        }

        [Fact]
        public void InTheWindowADoubleClickOnAPouChangedInAProjectMadeApartOpensItsDiffWhoseAcceptTakesTheOtherText()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "compare_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stTitle = null;
            Guid pou = Guid.Empty;
            foreach (string stName in new[] { "B", "A" })
            {
                using (EditorFrame f = new EditorFrame())
                {
                    stTitle = f.Frame.Text;
                    pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                    SetBody(f.P.Project.Handle, pou, stName == "A" ? "x := 1;" : "x := 2;");
                    f.P.Project.Save();
                    File.Copy(f.P.Project.Path, Path.Combine(stFolder, stName + ".project"));
                }
            }
            string stA = Path.Combine(stFolder, "A.project");
            AcceptInTheWindow(stA, Path.Combine(stFolder, "B.project"), stTitle, () =>
            {
                // A double click on the row of Counter opens its diff (the tree's list is gone before the button comes up);
                // the cursor into the first line of the left implementation, where the change is (the panes share the height that the
                // menu bar leaves, of two rows here).
                Xdotool("mousemove --window " + Desktop.Search("^Project diff view$").Single() + " 252 58 click --repeat 2 --delay 80 1");
                string[] label = Desktop.WaitForWindow("^Counter @ Current project$", 10000);
                Assert.NotEmpty(label);
                Xdotool("mousemove --window " + label.Single() + " 150 248 click 1");
                System.Threading.Thread.Sleep(1000);
            });
            IProject a = SystemInstances.Engine.Projects.OpenProject(stA, ProjectAttributes.Primary);
            try
            {
                Assert.Equal("x := 2;", Body(a.Handle, pou));
            }
            finally
            {
                a.Close();
                Directory.Delete(stFolder, true);
            }
        }

        static void Xdotool(string stArgs)
        {
            System.Diagnostics.Process.Start("xdotool", stArgs).WaitForExit();
        }

        [Fact]
        public void InTheWindowAClickOnTheChangedPouAcceptAndCtrlF4WithYesGiveTheProjectTheOtherText()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "compare_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stA = Path.Combine(stFolder, "A.project");
            string stB = Path.Combine(stFolder, "B.project");
            string stTitle;
            Guid pou;
            using (EditorFrame f = new EditorFrame())
            {
                stTitle = f.Frame.Text;
                pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                File.Copy(OtherFile(f, pou, "x := 2;", "x := 1;", "B.project"), stB);
                f.P.Project.Save();
                File.Copy(f.P.Project.Path, stA);
            }
            AcceptInTheWindow(stA, stB, stTitle, () =>
            {
                // The row of Counter (4th: PLC, Plc Logic, Application, Counter), then the toolbar's Accept once the timer enabled it.
                Xdotool("mousemove --window " + Desktop.Search("^Project diff view$").Single() + " 252 58 click 1");
                System.Threading.Thread.Sleep(1000);
            });
            IProject a = SystemInstances.Engine.Projects.OpenProject(stA, ProjectAttributes.Primary);
            try
            {
                Assert.Equal("x := 2;", Body(a.Handle, pou));
            }
            finally
            {
                a.Close();
                Directory.Delete(stFolder, true);
            }
        }

        static System.Collections.Generic.IEnumerable<TreeTableViewNode> Rows(TreeTableViewNodeCollection nodes)
        {
            return nodes.Cast<TreeTableViewNode>().SelectMany(n => new[] { n }.Concat(Rows(n.Nodes)));
        }

        [Fact]
        public void BlockAndSingleAcceptStateGiveTheSelectedChangeTheStateAsked()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "G.project");
                ProjectDiffView diff = Compare(f, stOther, false);
                TreeTableView tree = FindControl<TreeTableView>(diff);
                tree.ExpandAll();
                foreach (TreeTableViewNode row in Rows(tree.Nodes))
                    row.Selected = true;

                diff.SetBlockAcceptState(AcceptState.Accepted);
                Assert.Equal(AcceptState.Content, diff.CurrentAcceptState & AcceptState.Content);
                diff.SetSingleAcceptState(AcceptState.Neutral);
                Assert.Equal(AcceptState.Neutral, diff.CurrentAcceptState & AcceptState.Content);
                diff.SetSingleAcceptState(AcceptState.Accepted);
                Assert.Equal(AcceptState.Content, diff.CurrentAcceptState & AcceptState.Content);
            }
        }

        [Fact]
        public void ASecondCompareShowsTheTreeExpandedAsTheFirstWasLeft()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "F.project");
                FindControl<TreeTableView>(Compare(f, stOther, false)).ExpandAll();
                f.Frame.CloseView(f.Frame.OpenView(DiffViewFactory, null));

                TreeTableView tree = FindControl<TreeTableView>(Compare(f, stOther, false));
                Assert.Contains(Rows(tree.Nodes), n => n.Nodes.Count > 0);
                Assert.All(Rows(tree.Nodes).Where(n => n.Nodes.Count > 0), n => Assert.True(n.Expanded));
            }
        }

        [Fact]
        public void IgnoreWhitespaceLeavesOutAWhitespaceOnlyChange()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x   :=\t1;  ", "x := 1;", "C.project");

                string stSecond = Path.ChangeExtension(stOther, ".2.project");
                File.Copy(stOther, stSecond);
                Assert.Equal(1, Compare(f, stOther, false).ChangesCount);
                Assert.Equal(0, Compare(f, stSecond, true).ChangesCount);
            }
        }

        [Fact]
        public void TheCompareDialogOpensAtTheSamePlaceEachTime()
        {
            using (EditorFrame f = new EditorFrame())
            {
                f.P.Project.Save();
                ICommand command = (ICommand)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(CompareCommand);
                System.Collections.Generic.List<System.Drawing.Point> places = new System.Collections.Generic.List<System.Drawing.Point>();
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(d => d.Modal);
                        if (dialog == null || !dialog.Visible)
                            return;
                        places.Add(dialog.Location);
                        dialog.DialogResult = DialogResult.Cancel;
                    };
                    timer.Start();
                    command.CreateBatchArguments();
                    command.CreateBatchArguments();
                }
                Assert.Equal(2, places.Count);
                Assert.Equal(places[0], places[1]);
            }
        }

        [Fact]
        public void TheCompareDialogRefusesAMissingFileAndStaysOpenWithItThenTakesAnExistingOne()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                f.P.Project.Save();
                string stMissing = Path.Combine(Path.GetDirectoryName(f.P.Project.Path), "Missing.project");
                ICommand command = (ICommand)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(CompareCommand);
                System.Collections.Generic.List<string> steps = new System.Collections.Generic.List<string>();
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // Under Mono a modal form closes as soon as its OK button carries a DialogResult.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(d => d.Modal);
                    if (dialog == null)
                        return;
                    System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                    ((RadioButton)dialog.GetType().GetField("_projectOnDiskRadioButton", flags).GetValue(dialog)).Checked = true;
                    TextBox path = (TextBox)dialog.GetType().GetField("_projectOnDiskTextBox", flags).GetValue(dialog);
                    if (steps.Count == 0)
                    {
                        path.Text = stMissing;
                        ((Button)dialog.AcceptButton).PerformClick();
                        steps.Add("refused");
                    }
                    else if (steps.Count == 1)
                    {
                        steps.Add("open with " + path.Text);
                        path.Text = f.P.Project.Path;
                        ((Button)dialog.AcceptButton).PerformClick();
                    }
                };
                timer.Start();
                string[] args;
                try
                {
                    args = command.CreateBatchArguments();
                }
                finally
                {
                    timer.Dispose();
                }

                Assert.Equal(new[] { "refused", "open with " + stMissing }, steps);
                Assert.Single(messages.Recorder.Errors);
                Assert.Equal(new[] { "FILE", f.P.Project.Path }, args.Take(2).ToArray());
            }
        }

        [Fact]
        public void APouWhoseTextsAreThoseOfTheOtherFileComparesEqual()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 1;\nx := 2;", "x := 1;", "H.project");
                // The body typed again as the other file has it: separate but equal objects.
                SetBody(f.P.Project.Handle, pou, "x := 1;\nx := 2;");

                Assert.Equal(0, Compare(f, stOther, false).ChangesCount);
            }
        }

        [Fact]
        public void ProjectInformationAsTheOtherFileSavedItComparesEqual()
        {
            using (EditorFrame f = new EditorFrame())
            using (new Messages())
            {
                // File > Project Information, Summary and Properties filled in and OK; the project saved and copied.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(f.P.Project.Handle, new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}"));
                foreach (string stKey in new[] { "Title", "Author", "Company", "DefaultNamespace", "Description", "Plant", "Line", "Machine", "Station", "Customer", "Order" })
                    ((PELTELOR.ElreVia.ProjectInfoObject.IProjectInfoObject)mo.Object).PutValue(stKey, stKey + " of mine");
                ((PELTELOR.ElreVia.ProjectInfoObject.IProjectInfoObject)mo.Object).PutValue("Version", new PELTELOR.ElreVia.ProjectInfoObject.VersionImpl { Minor = 2 });
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                f.P.Project.Save();
                string stOther = Path.Combine(Path.GetDirectoryName(f.P.Project.Path), "I.project");
                File.Copy(f.P.Project.Path, stOther);

                Assert.Equal(0, Compare(f, stOther, false).ChangesCount);
            }
        }

        [Fact]
        public void ACompareViewThatComparedNothingYetClosesWithoutAnError()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                f.Frame.CloseView(f.Frame.OpenView(DiffViewFactory, null));
                EditorFrame.Pump();
                Assert.Empty(messages.Recorder.Errors);
                Assert.Empty(f.Frame.GetViews(DiffViewFactory));
            }
        }

        [Fact]
        public void ASecondCompareTakesTheAcceptedChangeOfTheFirstOverWhenAnsweredYes()
        {
            using (EditorFrame f = new EditorFrame())
            using (Messages messages = new Messages())
            {
                Guid pou = f.P.AddPou("Counter", "PROGRAM Counter\nVAR\n\tx : INT;\nEND_VAR");
                string stOther = OtherFile(f, pou, "x := 2;", "x := 1;", "S.project");
                string stSecond = Path.ChangeExtension(stOther, ".2.project");
                File.Copy(stOther, stSecond);
                Compare(f, stOther, false).SetAllAcceptStates(AcceptState.Accepted);

                // The view asks whether to take the accepted change over (the recorder answers Yes).
                Compare(f, stSecond, false);
                Assert.Empty(messages.Recorder.Errors);
                Assert.Equal("x := 2;", Body(f.P.Project.Handle, pou));
            }
        }
    }
}
