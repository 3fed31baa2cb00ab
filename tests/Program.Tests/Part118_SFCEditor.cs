/*
 * Drives the SFC editor through an editor frame: charts are built and stored through the object
 * manager, opened in a view, and changed through commands, cell edits, private handlers reached by
 * reflection, and timed clicks on modal dialogs. Each test then closes the view, often reopens the
 * project, and reads the stored chart to prove that the change was saved and not only drawn.
 * Descendants and Cells walk the control tree and the cell tree to find the editor, its chart
 * control and particular cells. Chart builds simple step/transition charts for the compare tests,
 * which reach the editor's internal SFCDiff by reflection, and the last test checks the options
 * dialog's SFC page.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.SFCObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 118 SFC editor: an SFC program opened through the frame shows its chart; SFC > Insert
    /// step-transition after on the focused step inserts a transition and a step behind it, which the
    /// program keeps after the editor is closed and the program opened again.
    /// </summary>
    public class Part118_SFCEditor : IDisposable
    {
        /// <summary>
        /// Component and command ids: the SFC implementation factory for new POUs, the factory for
        /// chart elements, and the command that is executed with a step focused to insert elements
        /// after it.
        /// </summary>
        static readonly Guid SfcFactory = new Guid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");
        static readonly Guid ElementFactory = new Guid("{BAB5042C-F193-4f33-8783-01175F3B3267}");
        static readonly Guid InsertTransStepAfter = new Guid("{351754C0-5B83-4218-80E1-F0E80E657F72}");

        /// <summary>
        /// Each test instance gets its own frame, disposed in Dispose; the tests reach its project
        /// through P and its window through Frame.
        /// </summary>
        readonly EditorFrame _ef = new EditorFrame();

        public void Dispose()
        {
            _ef.Dispose();
        }

        /// <summary>
        /// Depth-first, parent before children, lazily: a child's whole subtree is yielded before
        /// its next sibling. Each level adds one nested iterator, which is fine for the shallow
        /// trees of an editor view.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Walks cells in the same parent-first, depth-first order as Descendants, so cells nested
        /// inside other cells (text and monitoring cells inside step cells, for example) are found
        /// too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<GfxCell> Cells(GfxCellCollection cells)
        {
            foreach (GfxCell cell in cells)
            {
                yield return cell;
                foreach (GfxCell child in Cells(cell.Cells))
                    yield return child;
            }
        }

        /// <summary>
        /// Reads the POU through the project rather than through an object obtained for
        /// modification, so callers see what was stored.
        /// </summary>
        ISFCSegment Root(Guid pou)
        {
            return ((ISFCImplementationObject)((IPOUObject)_ef.P.Read(pou).Object).Implementation).Root;
        }

        /// <summary>
        /// Lists only the elements directly in the root segment, as strings, in chart order, for
        /// example { "Init", "Trans0", "Step0", "x &gt; 5", "Init" }; elements inside branches or
        /// macros are not listed.
        /// </summary>
        string[] Names(Guid pou)
        {
            ISFCSegment root = Root(pou);
            return Enumerable.Range(0, root.ElementCount).Select(i => root.GetElement(i).Name.Value.Value.ToString()).ToArray();
        }

        /// <summary>
        /// Command ids: the command that marks the focused step as the initial step, and the
        /// editor's standard Undo and Redo.
        /// </summary>
        static readonly Guid SetInitStep = new Guid("{ACEF1039-3CAA-49e0-B712-7194FD005368}");
        static readonly Guid EditUndo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        static readonly Guid EditRedo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        [Fact]
        public void InitStepOnTheFocusedStepMakesItTheInitialStepAfterReopening()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment segment = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            // A new SFC POU starts with default elements; clearing them leaves exactly the four
            // elements below, in a known order.
            while (segment.ElementCount > 0)
                segment.RemoveElement(0);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            // The elements are named through their index after appending, so the casts below must
            // follow this order: step, transition, step, jump.
            foreach (ISFCSegmentElement element in new ISFCSegmentElement[] { factory.CreateStep(), factory.CreateTransition(), factory.CreateStep(), factory.CreateJump() })
                segment.AppendElement(element);
            ((ISFCStep)segment.GetElement(0)).Name.Value.Value = "Start";
            ((ISFCStep)segment.GetElement(0)).InitStep = true;
            ((ISFCTransition)segment.GetElement(1)).Name.Value.Value = "x > 5";
            ((ISFCStep)segment.GetElement(2)).Name.Value.Value = "Fill";
            ((ISFCJump)segment.GetElement(3)).Name.Value.Value = "Start";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            // Single throws if the view holds no SFC editor or more than one, and likewise for the
            // chart control on the next line.
            PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
            GfxEdControl chart = Descendants(editor).OfType<GfxEdControl>().Single();
            PELTELOR.ElreVia.SFCEditor.SFCCell stepCell = Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCCell>()
                .First(c => c.Item is ISFCStep && ((ISFCStep)c.Item).Name.Value.Value.ToString() == "Fill");
            Stopwatch watch = Stopwatch.StartNew();
            // Focus only takes effect once the frame is active and its messages are processed, so
            // it is retried every 20 ms for at most 5000 ms; after a timeout the test goes on and
            // the assertions below fail instead.
            while (!chart.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _ef.Frame.Activate();
                chart.Focus();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The command acts on the chart's focused cell, which is why focus is set on the chart
            // first and on the Fill step here.
            chart.FocusedCell = stepCell;

            ICommand command = SystemInstances.Engine.CommandManager.GetCommand(SetInitStep);
            // The command must be enabled for the focused step; ExecuteBatch is used so no user
            // interaction is needed.
            Assert.True(((IStandardCommand)command).Enabled);
            command.ExecuteBatch(command.CreateBatchArguments());
            // Pump lets the frame process the messages that the command posts before the chart is
            // inspected.
            EditorFrame.Pump();
            // The chart draws Fill as the only initial step; Undo brings Start back, Redo Fill.
            Func<string[]> drawn = () => Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepCell>().Where(c => c.InitStep)
                .Select(c => ((ISFCStep)c.Item).Name.Value.Value.ToString()).ToArray();
            Assert.Equal(new[] { "Fill" }, drawn());
            // Undo and Redo are run through the editor and checked on the drawn cells, so the
            // initial flag must move back and forth as one undoable change.
            Assert.True(editor.CanExecuteStandardCommand(EditUndo));
            editor.ExecuteStandardCommand(EditUndo);
            Assert.Equal(new[] { "Start" }, drawn());
            editor.ExecuteStandardCommand(EditRedo);
            Assert.Equal(new[] { "Fill" }, drawn());
            // The view is closed and the project reopened, so the last check reads the stored
            // chart.
            _ef.Frame.CloseView(view);
            _ef.P.Reopen();

            ISFCSegment root = Root(pou);
            // Only one step may be initial after the command: Start must have lost the flag when
            // Fill gained it.
            Assert.Equal(new[] { "Fill" }, Enumerable.Range(0, root.ElementCount).Select(i => root.GetElement(i)).OfType<ISFCStep>()
                .Where(s => s.InitStep).Select(s => s.Name.Value.Value.ToString()));
        }

        /// <summary>A chart made in the window: its steps are inserted by the editor (cloned elements).</summary>
        [Fact]
        public void InitStepOnAStepInsertedInTheEditorMakesItTheOnlyInitialStep()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            // The transition is left unnamed; only Init has a name the test relies on.
            root.AppendElement(factory.CreateTransition());
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
            GfxEdControl chart = Descendants(editor).OfType<GfxEdControl>().Single();
            // Both lambdas enumerate the current cells on every call, so they also find cells that
            // the insert command creates later; Single throws if no step or more than one step has
            // the name.
            Func<string, GfxCell> step = n => Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepCell>().Single(c => ((ISFCStep)c.Item).Name.Value.Value.ToString() == n);
            Func<string[]> drawn = () => Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepCell>().Where(c => c.InitStep)
                .Select(c => ((ISFCStep)c.Item).Name.Value.Value.ToString()).ToArray();
            Stopwatch watch = Stopwatch.StartNew();
            while (!chart.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _ef.Frame.Activate();
                chart.Focus();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            chart.FocusedCell = step("Init");
            // The step is both focused and selected, so the insert command has a selection to work
            // on.
            step("Init").Selected = true;
            ICommand command = SystemInstances.Engine.CommandManager.GetCommand(InsertTransStepAfter);
            command.ExecuteBatch(command.CreateBatchArguments());
            EditorFrame.Pump();
            // Deselecting first leaves Step0 as the only selected cell before the initial-step
            // command runs.
            chart.DeselectAll();
            // Step0 is the name the insert command gives the step it creates, as the next test
            // also shows.
            chart.FocusedCell = step("Step0");
            step("Step0").Selected = true;
            command = SystemInstances.Engine.CommandManager.GetCommand(SetInitStep);
            command.ExecuteBatch(command.CreateBatchArguments());
            EditorFrame.Pump();
            Assert.Equal(new[] { "Step0" }, drawn());
            // Undo must give the flag back to Init; the Redo after it restores Step0, which the
            // stored chart is checked for after reopening.
            editor.ExecuteStandardCommand(EditUndo);
            Assert.Equal(new[] { "Init" }, drawn());
            editor.ExecuteStandardCommand(EditRedo);
            _ef.Frame.CloseView(view);
            _ef.P.Reopen();

            root = Root(pou);
            Assert.Equal(new[] { "Step0" }, Enumerable.Range(0, root.ElementCount).Select(i => root.GetElement(i)).OfType<ISFCStep>()
                .Where(s => s.InitStep).Select(s => s.Name.Value.Value.ToString()));
        }

        [Fact]
        public void InsertStepTransitionAfterTheFocusedStepIsKeptAfterReopening()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            ISFCTransition trans = factory.CreateTransition();
            trans.Name.Value.Value = "x > 5";
            root.AppendElement(trans);
            ISFCJump jump = factory.CreateJump();
            // The jump back to Init closes the loop, so the chart is Init, x > 5, jump Init before
            // the insert.
            jump.Name.Value.Value = "Init";
            root.AppendElement(jump);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
            GfxEdControl chart = Descendants(editor).OfType<GfxEdControl>().Single();
            PELTELOR.ElreVia.SFCEditor.SFCCell stepCell = Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCCell>()
                .First(c => c.Item is ISFCStep && ((ISFCStep)c.Item).Name.Value.Value.ToString() == "Init");
            Stopwatch watch = Stopwatch.StartNew();
            while (!chart.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _ef.Frame.Activate();
                chart.Focus();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            chart.FocusedCell = stepCell;

            ICommand command = SystemInstances.Engine.CommandManager.GetCommand(InsertTransStepAfter);
            // The command must be enabled with a step focused; if it were not, ExecuteBatch would
            // not be tested.
            Assert.True(((IStandardCommand)command).Enabled);
            command.ExecuteBatch(command.CreateBatchArguments());
            EditorFrame.Pump();
            // Closing the view before reading Names means the names come from the stored chart,
            // not from the editor's state.
            _ef.Frame.CloseView(view);

            // The new transition and step sit directly after Init, ahead of the old transition:
            // Init, Trans0, Step0, x > 5, jump Init.
            Assert.Equal(new[] { "Init", "Trans0", "Step0", "x > 5", "Init" }, Names(pou));
            IEditorView reopened = _ef.Open(pou);
            // Counts the cells of the reopened chart's elements: the root segment's own cell is
            // excluded, so the 5 are the two steps, two transitions and the jump.
            Assert.Equal(5, Cells(Descendants(reopened.Control).OfType<GfxEdControl>().Single().Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCCell>()
                .Count(c => c.Item is ISFCSegmentElement && !(c.Item is ISFCSegment)));
        }

        /// <summary>Clipboard > Delete with a step's action association selected removes it from the step.</summary>
        [Fact]
        public void DeleteOfTheSelectedActionAssociationRemovesItFromTheStep()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tbLamp : BOOL;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            ISFCActionAssociation association = factory.CreateActionAssociation();
            association.Name.Value.Value = "bLamp";
            association.Qualifier.Value.Value = "S";
            init.AppendActionAssociation(association);
            root.AppendElement(init);
            ISFCTransition trans = factory.CreateTransition();
            trans.Name.Value.Value = "TRUE";
            root.AppendElement(trans);
            ISFCJump jump = factory.CreateJump();
            jump.Name.Value.Value = "Init";
            root.AppendElement(jump);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
            GfxEdControl chart = Descendants(editor).OfType<GfxEdControl>().Single();
            // Exactly one association exists, so Single picks its cell; the second argument is
            // passed as true.
            chart.SelectCell(Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCCell>().Single(c => c.Item is ISFCActionAssociation), true);
            // The command is executed through the editor while only the association is selected.
            editor.ExecuteStandardCommand(new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}"));
            EditorFrame.Pump();
            _ef.Frame.CloseView(view);

            // The step itself stays as element 0; only its association is gone.
            Assert.Equal(0, ((ISFCStep)Root(pou).GetElement(0)).ActionCount);
        }

        /// <summary>With the chart edited (the editor holds its POU), a double-click on a step with no action opens Add Object,
        /// whose Open adds the action under the POU and names it in the step; an action association that names an action of
        /// the POU opens no Auto Declare.</summary>
        [Fact]
        public void DoubleClickOnAStepAddsItsAction_AnAssociationNamingAnActionDeclaresNothing()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            ISFCActionAssociation association = factory.CreateActionAssociation();
            // The association names x, which at this point is neither a variable nor an action of
            // P.
            association.Name.Value.Value = "x";
            init.AppendActionAssociation(association);
            ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root.AppendElement(init);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IEditorView view = _ef.Open(pou);
            GfxEdControl chart = Descendants(view.Control).OfType<GfxEdControl>().Single();
            // The step is renamed to Fill first; the action that Add Object creates is then named
            // Fill_active, which the assertions below check.
            Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepTextCell>().Single().DoEdit("Fill");
            string[] dialogs = new string[0];
            Form last = null;
            // A WinForms timer ticks on the UI thread, and a modal dialog runs its own message
            // loop, so the handler keeps running while a dialog opened by the double-click is
            // waiting for input.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Add Object: Action, Open (Cancel where it stays open); Auto Declare: Cancel.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                    return;
                // On the first tick that sees a new dialog, bOpen is true for Add Object and Open
                // is clicked; on a later tick with the same dialog still open, Cancel is clicked.
                // Any other dialog, such as Auto Declare, is recorded and cancelled.
                bool bOpen = dialog.GetType().Name == "AddObjectDialog" && dialog != last;
                if (dialog != last)
                    dialogs = dialogs.Concat(new[] { dialog.GetType().Name }).ToArray();
                last = dialog;
                foreach (ListView types in dialog.Controls.Find("_listView", true).Cast<ListView>())
                    types.Items[0].Selected = true;
                Button button = (Button)dialog.Controls.Find(bOpen ? "_openButton" : "_cancelButton", true).Single();
                // BeginInvoke queues the click, so the tick handler returns before the click
                // closes the dialog and ends its modal loop.
                dialog.BeginInvoke((Action)button.PerformClick);
            };
            timer.Start();
            try
            {
                PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
                // The editor's private double-click handler is invoked by reflection with the step
                // cell, which acts like a double-click without mouse input.
                typeof(PELTELOR.ElreVia.SFCEditor.SFCEditor).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(editor, new object[] { Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepCell>().Single(), EventArgs.Empty });
                EditorFrame.Pump();
                // Only one dialog may have appeared; an Auto Declare here would show up as a
                // second entry.
                Assert.Equal(new[] { "AddObjectDialog" }, dialogs);
                // The action was added under the POU as a child object named Fill_active.
                Assert.Contains("Fill_active", _ef.P.Children(pou));
                _ef.Frame.Activate();
                // Renaming the association to an action the POU now has must open no Auto Declare,
                // so the dialog list must stay unchanged.
                Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCActionTextCell>().Single(c => c.Text == "x").DoEdit("Fill_active");
                EditorFrame.Pump();
                Assert.Equal(new[] { "AddObjectDialog" }, dialogs);
            }
            finally
            {
                // Disposing the timer in finally stops it, so it never clicks dialogs of later
                // tests.
                timer.Dispose();
            }
            _ef.Frame.CloseView(view);
            // The step's main action is read from the stored chart after the view is closed.
            Assert.Equal("Fill_active", ((ISFCStep)Root(pou).GetElement(0)).MainAction.Value.Value);
        }

        /// <summary>A double-click on a transition named by an identifier that has no transition object opens Add Object,
        /// whose Open adds the transition under the POU; one whose text is an expression opens nothing.</summary>
        [Fact]
        public void DoubleClickOnATransitionNamedByAnIdentifierAddsItsTransition_AnExpressionAddsNone()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\txa : BOOL;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            // One transition is named by an identifier with no transition object; the other is an
            // expression over the declared xa.
            foreach (string text in new[] { "T_Go", "xa AND xa" })
            {
                ISFCTransition trans = factory.CreateTransition();
                trans.Name.Value.Value = text;
                root.AppendElement(trans);
            }
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IEditorView view = _ef.Open(pou);
            GfxEdControl chart = Descendants(view.Control).OfType<GfxEdControl>().Single();
            string[] dialogs = new string[0];
            Form last = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            // Unlike the step test, last is updated only after the button has been chosen: the
            // first tick with a new dialog clicks Open, and later ticks with the same dialog click
            // Cancel.
            timer.Tick += (s, e) =>
            {
                // Add Object: Transition, Open (Cancel where it stays open).
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                    return;
                if (dialog != last)
                    dialogs = dialogs.Concat(new[] { dialog.GetType().Name }).ToArray();
                foreach (ListView types in dialog.Controls.Find("_listView", true).Cast<ListView>())
                    types.Items[0].Selected = true;
                Button button = (Button)dialog.Controls.Find(dialog != last ? "_openButton" : "_cancelButton", true).Single();
                last = dialog;
                dialog.BeginInvoke((Action)button.PerformClick);
            };
            timer.Start();
            try
            {
                PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
                // The cells are copied first, so the loop walks a fixed list even if a handler
                // changes the chart's cells.
                foreach (GfxCell cell in Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCTransitionCell>().ToArray())
                    typeof(PELTELOR.ElreVia.SFCEditor.SFCEditor).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(editor, new object[] { cell, EventArgs.Empty });
                EditorFrame.Pump();
            }
            finally
            {
                timer.Dispose();
            }
            _ef.Frame.CloseView(view);
            // Only the identifier T_Go opened Add Object; the expression opened nothing.
            Assert.Equal(new[] { "AddObjectDialog" }, dialogs);
            // T_Go is the only child of P, so no object was created for the expression.
            Assert.Equal(new[] { "T_Go" }, _ef.P.Children(pou));
        }

        /// <summary>Positions in a transition condition (its name's id with the offset in the text) come in the order of their
        /// offsets, as the editor view tells them (e.g. to sort breakpoints or messages).</summary>
        [Fact]
        public void PositionsInATransitionConditionComeInTheOrderOfTheirOffsets()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            ISFCTransition transition = factory.CreateTransition();
            transition.Name.Value.Value = "x > 5";
            root.AppendElement(transition);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            // The condition's text is identified by its name's id; combining it with an offset
            // gives a position inside that text.
            long lCondition = ((ISFCTransition)Root(pou).GetElement(1)).Name.Id;
            long lFirst = PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(lCondition, 0);
            // Offset 4 is the last character of "x > 5" (length 5), offset 0 the first, so lLast
            // lies after lFirst.
            long lLast = PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(lCondition, 4);
            // Both directions are checked, so the comparison must be antisymmetric and not merely
            // nonzero.
            Assert.True(view.ComparePositions(lLast, lFirst) > 0);
            Assert.True(view.ComparePositions(lFirst, lLast) < 0);
            _ef.Frame.CloseView(view);
        }

        /// <summary>A transition named by the program's transition T_Go is printed as a named transition, as the chart shows it.</summary>
        [Fact]
        public void ATransitionNamedByATransitionObjectIsPrintedAsNamedTransition()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            // The transition object T_Go is added under P, so a transition whose text is T_Go
            // refers to it.
            _ef.P.Add(Part051_TransitionObject.TransitionFactory, pou, "T_Go", LanguageObjectProject.StFactory.ToString());
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            ISFCTransition transition = factory.CreateTransition();
            transition.Name.Value.Value = "T_Go";
            root.AppendElement(transition);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            PELTELOR.ElreVia.SFCEditor.SFCEditor editor = Descendants(view.Control).OfType<PELTELOR.ElreVia.SFCEditor.SFCEditor>().Single();
            // The chart on screen draws T_Go as a named transition.
            Assert.True(Cells(Descendants(editor).OfType<GfxEdControl>().Single().Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCTransitionCell>().Single().Transition);
            PELTELOR.ElreVia.Core.Printing.IPrintPainterEx painter = editor.CreatePrintPainter(0, 0);
            using (System.Drawing.Bitmap page = new System.Drawing.Bitmap(800, 1100))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(page))
            {
                int nConsumedHeight;
                // Printing one page onto an 800 by 1100 bitmap makes the painter lay out its
                // chart, whose cells are inspected next; the consumed height is not checked.
                painter.PrintPage(new PELTELOR.ElreVia.Core.Printing.PrintContext { Graphics = graphics, ThisPageRect = new System.Drawing.Rectangle(0, 0, 800, 1100), FullPageRect = new System.Drawing.Rectangle(0, 0, 800, 1100) }, out nConsumedHeight);
            }
            // The painter's private adapter is read by reflection to reach the print-side chart
            // control.
            PELTELOR.ElreVia.SFCEditor.SFCGfxAdapter printed = (PELTELOR.ElreVia.SFCEditor.SFCGfxAdapter)painter.GetType().GetField("_adapter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(painter);
            // The printed chart must mark the transition as named, as the editor's chart does.
            Assert.True(Cells(printed.Control.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCTransitionCell>().Single().Transition);
            _ef.Frame.CloseView(view);
        }

        [Fact]
        public void StepRenamedInTheChartOfAReopenedProjectIsKept()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // A loaded chart's properties hold the flags that were stored as not in use.
            _ef.P.Reopen();

            IEditorView view = _ef.Open(pou);
            GfxEdControl chart = Descendants(view.Control).OfType<GfxEdControl>().Single();
            // The rename goes through the step's text cell, as an edit in the chart would.
            Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepTextCell>().Single(c => c.Text == "Init").DoEdit("Fill");
            // The chart must show only the new name at once, before anything is saved.
            Assert.Equal(new[] { "Fill" }, Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepTextCell>().Select(c => c.Text));
            _ef.Frame.CloseView(view);
            // The second reopen proves the rename was stored, not only drawn.
            _ef.P.Reopen();

            Assert.Equal(new[] { "Fill" }, Names(pou));
        }

        /// <summary>A step name emptied in its edit box is refused at Return; Escape then leaves the old name, which is saved.</summary>
        [Fact]
        public void StepNameEmptiedAtReturnAndLeftWithEscapeKeepsTheOldName()
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCStep init = ((ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory)).CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root.AppendElement(init);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView view = _ef.Open(pou);
            PELTELOR.ElreVia.SFCEditor.SFCStepTextCell cell = Cells(Descendants(view.Control).OfType<GfxEdControl>().Single().Cells)
                .OfType<PELTELOR.ElreVia.SFCEditor.SFCStepTextCell>().Single();
            // DoEdit with an empty text is the emptied edit box; EndEdit is then called with true.
            cell.DoEdit(string.Empty);
            cell.EndEdit(true);
            _ef.Frame.CloseView(view);
            _ef.P.Reopen();

            // After reopening, the stored name is still Init, so the empty name never reached the
            // chart.
            Assert.Equal(new[] { "Init" }, Names(pou));
        }

        /// <summary>Logged in with the chart open (the libraries IecSfc and Analyzation made by the libraries script into a
        /// repository of its own): the step cells watch the step flags, and a script reads the flags that the device holds.</summary>
        [Fact]
        public void LoggedInWithTheChartOpenTheChartAndAScriptReadTheStepFlags()
        {
            // Same setup as WithSfcLibraries in Part117, with its own repository name, so the two
            // tests remove only their own repository.
            string stFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sfclibs_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(stFolder);
            PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", stFolder);
            executor.ProvideObjectForScript("name", "Part118");
            // Starts as null so the finally block logs out and removes a gateway only if login got
            // as far as returning one.
            PELTELOR.ElreVia.Core.Online.IGateway gateway = null;
            try
            {
                executor.ExecuteFile(System.IO.Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
                Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
                ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
                ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
                ISFCStep init = factory.CreateStep();
                init.Name.Value.Value = "Init";
                init.InitStep = true;
                root.AppendElement(init);
                ISFCTransition trans = factory.CreateTransition();
                trans.Name.Value.Value = "TRUE";
                root.AppendElement(trans);
                ISFCJump jump = factory.CreateJump();
                jump.Name.Value.Value = "Start";
                root.AppendElement(jump);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                IEditorView view = _ef.Open(pou);
                // A step renamed in the chart has its time cell made under its former name.
                GfxEdControl chart = Descendants(view.Control).OfType<GfxEdControl>().Single();
                // After renaming the only step to Start, the jump that targets Start refers to an
                // existing step.
                Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepTextCell>().Single().DoEdit("Start");

                System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
                // The handler collects the text of every message added during login, which
                // includes the script's printed output; it is detached in finally so later
                // messages are not collected.
                PELTELOR.ElreVia.Core.Messages.MessageEventHandler handler = (category, message) => texts.Add(message.Text);
                SystemInstances.MessageStorage.MessageAdded += handler;
                try
                {
                    // The script prints the three values read from the device, separated by
                    // blanks.
                    gateway = Part061_Breakpoints.Login(_ef.P, "print(app.read_value('P.Start.x'), app.read_value('P.Start._x'), app.read_value('P.Start.t'))\n");
                }
                finally
                {
                    SystemInstances.MessageStorage.MessageAdded -= handler;
                }
                EditorFrame.Pump();

                // Start.x is FALSE, Start._x TRUE and Start.t T#0ms, printed as "FALSE TRUE
                // T#0ms".
                Assert.Contains("FALSE TRUE T#0ms", texts);
                // Once logged in, both the step cell and its time cell hold a reference to an
                // online variable, so they are watching device values.
                Assert.NotNull(Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCStepCell>().Single().OnlineVarRef);
                Assert.NotNull(Cells(chart.Cells).OfType<PELTELOR.ElreVia.SFCEditor.SFCMonitoringTextCell>().Single(c => c.Expression == "Start.t").OnlineVarRef);
            }
            finally
            {
                // Logout runs only if login returned a gateway; the repository and folder are
                // removed in any case.
                if (gateway != null)
                {
                    SystemInstances.OnlineMgr.GetApplication(_ef.P.Application).Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part118':\n        librarymanager.remove_repository(r, False)\n");
                System.IO.Directory.Delete(stFolder, true);
            }
        }

        /// <summary>
        /// Builds a program named stName whose root holds the given names in order, alternating
        /// step and transition, and stores it; the POU's guid is returned.
        /// </summary>
        Guid Chart(string stName, params string[] names)
        {
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, stName, Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM " + stName + "\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment segment = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            while (segment.ElementCount > 0)
                segment.RemoveElement(0);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            for (int i = 0; i < names.Length; i++)
            {
                // Even indexes become steps, odd ones transitions: ("Start", "x", "Fill") gives
                // step Start, transition x, step Fill.
                ISFCSegmentElement element = i % 2 == 0 ? (ISFCSegmentElement)factory.CreateStep() : factory.CreateTransition();
                segment.AppendElement(element);
                // The name is set after the element is appended to the segment.
                element.Name.Value.Value = names[i];
            }
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return pou;
        }

        [Fact]
        public void CompareCountsTheStepsOnlyTheRightChartHasAsAdditions()
        {
            Guid left = Chart("L", "Start", "x", "Fill");
            // The right chart adds transition y and step Drain after Fill, two elements the left
            // chart lacks.
            Guid right = Chart("R", "Start", "x", "Fill", "y", "Drain");
            // The SFC compare view computes its rows and totals with the editor's SFCDiff.
            Type tDiff = typeof(PELTELOR.ElreVia.SFCEditor.SFCEditor).Assembly.GetType("PELTELOR.ElreVia.SFCEditor.SFCDiff");
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // SFCDiff is created by reflection from the two stored implementations, left first,
            // with three flags all false.
            object diff = Activator.CreateInstance(tDiff, flags, null, new object[] {
                ((IPOUObject)_ef.P.Read(left).Object).Implementation, ((IPOUObject)_ef.P.Read(right).Object).Implementation, false, false, false }, null);
            // Calculate must run before the counts are read; the counts are not filled without it.
            tDiff.GetMethod("Calculate", flags).Invoke(diff, null);
            Func<string, int> count = stName => (int)tDiff.GetProperty(stName, flags).GetValue(diff);
            // The two extra elements, y and Drain, count as additions; nothing is deleted or
            // changed.
            Assert.Equal(2, count("AdditionsCount"));
            Assert.Equal(0, count("DeletionsCount"));
            Assert.Equal(0, count("ChangesCount"));
        }

        /// <summary>Taking the right side of a macro that only the left chart has removes the macro and keeps the elements after it.</summary>
        [Fact]
        public void MergingTheRightSideOfAMacroOnlyTheLeftChartHasKeepsTheElementsAfterIt()
        {
            Guid left = Chart("L", "Start", "x", "Fill");
            Guid right = Chart("R", "Start", "x", "Fill");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, left);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCMacro macro = factory.CreateMacro();
            ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root.InsertElement(1, macro);
            // The macro's segment gets one step, so the macro is not empty.
            macro.GetSegment().AppendElement(factory.CreateStep());
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Type tDiff = typeof(PELTELOR.ElreVia.SFCEditor.SFCEditor).Assembly.GetType("PELTELOR.ElreVia.SFCEditor.SFCDiff");
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            object diff = Activator.CreateInstance(tDiff, flags, null, new object[] {
                ((IPOUObject)_ef.P.Read(left).Object).Implementation, ((IPOUObject)_ef.P.Read(right).Object).Implementation, false, false, false }, null);
            tDiff.GetMethod("Calculate", flags).Invoke(diff, null);
            // Every virtual element is set to take the right side; the count is read through
            // reflection again on each pass.
            for (int i = 0; i < (int)tDiff.GetMethod("GetVirtualElementsCount", flags).Invoke(diff, null); i++)
                tDiff.GetMethod("SetAcceptState", flags).Invoke(diff, new object[] { i, PELTELOR.ElreVia.ProjectCompare.AcceptState.AcceptRight });

            // A fresh object for modification is taken, and ResultingObject writes the merged
            // chart into its implementation before SetObject stores it.
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, left);
            tDiff.GetMethod("ResultingObject", flags).Invoke(diff, new object[] { ((IPOUObject)mo.Object).Implementation });
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Removing the macro must leave the elements after it: Start, x, Fill, as in the right
            // chart.
            Assert.Equal(new[] { "Start", "x", "Fill" }, Names(left));
        }

        [Fact]
        public void EveryOptionPageShows_AndTheSfcEditorPageKeepsTheStepHeight()
        {
            // A user option key is opened or created, and the page's stored StepHeight value is
            // read back from it.
            IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("{A5B6F1B0-2F9C-4F65-8C7E-3D0E5C9B7A11}");
            try
            {
                using (OptionsDialog dialog = new OptionsDialog())
                {
                    dialog.Show();
                    // Every editor page is shown once, so a page that fails to show makes the test
                    // fail.
                    for (int i = 0; i < dialog.Editors.Count; i++)
                        dialog.ShowEditor(i);
                    // The page titled "SFC editor" is shown last, so its step height control is
                    // the one that gets found and changed.
                    dialog.ShowEditor(dialog.Editors.Select(e => e.Name).ToList().IndexOf("SFC editor"));
                    EditorFrame.Pump();
                    ((NumericUpDown)dialog.Controls.Find("_stepHeightNumeric", true).Single()).Value = 3;
                    // SavePages must report success before the stored value is checked.
                    Assert.True(dialog.SavePages());
                }
                // The value 3 set in the control must be stored under StepHeight in the key.
                Assert.Equal(3, key["StepHeight"]);
            }
            finally
            {
                // The value is deleted in finally, so the changed step height does not remain in
                // the user options after the test.
                key.DeleteValue("StepHeight");
            }
        }
    }
}
