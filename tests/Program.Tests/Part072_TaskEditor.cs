/*
 * Drives a task's editor through its real controls. Each test builds a project with PLC_PRG and a
 * cyclic MainTask through AddMainTask, opens the task in the frame _f, and reaches private
 * controls by field name through TaskEditorFrame.Field. It then acts on those controls and pumps
 * window messages so the editor reacts. Results are checked on the controls and on the task object
 * read back from the project, sometimes after closing the page or reopening the project. xUnit
 * creates a new instance of the class for every test, so each test gets its own frame, which
 * Dispose releases.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.TaskConfig;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 072 TaskEditor: a task's editor (kind, priority, interval, POU calls through the input
    /// assistant) in the main frame.
    /// </summary>
    public class Part072_TaskEditor : IDisposable
    {
        /// <summary>
        /// Created anew for every test, because xUnit constructs the class once per test method;
        /// Dispose releases it afterwards.
        /// </summary>
        readonly TaskEditorFrame _f = new TaskEditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        /// <summary>Task Configuration with MainTask: cyclic, t#10ms, priority 1, no call yet; and PLC_PRG.</summary>
        private Guid AddMainTask()
        {
            // PLC_PRG is added before the task so that the input assistant has a program to offer
            // when a call is added later.
            _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG VAR x : INT; END_VAR");
            // Adding the configuration also gives it a child named Task, which the next line finds
            // by that name and renames.
            Guid config = _f.P.Add(TaskProject.TaskConfigFactory, _f.P.Application, "Task Configuration");
            Guid task = _f.P.Child(config, "Task");
            SystemInstances.ObjectMgr.RenameObject(_f.P.Project.Handle, task, "MainTask");
            // Edits are made on the object handed out for modification and are stored only by
            // SetObject below; without that call the task keeps its defaults.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.KindOf = KindOfTask.Cyclic;
            // Interval and priority are stored as text, in the form typed into the editor, not as
            // numbers.
            taskObject.Interval = "t#10ms";
            taskObject.Priority = "1";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return task;
        }

        private static UserControl TaskWindow(IEditorView view)
        {
            // Reads the view's private field by name, so renaming _taskWindow breaks every test
            // here.
            return TaskEditorFrame.Field<UserControl>(view, "_taskWindow");
        }

        [Fact]
        public void PriorityOutOfTheTargetsRangeShowsTheMessageBesideTheBox()
        {
            UserControl window = TaskWindow(_f.Open(AddMainTask()));
            TextBox priority = TaskEditorFrame.Field<TextBox>(window, "tbPriority");
            ErrorProvider errors = TaskEditorFrame.Field<ErrorProvider>(window, "errorProvider");
            // Starting state: the box shows the stored priority 1 and carries no error message.
            Assert.Equal("1", priority.Text);
            Assert.Equal(string.Empty, errors.GetError(priority));

            // A priority of 99 lies outside the target's range; setting Text raises the box's
            // change handling.
            priority.Text = "99";
            // The error shows up only once the queued window messages have been processed.
            EditorFrame.Pump();

            Assert.Equal("Priority out of range", errors.GetError(priority));
            // The error icon sits to the right of the box.
            Assert.Equal(ErrorIconAlignment.MiddleRight, errors.GetIconAlignment(priority));
        }

        /// <summary>Window > Close, as the frame's menu gives it, on the page in front.</summary>
        private void CloseFrontPage()
        {
            // Single throws if the Window menu or its Close item is missing or appears twice, so a
            // change of menu text fails the test here.
            _f.Frame.Menus.Single(m => m.Text == "Window").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Close").PerformClick();
            EditorFrame.Pump();
        }

        [Fact]
        public void IntervalTypedIntoTheCyclicTasksBoxIsKeptAfterClosing_AnEventTaskShowsItsEventBox()
        {
            Guid task = AddMainTask();
            UserControl window = TaskWindow(_f.Open(task));
            Panel interval = TaskEditorFrame.Field<Panel>(window, "_typeIntervalPanel");
            // A cyclic task shows the interval panel, and the panel accepts input.
            Assert.True(interval.Visible && interval.Enabled, "the interval box of a cyclic task is shown and takes typing");
            UserControl time = TaskEditorFrame.Field<UserControl>(window, "_iecInterval");
            ((TextBox)time.GetType().GetProperty("textBox").GetValue(time, null)).Text = "t#20ms";
            // The stored interval is checked only after the page is closed, so the test covers
            // that closing the page keeps the typed t#20ms.
            CloseFrontPage();
            // No editor view remains once Close has run.
            Assert.Empty(_f.Frame.GetEditorViews());
            Assert.Equal("t#20ms", _f.P.Read<ITaskObject>(task).Interval);

            // The kind is changed outside the editor before reopening, which shows which panel the
            // editor picks for an event task.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, task);
            ((ITaskObject)mo.Object).KindOf = KindOfTask.Event;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            window = TaskWindow(_f.Open(task));
            Panel eventBox = TaskEditorFrame.Field<Panel>(window, "_typeEventPanel");
            Assert.True(eventBox.Visible && eventBox.Enabled, "the event box of an event task is shown and takes typing");
            // For an event task the interval panel is hidden.
            Assert.False(TaskEditorFrame.Field<Panel>(window, "_typeIntervalPanel").Visible);
        }

        [Fact]
        public void AnExternalEventTaskShowsItsStoredEventThatTheTargetDoesNotList()
        {
            // The stored name MyEvent is not among the target's events, yet the combo box shows it
            // as text and the task keeps it after the editor opens.
            Guid task = AddMainTask();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, task);
            ((ITaskObject)mo.Object).KindOf = KindOfTask.ExternalEvent;
            ((ITaskObject)mo.Object).ExternalEvent = "MyEvent";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            UserControl window = TaskWindow(_f.Open(task));

            Assert.Equal("MyEvent", TaskEditorFrame.Field<ComboBox>(window, "_cbExternalEvent").Text);
            Assert.Equal("MyEvent", _f.P.Read<ITaskObject>(task).ExternalEvent);
        }

        [Fact]
        public void CallOfPLC_PRGPickedInTheInputAssistantIsKeptAfterReopening()
        {
            Guid task = AddMainTask();
            UserControl window = TaskWindow(_f.Open(task));
            // Set inside the dialog callback so that the offered names can be checked after the
            // dialog has returned.
            string[] offered = null;
            // The first delegate acts on the input assistant dialog; the second delegate, which
            // clicks the add-call button, is what opens it.
            TaskEditorFrame.WithDialog("InputAssistantDialog", dialog =>
            {
                // Switches to the dialog's second tab, whose category and item views are used
                // below.
                TaskEditorFrame.Field<TabControl>(dialog, "_tabControl").SelectedIndex = 1;
                // With the structured view off, the items are read from the top level of
                // items.Nodes below.
                TaskEditorFrame.Field<CheckBox>(dialog, "_structuredViewCheckBox").Checked = false;
                TreeTableView categories = TaskEditorFrame.Field<TreeTableView>(dialog, "_categoryView");
                foreach (TreeTableViewNode node in categories.Nodes)
                    node.Selected = ((IInputAssistantCategory)categories.GetModelNode(node).GetType().GetProperty("Category").GetValue(categories.GetModelNode(node), null)).Name == "Programs";
                // Lets the item view refill for the chosen category before it is read.
                Application.DoEvents();
                TreeTableView items = TaskEditorFrame.Field<TreeTableView>(dialog, "_itemsView");
                Func<TreeTableViewNode, string> name = n => ((IInputAssistantItem)items.GetModelNode(n).GetType().GetProperty("Item").GetValue(items.GetModelNode(n), null)).Name;
                offered = items.Nodes.Select(name).ToArray();
                // First throws if PLC_PRG is not offered, which fails the test inside the dialog.
                items.Nodes.First(n => name(n) == "PLC_PRG").Selected = true;
                // Arguments are turned off before OK; the call list afterwards shows just PLC_PRG.
                TaskEditorFrame.Field<CheckBox>(dialog, "_argumentsCheckBox").Checked = false;
                Application.DoEvents();
                Assert.True(TaskEditorFrame.Field<Button>(dialog, "_okButton").Enabled, "OK enabled for PLC_PRG");
                TaskEditorFrame.Field<Button>(dialog, "_okButton").PerformClick();
                Application.DoEvents();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }, () => TaskEditorFrame.Field<ToolStripButton>(window, "_addPOUCallButton").PerformClick());
            Assert.Contains("PLC_PRG", offered);
            TreeTableView calls = TaskEditorFrame.Field<TreeTableView>(window, "_treeTableView");
            // Exactly one call, shown by its name in the first column.
            Assert.Equal(new[] { "PLC_PRG" }, calls.Nodes.Select(n => n.CellValues[0]).ToArray());

            // Reopening makes the reads below check what the project holds after being opened
            // again, not the editor's state.
            _f.P.Reopen();

            ITaskObject kept = _f.P.Read<ITaskObject>(task);
            Assert.Equal(KindOfTask.Cyclic, kept.KindOf);
            Assert.Equal("t#10ms", kept.Interval);
            Assert.Equal("1", kept.Priority);
            // POUs holds exactly one entry, the PLC_PRG program.
            Assert.Equal("PLC_PRG", kept.POUs.Cast<IPouObject>().Single().Name);
        }

        /// <summary>
        /// Counts TimeChangedEvent calls; it starts at 0 in each test because every test gets a new
        /// instance.
        /// </summary>
        int _asked;

        /// <summary>Refuses a time change as for a read-only task; gives in after a few calls, so that a loop ends.</summary>
        void RefuseTimeChange(Control sender, object e)
        {
            // Cancels calls 1 to 4 and lets call 5 onward pass, so a take-back that asked again
            // each time would stop after five rounds instead of looping; Cancel is set by
            // reflection on whatever args type the event passes.
            if (++_asked < 5)
                e.GetType().GetProperty("Cancel").SetValue(e, true, null);
        }

        [Fact]
        public void AUnitChangeThatIsRefusedIsTakenBackWithoutAskingAgain()
        {
            UserControl window = TaskWindow(_f.Open(AddMainTask()));
            // Only the type is taken from the editor's control; a fresh instance is built and
            // disposed by the using block.
            Type timeInput = TaskEditorFrame.Field<UserControl>(window, "_iecInterval").GetType();
            using (UserControl time = (UserControl)Activator.CreateInstance(timeInput))
            {
                // Start state: 10 ms, with microseconds allowed.
                timeInput.GetProperty("SupportMicroseconds").SetValue(time, true, null);
                timeInput.GetProperty("Time").SetValue(time, "10", null);
                timeInput.GetProperty("Unit").SetValue(time, "ms", null);
                System.Reflection.EventInfo changed = timeInput.GetEvent("TimeChangedEvent");
                // Binds the private RefuseTimeChange to the event's own delegate type through
                // reflection.
                changed.AddEventHandler(time, Delegate.CreateDelegate(changed.EventHandlerType, this,
                    GetType().GetMethod("RefuseTimeChange", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)));
                ComboBox unit = (ComboBox)timeInput.GetProperty("comboBox").GetValue(time, null);

                // Choosing another unit raises TimeChangedEvent, and the handler cancels that
                // change.
                unit.SelectedIndex = 1;

                // Asked exactly once: taking the unit back does not raise the event a second time.
                Assert.Equal(1, _asked);
                // Both the Unit property and the combo box text are back at ms.
                Assert.Equal("ms", timeInput.GetProperty("Unit").GetValue(time, null));
                Assert.Equal("ms", unit.Text);
            }
        }
    }
}
