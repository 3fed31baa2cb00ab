/*
 * Tests the text commands against a syntax editor control opened as a page of the main frame. The
 * constructor starts the platform, registers the frame with the engine, opens the editor on a
 * fixed six-line text and waits until the editor holds the focus, because the commands act on the
 * focused editor. Each test then sets the caret or selection, runs commands looked up by GUID in
 * the engine's command manager, and checks the text, caret and selection. Dialogs, private fields
 * and folding are reached through timers and reflection. Dispose detaches and disposes the frame
 * and deletes the temporary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 017, the text commands: they work on the syntax editor that has the focus in the frame
    /// (no IEC editor part is built yet, so the platform's editor control is shown as a page of the
    /// frame), as the frame's menu runs them.
    /// </summary>
    public class Part017_TextEditorBase : IDisposable
    {
        /// <summary>
        /// Identifiers looked up through Command; the tests reach them only by these field names.
        /// </summary>
        private static readonly Guid GUID_GOTOLINE = new Guid("{DFBFD10A-9D9C-4aff-A296-E7D3BDF07193}");
        private static readonly Guid GUID_INSERTFILE = new Guid("{C1E88C90-0294-491c-9E36-73710F679B18}");
        private static readonly Guid GUID_UPPERCASE = new Guid("{E6E57377-ECD1-4991-A5F0-C835CFC526B8}");
        private static readonly Guid GUID_LOWERCASE = new Guid("{74516663-F8B7-4c49-83E1-54BB800E8EEC}");
        private static readonly Guid GUID_GOTOBRACKET = new Guid("{8199691f-d4b1-4de8-9d2a-9b10f2bb9bb5}");
        private static readonly Guid GUID_SELECTBRACKET = new Guid("{3879487e-90c3-4b9b-a3c6-086bade55040}");
        private static readonly Guid GUID_TOGGLEINSERT = new Guid("{012502CA-ABFB-41cb-90FA-EBD2DCAD1813}");

        /// <summary>
        /// Six lines, counting the empty one after the last newline, so they are numbered 1 to 6 in
        /// the go-to-line dialog and 0 to 5 for CaretLine. The last statement holds the nested
        /// brackets the bracket test uses.
        /// </summary>
        private const string TEXT = "PROGRAM PLC_PRG\nVAR\n\tcounter : INT;\nEND_VAR\ncounter := MAX(counter, (1 + 2));\n";

        private readonly MainFrame _frame;
        private readonly SynEdControl _editor;
        /// <summary>
        /// A unique name for each test instance, so runs do not share the file. Dispose deletes it
        /// whether or not a test wrote it, and File.Delete does nothing for a missing file.
        /// </summary>
        private readonly string _stFile = Path.Combine(Path.GetTempPath(), "Part017_" + Guid.NewGuid().ToString("N") + ".txt");

        public Part017_TextEditorBase()
        {
            Platform.Start();
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            _editor = new SynEdControl { Text = TEXT };
            _frame.OpenView(_editor, "PLC_PRG");
            // Focus can arrive only after the frame is activated and pending window messages are
            // processed. Activation and focusing are therefore retried with DoEvents for up to
            // five seconds before the assertion fails the setup.
            Stopwatch watch = Stopwatch.StartNew();
            while (!_editor.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _frame.Activate();
                _editor.Focus();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(_editor.ContainsFocus);
        }

        public void Dispose()
        {
            // Detaches the frame from the engine first, so the engine holds no reference to the
            // frame that is disposed next.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            File.Delete(_stFile);
        }

        private static ICommand Command(Guid guid)
        {
            return SystemInstances.Engine.CommandManager.GetCommand(guid);
        }

        /// <summary>Runs the command as the frame's menu does.</summary>
        private static void Run(Guid guid)
        {
            ICommand command = Command(guid);
            // Checks Enabled first, so a disabled command fails the test with its name instead of
            // running. The arguments come from the command's own CreateBatchArguments.
            Assert.True(command.Enabled, command.Name + " is disabled");
            command.ExecuteBatch(command.CreateBatchArguments());
        }

        private static T Field<T>(object o, string stName)
        {
            // Reads a non-public instance field by name. A missing name makes GetField return
            // null, and the call then fails with a NullReferenceException; a wrong T fails the
            // cast.
            return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void GoToLine_BeyondTheLastLineShowsTheRangeAndDisablesOK_AValidLineMovesTheCaret()
        {
            string stError = null;
            bool bOkEnabled = true;
            Form shown = null;
            // The dialog is up while _frame.Run is still running, so the values are set from a
            // WinForms timer whose ticks arrive through the UI thread's message loop. The values
            // are captured in locals and asserted after Run returns.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "GoToLineDialog" && f.Visible);
                if (dialog == null)
                    return;
                // Stopped before acting, so a later tick does not drive the dialog a second time.
                timer.Stop();
                shown = dialog;
                TextBox box = Field<TextBox>(dialog, "_textBox");
                Button ok = Field<Button>(dialog, "_okButton");
                // 99 exceeds the six lines of TEXT, so the error provider is expected to flag the
                // text box and OK to be disabled. Both are read before the valid value replaces
                // the text.
                box.Text = "99";
                stError = Field<ErrorProvider>(dialog, "_errorProvider").GetError(box);
                bOkEnabled = ok.Enabled;
                box.Text = "4";
                ok.PerformClick();
            };
            timer.Start();
            // Checked here because the command goes through _frame.Run and not through Run, which
            // would check Enabled itself.
            Assert.True(Command(GUID_GOTOLINE).Enabled);
            _frame.Run(Command(GUID_GOTOLINE));
            timer.Dispose();

            Assert.Equal("The line number must be between 1 and 6.", stError);
            Assert.False(bOkEnabled);
            // The dialog is disposed once the command has its line.
            Assert.True(shown.IsDisposed);
            Assert.Equal(3, _editor.CaretLine);
            Assert.Equal(TEXT.IndexOf("END_VAR"), _editor.CaretPosition);
        }

        [Fact]
        public void CaseCommandsChangeTheSelection_BracketCommandsFindTheMatchingBracket()
        {
            // With only a caret and no selection, the uppercase command is expected to be
            // disabled.
            Assert.False(Command(GUID_UPPERCASE).Enabled);
            int nStart = TEXT.IndexOf("counter := MAX");
            // The range spans the 14 characters of "counter := MAX" in the last statement;
            // "counter := max" is used only for its equal length.
            _editor.SetSelection(new RangeSelection(nStart, nStart + "counter := max".Length));
            Run(GUID_LOWERCASE);
            Assert.Equal("counter := max", _editor.SelectedText);
            Run(GUID_UPPERCASE);
            Assert.Equal("COUNTER := MAX", _editor.SelectedText);
            Assert.Equal(TEXT.Replace("counter := MAX", "COUNTER := MAX"), _editor.Text);

            int nOpen = TEXT.IndexOf("(counter");
            // The caret is placed before the outer opening bracket of MAX(...).
            _editor.CaretPosition = nOpen;
            Run(GUID_SELECTBRACKET);
            // The selection runs from that bracket through its matching closing bracket, passing
            // over the inner pair around 1 + 2.
            Assert.Equal("(counter, (1 + 2))", _editor.SelectedText);
            _editor.CaretPosition = nOpen;
            Run(GUID_GOTOBRACKET);
            // "));" starts with the inner closing bracket, so +1 is the outer one that matches
            // nOpen. The caret lands before it, and the second jump returns to the opening
            // bracket.
            Assert.Equal(TEXT.IndexOf("));") + 1, _editor.CaretPosition);
            Run(GUID_GOTOBRACKET);
            Assert.Equal(nOpen, _editor.CaretPosition);
        }

        [Fact]
        public void InsertFile_PutsTheFilesTextAtTheCaret()
        {
            // The file uses CRLF but the expected text has LF only, so the inserted text is
            // expected to take the editor's line ends.
            File.WriteAllText(_stFile, "\tb : BOOL;\r\n");
            int nCaret = TEXT.IndexOf("END_VAR");
            _editor.CaretPosition = nCaret;
            // The path is passed directly as the batch argument, with no file dialog involved.
            Command(GUID_INSERTFILE).ExecuteBatch(new[] { _stFile });
            Assert.Equal(TEXT.Insert(nCaret, "\tb : BOOL;\n"), _editor.Text);

            // A path that does not exist must surface as a BatchExecutionException.
            Assert.Throws<BatchExecutionException>(() => Command(GUID_INSERTFILE).ExecuteBatch(new[] { _stFile + ".missing" }));
        }

        [Fact]
        public void Insert_TogglesInsAndOvrInTheStatusBar()
        {
            // The field is found by the type name of its Tag; Single fails if no item matches or
            // more than one does.
            ToolStripItem field = _frame.Controls.OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>()
                .Single(i => i.Tag != null && i.Tag.GetType().Name == "InsertModeStatusField");
            // Each check waits for the expected text while pumping messages, then asserts what the
            // field actually shows. Two toggles bring the field back to INS.
            Assert.Equal("INS", WaitForText(field, "INS"));
            Run(GUID_TOGGLEINSERT);
            Assert.True(_editor.Overwrite);
            Assert.Equal("OVR", WaitForText(field, "OVR"));
            Run(GUID_TOGGLEINSERT);
            Assert.Equal("INS", WaitForText(field, "INS"));
        }

        /// <summary>An editor view of an object that shows its text in the platform's editor control.</summary>
        private class TextView : UserControl, IEditorView
        {
            /// <summary>
            /// Public so the fold test can collapse folds and map screen lines on the control
            /// directly.
            /// </summary>
            public readonly SynEdControl SynEd = new SynEdControl { Dock = DockStyle.Fill };
            /// <summary>
            /// Returned by ObjectGuid. The fold test reopens views with the same value and expects
            /// the folds to come back.
            /// </summary>
            private readonly Guid _objectGuid;

            public TextView(Guid objectGuid, string stText)
            {
                _objectGuid = objectGuid;
                SynEd.Text = stText;
                Controls.Add(SynEd);
            }

            public Control Control { get { return this; } }
            public Control[] Panes { get { return null; } }
            public System.Drawing.Icon SmallIcon { get { return null; } }
            public System.Drawing.Icon LargeIcon { get { return null; } }
            public string Caption { get { return "Text"; } }
            public string Description { get { return null; } }
            public DockingPosition DefaultDockingPosition { get { return DockingPosition.Document; } }
            public DockingPosition PossibleDockingPositions { get { return DockingPosition.Document; } }
            /// <summary>
            /// Every remaining member is a no-op or returns null, -1, 0 or a constant: the view
            /// shows only text and has no object behind it.
            /// </summary>
            public bool CanExecuteStandardCommand(Guid commandGuid) { return false; }
            public void ExecuteStandardCommand(Guid commandGuid) { }
            /// <summary>
            /// The view itself serves as the editor.
            /// </summary>
            public PELTELOR.ElreVia.Core.Objects.IEditor Editor { get { return this; } }
            public void Select(long nPosition, int nLength) { }
            public void Mark(long nPosition, int nLength, object tag) { }
            public void UnmarkAll(object tag) { }
            public void GetSelection(out long nPosition, out int nLength) { nPosition = -1; nLength = 0; }
            public int ComparePositions(long nPosition1, long nPosition2) { return nPosition1.CompareTo(nPosition2); }
            public Guid ObjectGuid { get { return _objectGuid; } }
            public int ProjectHandle { get { return 0; } }
            public void SetObject(int nProjectHandle, Guid objectGuid) { }
            public PELTELOR.ElreVia.Core.Objects.IMetaObject GetObjectToRead() { return null; }
            public PELTELOR.ElreVia.Core.Objects.IMetaObject GetObjectToModify() { return null; }
            public void Save(bool bCommit) { }
            public void Reload() { }
        }

        /// <summary>Opens the view in the frame as it opens an editor view (the frame tells that it is open).</summary>
        private TextView OpenTextView(Guid objectGuid, string stText)
        {
            // OpenView only shows the view. The non-public OnViewOpened is then invoked by
            // reflection, so the frame also runs its handling for an opened editor view.
            TextView view = new TextView(objectGuid, stText);
            _frame.OpenView(view, view.Caption);
            typeof(MainFrame).GetMethod("OnViewOpened", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_frame, new object[] { view });
            return view;
        }

        /// <summary>Collapses the fold at the line, as a click into the margin does.</summary>
        private static void Collapse(SynEdControl synEd, int nLine)
        {
            object folds = typeof(PELTELOR.ElreVia.Controls.Controls.Buffer).GetProperty("FoldVisibilityManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(synEd.Buffer);
            folds.GetType().GetMethod("CollapseFold").Invoke(folds, new object[] { nLine });
        }

        [Fact]
        public void CollapsedFolds_AreKeptOnReopening_UnlessTheTextChanged()
        {
            Guid objectGuid = Guid.NewGuid();
            TextView view = OpenTextView(objectGuid, TEXT);
            Collapse(view.SynEd, 1);
            Assert.Equal(3, view.SynEd.FindPhysicalLineByScreenLine(2));
            _frame.CloseView(view);

            view = OpenTextView(objectGuid, TEXT);
            // The same object GUID with unchanged text brings the fold back.
            Assert.Equal(3, view.SynEd.FindPhysicalLineByScreenLine(2));
            _frame.CloseView(view);

            view = OpenTextView(objectGuid, TEXT + "x");
            Assert.Equal(2, view.SynEd.FindPhysicalLineByScreenLine(2));
        }

        private static string WaitForText(ToolStripItem item, string stText)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps messages for up to three seconds and returns the last text either way, so the
            // caller's Assert.Equal shows what the field actually held.
            while (item.Text != stText && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return item.Text;
        }
    }
}
