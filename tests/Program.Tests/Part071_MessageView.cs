/*
 * Tests the Messages view, the build status field and the View > Messages command.
 * OpenMessagesView shows a frame made by the component manager, checks that the command is on a
 * menu, runs it and returns the active view. Tests add messages to the message storage under their
 * own categories. Pump polls until a condition holds or five seconds pass, and Rows and Button
 * read the view's list and tool strip. The last two tests run the command in an EditorFrame to
 * check which view stays in front, and which one closes, once editors are open too.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 071, the Messages view: opened in the frame by its View > Messages command, it lists the
    /// messages of the storage's category, filters them by severity and clears the category; its status
    /// field counts the build errors and warnings.
    /// </summary>
    public class Part071_MessageView : IDisposable
    {
        private static readonly Guid GUID_MAINFRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");
        private static readonly Guid GUID_VIEWMESSAGESCOMMAND = new Guid("{AC4E98FE-8FF9-4055-8002-93A451800bac}");
        private static readonly Guid GUID_STATUSFIELD = new Guid("{667B60A8-A00F-4DD7-AF54-AF3B7582E3CF}");
        private static readonly Guid GUID_BUILDMESSAGECATEGORY = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");

        /// <summary>
        /// Two categories with their own type GUIDs let the list test and the filter test each add
        /// messages under a category of their own.
        /// </summary>
        [TypeGuid("{4C0D7B0E-5A71-4F4B-9E0C-07100000A001}")]
        private class ListCategory : IMessageCategory
        {
            public string Text { get { return "Part071 list"; } }
        }

        [TypeGuid("{4C0D7B0E-5A71-4F4B-9E0C-07100000A002}")]
        private class FilterCategory : IMessageCategory
        {
            public string Text { get { return "Part071 filter"; } }
        }

        /// <summary>
        /// Carries only a text and a severity; the other members return fixed values: -1 for
        /// project handle and position, Guid.Empty and a length of 0.
        /// </summary>
        private class Message : IMessage
        {
            public Message(string stText, Severity severity)
            {
                Text = stText;
                Severity = severity;
            }

            public string Text { get; private set; }
            public Severity Severity { get; private set; }
            public int ProjectHandle { get { return -1; } }
            public Guid ObjectGuid { get { return Guid.Empty; } }
            public long Position { get { return -1; } }
            public short Length { get { return 0; } }
        }

        private MainFrame _frame;

        public Part071_MessageView()
        {
            Platform.Start();
        }

        public void Dispose()
        {
            // Only a frame that a test opened is removed; the engine's frame is cleared before
            // disposing it.
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
        }

        /// <summary>
        /// Returns as soon as done() is true or after 5000 ms; a timeout does not fail, so the
        /// assertion that follows reports it.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Shows the frame and opens the Messages view with its command, as View > Messages does.</summary>
        private IView OpenMessagesView()
        {
            _frame = (MainFrame)ComponentManager.Singleton.CreateInstance(GUID_MAINFRAME);
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(GUID_VIEWMESSAGESCOMMAND);
            // Passes only if some top-level menu has an item whose Tag is of the command's type,
            // that is, the command is reachable from the menus.
            Assert.Contains(_frame.Menus, m => m.DropDownItems.OfType<ToolStripMenuItem>().Any(i => i.Tag != null && i.Tag.GetType() == command.GetType()));
            // Runs the command with its default batch arguments; afterwards the Messages view is
            // expected to be the frame's active view.
            command.ExecuteBatch(command.CreateBatchArguments());
            IView view = _frame.ActiveView;
            Assert.NotNull(view);
            Application.DoEvents();
            return view;
        }

        private static T Find<T>(Control control) where T : Control
        {
            // Depth-first in child order: a child of type T wins before its own descendants are
            // searched; null when none is found.
            foreach (Control child in control.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static ToolStripItem Button(IView view, string stName)
        {
            // The name indexer of the item collection returns null for an unknown name, so a wrong
            // name fails later with a null reference.
            return Find<ToolStrip>(view.Control).Items[stName];
        }

        /// <summary>The texts of the listed messages, as the first column shows them.</summary>
        private static string[] Rows(IView view)
        {
            TreeTableView list = Find<TreeTableView>(view.Control);
            // Each row's first cell must hold IconLabelTreeTableViewCellData, or the cast throws.
            return list.Nodes.Select(n => ((IconLabelTreeTableViewCellData)n.CellValues[0]).Label).ToArray();
        }

        [Fact]
        public void MessagesViewListsAnAddedMessageAndClearEmptiesItsCategory()
        {
            IView view = OpenMessagesView();
            ListCategory category = new ListCategory();
            SystemInstances.MessageStorage.AddMessage(category, new Message("Part071 first", Severity.Error));
            Pump(() => Rows(view).Contains("Part071 first"));
            Assert.Equal(new[] { "Part071 first" }, Rows(view));

            Button(view, "_deleteButton").PerformClick();
            Pump(() => Rows(view).Length == 0);
            Assert.Empty(Rows(view));
            // The storage may answer null for an emptied category, so null is treated as no
            // messages.
            Assert.Empty(SystemInstances.MessageStorage.GetMessages(category) ?? new IMessage[0]);
        }

        [Fact]
        public void ErrorsButtonHidesTheErrorsButKeepsTheirCount()
        {
            IView view = OpenMessagesView();
            FilterCategory category = new FilterCategory();
            // The last but one test adds a warning to this same category, so it is cleared first
            // to get exactly two rows.
            SystemInstances.MessageStorage.ClearMessages(category);
            SystemInstances.MessageStorage.AddMessage(category, new Message("Part071 error", Severity.Error));
            SystemInstances.MessageStorage.AddMessage(category, new Message("Part071 warning", Severity.Warning));
            // Waits for both rows and for the errors button to show a count beginning with 1.
            Pump(() => Rows(view).Length == 2 && Button(view, "_showErrorsButton").Text.StartsWith("1"));

            Button(view, "_showErrorsButton").PerformClick();
            // Hiding errors takes effect at once, with no pumping: only the warning stays listed.
            Assert.Equal(new[] { "Part071 warning" }, Rows(view));
            Pump(() => !((ToolStripButton)Button(view, "_showErrorsButton")).Checked);
            // The button is unchecked now, yet its text still counts the one hidden error.
            Assert.StartsWith("1", Button(view, "_showErrorsButton").Text);
        }

        [Fact]
        public void StatusFieldNeedsRedrawWhenTheBuildErrorsChange()
        {
            IOwnerDrawnStatusField field = (IOwnerDrawnStatusField)ComponentManager.Singleton.CreateInstance(GUID_STATUSFIELD);
            IMessageCategory build = (IMessageCategory)ComponentManager.Singleton.CreateInstance(GUID_BUILDMESSAGECATEGORY);
            SystemInstances.MessageStorage.ClearMessages(build);
            // The field needs drawing before its first Draw, and Draw clears the flag.
            Assert.True(field.NeedsRedraw);
            using (Bitmap bitmap = new Bitmap(300, 22))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                field.Draw(g, new Rectangle(0, 0, 300, 22));
                Assert.False(field.NeedsRedraw);
                // A text message is no error nor warning: nothing to draw again.
                SystemInstances.MessageStorage.AddMessage(build, new Message("Part071 note", Severity.Text));
                Assert.False(field.NeedsRedraw);
                SystemInstances.MessageStorage.AddMessage(build, new Message("Part071 build error", Severity.Error));
                Assert.True(field.NeedsRedraw);
            }
            // Checks that the tool tip's last line reads OK, even with the error added above.
            Assert.EndsWith("OK" + Environment.NewLine, field.ToolTipText);
            // Clears the build category so other tests start from no build messages.
            SystemInstances.MessageStorage.ClearMessages(build);
        }

        [Fact]
        public void ViewMessagesRefusesArgumentsAndABatchWithoutFrame()
        {
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(GUID_VIEWMESSAGESCOMMAND);
            Assert.Equal(new[] { "view", "messages" }, command.BatchCommand);
            // One argument is too many: the command takes none, and throws
            // BatchTooManyArgumentsException.
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "x" }));
            IFrame frame = SystemInstances.Engine.Frame;
            SystemInstances.Engine.Frame = null;
            try
            {
                // Without a frame the command throws BatchInteractiveException instead of opening
                // anything; the frame is restored in finally so later tests still have one.
                Assert.Throws<BatchInteractiveException>(() => command.ExecuteBatch(new string[0]));
            }
            finally
            {
                SystemInstances.Engine.Frame = frame;
            }
        }

        /// <summary>A message added with the Messages view open behind an editor leaves the editor in front.</summary>
        [Fact]
        public void AMessageAddedLeavesTheEditorInFrontOfTheOpenMessagesView()
        {
            using (EditorFrame f = new EditorFrame())
            {
                ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(GUID_VIEWMESSAGESCOMMAND);
                // The Messages view is opened before the editor, so it stays open behind it when
                // the message arrives.
                command.ExecuteBatch(command.CreateBatchArguments());
                IEditorView editor = f.Open(f.P.AddPou("Counter", "PROGRAM Counter\nVAR\nEND_VAR"));
                SystemInstances.MessageStorage.AddMessage(new FilterCategory(), new Message("Part071 behind", Severity.Warning));
                EditorFrame.Pump();
                Assert.Same(editor, f.Frame.ActiveView);
            }
        }

        [Fact]
        public void WindowCloseWithTheMessagesInFrontClosesTheEditorNotTheView()
        {
            using (EditorFrame f = new EditorFrame())
            {
                IEditorView editor = f.Open(f.P.AddPou("Counter", "PROGRAM Counter\nVAR\nEND_VAR"));
                ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(GUID_VIEWMESSAGESCOMMAND);
                command.ExecuteBatch(command.CreateBatchArguments());
                IView messages = f.Frame.ActiveView;
                Assert.NotSame(editor, messages);

                // Clicks the Window menu item with the Ctrl+F4 shortcut while the Messages view is
                // active; afterwards no editor view is left, but the Messages view is still
                // visible and is closed by hand.
                f.Frame.Menus.Single(m => m.Text == "Window").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.ShortcutKeys == (Keys.Control | Keys.F4)).PerformClick();
                EditorFrame.Pump();

                Assert.Empty(f.Frame.GetEditorViews());
                Assert.Equal(ViewVisibility.Visible, f.Frame.GetVisibility(messages));
                f.Frame.CloseView(messages);
            }
        }
    }
}
