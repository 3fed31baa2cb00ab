/*
 * Finds or creates the library manager object below a script project, or below one object inside
 * it, and hands it back as a script object. The parent GUID fixed at construction is empty for a
 * project and the object's own GUID otherwise. FindLibMan scans the project for the first library
 * manager child of that parent. If there is none, get_library_manager falls back to CreateLibMan,
 * which adds one from the first registered factory. The resulting GUID is then wrapped through the
 * script-driver projects plug-in.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    #region Using Directives
    using System;

    using PELTELOR.ElreVia.Core.Objects;
    using static PELTELOR.ElreVia.Core.SystemInstances;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.ScriptEngine;
    using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

    #endregion

    sealed class LibManObjectContainer : IScriptLibManObjectContainer
    {
        readonly IScriptProject _project;

        /// <summary>
        /// Guid.Empty selects objects at the project's top level; any other value matches only
        /// direct children of that object.
        /// </summary>
        readonly Guid _parentGuid;

        LibManObjectContainer(IScriptProject scriptProject, Guid parentGuid)
        {
            _project = scriptProject;
            _parentGuid = parentGuid;
        }

        internal LibManObjectContainer(IScriptProject scriptProject)
            : this(scriptProject, Guid.Empty)
        { }

        /// <summary>
        /// Takes the project from the object itself, so both the search and any new object stay in
        /// the project that holds it.
        /// </summary>
        internal LibManObjectContainer(IScriptObject scriptObject)
            : this(scriptObject.project.BaseObject, scriptObject.guid)
        { }

        public bool has_library_manager
        {
            // Each read runs a full scan over the project's objects.
            get { return null != this.FindLibMan(); }
        }

        public IExtendedObject<IScriptObject> get_library_manager()
        {
            Guid lmGuid;
            IMetaObjectStub lmMeta = this.FindLibMan();
            if (lmMeta != null)
            {
                lmGuid = lmMeta.ObjectGuid;
            }
            else
            {
                lmGuid = this.CreateLibMan();
            }
            // Wraps the found or newly added object with the project's extender, so the result
            // carries the extensions that extender supplies.
            return Common.ScriptProjects.CreateScriptObject(this._project.Extender, lmGuid);
        }

        IMetaObjectStub FindLibMan()
        {
            foreach (Guid guid in ObjectMgr.GetAllObjects(this._project.handle))
            {
                IMetaObjectStub meta = ObjectMgr.GetMetaObjectStub(this._project.handle, guid);
                // Requires both the parent match and an object type implementing ILibManObject;
                // the first such object in enumeration order wins, and any further library
                // managers under the same parent are not returned.
                if (meta.ParentObjectGuid == this._parentGuid && typeof(ILibManObject).IsAssignableFrom(meta.ObjectType))
                {
                    return meta;
                }
            }
            return null;
        }

        Guid CreateLibMan()
        {
            IObjectFactory[] libmanObjectFactories = ObjectMgr.ObjectFactoryManager.GetFactories(typeof(ILibManObject));
            if (null == libmanObjectFactories || 0 == libmanObjectFactories.Length)
            {
                throw new InvalidOperationException(Resources.NoLibManObjectFactoriesFound);
            }

            IObjectFactory found = libmanObjectFactories[0];

            // Falls back from the factory's base name to its display name and then to a fixed
            // text; GetUniqueName turns this into the name given to the new object under that
            // parent.
            string suggestedName = found.ObjectBaseName ?? found.Name ?? "Library Manager";
            Guid unused;
            string name = ObjectMgr.GetUniqueName(this._project.handle, this._parentGuid, found.Namespace, suggestedName, out unused);

            ILibManObject libmanObject = (ILibManObject)found.Create();
            // Adds the new object below the chosen parent with a freshly generated GUID and
            // returns the GUID the object manager reports.
            return ObjectMgr.AddObject(this._project.handle, this._parentGuid, Guid.NewGuid(), libmanObject, name, -1);
        }
    }
}
