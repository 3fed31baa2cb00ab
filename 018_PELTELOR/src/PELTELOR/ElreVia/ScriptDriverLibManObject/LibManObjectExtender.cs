/*
 * Supplies library-manager script extensions to script objects and script projects. A script
 * object gets a library manager facade when its stored object implements ILibManObject, otherwise
 * the shared negative marker, so every script object answers is_libman. Application objects also
 * get a container that can locate or create a library manager below them. A script project gets a
 * container working on its top level.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	#region Using Directives
	
	using System;
    using System.Collections.Generic;	
	
	using PELTELOR.ElreVia.Core.Components;
	using static PELTELOR.ElreVia.Core.SystemInstances;
	using PELTELOR.ElreVia.ProjectInfoObject;
    using PELTELOR.ElreVia.ScriptEngine;
    using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
	#endregion

    /// <summary>
    /// Extender für LibManObject-Zusatzfunktionalität bei Scriptobjekten.
    /// </summary>
    [TypeGuid("{5FC2C20A-D17B-4145-BDA2-72AC16BA65AC}")]
    public class LibManObjectExtender : IObjectExtender
    {
        #region IObjectExtender Members

        /// <summary>
        /// Iterator method: nothing here, including the metadata lookup, runs until the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject)
            where T : IBaseObject<T>
        {
            IScriptObject scriptObject = extendedObject.BaseObject as IScriptObject;
            if (scriptObject != null)
            {
                Core.Objects.IMetaObjectStub meta = ObjectMgr.GetMetaObjectStub(scriptObject.handle, scriptObject.guid);
                if (typeof(LibManObject.ILibManObject).IsAssignableFrom(meta.ObjectType))
                {
                    yield return new ScriptLibManObject(scriptObject);
                }
                else
                {
                    yield return NoLibManObject.SINGLETON;
                }
                // Tested independently of the check above, so an application object yields a
                // marker or facade and also a container.
                if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(meta.ObjectType))
                {
                    yield return new LibManObjectContainer(scriptObject);
                }
            }
            // Not an else branch: a base object implementing both interfaces receives both sets of
            // extensions.
            IScriptProject project = extendedObject.BaseObject as IScriptProject;
            if (project != null)
            {
                yield return new LibManObjectContainer(project);
            }
        }

        /// <summary>
        /// Lists the base types this extender is offered for, matching the two casts in
        /// GetExtensions.
        /// </summary>
        public IEnumerable<Type> ExtendableTypes
        {
            get
            {
                yield return typeof(IScriptObject);
                yield return typeof(IScriptProject);
            }
        }

        #endregion
    }
}
