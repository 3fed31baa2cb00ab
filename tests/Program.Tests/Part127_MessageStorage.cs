/*
 * Tests the program's shared message storage. Messages are stored per category type, identified by
 * the type's TypeGuid attribute, so separate instances of one category class share a list. A class
 * without the attribute is refused. The storage lives for the whole process, so each test uses its
 * own category type and clears it first where earlier adds could remain. The last test runs the
 * program as a separate process to check where script output ends up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 127, the message storage: the program's SystemInstances.MessageStorage keeps messages by
    /// category (keyed by the category's [PELTELOR.ElreVia.Core.Components.TypeGuid]), filters them by severity, clears a category
    /// and raises its events; in the console start the program writes each added message out.
    /// </summary>
    public class Part127_MessageStorage
    {
        /// <summary>
        /// Each test category has its own TypeGuid, so messages added by one test never appear in
        /// another's list.
        /// </summary>
        [PELTELOR.ElreVia.Core.Components.TypeGuid("{206E44E9-BA89-4C5D-909A-4C89D6ACB396}")]
        private class EventsCategory : IMessageCategory
        {
            public string Text { get { return "Part127 events"; } }
        }

        [PELTELOR.ElreVia.Core.Components.TypeGuid("{B003D0A4-A8A4-4E0B-8525-62F16303EE3B}")]
        private class FilterCategory : IMessageCategory
        {
            public string Text { get { return "Part127 filter"; } }
        }

        [PELTELOR.ElreVia.Core.Components.TypeGuid("{6A3D8421-CCAC-40B7-9B41-A08FA8502D4C}")]
        private class SharedCategory : IMessageCategory
        {
            public string Text { get { return "Part127 shared"; } }
        }

        /// <summary>
        /// Has no TypeGuid attribute, and the storage refuses it.
        /// </summary>
        private class UnusedCategory : IMessageCategory
        {
            public string Text { get { return "Part127 without type GUID"; } }
        }

        /// <summary>
        /// Minimal IMessage with fixed position data (project handle -1, empty Guid, position -1,
        /// length 0); only the text and severity vary.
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

        /// <summary>
        /// Records the event calls in the order they fire. A new test instance starts with an empty
        /// list.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        private static IMessageStorage Storage
        {
            get
            {
                // The platform is started before every access, so the storage is available
                // whichever test runs first.
                Platform.Start();
                return SystemInstances.MessageStorage;
            }
        }

        private void OnCategoryAdded(IMessageCategory category) { _events.Add("category " + category.Text); }
        private void OnMessagesCleared(IMessageCategory category) { _events.Add("cleared " + category.Text); }
        private void OnMessageAdded(IMessageCategory category, IMessage message) { _events.Add("message " + message.Text); }

        [Fact]
        public void AddedMessageIsKeptAndClearedByItsCategory()
        {
            IMessageStorage storage = Storage;
            Assert.Equal("PELTELOR.ElreVia.MessageStorage.MessageStorage", storage.GetType().FullName);
            IMessageCategory category = new EventsCategory();
            Message first = new Message("first", Severity.Error);
            Message second = new Message("second", Severity.Info);
            // Handlers are attached before the first add and removed in finally, so a failing
            // assert does not leave them recording events raised by other tests.
            storage.CategoryAdded += OnCategoryAdded;
            storage.MessageAdded += OnMessageAdded;
            storage.MessagesCleared += OnMessagesCleared;
            try
            {
                storage.AddMessage(category, first);
                storage.AddMessage(category, second);
                Assert.Contains(category, storage.Categories);
                // Messages come back in the order they were added.
                Assert.Equal(new IMessage[] { first, second }, storage.GetMessages(category));

                storage.ClearMessages(category);
                Assert.Empty(storage.GetMessages(category));
                // Clearing empties the list but keeps the category registered.
                Assert.Contains(category, storage.Categories);
            }
            finally
            {
                storage.CategoryAdded -= OnCategoryAdded;
                storage.MessageAdded -= OnMessageAdded;
                storage.MessagesCleared -= OnMessagesCleared;
            }
            // CategoryAdded fires once, before the first MessageAdded, even though two messages
            // were added.
            Assert.Equal(new[] { "category Part127 events", "message first", "message second", "cleared Part127 events" }, _events);
        }

        [Fact]
        public void MessagesAreFilteredByAnyOfTheSeverities()
        {
            IMessageStorage storage = Storage;
            IMessageCategory category = new FilterCategory();
            // Clears first so the test starts from an empty list.
            storage.ClearMessages(category);
            Message error = new Message("error", Severity.Error);
            Message warning = new Message("warning", Severity.Warning);
            Message text = new Message("text", Severity.Text);
            storage.AddMessage(category, error);
            storage.AddMessage(category, warning);
            storage.AddMessage(category, text);

            // Severity works as flags: a message is returned if its severity is any of the given
            // ones. Error|Warning yields error and warning in added order.
            Assert.Equal(new IMessage[] { error, warning }, storage.GetMessages(category, Severity.Error | Severity.Warning));
            Assert.Equal(new IMessage[] { text }, storage.GetMessages(category, Severity.Text));
            Assert.Empty(storage.GetMessages(category, Severity.FatalError | Severity.Info));
            // Without a filter, all three messages are returned.
            Assert.Equal(3, storage.GetMessages(category).Length);
        }

        [Fact]
        public void CategoryObjectsOfOneTypeShareOneList()
        {
            IMessageStorage storage = Storage;
            IMessageCategory one = new SharedCategory();
            // A second, distinct instance of the same category class.
            IMessageCategory other = new SharedCategory();
            storage.ClearMessages(one);
            storage.AddMessage(one, new Message("by one", Severity.Warning));
            storage.AddMessage(other, new Message("by other", Severity.Warning));

            // Both messages are in one list, reached through either instance.
            Assert.Equal(new[] { "by one", "by other" }, storage.GetMessages(one).Select(m => m.Text).ToArray());
            // Only one of the two instances is listed as a category.
            Assert.Single(storage.Categories.OfType<SharedCategory>());

            storage.ClearMessages(other);
            // Clearing through the other instance empties the same list.
            Assert.Empty(storage.GetMessages(one));
        }

        [Fact]
        public void CategoryWithoutTypeGuidOrMissingArgumentsAreRefused()
        {
            IMessageStorage storage = Storage;
            Message message = new Message("x", Severity.Error);

            // A category without TypeGuid is refused both when adding and when reading.
            Assert.Throws<ArgumentException>(() => storage.AddMessage(new UnusedCategory(), message));
            Assert.Throws<ArgumentException>(() => storage.GetMessages(new UnusedCategory()));
            Assert.Throws<ArgumentNullException>(() => storage.AddMessage(null, message));
            Assert.Throws<ArgumentNullException>(() => storage.AddMessage(new FilterCategory(), null));
            // The refused category was never registered.
            Assert.DoesNotContain(storage.Categories, c => c is UnusedCategory);
        }

        [Fact]
        public void ScriptMessageOfAConsoleRunReachesTheConsole()
        {
            // Unique script path. The script prints 6*7 to standard output and writes a line to
            // standard error.
            string stScript = Path.Combine(Path.GetTempPath(), "part127_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stScript, "import sys\nprint('part127 ' + str(6*7))\nsys.stderr.write('part127 problem\\n')\n");

            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            // The script's output is a script text message: bare on standard output. Its error
            // output is a script error message: on standard error with category and severity.
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Contains("part127 42", run.Output);
            // The error text reaches standard error only, prefixed with its severity.
            Assert.DoesNotContain("part127 problem", run.Output);
            Assert.Contains(": Error: part127 problem", run.Error);
        }
    }
}
