/*
 * Tests the option storage by saving option trees to a stream with Save and reading them back with
 * Load. This is done both within one process and across a separate run of the program. The tests
 * also check how change events are batched between BeginUpdate and EndUpdate. Most tests get their
 * own storage from NewStorage, so their keys and handlers stay out of the shared
 * SystemInstances.OptionStorage. Only the restart test uses the shared instance, and it first
 * redirects the configuration folder and cleans up afterwards. Each subscribed handler is kept
 * reachable with GC.KeepAlive until the event assertions have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 015, the option storage (SystemInstances.OptionStorage): option trees saved and loaded
    /// with the XML archive of part 105, kept across runs of the program, change events batched.
    /// </summary>
    public class Part015_OptionStorage
    {
        /// <summary>
        /// Type id that NewStorage passes to CreateInstance to get a separate option storage
        /// instance.
        /// </summary>
        private static readonly Guid OptionStorageGuid = new Guid("{E34814C3-777F-43da-9828-BD1014776EB8}");

        /// <summary>A second option storage, made by the component manager as the program makes the first.</summary>
        private static IOptionStorage2 NewStorage()
        {
            // The platform is started before the component manager singleton is asked for an
            // instance.
            Platform.Start();
            return (IOptionStorage2)ComponentManager.Singleton.CreateInstance(OptionStorageGuid);
        }

        /// <summary>
        /// Serializes only the User root into memory. The bytes are written to the engine's option
        /// file in one test and fed to Load on another storage in others.
        /// </summary>
        private static byte[] SaveUser(IOptionStorage storage)
        {
            MemoryStream stream = new MemoryStream();
            storage.Save(OptionRoot.User, stream);
            return stream.ToArray();
        }

        [Fact]
        public void OptionIsReadBackAfterRestartOfTheProgram()
        {
            Platform.Start();
            // The old value is saved so that the finally block can restore XDG_CONFIG_HOME. The
            // new value is a uniquely named temp folder, so the engine's user option file lands
            // there, as the StartsWith check below confirms.
            string stOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string stConfig = Path.Combine(Path.GetTempPath(), "part015-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stConfig);
            try
            {
                // Writes into the shared storage, because that is what gets saved to the engine's
                // file. The finally block deletes the Part015 key again.
                IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("Part015");
                key["Greeting"] = "hello";
                key.CreateSubKey("Editor")["TabWidth"] = 4;

                // Saved to the engine's user option file, as the engine saves it at shutdown.
                string stFile = ((IEngine7)SystemInstances.Engine).GetUserOptionFilePath(Environment.UserName);
                Assert.StartsWith(stConfig, stFile);
                Directory.CreateDirectory(Path.GetDirectoryName(stFile));
                File.WriteAllBytes(stFile, SaveUser(SystemInstances.OptionStorage));

                // The program loads the file at its start and saves its options again at its end:
                // the file is new, and holds the option only if the program read it.
                DateTime old = new DateTime(2000, 1, 1);
                // Moving the write time far back lets the check after the run tell whether the
                // program rewrote the file.
                File.SetLastWriteTimeUtc(stFile, old);
                Platform.Run run = Platform.RunProgram(120000, "--noUI", "--profile=\"Standard\"");
                // The run must exit with code 0; if it does not, the failure message carries the
                // program's output and error text.
                Assert.True(run.ExitCode == 0, run.Output + run.Error);
                Assert.True(File.GetLastWriteTimeUtc(stFile) > old);

                // The file is read into a fresh storage, so values this test left in the shared
                // storage cannot satisfy the assertions.
                IOptionStorage2 storage = NewStorage();
                using (FileStream stream = File.OpenRead(stFile))
                    storage.Load(OptionRoot.User, stream);
                IOptionKey read = storage.GetRootKey(OptionRoot.User).OpenSubKey("Part015");
                Assert.NotNull(read);
                Assert.Equal("hello", read["Greeting"]);
                // Assert.Equal compares 4 with the returned object through object equality, so it
                // passes only if the value comes back as an int rather than another numeric type
                // or text.
                Assert.Equal(4, read.OpenSubKey("Editor")["TabWidth"]);
            }
            finally
            {
                // Runs even when an assertion fails. It removes the key from the shared storage,
                // restores the environment variable and deletes the temp folder.
                SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).DeleteSubKey("Part015");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stOldConfig);
                if (Directory.Exists(stConfig))
                    Directory.Delete(stConfig, true);
            }
        }

        [Fact]
        public void EventsOfABatchGoOutOnceAtItsEnd()
        {
            IOptionStorage2 storage = NewStorage();
            List<string> events = new List<string>();
            OptionEventHandler created = (s, e) => events.Add("created " + e.OptionKey.Name + " " + e.Value);
            OptionEventHandler changed = (s, e) => events.Add("changed " + e.OptionKey.Name + " " + e.Value);
            storage.OptionCreated += created;
            storage.OptionChanged += changed;

            // Outside a batch, a new value at once raises OptionCreated and then OptionChanged,
            // each carrying the key name and the value name.
            IOptionKey key = storage.GetRootKey(OptionRoot.Machine).CreateSubKey("K");
            key["A"] = 1;
            Assert.Equal(new[] { "created K A", "changed K A" }, events);

            events.Clear();
            // Batches nest: after two begins, the first EndUpdate raises nothing, and the queued
            // events go out only at the outer end.
            storage.BeginUpdate();
            storage.BeginUpdate();
            key["A"] = 2;
            key["B"] = 3;
            storage.EndUpdate();
            Assert.Empty(events);
            storage.EndUpdate();
            // Queued per key: the value names are lost and the repeats collapse.
            Assert.Equal(new[] { "created K ", "changed K " }, events);
            GC.KeepAlive(created);
            GC.KeepAlive(changed);

            // With the nesting back at zero, one more EndUpdate is rejected.
            Assert.Throws<InvalidOperationException>(() => storage.EndUpdate());
        }

        /// <summary>A handler that runs a batch of its own while the end of a batch raises its events gets each event once.</summary>
        [Fact]
        public void AHandlersOwnBatchDoesNotRaiseTheQueuedEventsAgain()
        {
            IOptionStorage2 storage = NewStorage();
            IOptionKey key = storage.GetRootKey(OptionRoot.Machine).CreateSubKey("K");
            List<string> events = new List<string>();
            bool bNested = false;
            OptionEventHandler created = (s, e) =>
            {
                events.Add("created " + e.OptionKey.Name);
                // The flag limits the handler's own BeginUpdate and EndUpdate pair to the first
                // event. The expected list then shows that this inner end, run while the outer
                // queue is being raised, adds no second copy of the queued events.
                if (!bNested)
                {
                    bNested = true;
                    storage.BeginUpdate();
                    storage.EndUpdate();
                }
            };
            OptionEventHandler changed = (s, e) => events.Add("changed " + e.OptionKey.Name);
            storage.OptionCreated += created;
            storage.OptionChanged += changed;

            storage.BeginUpdate();
            key["A"] = 1;
            storage.EndUpdate();
            Assert.Equal(new[] { "created K", "changed K" }, events);
            GC.KeepAlive(created);
            GC.KeepAlive(changed);
        }

        [Fact]
        public void LoadReplacesTheRootAndReportsOldAndNewValues()
        {
            // The archive comes from another storage, so the target storage can learn of New only
            // through Load.
            IOptionStorage2 source = NewStorage();
            source.GetRootKey(OptionRoot.User).CreateSubKey("New")["X"] = "x";
            byte[] data = SaveUser(source);

            IOptionStorage2 storage = NewStorage();
            storage.GetRootKey(OptionRoot.User).CreateSubKey("Old")["Y"] = "y";
            List<string> events = new List<string>();
            OptionEventHandler deleted = (s, e) => events.Add("deleted " + e.OptionKey.Name);
            OptionEventHandler created = (s, e) => events.Add("created " + e.OptionKey.Name);
            storage.OptionDeleted += deleted;
            storage.OptionCreated += created;

            // Load replaces the whole User root. Old, which is absent from the archive, is
            // reported deleted and New created; the assertions check only that these events occur,
            // not their order or number.
            storage.Load(OptionRoot.User, new MemoryStream(data));

            IOptionKey root = storage.GetRootKey(OptionRoot.User);
            Assert.Equal(new[] { "New" }, root.SubKeyNames);
            Assert.Equal("x", root.OpenSubKey("New")["X"]);
            Assert.Contains("deleted Old", events);
            Assert.Contains("created New", events);
            GC.KeepAlive(deleted);
            GC.KeepAlive(created);

            // Keys loaded belong to the storage: a change raises its event.
            events.Clear();
            root.OpenSubKey("New")["Z"] = 1;
            Assert.Equal(new[] { "created New" }, events);
        }

        [Fact]
        public void BrokenArchiveFailsTheLoadAndKeepsTheRoot()
        {
            IOptionStorage2 storage = NewStorage();
            storage.GetRootKey(OptionRoot.User)["Kept"] = true;

            // Not XML, and an archive whose root is no option key.
            foreach (string stArchive in new[] { "broken", "<Single Type=\"string\">x</Single>" })
            {
                // The archives are encoded as UTF-16 (Encoding.Unicode). The exception names the
                // root whose load failed, and the marker value still being readable shows the root
                // was left as it was.
                OptionStorageLoadException ex = Assert.Throws<OptionStorageLoadException>(
                    () => storage.Load(OptionRoot.User, new MemoryStream(Encoding.Unicode.GetBytes(stArchive))));
                Assert.Equal(OptionRoot.User, ex.Root);
                Assert.Equal(true, storage.GetRootKey(OptionRoot.User)["Kept"]);
            }

            // A null stream fails before any parsing with ArgumentNullException. Reading a value
            // name that is absent throws ArgumentException rather than returning null.
            Assert.Throws<ArgumentNullException>(() => storage.Load(OptionRoot.User, null));
            Assert.Throws<ArgumentException>(() => storage.GetRootKey(OptionRoot.User)["Missing"]);
        }

        [Fact]
        public void DetachedTreeIsSavedAndLoadedWithoutEvents()
        {
            IOptionStorage2 storage = NewStorage();
            storage.GetRootKey(OptionRoot.Project).CreateSubKey("P")["V"] = 7;
            MemoryStream stream = new MemoryStream();
            // Passing a key instead of an OptionRoot saves that key's subtree, here the whole
            // Project root.
            storage.Save(storage.GetRootKey(OptionRoot.Project), stream);

            int nEvents = 0;
            OptionEventHandler any = (s, e) => nEvents++;
            storage.OptionCreated += any;
            storage.OptionChanged += any;
            // Load without a root returns a tree detached from the storage. It raises no events on
            // load or on later changes, and setting V to 8 leaves the Project root's value at 7.
            IOptionKey tree = storage.Load(new MemoryStream(stream.ToArray()));
            Assert.Equal(7, tree.OpenSubKey("P")["V"]);
            tree.OpenSubKey("P")["V"] = 8;
            Assert.Equal(0, nEvents);
            Assert.Equal(7, storage.GetRootKey(OptionRoot.Project).OpenSubKey("P")["V"]);
            GC.KeepAlive(any);
        }
    }
}
