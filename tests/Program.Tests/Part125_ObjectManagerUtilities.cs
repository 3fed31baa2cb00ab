/*
 * Tests the object-tree search utilities against a fresh project. The constructor starts the
 * platform, creates the utilities component, makes a project in a new temporary folder and adds
 * five objects, so each test gets its own tree because xUnit builds a new instance per test. Each
 * object is added under a Guid returned earlier, so Rack must exist before PLC and Zed, and PLC
 * before App and Alpha. Dispose closes the project by the same handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 125: the object-tree searches, created by TypeGuid as its callers do, over a project of
    /// the object manager (part 132). The tree is Rack / PLC / {App, Alpha}, Rack / Zed; its objects
    /// are the object manager's own UnknownObject, the one object type loaded with it.
    /// </summary>
    public class Part125_ObjectManagerUtilities : IDisposable
    {
        /// <summary>
        /// Type GUID from which the component manager creates the utilities component.
        /// </summary>
        private static readonly Guid GUID_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
        /// <summary>
        /// Type GUID of the object created for every node of the tree.
        /// </summary>
        private static readonly Guid GUID_UNKNOWN_OBJECT = new Guid("{5B880F90-ED88-492b-9DEC-5E72801AA77C}");

        /// <summary>
        /// The created component is cast to IObjectManagerUtilities3, so a component without that
        /// interface makes the constructor throw.
        /// </summary>
        private readonly IObjectManagerUtilities3 _utils;
        /// <summary>
        /// Project handle from CreateProject; every object-manager and utilities call below is
        /// passed it.
        /// </summary>
        private readonly int _h;
        /// <summary>
        /// Object Guids as returned by AddObjectUnchecked, kept for the asserts.
        /// </summary>
        private readonly Guid _rack, _plc, _app, _alpha, _zed;

        public Part125_ObjectManagerUtilities()
        {
            Platform.Start();
            _utils = (IObjectManagerUtilities3)ComponentManager.Singleton.CreateInstance(GUID_UTILITIES);
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder
            // name.
            string stFolder = Path.Combine(Path.GetTempPath(), "Part125_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            _h = SystemInstances.ObjectMgr.CreateProject(stFolder);
            // Guid.Empty as parent makes Rack a root. Alpha is added after App, which lets the
            // sort check see name order rather than insertion order.
            _rack = Add(Guid.Empty, "Rack");
            _plc = Add(_rack, "PLC");
            _app = Add(_plc, "App");
            _alpha = Add(_plc, "Alpha");
            _zed = Add(_rack, "Zed");
        }

        public void Dispose()
        {
            // Closing the project also removes its working folder.
            SystemInstances.ObjectMgr.CloseProject(_h);
        }

        /// <summary>
        /// Creates a new object instance per call and adds it under a fresh Guid. The Guid handed
        /// back by AddObjectUnchecked is returned, not the one generated here.
        /// </summary>
        private Guid Add(Guid parent, string stName)
        {
            IObject obj = (IObject)ComponentManager.Singleton.CreateInstance(GUID_UNKNOWN_OBJECT);
            return SystemInstances.ObjectMgr.AddObjectUnchecked(_h, parent, Guid.NewGuid(), obj, stName, -1);
        }

        private IMetaObjectStub Stub(Guid g)
        {
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_h, g);
        }

        [Fact]
        public void FindOwningObjectGivesTheNearestAncestorOfTheType()
        {
            // App's nearest ancestor is PLC. FindOwningObjects lists the ancestors from the
            // nearest upward, so PLC comes before Rack.
            Assert.Equal(_plc, _utils.FindOwningObject(_h, _app, typeof(IUnknownObject)).ObjectGuid);
            Assert.Equal(new[] { _plc, _rack }, _utils.FindOwningObjects(_h, _app, typeof(IUnknownObject)).Select(m => m.ObjectGuid));
            // No object here implements IDeviceObject, so no owner is found.
            Assert.Null(_utils.FindOwningObject(_h, _app, typeof(IDeviceObject)));
            // Rack is a root and has no ancestor to return.
            Assert.Null(_utils.FindOwningObject(_h, _rack, typeof(IUnknownObject)));
        }

        [Fact]
        public void ParentFilterKeepsOnlyDirectChildrenAndObjectsAreSortedByName()
        {
            // Only PLC's direct children are returned, and they come sorted by name: Alpha before
            // App.
            Assert.Equal(new[] { "Alpha", "App" }, _utils.GetAllObjects(_h, typeof(IUnknownObject), _plc).Select(o => o.MetaObject.Name));
            // The Rack filter gives PLC and Zed but not App or Alpha, which are grandchildren.
            Assert.Equal(new[] { _plc, _zed }, _utils.GetAllMetaObjectStubs(_h, typeof(IUnknownObject), _rack).Select(m => m.ObjectGuid));
            Assert.Equal(5, _utils.GetAllMetaObjectStubs(_h, typeof(IUnknownObject)).Count);
            Assert.Empty(_utils.GetAllObjects(_h, typeof(IDeviceObject)));
            IObject rack = SystemInstances.ObjectMgr.GetObjectToRead(_h, _rack).Object;
            // Rack's two direct children are counted; the grandchildren under PLC are not.
            Assert.Equal(2, _utils.GetChildObjectCount(rack, typeof(IUnknownObject)));
        }

        [Fact]
        public void FindObjectByNameIsExact()
        {
            Assert.Equal(_app, _utils.FindObject(_h, typeof(IUnknownObject), "App").ObjectGuid);
            // A name that differs only in case is not found.
            Assert.Null(_utils.FindObject(_h, typeof(IUnknownObject), "app"));
            Assert.Null(_utils.FindObject(_h, typeof(IDeviceObject), "App"));
        }

        [Fact]
        public void DottedPathStartsAtARootAndSkipsAncestorsNotInTypesInPath()
        {
            ICollection<Type> types = new[] { typeof(IUnknownObject) };
            Assert.Equal(_app, _utils.FindObject(_h, typeof(IUnknownObject), "Rack.PLC.App", types).ObjectGuid);
            // When the path's types are given, every ancestor of one of those types must appear,
            // starting at a root. "PLC.App" omits Rack and so fails.
            Assert.Null(_utils.FindObject(_h, typeof(IUnknownObject), "PLC.App", types));
            // Without types in the path only the root is compared with the next segment.
            Assert.Equal(_app, _utils.FindObject(_h, typeof(IUnknownObject), "Rack.App", null).ObjectGuid);
            Assert.Null(_utils.FindObject(_h, typeof(IUnknownObject), "Rack.PLC.App", null));
        }

        [Fact]
        public void AncestryAndSharedParents()
        {
            // Ancestry is transitive: Rack is found two levels above App. The next line shows that
            // a meta object is accepted as well as a stub.
            Assert.True(_utils.HasParent(Stub(_app), Stub(_rack)));
            Assert.True(_utils.HasParent(SystemInstances.ObjectMgr.GetObjectToRead(_h, _app), Stub(_plc)));
            Assert.False(_utils.HasParent(Stub(_rack), Stub(_app)));
            // Zed is PLC's sibling, not its child.
            Assert.False(_utils.HasParent(Stub(_zed), Stub(_plc)));
            // App and Zed share Rack as an ancestor of the given type.
            Assert.True(_utils.HaveSameParent(Stub(_app), Stub(_zed), typeof(IUnknownObject)));
            // Rack is a root and has no parent to share.
            Assert.False(_utils.HaveSameParent(Stub(_rack), Stub(_app), typeof(IUnknownObject)));
            Assert.False(_utils.HaveSameParent(Stub(_app), (IMetaObjectStub)null, typeof(IUnknownObject)));
        }

        [Fact]
        public void FullApplicationNameIsEmptyForObjectsThatAreNoApplication()
        {
            // App is not an application, so the name is empty. A null stub also gives an empty
            // string rather than an exception.
            Assert.Equal(string.Empty, _utils.GetFullApplicationName(Stub(_app)));
            Assert.Equal(string.Empty, _utils.GetFullApplicationName(null));
        }
    }
}
