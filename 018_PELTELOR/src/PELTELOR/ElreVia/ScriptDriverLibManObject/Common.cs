/*
 * Lazily resolves and caches, in static fields, the library manager component, its second
 * interface, the script engine and the script-driver projects plug-in. The other classes here
 * fetch these services through this class instead of going to the component manager themselves.
 * Once a field is set it is reused on later reads. The library manager, its second interface and
 * the projects plug-in raise InvalidOperationException with a resource message when they cannot be
 * obtained.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    #region Using Directives
    using System;

    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.ScriptEngine;

    #endregion

    static class Common
    {
        /// <summary>
        /// Component type identifier handed to CreateInstance to build the library manager.
        /// </summary>
        static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        static IManagedLibraryManager s_libraryManager;
        static IManagedLibraryManager2 s_libraryManager2;
        static IScriptEngine s_engine;
        static IScriptDriverProjects s_projects;

        internal static IManagedLibraryManager LibraryManager
        {
            get
            {
                if (null == s_libraryManager)
                {
                    // Runs only while the cache is empty. A created instance that does not
                    // implement IManagedLibraryManager becomes null through the as-cast and so
                    // reaches the throw below, and the next read tries to create it again.
                    s_libraryManager = ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER) as IManagedLibraryManager;
                }
                if (null == s_libraryManager)
                {
                    throw new InvalidOperationException(Resources.IManagedLibraryManager_needed);
                }
                return s_libraryManager;
            }
        }

        internal static IManagedLibraryManager2 LibraryManager2
        {
            get
            {
                if (null == s_libraryManager2)
                {
                    // Obtained by casting the cached primary manager rather than creating another
                    // component, so both properties refer to one instance; reading LibraryManager
                    // here can itself throw.
                    s_libraryManager2 = LibraryManager as IManagedLibraryManager2;
                }
                if (null == s_libraryManager2)
                {
                    throw new InvalidOperationException(Resources.IManagedLibraryManager2_needed);
                }
                return s_libraryManager2;
            }
        }

        internal static IScriptEngine ScriptEngine
        {
            get
            {
                if (s_engine == null)
                {
                    // Resolved as a system instance by the interface's full type name; the direct
                    // cast throws InvalidCastException if the returned object has another type.
                    s_engine = (IScriptEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IScriptEngine).FullName);
                }
                return s_engine;
            }
        }

        internal static IScriptDriverProjects ScriptProjects
        {
            get
            {
                if (s_projects == null)
                {
                    // Asks the plug-in cache for every type registered under the interface name;
                    // when several are registered, the first GUID returned is instantiated.
                    Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IScriptDriverProjects).FullName, null);
                    if (guids.Length == 0)
                    {
                        throw new InvalidOperationException(Resources.ScriptDriverProjectsPluginIsNotInstalled);
                    }
                    s_projects = (IScriptDriverProjects)ComponentManager.Singleton.InstanceFactory.CreateInstance(guids[0], null);
                }
                return s_projects;
            }
        }
    }
}
