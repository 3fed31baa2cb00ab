/*
 * Exposes project handling to the script engine: creating, opening, converting and unpacking
 * projects, wrapping projects and objects for scripts, and per-project user management.
 * ScriptDriverProjects publishes the ScriptProjects singleton and the reporter types under script
 * names when the driver loads, and its constructor stores the static Instance that every forwarder
 * and wrapper here calls. The forwarder classes adapt callbacks from PLCopenXML import/export and
 * native archive handling to script-supplied reporters, rebuilding script wrappers from a project
 * handle and object GUID on each call. ScriptUserManagement keeps one weakly held instance per
 * project handle and drops entries when the object manager reports the project closed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using PELTELOR.ElreVia.PLCopenXML;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>
    /// Passes PLCopenXML import callbacks on to a script-side import reporter. Calls that carry a
    /// project handle and GUID first build fresh script wrappers through
    /// ScriptDriverProjects.Instance, so that instance must already exist.
    /// </summary>
    sealed class ImportForwarder : IPLCopenXMLImportReporter
    {
        readonly IImportReporter _python;
        internal ImportForwarder(IImportReporter python)
        {
            _python = python;
        }

        #region IPLCopenXMLImportReporter Members

        public void ReportError(string stMessage)
        {
            _python.error(stMessage);
        }

        public void ReportWarning(string stMessage)
        {
            _python.warning(stMessage);
        }

        /// <summary>
        /// The script's answer is returned unchanged as the importer's decision for this object.
        /// </summary>
        public ConflictResolve ResolveConflict(int nProjectHandle, Guid objectGuid)
        {
            IExtendedObject<IScriptProject> prj = ScriptDriverProjects.Instance.CreateScriptProject(nProjectHandle);
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(prj, objectGuid);
            return _python.resolve_conflict(obj);
        }

        public void ReportAdded(int nProjectHandle, Guid objectGuid)
        {
            IExtendedObject<IScriptProject> prj = ScriptDriverProjects.Instance.CreateScriptProject(nProjectHandle);
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(prj, objectGuid);
            _python.added(obj);
        }

        public void ReportReplaced(int nProjectHandle, Guid objectGuid)
        {
            IExtendedObject<IScriptProject> prj = ScriptDriverProjects.Instance.CreateScriptProject(nProjectHandle);
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(prj, objectGuid);
            _python.replaced(obj);
        }

        public void ReportSkipped(string stObjectName)
        {
            _python.skipped(stObjectName);
        }

        /// <summary>
        /// Read on each access, so a script can set its aborting flag mid-import and the importer
        /// sees the new value the next time it checks.
        /// </summary>
        public bool Aborting
        {
            get { return _python.aborting; }
        }

        #endregion
    }

    /// <summary>
    /// Passes PLCopenXML export errors and warnings to a script-side export reporter, turning the
    /// handle and GUID of the affected object into a script object first.
    /// </summary>
    sealed class ExportForwarder : IPLCopenXMLExportReporter
    {
        readonly IExportReporter _python;
        internal ExportForwarder(IExportReporter python)
        {
            _python = python;
        }

        #region IPLCopenXMLExportReporter Members

        public void ReportError(int nProjectHandle, Guid objectGuid, string stMessage)
        {
            IExtendedObject<IScriptProject> prj = ScriptDriverProjects.Instance.CreateScriptProject(nProjectHandle);
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(prj, objectGuid);
            _python.error(obj, stMessage);
        }

        public void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage)
        {
            IExtendedObject<IScriptProject> prj = ScriptDriverProjects.Instance.CreateScriptProject(nProjectHandle);
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(prj, objectGuid);
            _python.warning(obj, stMessage);
        }

        #endregion
    }

    /// <summary>
    /// Passes native archive reporting to a script reporter; a null reporter is replaced by an
    /// IgnoreReporter, so the forwarding methods need no null checks.
    /// </summary>
    sealed class NativeExportForwarder : IArchiveReporter2
    {
        readonly INativeExportReporter _pythonReporter;
        internal NativeExportForwarder(INativeExportReporter pythonReporter)
        {
            _pythonReporter = pythonReporter ?? new IgnoreReporter();
        }

        #region IArchiveReporter2 Members

        /// <summary>
        /// Only the type's full name crosses to the script, not the Type itself.
        /// </summary>
        public void ReportDataSkipped(Type type, string stSerializableValueName)
        {
            _pythonReporter.skipped(type.FullName, stSerializableValueName);
        }

        #endregion

        #region IArchiveReporter Members

        public void Warn(string stMessage)
        {
            _pythonReporter.warn(stMessage);
        }

        public void Cancel(string stMessage)
        {
            _pythonReporter.cancel(stMessage);
        }

        #endregion
    }

    /// <summary>
    /// Reporter whose callbacks do nothing; they are virtual, so a subclass can override just the
    /// callbacks it cares about and silently drop the rest.
    /// </summary>
    public class IgnoreReporter : INativeExportReporter
    {
        #region INativeExportReporter Members

        public virtual void skipped(string typeName, string serializableValueName) { }
        public virtual void warn(string message) { }
        public virtual void cancel(string message) { }

        #endregion
    }
    
    /// <summary>
    /// Adapts native import paste events to a script import handler, resolving object GUIDs inside
    /// the one project given at construction.
    /// </summary>
    sealed class NativeImportProgressReporter : INativeImportProgressReporter
    {
        readonly INativeImportHandler _handler;
        readonly IExtendedObject<IScriptProject> _project;
        NativeImportProgressReporter(INativeImportHandler handler, IExtendedObject<IScriptProject> project)
        {
            _handler = handler;
            _project = project;
        }

        /// <summary>
        /// Returns null for a null handler instead of a wrapper, so a caller can pass the result
        /// straight through when the script supplied no handler.
        /// </summary>
        internal static INativeImportProgressReporter Wrap(INativeImportHandler handler, IExtendedObject<IScriptProject> project)
        {
            return handler == null ? null : new NativeImportProgressReporter(handler, project);
        }

        #region INativeImportProgressReporter Members

        /// <summary>
        /// Asks the handler about each conflict in array order and records its answer by index. A
        /// Cancel answer sets e.Cancel and returns at once, so later conflicts are never offered to
        /// the handler; a value other than the three handled ones leaves that conflict's overwrite
        /// flag as it was.
        /// </summary>
        public void HandleConflict(object sender, StructuredViewPasteConflictEventArgs e)
        {
            for (int i = 0; i < e.Conflicts.Length; i++)
            {
                PasteConflict entry = e.Conflicts[i];
                // The existing object is handed over as a script object, while the incoming one is
                // only its GUID.
                NativeImportResolve resolve = _handler.conflict(entry.Name, ScriptDriverProjects.Instance.CreateScriptObject(_project, entry.ExistingObjectGuid), entry.NewObjectGuid);
                switch (resolve)
                {
                case NativeImportResolve.Cancel:
                    e.Cancel = true;
                    return;
                case NativeImportResolve.Overwrite:
                    e.SetOverwriteFlag(i, true);
                    break;
                case NativeImportResolve.Skip:
                    e.SetOverwriteFlag(i, false);
                    break;
                }
            }
        }

        public void HandleProgress(object sender, StructuredViewPasteNodeEventArgs e)
        {
            // A script object is built from the event's GUID and passed on with the node name and
            // e.Exception.
            IExtendedObject<IScriptObject> obj = ScriptDriverProjects.Instance.CreateScriptObject(_project, e.ObjectGuid);
            _handler.progress(e.Name, obj, e.Exception);
        }

        public void HandleSkip(object sender, StructuredViewPasteSkipEventArgs e)
        {
            // The skipped names are converted to a Python tuple so the script receives a native
            // sequence.
            _handler.skipped(Common.ScriptEngine.CreatePythonTuple(e.ObjectNames));
        }

        #endregion
    }

    /// <summary>
    /// Immutable pair of archive category and item id handed to the archive service.
    /// </summary>
    sealed class ProjectArchiveItem : IProjectArchiveItem
    {
        readonly IProjectArchiveCategory _category;
        readonly string _id;
        internal ProjectArchiveItem(IProjectArchiveCategory category, string stId)
        {
            _category = category;
            _id = stId;
        }

        #region IProjectArchiveItem Members

        public IProjectArchiveCategory Category
        {
            get { return _category; }
        }

        public string Id
        {
            get { return _id; }
        }

        #endregion
    }

    /// <summary>
    /// Script-facing "projects" object; one shared Instance is published to scripts. Each method
    /// that returns a project wraps the IProject through ScriptDriverProjects.Instance.
    /// </summary>
    sealed class ScriptProjects : IScriptProjects2
    {
        internal static readonly ScriptProjects Instance = new ScriptProjects();

        #region IScriptProjects Members

        /// <summary>
        /// Primary projects get the Primary and ProvidesLanguageModel attributes; non-primary ones
        /// get none. The same arrays are returned on every call, so callers must not modify them.
        /// </summary>
        static readonly Guid[] PRIMARY_PROJECT_ATTRIBUTES = new Guid[] { ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel };
        static readonly Guid[] NON_PRIMARY_PROJECT_ATTRIBUTES = new Guid[] { };
        static Guid[] GetAttributes(bool bPrimary)
        {
            return bPrimary ? PRIMARY_PROJECT_ATTRIBUTES : NON_PRIMARY_PROJECT_ATTRIBUTES;
        }

        /// <summary>
        /// Shared empty map passed as the additional-files argument when extracting an archive.
        /// </summary>
        static readonly IDictionary<string, string> EMPTY_ADDITIONAL_FILES_DICTIONARY = new Dictionary<string, string>();

        /// <summary>
        /// Splits the absolute path into folder and project name. For a root path such as "C:\"
        /// GetDirectoryName returns null, so the root itself becomes the folder.
        /// </summary>
        public IExtendedObject<IScriptProject> create(string stPath, bool bPrimary)
        {
            stPath = Path.GetFullPath(stPath);
            string directoryName = Path.GetDirectoryName(stPath);
            if (String.IsNullOrEmpty(directoryName))
                directoryName = Path.GetPathRoot(stPath);
            string name = Path.GetFileName(stPath);
            IProject _prj = Common.Projects.CreateProject(directoryName, name, GetAttributes(bPrimary));
            return ScriptDriverProjects.Instance.CreateScriptProject(_prj);
        }

        /// <summary>
        /// When a password is given, a handler that answers the object manager's password prompt
        /// with it is attached for the duration of the open and detached in finally, whether or not
        /// opening succeeds. The handler is only ever set after objectManager was confirmed
        /// non-null, so the finally block can detach it safely.
        /// </summary>
        public IExtendedObject<IScriptProject> open(string stPath, string stPassword, bool bPrimary)
        {
            PromptEncryptionPasswordEventHandler promptEncryptionPasswordEventHandler = null;
            IObjectManager9 objectManager = null;
            try
            {
                if (!String.IsNullOrEmpty(stPassword))
                {
                    objectManager = SystemInstances.ObjectMgr as IObjectManager9;
                    if (objectManager == null)
                        throw new InvalidOperationException(Resource1.PasswordProtectedArchivesNeedObjectManager9);

                    if (promptEncryptionPasswordEventHandler == null)
                    {
                        promptEncryptionPasswordEventHandler = delegate(object sender, PromptEncryptionPasswordEventArgs args)
                        {
                            args.Proceed(stPassword);
                        };
                    }

                    objectManager.ProvideEncryptionPassword += promptEncryptionPasswordEventHandler;
                }

                // If a version compatibility manager is installed, it is switched to opening the
                // newest compatible version before the project is opened; otherwise opening
                // proceeds without touching version selection.
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IVersionCompatibilityManager).FullName))
                {
                    IVersionCompatibilityManager vcm = (IVersionCompatibilityManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVersionCompatibilityManager).FullName);
                    vcm.SetVersionSelectionMode(VersionSelectionMode.OpensNewestCompatibleVersion);
                }

                IProject _prj = Common.Projects.OpenProject(stPath, GetAttributes(bPrimary));
                return ScriptDriverProjects.Instance.CreateScriptProject(_prj);
            }
            finally
            {
                if (promptEncryptionPasswordEventHandler != null)
                    objectManager.ProvideEncryptionPassword -= promptEncryptionPasswordEventHandler;
            }
        }

        /// <summary>
        /// Unpacks a project archive into stProjectPath and opens the result as a primary project.
        /// The first archive service type found is used; with none installed a
        /// MissingMethodException is thrown.
        /// </summary>
        public IExtendedObject<IScriptProject> open_archive(string stArchiveFile, string stProjectPath, bool bOverwrite, string stPassword)
        {
            Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IProjectArchiveService).FullName, null);
            if (guids.Length == 0)
                throw new System.MissingMethodException(Resource1.NoProjectArchiveServiceInstalled);
            IProjectArchiveService service = (IProjectArchiveService)ComponentManager.Singleton.InstanceFactory.CreateInstance(guids[0], null);

            using (Stream stream = new FileStream(stArchiveFile, FileMode.Open, FileAccess.Read))
            {
                string guid; IEnumerable<string> included; IEnumerable<IProjectArchiveItem> itemsOut; string mandatory;
                // The load pass only yields the archive's item list, which is then passed
                // unchanged to extraction, so every listed item is extracted.
                service.LoadArchiveFile(stream, out mandatory, out itemsOut, out included, out guid);
		
				// Loading read from the stream, so it is rewound before extraction reads it again
				// from the start.
				stream.Seek(0, SeekOrigin.Begin);

                // Overwrite prompts are answered by bOverwrite, and extraction errors are always
                // ignored rather than stopping the extraction.
                IExtractProjectArchiveNotifyHandler notifyHandler = new NotifyHandler(bOverwrite);
				bool bFlag = service.ExtractArchiveFile(
					stream,
					stProjectPath,
					itemsOut,
					EMPTY_ADDITIONAL_FILES_DICTIONARY,
					notifyHandler);

				// A false result from extraction is reported to the script as null, not as an
				// exception.
				if (!bFlag)
					return null;

                // Opening happens while the archive stream is still open, inside the using block.
                return open(stProjectPath, stPassword, true);
            }
        }

        /// <summary>
        /// The project found for the path is passed to the wrapper as it is.
        /// </summary>
        public IExtendedObject<IScriptProject> get_by_path(string stPath)
        {
            IProject _prj = Common.Projects.GetProjectByPath(stPath);
            return ScriptDriverProjects.Instance.CreateScriptProject(_prj);
        }

        /// <summary>
        /// Null when no primary project is set; otherwise a new wrapper on each read.
        /// </summary>
        public IExtendedObject<IScriptProject> primary
        {
            get
            {
                IProject prj = Common.Projects.PrimaryProject;
                if (prj == null)
                    return null;
                return ScriptDriverProjects.Instance.CreateScriptProject(prj);
            }
        }

        /// <summary>
        /// Builds a new array of wrappers from the current project list on each read, so it is a
        /// snapshot that later opens or closes do not change.
        /// </summary>
        public IList<IExtendedObject<IScriptProject>> all
        {
            get
            {
                IProject[] projects = Common.Projects.Projects;
                IExtendedObject<IScriptProject>[] si = new IExtendedObject<IScriptProject>[projects.Length];
                for (int i = 0; i < projects.Length; ++i)
                    si[i] = ScriptDriverProjects.Instance.CreateScriptProject(projects[i]);
                return si;
            }
        }

        /// <summary>
        /// An explicit converter string must parse as a GUID. Otherwise each factory's FileFilter
        /// is read as alternating "description|patterns" pairs, and the first factory with a
        /// pattern matching the file name is used.
        /// </summary>
        public IExtendedObject<IScriptProject> convert(string stPath, string stOutputPath, string converter, bool bPrimary)
        {
            if (!String.IsNullOrEmpty(converter))
                return convert(stPath, stOutputPath, new Guid(converter), bPrimary);

            // automatic converter selection
            IProjectConverterFactory[] factories = SystemInstances.ObjectMgr.ProjectConverterFactoryManager.Factories;
            string fileName = Path.GetFileName(stPath);

            foreach (var factory in factories)
            {
                // Patterns sit at the odd indexes. For "Foo (*.foo)|*.foo;*.bar|All|*.*" the split
                // gives four parts; indexes 1 and 3 are checked, trying "*.foo", "*.bar" and then
                // "*.*".
                const int PATTERN_BEFORE_EXT = 1;
                string[] strs = factory.FileFilter.Split('|');
                for (int i = PATTERN_BEFORE_EXT; i < strs.Length; i += 2)
                {
                    string[] patternAlternatives = strs[i].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var pattern in patternAlternatives)
                    {
                        if (Common.Like(fileName, pattern))
                        {
                            // The factory's GUID is read from its TypeGuid attribute and the GUID
                            // overload does the conversion.
                            Guid guid = TypeGuidAttribute.FromObject(factory).Guid;
                            return convert(stPath, stOutputPath, guid, bPrimary);
                        }
                    }
                }
            }

            // Reached only when no pattern of any factory matches the file name.
            throw new KeyNotFoundException(String.Format(Resource1.NoMatchingConverterFoundForFileX0, fileName));
        }

        /// <summary>
        /// Imports a foreign project with the given converter, writing to stOutputPath or to a path
        /// derived from stPath when none is given.
        /// </summary>
        public IExtendedObject<IScriptProject> convert(string stPath, string stOutputPath, Guid converterGuid, bool bPrimary)
        {
            IProjectConverterFactory factory = SystemInstances.ObjectMgr.ProjectConverterFactoryManager.GetFactory(converterGuid);
            if (factory == null)
                throw new KeyNotFoundException(String.Format(Resource1.NoConverterFactoryFoundWithGuidX0, converterGuid));

            // The default output keeps the input path and swaps the extension by project type:
            // "C:\a\x.old" becomes "C:\a\x.project" for Standard, "C:\a\x.library" for Library,
            // and "C:\a\x.~project" for any other type.
            if (String.IsNullOrEmpty(stOutputPath))
            {
                if (factory.ProjectType == ProjectType.Standard)
                    stOutputPath = Path.ChangeExtension(stPath, ".project");
                else if (factory.ProjectType == ProjectType.Library)
                    stOutputPath = Path.ChangeExtension(stPath, ".library");
                else
                    stOutputPath = Path.ChangeExtension(stPath, ".~project");
            }

            IProject newProject = SystemInstances.Engine.Projects.ImportProject(stPath, stOutputPath, converterGuid, GetAttributes(bPrimary));
            // The converted project is marked dirty, so it counts as unsaved changes until it is
            // saved.
            newProject.SetDirty();
            return ScriptDriverProjects.Instance.CreateScriptProject(newProject);
        }

        #endregion
    }

    /// <summary>
    /// Answers archive extraction prompts with no user interaction, using a fixed overwrite choice.
    /// </summary>
    sealed class NotifyHandler : IExtractProjectArchiveNotifyHandler
    {
        private readonly bool OVERWRITE;
        internal NotifyHandler(bool bOverwrite)
        {
            this.OVERWRITE = bOverwrite;
        }

        #region IExtractProjectArchiveNotifyHandler Members

        public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText)
        {
            return OVERWRITE ? PromptOverwriteResult.Yes : PromptOverwriteResult.No;
        }
        
        /// <summary>
        /// Every extraction error is ignored, so extraction goes on past failed items.
        /// </summary>
        public PromptErrorResult PromptError(string stItemOrFile, string stReason)
        {
            return PromptErrorResult.Ignore;
        }

        #endregion
    }

    /// <summary>
    /// Script driver component. Its constructor publishes itself as the static Instance, which the
    /// other classes here call, so it must be created before any of them is used.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{95F453E2-5021-47f5-9D35-2DABA2439B66}")]
    public class ScriptDriverProjects : PELTELOR.ElreVia.ScriptEngine.IScriptDriverProjects2
    {
        internal static ScriptDriverProjects Instance;

        public ScriptDriverProjects()
        {
            Instance = this;
        }

        #region IScriptDriver Members
        /// <summary>
        /// Publishes the project API, the reporter and enum types, the archive categories and two
        /// GUID constants under fixed names in the script namespace; scripts rely on these names.
        /// </summary>
        public void OnDriverLoad(IScriptExecutor executor)
        {
            executor.ProvideObjectForScript("projects", ScriptProjects.Instance);

            executor.ProvideObjectForScript("ExportReporter", Common.ScriptEngine.PrepareType(typeof(IExportReporter)));
            executor.ProvideObjectForScript("ImportReporter", Common.ScriptEngine.PrepareType(typeof(IImportReporter)));
            executor.ProvideObjectForScript("ConflictResolve", Common.ScriptEngine.PrepareType(typeof(ConflictResolve)));

            executor.ProvideObjectForScript("NativeExportReporter", Common.ScriptEngine.PrepareType(typeof(INativeExportReporter)));
            executor.ProvideObjectForScript("NativeImportFilter", Common.ScriptEngine.PrepareType(typeof(NativeImportFilter)));
            executor.ProvideObjectForScript("NativeImportResult", Common.ScriptEngine.PrepareType(typeof(NativeImportResult)));
            executor.ProvideObjectForScript("NativeImportHandler", Common.ScriptEngine.PrepareType(typeof(INativeImportHandler)));
            executor.ProvideObjectForScript("NativeImportResolve", Common.ScriptEngine.PrepareType(typeof(NativeImportResolve)));

            executor.ProvideObjectForScript("ObjectPermissionKind", Common.ScriptEngine.PrepareType(typeof(ObjectPermissionKind)));
            executor.ProvideObjectForScript("PermissionState", Common.ScriptEngine.PrepareType(typeof(PermissionState)));
            executor.ProvideObjectForScript("Version", Common.ScriptEngine.PrepareType(typeof(Version)));

            executor.ProvideObjectForScript("ArchiveCategories", ScriptProjectArchiveCategories.Instance);
            executor.ProvideObjectForScript("SV_DEV", Common.GUID_SV_DEV);
            executor.ProvideObjectForScript("SV_POU", Common.GUID_SV_POU);
        }
        #endregion

        #region IScriptDriverProjects Members
        /// <summary>
        /// Each call builds a new wrapper and returns its extended form, so two calls for the same
        /// GUID give distinct objects.
        /// </summary>
        public IExtendedObject<IScriptObject> CreateScriptObject(IExtendedObject<IScriptProject> project, Guid guid)
        {
            ScriptObject obj = new ScriptObject(project, guid);
            return obj.Extender;
        }

        /// <summary>
        /// Wraps a project known only by its handle, as the import, export and user-management
        /// callbacks supply it.
        /// </summary>
        public IExtendedObject<IScriptProject> CreateScriptProject(int project)
        {
            ScriptProject obj = new ScriptProject(project);
            return obj.Extender;
        }

        public IExtendedObject<IScriptProject> CreateScriptProject(IProject project)
        {
            ScriptProject obj = new ScriptProject(project);
            return obj.Extender;
        }

        public IExtendedObject<IScriptProject> PrimaryScriptProject
        {
            get
            {
                return ScriptProjects.Instance.primary;
            }
        }
        public IScriptProjectArchiveCategories ArchiveCategories
        {
            get { return ScriptProjectArchiveCategories.Instance; }
        }
        #endregion
    }

    /// <summary>
    /// Attaches two extensions to every IScriptObject: project-info access or a no-project-info
    /// marker, and application access or a no-application marker.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{541bf3dd-28b8-4415-95d5-ce3e5fed832f}")]
    public class ScriptProjectExtender : IObjectExtender
    {
        #region IObjectExtender Members

        public IEnumerable<Type> ExtendableTypes
        {
            get { yield return typeof(IScriptObject); }
        }

        public IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>
        {
            IScriptObject baseObject = extendedObject.BaseObject as IScriptObject;
            if (baseObject != null)
            {
                // Only the object whose GUID equals the project info object GUID gets
                // ScriptProjectInfo; all others get the shared marker.
                if (baseObject.guid == Common.GUID_PROJECTINFOOBJECT)
                    yield return new ScriptProjectInfo(baseObject);
                else
                    yield return ScriptNoProjectInfoMarker.INSTANCE;

                if (IsApplicationObject(baseObject))
                    yield return new ScriptApplication(baseObject);
                else
                    yield return NoScriptApplicationObject.INSTANCE;
            }
        }

        /// <summary>
        /// Looks up the object's meta stub by its project handle and GUID and checks whether its
        /// type implements IApplicationObject. The base object must also be an IScriptTreeObject,
        /// or the cast throws.
        /// </summary>
        private static bool IsApplicationObject(IScriptObject baseObject)
        {
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(((IScriptTreeObject)baseObject).handle, baseObject.guid);
            return typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType);
        }

        #endregion
    }

    /// <summary>
    /// Script view of one project's user management. Instances are shared per project handle, and
    /// equality, ordering and hashing all go by that handle.
    /// </summary>
    public class ScriptUserManagement : IScriptUserManagement,
        IComparable<ScriptUserManagement>,
        IEquatable<ScriptUserManagement>
    {
        /// <summary>
        /// Maps project handles to weakly held instances, so an unused instance can be garbage
        /// collected while its entry stays until the project closes.
        /// </summary>
        static readonly Dictionary<Int32, WeakReference> s_userManagement = new Dictionary<int, WeakReference>();

        internal readonly Int32 Handle;
        internal readonly Lazy<ScriptUserList> UserList;
        internal readonly Lazy<ScriptGroupList> GroupList;

        ScriptUserManagement(int handle)
        {
            Handle = handle;
            // The user and group lists are created on first access and then reused for the life of
            // this instance.
            UserList = new Lazy<ScriptUserList>(() => new ScriptUserList(this));
            GroupList = new Lazy<ScriptGroupList>(() => new ScriptGroupList(this));
        }

        /// <summary>
        /// Returns the live instance for the project's handle if one exists. Otherwise it creates
        /// one and stores it, reusing a dead weak reference by resetting its Target rather than
        /// adding a second entry.
        /// </summary>
        internal static ScriptUserManagement Get(ScriptProject project)
        {
            WeakReference reference;
            if (s_userManagement.TryGetValue(project.handle, out reference))
            {
                ScriptUserManagement instance = reference.Target as ScriptUserManagement;
                if (instance != null)
                    return instance;
            }

            ScriptUserManagement um = new ScriptUserManagement(project.handle);
            // The close handler is subscribed only when the map goes from empty to one entry, so
            // it is attached at most once.
            if (s_userManagement.Count == 0)
            {
                Common.ObjectManager.ProjectClosed += ObjectManagerProjectClosed;
            }
            if (reference == null)
            {
                s_userManagement[project.handle] = new WeakReference(um);
            }
            else
            {
                reference.Target = um;
            }
            return um;
        }

        /// <summary>
        /// Removes the closed project's entry and unsubscribes once the map is empty; a later Get
        /// subscribes again.
        /// </summary>
        static void ObjectManagerProjectClosed(object sender, ProjectClosedEventArgs e)
        {
            s_userManagement.Remove(e.ProjectHandle);
            if(s_userManagement.Count == 0)
            {
                Common.ObjectManager.ProjectClosed -= ObjectManagerProjectClosed;
            }
        }

        /// <summary>
        /// Fetched from user management on each access rather than cached, so calls always act on
        /// the project's current session.
        /// </summary>
        private ISession Session
        {
            get { return Common.UserManagement.GetSession(Handle); }
        }

        #region IScriptUserManagement Members

        public void login(string username, string password)
        {
            Session.Login(username, password);
        }

        public void logout()
        {
            Session.Logout();
        }

        public IExtendedObject<IScriptProject> project
        {
            get
            {
                return ScriptDriverProjects.Instance.CreateScriptProject(Handle);
            }
        }

        public IScriptUserList users
        {
            get
            {
                return UserList.Value;
            }
        }

        public IScriptGroupList groups
        {
            get
            {
                return GroupList.Value;
            }
        }

        public DateTime login_time
        {
            get { return Session.LoginTime; }
        }

        #endregion // IScriptUserManagement Members

        /// <summary>
        /// Returns the handle itself, consistent with Equals, which compares handles.
        /// </summary>
        public override int GetHashCode()
        {
            return Handle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptUserManagement);
        }

        public bool Equals(ScriptUserManagement other)
        {
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Same reference gives 0, null sorts below any instance, and otherwise handles are
        /// compared numerically, so separate instances for one project are equal.
        /// </summary>
        public int CompareTo(ScriptUserManagement other)
        {
            if (Object.ReferenceEquals(this, other))
                return 0;
            if (other == null)
                return 1;
            return Handle.CompareTo(other.Handle);
        }

        public override string ToString()
        {
            return String.Format("UserManagement({0})", Handle);
        }

        #region IScriptUserManagement Members


        /// <summary>
        /// True when a checker is registered for the given permission type GUID.
        /// </summary>
        public bool check_available(Guid type)
        {
            return Common.Checkers.Value.ContainsKey(type);
        }

        public IScriptPermission get_user_management_permission()
        {
            return new ScriptUserMgrPermission(this.Handle);
        }

        public IScriptCommandPermission get_command_permission(Guid commandguid)
        {
            return new ScriptCommandPermission(commandguid, this.Handle);
        }

        public IScriptFactoryPermission get_factory_permission(Guid factoryguid)
        {
            return new ScriptFactoryPermission(factoryguid, this.Handle);
        }

        /// <summary>
        /// Unlike the other permission getters, this one is built from the object itself rather
        /// than this project's handle.
        /// </summary>
        public IScriptObjectPermission get_object_permission(IExtendedObject<IScriptObject> obj, ObjectPermissionKind kind)
        {
            return new ScriptObjectPermission(obj.BaseObject, kind);
        }

        public IExtendedObject<IScriptPermissionTypes> types
        {
            get { return ScriptPermissionTypes.Instance.Extender; }
        }

        /// <summary>
        /// Overloads that take a command or factory use its GUID and defer to the GUID versions.
        /// </summary>
        public IScriptCommandPermission get_command_permission(IScriptCommand command)
        {
            return this.get_command_permission(command.guid);
        }

        public IScriptFactoryPermission get_factory_permission(IScriptObjectFactory factory)
        {
            return this.get_factory_permission(factory.guid);
        }

        #endregion
    }
}
