// Part of the stand-in for the platform: the library manager as scripts see it (the script object
// "librarymanager", repositories, managed libraries, library categories, an object's library manager)
// and the library manager script driver that wraps them (ScriptDriverLibManObject of part 018).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface ILibCategory
    {
        Guid guid { get; }
        ILibCategory parent { get; }
        string default_name { get; }
        Version version { get; }
    }

    public interface ILibRepository
    {
        bool editable { get; }
        string name { get; }
        string root_folder { get; }
    }

    public interface IManagedLib
    {
        string displayname { get; }
        string company { get; }
        string title { get; }
        Version version { get; }
        string default_namespace { get; }
        IList<object> dependencies { get; }
        IList<object> categories { get; }
    }

    /// <summary>The script object "librarymanager": the repositories and their libraries.</summary>
    public interface ILibManager
    {
        IList<object> repositories { get; }
        ILibRepository insert_repository(string rootfolder, string name, int index);
        void move_repository(ILibRepository repository, int iNewIndex);
        void remove_repository(ILibRepository repository, bool bDeleteOnDisk);
        void update_repository(ILibRepository repository, string newName, string newLocation, bool copyLibraries);
        string get_file_path(IManagedLib library);
        IList<object> categories { get; }
        IList<object> top_level_categories { get; }
        ILibCategory get_category(Guid guid);
        IManagedLib install_library(string filepath, ILibRepository repository, bool overwrite);
        void uninstall_library(ILibRepository repository, IManagedLib library);
        IManagedLib get_library(string name, ILibRepository repository);
        IList<object> get_all_libraries(ILibRepository repository);
        IList<object> get_all_libraries(bool excludeShadowedLibs);
        IList<object> find_library(string displayName);
    }

    /// <summary>Whether a script object is a library manager.</summary>
    public interface IScriptLibManObjectMarker
    {
        bool is_libman { get; }
    }

    /// <summary>The library manager object of a project or application, in scripts.</summary>
    public interface IScriptLibManObject
    {
        IList<string> get_libraries(bool bRecursive);
        void add_library(string stName);
        void add_placeholder(string stName, string stDefaultResolution);
        void remove_library(string stName);
    }

    /// <summary>A project or application that holds (or gets) a library manager.</summary>
    public interface IScriptLibManObjectContainer
    {
        bool has_library_manager { get; }
        IExtendedObject<IScriptObject> get_library_manager();
    }
}

namespace PELTELOR.ElreVia.ScriptEngine
{
    public interface IScriptDriverLibManObject
    {
        ILibCategory Wrap(PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category);
        ILibRepository Wrap(PELTELOR.ElreVia.LibManObject.IManagedLibraryRepository repository);
        IManagedLib Wrap(PELTELOR.ElreVia.LibManObject.IManagedLibrary library);
        PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory Unwrap(ILibCategory scriptCategory);
        PELTELOR.ElreVia.LibManObject.IManagedLibrary Unwrap(IManagedLib scriptLibrary);
        PELTELOR.ElreVia.LibManObject.IManagedLibraryRepository Unwrap(ILibRepository scriptManager);
    }
}
