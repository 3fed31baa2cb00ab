// Part of the stand-in for the platform: the project and object tree that scripts see (the `projects`
// global and the project/object wrappers of part 039 implement these).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>A node of the project tree: the project itself or one of its objects.</summary>
    public interface IScriptTreeObject
    {
        IExtendedObject<IScriptProject> project { get; }
        int handle { get; }
        bool is_root { get; }
        IList<IExtendedObject<IScriptObject>> find(params string[] namePath);
        IList<IExtendedObject<IScriptObject>> find(string stName, bool recursive);
        IList<IExtendedObject<IScriptObject>> get_children(bool bRecursive);
    }

    public interface IScriptProject : IScriptTreeObject, IBaseObject<IScriptProject>, IEquatable<IScriptProject>, IEquatable<IExtendedObject<IScriptProject>>
    {
        bool dirty { get; }
        bool primary { get; }
        bool library { get; }
        string path { get; }
        IExtendedObject<IScriptObject> active_application { get; set; }
        void close();
        void save();
        void save_as(string stPath, string stPassword);
        void save_archive(string stArchiveFile);
        void document(params IExtendedObject<IScriptObject>[] objects);
        void document(IEnumerable<IExtendedObject<IScriptObject>> objects);
        string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive);
        void import_xml(IImportReporter reporter, string stDataOrPath);
    }

    public interface IScriptProject2 : IScriptProject
    {
        string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive, bool bExportFolderStructure);
        void import_xml(IImportReporter reporter, string stDataOrPath, bool bImportFolderStructure);
        void export_native(IEnumerable<IExtendedObject<IScriptObject>> objects, string destination, bool includeChildren, bool oneFilePerSubtree, string profileName, INativeExportReporter reporter);
        NativeImportResult import_native(IEnumerable<string> filenames, NativeImportFilter filter, INativeImportHandler handler);
        NativeImportResult import_native(string filename, NativeImportFilter filter, INativeImportHandler handler);
    }

    public interface IScriptProject3 : IScriptProject2
    {
        bool has_project_info { get; }
        IExtendedObject<IScriptObject> get_project_info();
        void check_all_pool_objects();
    }

    public interface IScriptProject4 : IScriptProject3
    {
        void login(string username, string password);
        void logout();
    }

    public interface IScriptProject5 : IScriptProject4
    {
        IScriptUserManagement user_management { get; }
    }

    public interface IScriptProject6 : IScriptProject5
    {
        void clean_all();
        void generate_runtime_system_files(string destination_directory, bool generate_m4 = true, bool generate_c = false);
        void create_folder(string foldername);
    }

    public interface IScriptProject7 : IScriptProject6
    {
        void create_folder(string foldername, Guid structuredView);
        string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive, bool bExportFolderStructure, bool bPlainText);
    }

    public interface IScriptProject8 : IScriptProject7
    {
        void save_as_compiled_library(string destination_name);
        void save_archive(string path, params IScriptProjectArchiveCategory[] additional_categories);
        void save_archive(string path, string comment, params IScriptProjectArchiveCategory[] additional_categories);
        void save_archive(string path, IEnumerable<string> additional_files, params IScriptProjectArchiveCategory[] additional_categories);
        void save_archive(string path, string comment, IEnumerable<string> additional_files, params IScriptProjectArchiveCategory[] additional_categories);
        void save_archive(string path, IEnumerable<IScriptProjectArchiveCategory> additional_categories);
        void save_archive(string path, string[] additional_files, IEnumerable<IScriptProjectArchiveCategory> additional_categories);
        void save_archive(string path, string comment, string[] additional_files, IEnumerable<IScriptProjectArchiveCategory> additional_categories);
    }

    public interface IScriptObject : IScriptTreeObject, IBaseObject<IScriptObject>
    {
        Guid guid { get; }
        Guid type { get; }
        IList<Guid> embedded_object_types { get; }
        string get_name(bool bResolveLocalizedDisplayName);
        void rename(string stNewName);
        int index { get; }
        bool is_folder { get; }
        /// <summary>The parent object, or the project for a top-level object.</summary>
        object parent { get; }
        void remove();
        void move(IExtendedObject<IScriptObject> newParent, int nNewIndex);
        void move(IExtendedObject<IScriptProject> newParent, int nNewIndex);
        string export_xml(IExportReporter reporter, string stPath, bool bRecursive);
        void import_xml(IImportReporter reporter, string dataOrPath);
    }

    public interface IScriptObject2 : IScriptObject
    {
        string export_xml(IExportReporter reporter, string stPath, bool bRecursive, bool bExportFolderStructure);
        void import_xml(IImportReporter reporter, string dataOrPath, bool bImportFolderStructure);
    }

    public interface IScriptObject3 : IScriptObject2
    {
        void export_native(string destination, bool includeChildren, string profileName, INativeExportReporter reporter);
        NativeImportResult import_native(IEnumerable<string> filenames, NativeImportFilter filter, INativeImportHandler handler);
        NativeImportResult import_native(string filename, NativeImportFilter filter, INativeImportHandler handler);
    }

    public interface IScriptObject4 : IScriptObject3
    {
        void create_folder(string stFolderName);
        string export_xml(IExportReporter reporter, string stPath, bool bRecursive, bool bExportFolderStructure, bool bPlainText);
    }

    /// <summary>The `projects` global of scripts.</summary>
    public interface IScriptProjects
    {
        IExtendedObject<IScriptProject> create(string stPath, bool bPrimary = true);
        IExtendedObject<IScriptProject> open(string stPath, string stPassword = null, bool bPrimary = true);
        IExtendedObject<IScriptProject> get_by_path(string stPath);
        IExtendedObject<IScriptProject> primary { get; }
        IList<IExtendedObject<IScriptProject>> all { get; }
    }

    public interface IScriptProjects2 : IScriptProjects
    {
        IExtendedObject<IScriptProject> open_archive(string stArchiveFile, string stProjectPath, bool bOverwrite = false, string stPassword = null);
        IExtendedObject<IScriptProject> convert(string stPath, string stOutputPath = null, string converter = null, bool bPrimary = true);
        IExtendedObject<IScriptProject> convert(string stPath, string stOutputPath, Guid converterGuid, bool bPrimary = true);
    }
}
