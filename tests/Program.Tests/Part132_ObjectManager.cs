/*
 * Exercises the system's object manager through the engine's project manager. Each test makes its
 * own project in a temporary folder, adds objects of a test type that has two stored fields, and
 * checks names, moves, undo and redo steps, saving, reopening and when objects are loaded. The
 * constructor starts the platform and registers the test type with the component manager's plug-in
 * cache, but only when its type id is not yet known; it then creates the folder. Dispose closes
 * every project still open and deletes the folder with everything saved in it. The Add helper is
 * the common way in: each call is one top-level add and one step in that project's undo manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 132, the object manager (SystemInstances.ObjectMgr): objects are added, renamed and
    /// removed with undo and redo; projects are created, saved, closed and opened again through the
    /// engine's project manager, and the objects come back with their fields.
    /// </summary>
    public class Part132_ObjectManager : IDisposable
    {
        /// <summary>A stored object with fields, as the objects of the parts are.</summary>
        [TypeGuid("{C5D1E0A2-3B47-4E8F-9A61-0F2B7D4C8E13}")]
        [StorageVersion("3.3.0.0")]
        public class Part132TestObject : GenericObject2, IObject
        {
            /// <summary>
            /// The round-trip test expects Text to come back as "some text" after Save, Close and
            /// OpenProject, so this field has to be marked for storage together with the class's
            /// storage version.
            /// </summary>
            [DefaultSerialization("Text")]
            [StorageVersion("3.3.0.0")]
            public string Text;

            /// <summary>
            /// Count comes back as 42 in the round-trip test. A negative value also closes the
            /// object to children (see AcceptsParentObject), which the refused-move test relies on.
            /// </summary>
            [DefaultSerialization("Count")]
            [StorageVersion("3.3.0.0")]
            public int Count;

            /// <summary>
            /// Kept as a plain auto-property; nothing in this class reads or sets it.
            /// </summary>
            public IMetaObject MetaObject { get; set; }
            /// <summary>
            /// Reports no relationship problem, with 0 for any parent and children.
            /// </summary>
            public int CheckRelationships(IObject parentObject, IObject[] childObjects) { return 0; }
            /// <summary>
            /// Every instance can be renamed, so renames in these tests are decided by CheckName
            /// and by the object manager's uniqueness rule.
            /// </summary>
            public bool CanRename { get { return true; } }
            /// <summary>
            /// Any non-empty name passes this check and null or "" fails it; the empty rename in
            /// TwoObjectsOfTheSameParentCantHaveOneName is expected to end in
            /// ObjectNameInvalidException and leave the old name.
            /// </summary>
            public bool CheckName(string stName) { return !string.IsNullOrEmpty(stName); }
            /// <summary>
            /// A top-level place (null parent) is always accepted; under another test object only
            /// when that object's Count is 0 or more. Example: the target "Closed" is added with
            /// Count -1, so moving "Moved" below it throws MoveObjectConstraintException, while
            /// "Open" with Count 1 accepts the move.
            /// </summary>
            public bool AcceptsParentObject(IObject parentObject) { return parentObject == null || ((Part132TestObject)parentObject).Count >= 0; }
            /// <summary>
            /// Any child type is accepted, so only the parent's Count limits where objects may go.
            /// </summary>
            public bool AcceptsChildObject(Type childObjectType) { return true; }
            /// <summary>
            /// Every instance reports the same class-wide NamespaceGuid.
            /// </summary>
            public Guid Namespace { get { return NamespaceGuid; } }
            /// <summary>
            /// Nothing happens on rename, so a rename changes only the name the object manager
            /// keeps.
            /// </summary>
            public void HandleRenamed() { }
            /// <summary>
            /// No position text and, below, no content string: these objects have no searchable
            /// text.
            /// </summary>
            public string GetPositionText(long nPosition) { return null; }
            public string GetContentString(ref long nPosition, ref int nLength, bool bWord) { return null; }
            /// <summary>
            /// A new empty array on each call, never null.
            /// </summary>
            public IEmbeddedObject[] EmbeddedObjects { get { return new IEmbeddedObject[0]; } }
            /// <summary>
            /// No generator of unique ids is offered.
            /// </summary>
            public IUniqueIdGenerator UniqueIdGenerator { get { return null; } }
        }

        /// <summary>A serializable object that notes when it is read back.</summary>
        [Serializable]
        public class Part132ReadBack
        {
            /// <summary>
            /// Static, so one flag for the whole process: it is set only when a formatter reads an
            /// instance back. The profile test asserts it is still false after handing serialized
            /// bytes of this class to two stored objects.
            /// </summary>
            public static bool Read;

            /// <summary>
            /// Called only after deserialization has filled an instance; creating one with new
            /// leaves the flag unchanged.
            /// </summary>
            [OnDeserialized]
            private void OnDeserialized(StreamingContext context) { Read = true; }
        }

        /// <summary>
        /// The namespace that every Part132TestObject reports.
        /// </summary>
        private static readonly Guid NamespaceGuid = new Guid("{2E6B9F40-8C1D-4A57-B3E2-6D0F1A9C7B55}");

        /// <summary>
        /// A new folder name for each instance of the class; xUnit creates one instance per test,
        /// so each test saves its projects into a folder of its own.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part132_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before every test; the registration inside runs only the first time, because of the
        /// type-id check.
        /// </summary>
        public Part132_ObjectManager()
        {
            // Comes first, because ComponentManager.Singleton and SystemInstances are used right
            // after it.
            Platform.Start();
            // The test assembly is no plug-in of the profile: its object type is made known to the
            // component manager as the types of a loaded plug-in are, so that the archive reader can
            // create it again.
            if (ComponentManager.Singleton.GetPlugInType(new Guid("{C5D1E0A2-3B47-4E8F-9A61-0F2B7D4C8E13}")) == null)
            {
                // AddTypes is a non-public instance method of PlugInCache and is reached by
                // reflection. It gets the test assembly and null; the surrounding check on the
                // test type's id keeps it from running again in later constructors of the same
                // process.
                PlugInCache cache = ComponentManager.Singleton.PlugInCache;
                typeof(PlugInCache).GetMethod("AddTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cache, new object[] { typeof(Part132TestObject).Assembly, null });
            }
            // Created after the registration and removed recursively in Dispose.
            Directory.CreateDirectory(_stFolder);
        }

        /// <summary>
        /// Runs after every test, whether it passed or failed.
        /// </summary>
        public void Dispose()
        {
            // Closes each project still open, including reopened and read-only ones, before the
            // folder under them is deleted.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Looked up from SystemInstances on each use, not cached in a field.
        /// </summary>
        private static IObjectManager ObjectMgr
        {
            get { return SystemInstances.ObjectMgr; }
        }

        /// <summary>
        /// Adds a new test object at top level (Guid.Empty as parent) under a fresh guid, with -1
        /// as the position argument as in every add here, and returns the guid that AddObject gives
        /// back. A clashing name makes AddObject throw, so no guid is returned.
        /// </summary>
        private static Guid Add(int nProject, string stName, string stText, int nCount)
        {
            Part132TestObject obj = new Part132TestObject { Text = stText, Count = nCount };
            return ObjectMgr.AddObject(nProject, Guid.Empty, Guid.NewGuid(), obj, stName, -1);
        }

        /// <summary>
        /// Compares the object manager's assembly name, which shows the system instance is that
        /// component's implementation and not some other IObjectManager.
        /// </summary>
        [Fact]
        public void ObjectManagerIsTheSystemInstanceOfPart132()
        {
            Assert.Equal("PELTELOR.ElreVia.ObjectManager", ObjectMgr.GetType().Assembly.GetName().Name);
        }

        [Fact]
        public void UndoAndRedoOfAnAddAndARename()
        {
            // Created as the primary project; its handle is what every object manager call below
            // takes.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "UndoRedo", ProjectAttributes.Primary);
            int h = project.Handle;
            // The undo manager belongs to this one project handle, and all steps below are
            // recorded in it.
            IUndoManager undo = ObjectMgr.GetUndoManager(h);

            // Two steps are recorded: the add and then the rename. Either change marks the project
            // Dirty.
            Guid g = Add(h, "First", "a", 1);
            ObjectMgr.RenameObject(h, g, "Second");
            Assert.Equal("Second", ObjectMgr.GetMetaObjectStub(h, g).Name);
            Assert.True(project.Dirty);

            // Undo goes back in reverse order: first the rename, back to First, then the add,
            // which removes the object completely.
            undo.Undo();
            Assert.Equal("First", ObjectMgr.GetMetaObjectStub(h, g).Name);
            undo.Undo();
            Assert.False(ObjectMgr.ExistsObject(h, g));

            // Redo replays in the original order. The object returns under the same guid with its
            // first name and its field Text, so the add step kept the whole object.
            undo.Redo();
            Assert.True(ObjectMgr.ExistsObject(h, g));
            Assert.Equal("First", ObjectMgr.GetMetaObjectStub(h, g).Name);
            Assert.Equal("a", ((Part132TestObject)ObjectMgr.GetObjectToRead(h, g).Object).Text);
            // The second Redo brings back the rename.
            undo.Redo();
            Assert.Equal("Second", ObjectMgr.GetMetaObjectStub(h, g).Name);
        }

        [Fact]
        public void UndoRightAfterACompoundActionWithoutActionsTakesBackNothing()
        {
            // As the Devices tree rolls back a drag whose drop made no change.
            int h = SystemInstances.Engine.Projects.CreateProject(_stFolder, "EmptyGroup", ProjectAttributes.Primary).Handle;
            // The add and the rename before the group are two separate steps.
            IUndoManager undo = ObjectMgr.GetUndoManager(h);
            Guid g = Add(h, "First", "a", 1);
            ObjectMgr.RenameObject(h, g, "Second");

            // The empty group still counts as the latest step. The first Undo uses it up and
            // changes nothing, so the name stays Second; only the next Undo takes back the rename.
            undo.BeginCompoundAction("Drag and drop");
            undo.EndCompoundAction();
            undo.Undo();

            Assert.Equal("Second", ObjectMgr.GetMetaObjectStub(h, g).Name);
            undo.Undo();
            Assert.Equal("First", ObjectMgr.GetMetaObjectStub(h, g).Name);
        }

        [Fact]
        public void AnAddRefusedForItsNameLeavesTheUndoStepsAsTheyWere()
        {
            // Add Object > GVL (GVL_1), then a DUT named GVL_1 is refused: the first Undo takes back GVL_1.
            int h = SystemInstances.Engine.Projects.CreateProject(_stFolder, "RefusedAdd", ProjectAttributes.Primary).Handle;
            // The first add succeeds and is the only step the project gets.
            Guid g = Add(h, "GVL_1", "a", 1);
            // The same name at the same top level throws ObjectNameNotUniqueException. If the
            // refused add had left a step, the single Undo below would take back that step and not
            // the first add.
            Assert.Throws<ObjectNameNotUniqueException>(() => Add(h, "GVL_1", "b", 2));
            // The undo manager is fetched only here, after both adds, because it belongs to the
            // handle and not to this call.
            ObjectMgr.GetUndoManager(h).Undo();
            Assert.False(ObjectMgr.ExistsObject(h, g));
        }

        [Fact]
        public void UndoRightAfterACompoundActionWithARefusedMoveTakesBackNothing()
        {
            // As the Devices tree rolls back a drop refused for its name (B's X dropped on A, which has an X): the step before stays.
            int h = SystemInstances.Engine.Projects.CreateProject(_stFolder, "RefusedDrop", ProjectAttributes.Primary).Handle;
            // Steps recorded: add A, add A's X, add B, add B's X (the last is x).
            IUndoManager undo = ObjectMgr.GetUndoManager(h);
            // A gets a child named X before B's X exists, so moving x under A clashes by name.
            Guid a = Add(h, "A", "a", 1);
            ObjectMgr.AddObject(h, a, Guid.NewGuid(), new Part132TestObject(), "X", -1);
            // B is added inline as the parent argument, so x is B's child, also named X.
            Guid x = ObjectMgr.AddObject(h, Add(h, "B", "b", 1), Guid.NewGuid(), new Part132TestObject(), "X", -1);

            undo.BeginCompoundAction("Drag and drop");
            // The move throws inside the group. ThrowsAny is used because only the failure matters
            // here, not its exception type.
            Assert.ThrowsAny<Exception>(() => ObjectMgr.MoveObject(h, x, a, -1));
            undo.EndCompoundAction();
            // The first Undo takes back the group with the failed move and does nothing else, so x
            // still exists. The second Undo reaches the step before, the add of x, and removes it.
            undo.Undo();

            Assert.True(ObjectMgr.ExistsObject(h, x));
            undo.Undo();
            Assert.False(ObjectMgr.ExistsObject(h, x));
        }

        [Fact]
        public void APasteThatEachObjectRefusesLeavesTheUndoStepsAsTheyWere()
        {
            // Devices tree: GVL_X copied, a DUT renamed, Paste on the DUT (which takes no GVL): the first Undo takes back the rename.
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The project of the language-object helper; its handle is what the object manager
                // needs.
                int h = p.Project.Handle;
                // The factory is created from the component manager by type id. Create with no
                // arguments makes the object that is added as GVL_X under the application.
                IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}"));
                Guid gvl = ObjectMgr.AddObject(h, p.Application, Guid.NewGuid(), factory.Create(new string[0]), "GVL_X", -1);
                // The helper adds an object of the given type id under the application, with the
                // name T_Arr and its declaration as text, and returns its guid.
                Guid dut = p.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), p.Application, "T_Arr", "TYPE T_Arr : ARRAY[0..2] OF WORD; END_TYPE\n");
                // The structured view found by its type id gives the tree nodes that CopyToStream
                // and PasteFromStream work on.
                IStructuredView sv = ObjectMgr.GetStructuredView(h, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}"));
                using (MemoryStream stream = new MemoryStream())
                {
                    // The GVL is copied before the rename, so the rename is the latest undo step
                    // when the paste runs.
                    sv.CopyToStream(new[] { sv.GetNode(gvl) }, stream, true);
                    ObjectMgr.RenameObject(h, dut, "T_A");
                    // The stream is set back to the start so the paste reads what was just
                    // written.
                    stream.Position = 0;
                    // Pasted onto the type's node, with null for the last two arguments.
                    sv.PasteFromStream(sv.GetNode(dut), stream, null, null);
                }
                // No sub-object was added. With that, the Undo below showing T_Arr again proves
                // the refused paste left no undo step of its own.
                Assert.Empty(ObjectMgr.GetMetaObjectStub(h, dut).SubObjectGuids);
                ObjectMgr.GetUndoManager(h).Undo();
                Assert.Equal("T_Arr", ObjectMgr.GetMetaObjectStub(h, dut).Name);
            }
        }

        [Fact]
        public void SavedProjectOpensAgainWithTheObjectsAndTheirFields()
        {
            // The primary project; closing it below leaves the engine with no primary project.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "RoundTrip", ProjectAttributes.Primary);
            Guid g = Add(project.Handle, "Kept", "some text", 42);
            // An object added and removed before the save. Only Kept is checked by guid after
            // reopening.
            Guid removed = Add(project.Handle, "Removed", "x", 0);
            ObjectMgr.RemoveObject(project.Handle, removed);
            // The path is read before Close and is used to open the saved file again.
            string stPath = project.Path;
            project.Save();
            // Save clears Dirty.
            Assert.False(project.Dirty);
            project.Close();
            // With the primary project closed, PrimaryProject is null and the object manager no
            // longer knows the old handle.
            Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
            Assert.False(ObjectMgr.ExistsProject(project.Handle));

            // Opened as primary, so PrimaryProject is this new project object.
            IProject reopened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            Assert.Same(reopened, SystemInstances.Engine.Projects.PrimaryProject);
            // h is taken from the reopened project, since the old handle is no longer known.
            int h = reopened.Handle;
            Assert.Contains(g, ObjectMgr.GetAllObjects(h));
            IMetaObject mo = ObjectMgr.GetObjectToRead(h, g);
            Assert.Equal("Kept", mo.Name);
            // Assert.IsType also returns the object cast to its type, so the field checks read the
            // values as they were loaded from the file.
            Part132TestObject obj = Assert.IsType<Part132TestObject>(mo.Object);
            Assert.Equal("some text", obj.Text);
            Assert.Equal(42, obj.Count);
        }

        [Fact]
        public void AProfileStoredWithAProjectOrACopyReadsBackAndNoOtherTypeIsReadInItsPlace()
        {
            // Saved and reopened straight away with no objects; only the stored profile is
            // checked.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Profiled", ProjectAttributes.Primary);
            string stPath = project.Path;
            project.Save();
            project.Close();
            IProject reopened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            Profile profile;
            string stName;
            // GetProfile returns through out parameters the profile stored with the project and a
            // name that goes with it, and returns true when a profile was found. The profile must
            // equal the component manager's active one.
            Assert.True(ObjectMgr.GetProfile(reopened.Handle, out profile, out stName));
            Assert.Equal(ComponentManager.Singleton.ActiveProfile, profile);

            // A copy to a stream (as an export writes it) keeps the profile too.
            IProjectStructure5 structure = (IProjectStructure5)ObjectMgr.GetProjectStructure(reopened.Handle);
            // An empty object stream made by the structure, filled below from the copy.
            IPSObjectStream copy = structure.CreateObjectStream();
            using (MemoryStream ms = new MemoryStream())
            {
                // No nodes are copied, so the stream holds only what the structure writes apart
                // from nodes; the profile and its name are passed in and are expected back from
                // the read.
                structure.CopyToStream(new IPSNode[0], ms, new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}"), profile, stName, false, null, null);
                // Rewound so Read starts at the first byte written.
                ms.Position = 0;
                copy.Read(ms, new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}"));
            }
            // Two slots for GetProfile's two out values; after the call the profile is in args[0].
            object[] args = new object[2];
            // Found by reflection on the stream's runtime type and invoked with args.
            copy.GetType().GetMethod("GetProfile").Invoke(copy, args);
            Assert.Equal(profile, args[0]);

            // Stored bytes of another type in the place of the profile are not read into an object.
            byte[] other;
            using (MemoryStream ms = new MemoryStream())
            {
                // Any read-back of these bytes would run OnDeserialized and set
                // Part132ReadBack.Read.
                new BinaryFormatter().Serialize(ms, new Part132ReadBack());
                other = ms.ToArray();
            }
            // Two stored objects are checked: one newly created by the component manager from its
            // type id, and the copy read above.
            foreach (object stored in new[] { ComponentManager.Singleton.CreateInstance(new Guid("{365D0EF4-DB97-4d9b-86BD-4D9CA2C92EEF}")), copy })
            {
                // Each is expected to have exactly one non-public instance property of type
                // byte[]; Single throws if there is none or more than one.
                PropertyInfo data = stored.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).Single(p => p.PropertyType == typeof(byte[]));
                // Setting the bytes may throw, which reflection wraps in
                // TargetInvocationException. That is caught, because the test checks only that no
                // Part132ReadBack was created from them.
                try { data.SetValue(stored, other, null); }
                catch (TargetInvocationException) { }
                // The stored object's type name is the failure message, so a failure names which
                // of the two read the foreign bytes.
                Assert.False(Part132ReadBack.Read, stored.GetType().Name);
            }
        }

        [Fact]
        public void AProjectBeingOpenedLoadsNoObjectAtIdleWhileAModalFormIsShown()
        {
            // The project is saved with one object, Lazy, whose loading is checked after
            // reopening.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Idle", ProjectAttributes.Primary);
            Guid g = Add(project.Handle, "Lazy", "t", 1);
            string stPath = project.Path;
            project.Save();
            project.Close();
            // a message shown before the switch to the opened project (as the library manager's "One or more
            // libraries failed to load."): the objects are loaded after the switch, not behind the message
            bool bLoadedMeanwhile = true;
            // Handler for BeforePrimaryProjectSwitched. It shows a modal form for about half a
            // second; at the first timer tick it records whether Lazy is already loaded in the new
            // project's handle, then closes the form.
            PrimaryProjectSwitchedEventHandler message = (oldProject, newProject) =>
            {
                using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 })
                {
                    // The check runs inside the form's modal loop, the point where idle-time
                    // loading could happen while the form is up.
                    timer.Tick += (s, e) => { bLoadedMeanwhile = ObjectMgr.IsObjectLoaded(newProject.Handle, g); form.Close(); };
                    timer.Start();
                    form.ShowDialog();
                }
            };
            // Subscribed only for this open; the finally removes it so later opens show no form.
            SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += message;
            try
            {
                SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            }
            finally
            {
                SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched -= message;
            }

            // bLoadedMeanwhile starts as true, so the test also fails if the handler or its tick
            // never ran.
            Assert.False(bLoadedMeanwhile);
        }

        [Fact]
        public void TwoObjectsOfTheSameParentCantHaveOneName()
        {
            // Created without attributes, not as the primary project.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Names");
            Add(project.Handle, "Same", "a", 1);
            // Names are compared without case: SAME clashes with Same, and renaming Other to same
            // clashes as well.
            Assert.Throws<ObjectNameNotUniqueException>(() => Add(project.Handle, "SAME", "b", 2));
            Guid other = Add(project.Handle, "Other", "c", 3);
            Assert.Throws<ObjectNameNotUniqueException>(() => ObjectMgr.RenameObject(project.Handle, other, "same"));
            // An empty name gives a different exception from a duplicate one.
            Assert.Throws<ObjectNameInvalidException>(() => ObjectMgr.RenameObject(project.Handle, other, ""));
            // Neither refused rename changed the name.
            Assert.Equal("Other", ObjectMgr.GetMetaObjectStub(project.Handle, other).Name);
        }

        [Fact]
        public void ARefusedMoveNamesTheObjectAndItsTarget()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Moves");
            // Count -1 makes Closed refuse any child through AcceptsParentObject.
            Guid target = Add(project.Handle, "Closed", "a", -1);
            Guid moved = Add(project.Handle, "Moved", "b", 1);
            // Assert.Throws returns the exception so its message can be compared.
            MoveObjectConstraintException e = Assert.Throws<MoveObjectConstraintException>(() => ObjectMgr.MoveObject(project.Handle, moved, target, -1));
            // The exact text, naming the moved object and then the target, each in single quotes.
            Assert.Equal("The object 'Moved' can't be moved below 'Closed'.", e.Message);
        }

        [Fact]
        public void AMoveIsAnUndoStepNamedByTheObject()
        {
            int h = SystemInstances.Engine.Projects.CreateProject(_stFolder, "UndoMove", ProjectAttributes.Primary).Handle;
            // Count 1 lets Open accept children.
            Guid target = Add(h, "Open", "a", 1);
            Guid moved = Add(h, "Moved", "b", 1);
            ObjectMgr.MoveObject(h, moved, target, -1);
            // The move is the latest undo step, and its description names the moved object: Move
            // 'Moved'.
            Assert.Equal("Move 'Moved'", ObjectMgr.GetUndoManager(h).UndoDescription);
            ObjectMgr.GetUndoManager(h).Undo();
            // After Undo, Moved is back at top level, shown by its parent guid being Guid.Empty.
            Assert.Equal(Guid.Empty, ObjectMgr.GetMetaObjectStub(h, moved).ParentObjectGuid);
        }

        [Fact]
        public void AProjectFileIsOpenedOnlyOnceAndAReadOnlyProjectIsNotSaved()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Once");
            // Saved first so the file exists on disk with the project still open.
            project.Save();
            // Opening a path that is already open throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => SystemInstances.Engine.Projects.OpenProject(project.Path));
            string stPath = project.Path;
            project.Close();

            // After Close the same file opens again, now read-only. GetProjectByPath returns that
            // very project object, and Save on it throws InvalidOperationException.
            IProject readOnly = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.ReadOnly);
            Assert.Same(readOnly, SystemInstances.Engine.Projects.GetProjectByPath(stPath));
            Assert.Throws<InvalidOperationException>(() => readOnly.Save());
        }

        [Fact]
        public void AfterDeleteAndUndoOfTheTaskConfigurationInTheWindowTheBuildSeesItsTask()
        {
            using (TaskEditorFrame f = new TaskEditorFrame())
            {
                // The handle of the project that the task editor frame's helper holds.
                int h = f.P.Project.Handle;
                // Returns the guid of the task configuration that holds MainTask.
                Guid config = f.P.AddMainTask();
                IUndoManager undoMgr = ObjectMgr.GetUndoManager(h);
                // Clear drops the steps of the setup, so the single Undo below takes back exactly
                // the removal.
                undoMgr.Clear();
                // The removal includes the configuration's child, MainTask.
                ObjectMgr.RemoveObject(h, config);
                // The window's message loop, idle, writes the removed objects out of memory one at a time; Undo reads them back.
                for (int i = 0; i < 10; i++)
                    System.Windows.Forms.Application.RaiseIdle(EventArgs.Empty);

                // Runs after the idle events, so it has to bring back objects that were written
                // out of memory meanwhile.
                undoMgr.Undo();

                // The configuration is back with its one child, MainTask.
                Assert.Equal(new[] { "MainTask" }, f.P.Children(config));
                // The application must compile with the restored task; otherwise the compiler
                // messages, joined with "; ", are the failure text.
                Assert.True(SystemInstances.LanguageModelMgr.Compile(f.P.Application), string.Join("; ", SystemInstances.LanguageModelMgr.GetCompilerMessages(f.P.Application).Select(m => m.Text)));
            }
        }
    }
}
