// Part of the stand-in for the platform: the engine's project manager over the object manager
// (SystemInstances.ObjectMgr). A project is a file that the object manager loads from and saves to;
// each open project gets its own working folder under the temporary folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Engine
{
    public class ProjectManager : IProjectManager
    {
        /// <summary>The file name extension of projects.</summary>
        public const string PROJECT_EXTENSION = ".project";

        private readonly List<Project> _projects = new List<Project>();
        private IProject _primaryProject;
        /// <summary>The user's options when the primary project became so, its own put back.</summary>
        private byte[] _userOptionsWhenPrimary;

        /// <summary>Setting another project raises BeforePrimaryProjectSwitched, PrimaryProjectSwitched
        /// and AfterPrimaryProjectSwitched.</summary>
        public IProject PrimaryProject
        {
            get { return _primaryProject; }
            internal set
            {
                IProject oldProject = _primaryProject;
                if (oldProject == value)
                    return;
                // The libraries of the new project load before the switch is announced, against the new project
                // (its placeholder redirections and its options, e.g. its visualization profile).
                _primaryProject = value;
                LoadProjectOptions(value);
                BeforePrimaryProjectSwitched?.Invoke(oldProject, value);
                if (oldProject != null)
                {
                    SaveUserProjectOptions(oldProject.Path, _userOptionsWhenPrimary);
                    SaveActiveApplication(oldProject.Path, oldProject.ActiveApplication);
                }
                if (value != null)
                {
                    LoadUserProjectOptions(value.Path);
                    _userOptionsWhenPrimary = SaveUserOptions();
                }
                PrimaryProjectSwitched?.Invoke(oldProject, value);
                AfterPrimaryProjectSwitched?.Invoke(oldProject, value);
            }
        }

        public IProject[] Projects
        {
            get { return _projects.ToArray(); }
        }

        public IProject GetProjectByHandle(int nProjectHandle)
        {
            return _projects.FirstOrDefault(p => p.Handle == nProjectHandle);
        }

        public IProject GetProjectByPath(string stPath)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            string stFullPath = System.IO.Path.GetFullPath(stPath);
            return _projects.FirstOrDefault(p => string.Equals(p.Path, stFullPath, StringComparison.OrdinalIgnoreCase));
        }

        public IProject CreateProject(string stFolder, string stName, params Guid[] attributes)
        {
            if (stFolder == null)
                throw new ArgumentNullException("stFolder");
            if (string.IsNullOrEmpty(stName))
                throw new ArgumentException("A project needs a name.", "stName");
            string stPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(stFolder,
                System.IO.Path.HasExtension(stName) ? stName : stName + PROJECT_EXTENSION));
            if (GetProjectByPath(stPath) != null)
                throw new InvalidOperationException("The project '" + stPath + "' is open already.");
            // The project's folder exists from now on, as the project is saved there.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(stPath));
            int nHandle = ObjectMgr.CreateProject(CreateWorkingFolder());
            // The project settings are there before the project becomes the primary one, as its listeners
            // (e.g. the visualization profile manager) write their options into them then.
            AddProjectObjects(nHandle);
            IProject project = Register(new Project(this, nHandle, stPath, attributes));
            // What they wrote belongs to the new project, not to its undo history.
            IUndoManager undoMgr = ObjectMgr.GetUndoManager(nHandle);
            if (undoMgr != null)
                undoMgr.Clear();
            return project;
        }

        /// <summary>The objects that every new project gets (object GUID, type GUID): the project information
        /// and the workspace object of the project settings; a type that no loaded part has is left out.
        /// They are no undoable step of the new project.</summary>
        private static readonly Guid[][] PROJECT_OBJECTS = new Guid[][]
        {
            new Guid[] { new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}"), new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}") },
            new Guid[] { new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}"), new Guid("{8753FE6F-4A22-4320-8103-E553C4FC8E04}") }
        };

        private static readonly string[] PROJECT_OBJECT_NAMES = new string[] { "Project Information", "Project Settings" };

        /// <summary>The user options that the project settings (part 093) keep in the workspace object come
        /// back with the project.</summary>
        private static void LoadProjectSettings(int nHandle)
        {
            byte[] optionData = GetOptionData(nHandle);
            if (optionData == null)
                return;
            // The project's copy is read by a storage of its own and its values are put into the user's
            // options: what the user set since (and the project doesn't hold) stays.
            using (MemoryStream stream = new MemoryStream(optionData))
            {
                MergeOptions(stream);
            }
        }

        /// <summary>The option data of the project's workspace object (null where there is none).</summary>
        private static byte[] GetOptionData(int nHandle)
        {
            Guid workspaceObjectGuid = PROJECT_OBJECTS[1][0];
            if (SystemInstances.OptionStorage == null || !ObjectMgr.ExistsObject(nHandle, workspaceObjectGuid))
                return null;
            WorkspaceObject.IWorkspaceObject workspaceObject = ObjectMgr.GetObjectToRead(nHandle, workspaceObjectGuid).Object as WorkspaceObject.IWorkspaceObject;
            return workspaceObject == null ? null : workspaceObject.OptionData;
        }

        /// <summary>The project options (the Project root, e.g. part 122's visualization profile) are the primary
        /// project's: what its parts wrote into the workspace object's option data (saved with it); none without.</summary>
        private static void LoadProjectOptions(IProject project)
        {
            if (SystemInstances.OptionStorage == null)
                return;
            byte[] optionData = project == null ? null : GetOptionData(project.Handle);
            if (optionData == null)
            {
                MemoryStream empty = new MemoryStream();
                ((Options.IOptionStorage)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(OPTION_STORAGE_TYPE)).Save(Options.OptionRoot.Project, empty);
                optionData = empty.ToArray();
            }
            SystemInstances.OptionStorage.Load(Options.OptionRoot.Project, new MemoryStream(optionData));
        }

        /// <summary>What the user's options changed while the project was the primary one (its plug-ins
        /// wrote theirs before the switch) is kept beside it, "<project>.opt", with what that held already,
        /// and comes back when it is the primary project again. The options it left as they were, such as
        /// the library repositories that the repository tool keeps there, stay the user's.</summary>
        private static void SaveUserProjectOptions(string stProjectPath, byte[] userOptionsBefore)
        {
            if (SystemInstances.OptionStorage == null || string.IsNullOrEmpty(stProjectPath) || !Directory.Exists(System.IO.Path.GetDirectoryName(stProjectPath)))
                return;
            Options.IOptionStorage projectCopy = LoadProjectCopy(stProjectPath);
            Options.IOptionStorage before = (Options.IOptionStorage)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(OPTION_STORAGE_TYPE);
            if (userOptionsBefore != null)
                before.Load(Options.OptionRoot.User, new MemoryStream(userOptionsBefore));
            Options.IOptionKey user = SystemInstances.OptionStorage.GetRootKey(Options.OptionRoot.User);
            Options.IOptionKey project = projectCopy.GetRootKey(Options.OptionRoot.User);
            foreach (string stSubKey in user.SubKeyNames)
            {
                if (before.GetRootKey(Options.OptionRoot.User).HasSubKey(stSubKey) && SaveOptions(user.OpenSubKey(stSubKey)).SequenceEqual(SaveOptions(before.GetRootKey(Options.OptionRoot.User).OpenSubKey(stSubKey))))
                    continue;
                if (project.HasSubKey(stSubKey))
                    project.DeleteSubKey(stSubKey);
                MergeOptions(user.OpenSubKey(stSubKey), project.CreateSubKey(stSubKey));
            }
            using (FileStream stream = File.Create(stProjectPath + ".opt"))
            {
                projectCopy.Save(Options.OptionRoot.User, stream);
            }
        }

        /// <summary>A storage of its own that holds what "<project>.opt" holds (nothing where there is none).</summary>
        private static Options.IOptionStorage LoadProjectCopy(string stProjectPath)
        {
            Options.IOptionStorage projectCopy = (Options.IOptionStorage)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(OPTION_STORAGE_TYPE);
            if (File.Exists(stProjectPath + ".opt"))
                using (FileStream stream = File.OpenRead(stProjectPath + ".opt"))
                    projectCopy.Load(Options.OptionRoot.User, stream);
            return projectCopy;
        }

        /// <summary>The primary project's active application is kept in "<project>.opt" too, when the project is
        /// saved and when it is no longer the primary one, and is set again when it is opened.</summary>
        private static void SaveActiveApplication(string stProjectPath, Guid activeApplication)
        {
            if (SystemInstances.OptionStorage == null || string.IsNullOrEmpty(stProjectPath) || !Directory.Exists(System.IO.Path.GetDirectoryName(stProjectPath)))
                return;
            Options.IOptionStorage projectCopy = LoadProjectCopy(stProjectPath);
            projectCopy.GetRootKey(Options.OptionRoot.User).CreateSubKey(PROJECT_MANAGER_KEY)[ACTIVE_APPLICATION_VALUE] = activeApplication.ToString();
            using (FileStream stream = File.Create(stProjectPath + ".opt"))
            {
                projectCopy.Save(Options.OptionRoot.User, stream);
            }
        }

        private static Guid LoadActiveApplication(string stProjectPath)
        {
            if (SystemInstances.OptionStorage == null)
                return Guid.Empty;
            Options.IOptionKey key = LoadProjectCopy(stProjectPath).GetRootKey(Options.OptionRoot.User).OpenSubKey(PROJECT_MANAGER_KEY);
            return key != null && key.HasValue(ACTIVE_APPLICATION_VALUE, typeof(string)) ? new Guid((string)key[ACTIVE_APPLICATION_VALUE]) : Guid.Empty;
        }

        private const string PROJECT_MANAGER_KEY = "ProjectManager";
        private const string ACTIVE_APPLICATION_VALUE = "ActiveApplication";

        private static byte[] SaveUserOptions()
        {
            if (SystemInstances.OptionStorage == null)
                return null;
            MemoryStream stream = new MemoryStream();
            SystemInstances.OptionStorage.Save(Options.OptionRoot.User, stream);
            return stream.ToArray();
        }

        private static byte[] SaveOptions(Options.IOptionKey key)
        {
            MemoryStream stream = new MemoryStream();
            ((Options.IOptionStorage2)SystemInstances.OptionStorage).Save(key, stream);
            return stream.ToArray();
        }

        private static void LoadUserProjectOptions(string stProjectPath)
        {
            if (SystemInstances.OptionStorage == null || string.IsNullOrEmpty(stProjectPath) || !File.Exists(stProjectPath + ".opt"))
                return;
            using (FileStream stream = File.OpenRead(stProjectPath + ".opt"))
            {
                MergeOptions(stream);
            }
        }

        /// <summary>The option storage (part 015) that reads the project's copy of the options.</summary>
        private static readonly Guid OPTION_STORAGE_TYPE = new Guid("{E34814C3-777F-43da-9828-BD1014776EB8}");

        private static void MergeOptions(Stream stream)
        {
            Options.IOptionStorage copy = (Options.IOptionStorage)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(OPTION_STORAGE_TYPE);
            copy.Load(Options.OptionRoot.User, stream);
            MergeOptions(copy.GetRootKey(Options.OptionRoot.User), SystemInstances.OptionStorage.GetRootKey(Options.OptionRoot.User));
        }

        private static void MergeOptions(Options.IOptionKey from, Options.IOptionKey to)
        {
            foreach (string stValue in from.ValueNames)
                to[stValue] = from[stValue];
            foreach (string stSubKey in from.SubKeyNames)
                MergeOptions(from.OpenSubKey(stSubKey), to.CreateSubKey(stSubKey));
        }

        private static void AddProjectObjects(int nHandle)
        {
            for (int i = 0; i < PROJECT_OBJECTS.Length; i++)
            {
                Guid[] objectAndType = PROJECT_OBJECTS[i];
                PELTELOR.ElreVia.Core.Components.PlugInName plugInName = null;
                if (!PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.IsPlugInTypeExisting(objectAndType[1], ref plugInName))
                    continue;
                IObject obj = (IObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(objectAndType[1]);
                ObjectMgr.AddObject(nHandle, Guid.Empty, objectAndType[0], obj, PROJECT_OBJECT_NAMES[i], -1);
            }
        }

        public IProject OpenProject(string stPath, string stId, params Guid[] attributes)
        {
            Project project = (Project)OpenProject(stPath, attributes);
            project.IdOfLibrary = stId;
            return project;
        }

        public IProject OpenProject(string stPath, params Guid[] attributes)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            string stFullPath = System.IO.Path.GetFullPath(stPath);
            // A project open already is opened again only to be read, from its saved file (e.g. to install it as a
            // library), without its file references.
            bool bOpen = GetProjectByPath(stFullPath) != null;
            if (bOpen && (attributes == null || !attributes.Contains(ProjectAttributes.ReadOnly)))
                throw new InvalidOperationException("The project '" + stFullPath + "' is open already.");
            int nHandle;
            if (!bOpen)
                External.FileReferenceManager.Singleton.Load(stFullPath);
            using (FileStream stream = File.OpenRead(stFullPath))
            {
                nHandle = ObjectMgr.LoadProject(stream, stFullPath, CreateWorkingFolder());
            }
            External.FileReferenceManager.Singleton.Opened(stFullPath, nHandle);
            Project opened = new Project(this, nHandle, stFullPath, attributes);
            // Only the primary project's settings are the user's; a library opened beside it keeps its own.
            // They are there before the switch to the project is announced.
            if (opened.Primary)
                LoadProjectSettings(nHandle);
            // The objects not loaded yet load in the opened (primary) project, as they do when it is used.
            // What its listeners write then to transient objects only (073's style image pools, made again at each
            // start and never saved) is no undoable step and no change of the opened project.
            List<Guid> written = new List<Guid>();
            ObjectEventHandler added = (sender, e) => { if (e.ProjectHandle == nHandle) written.Add(e.ObjectGuid); };
            ObjectModifiedEventHandler modified = (sender, e) => added(sender, e);
            ObjectMgr.ObjectAdded += added;
            ObjectMgr.ObjectModified += modified;
            IProject project = Register(opened);
            ObjectMgr.ObjectAdded -= added;
            ObjectMgr.ObjectModified -= modified;
            IUndoManager3 undoMgr = ObjectMgr.GetUndoManager(nHandle) as IUndoManager3;
            if (undoMgr != null && written.All(g => ObjectMgr.ExistsObject(nHandle, g) && typeof(ITransientObject).IsAssignableFrom(ObjectMgr.GetMetaObjectStub(nHandle, g).ObjectType)))
                while (undoMgr.CanUndo)
                    undoMgr.RemoveLastAction();
            ObjectMgr.FinishLoadProject(nHandle);
            Guid activeApplication = LoadActiveApplication(stFullPath);
            // A project that keeps none (saved by a console script, or before one was set) takes its first application.
            if (!ObjectMgr.ExistsObject(nHandle, activeApplication))
                activeApplication = ObjectMgr.GetAllObjects(nHandle).FirstOrDefault(g => typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(ObjectMgr.GetMetaObjectStub(nHandle, g).ObjectType));
            if (opened.Primary && activeApplication != Guid.Empty)
                opened.ActiveApplication = activeApplication;
            opened.SavedChange = ObjectMgr.GetLastChange(nHandle);
            return project;
        }

        public IProject ImportProject(string stPath, string stOutputPath, Guid converterFactoryGuid, params Guid[] attributes)
        {
            IProjectConverterFactory factory = ObjectMgr.ProjectConverterFactoryManager.GetFactory(converterFactoryGuid);
            if (factory == null)
                throw new ArgumentException("No project converter of the factory " + converterFactoryGuid + " is loaded.", "converterFactoryGuid");
            string stFullOutputPath = System.IO.Path.GetFullPath(stOutputPath);
            IProject project = CreateProject(System.IO.Path.GetDirectoryName(stFullOutputPath), System.IO.Path.GetFileName(stFullOutputPath), attributes);
            ProjectConversionResult result;
            using (FileStream stream = File.OpenRead(stPath))
            {
                result = factory.Create().Import(project.Handle, stream, stPath);
            }
            if (result != ProjectConversionResult.Succeeded)
            {
                project.Close();
                throw new InvalidOperationException("The project '" + stPath + "' could not be converted (" + result + ").");
            }
            return project;
        }

        public event PrimaryProjectSwitchedEventHandler BeforePrimaryProjectSwitched;

        public event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;

        public event PrimaryProjectSwitchedEventHandler AfterPrimaryProjectSwitched;

        private static IObjectManager ObjectMgr
        {
            get
            {
                IObjectManager objectMgr = SystemInstances.ObjectMgr;
                if (objectMgr == null)
                    throw new InvalidOperationException("No object manager is loaded.");
                return objectMgr;
            }
        }

        /// <summary>A new folder for the object manager's files of a project (it deletes the folder
        /// when the project is closed).</summary>
        private static string CreateWorkingFolder()
        {
            string stFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProjectWorkingFolders", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            return stFolder;
        }

        private IProject Register(Project project)
        {
            _projects.Add(project);
            if (project.Primary)
            {
                foreach (Project other in _projects.Where(p => p != project))
                    other.Primary = false;
                PrimaryProject = project;
            }
            return project;
        }

        private void Closed(Project project)
        {
            _projects.Remove(project);
            if (PrimaryProject == project)
                PrimaryProject = null;
        }

        private class Project : IProject5
        {
            private readonly ProjectManager _manager;
            private readonly bool _bReadOnly;
            private bool _bSetDirty;
            private bool _bClosed;

            internal Project(ProjectManager manager, int nHandle, string stPath, Guid[] attributes)
            {
                _manager = manager;
                Handle = nHandle;
                Path = stPath;
                attributes = attributes ?? new Guid[0];
                _attributes = attributes;
                Primary = attributes.Contains(ProjectAttributes.Primary);
                Library = attributes.Contains(ProjectAttributes.Library);
                _bReadOnly = attributes.Contains(ProjectAttributes.ReadOnly);
                ObjectMgr.ObjectAdded += OnObjectAdded;
            }

            /// <summary>The first application added to a primary project that has no active application becomes the active one.</summary>
            private void OnObjectAdded(object sender, ObjectEventArgs e)
            {
                if (e.ProjectHandle == Handle && Primary && !ObjectMgr.ExistsObject(Handle, ActiveApplication)
                    && typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(ObjectMgr.GetMetaObjectStub(Handle, e.ObjectGuid).ObjectType))
                    ActiveApplication = e.ObjectGuid;
            }

            public int Handle { get; private set; }

            private string _stPath;

            public string Path
            {
                get { return _stPath; }
                set
                {
                    string stOld = _stPath;
                    _stPath = System.IO.Path.GetFullPath(value);
                    if (stOld != null && stOld != _stPath && PathChanged != null)
                        PathChanged(this);
                }
            }

            public bool Library { get; private set; }

            private readonly Guid[] _attributes;

            /// <summary>The id with which a library project was opened.</summary>
            internal string IdOfLibrary { get; set; }

            public string Id
            {
                get { return IdOfLibrary ?? string.Empty; }
            }

            public bool HasAttribute(Guid attribute)
            {
                return _attributes.Contains(attribute);
            }

            public event ProjectChangedEventHandler PathChanged;

            public bool ExplicitlySaved { get; set; }

            public bool Primary { get; internal set; }

            public bool ReadOnly
            {
                get { return _bReadOnly; }
            }

            /// <summary>The object manager's last change when the project was saved or opened.</summary>
            internal DateTime SavedChange { get; set; }

            /// <summary>Also an object changed outside the undo history (an editor's change) since the save or open.</summary>
            public bool Dirty
            {
                get
                {
                    IUndoManager undoMgr = _bClosed ? null : ObjectMgr.GetUndoManager(Handle);
                    return _bSetDirty || (undoMgr != null && (undoMgr.Dirty || ObjectMgr.GetLastChange(Handle) != SavedChange));
                }
            }

            public void SetDirty()
            {
                _bSetDirty = true;
            }

            /// <summary>The flag that SetDirty sets; what the undo manager counts as done since the last save stays.</summary>
            public void SetDirty(bool bDirty)
            {
                _bSetDirty = bDirty;
            }

            public void Save()
            {
                SaveAs(Path);
            }

            /// <summary>Writes to a temporary file first, so that a failed save leaves the old file.</summary>
            public void SaveAs(string stPath)
            {
                if (_bClosed)
                    throw new InvalidOperationException("The project is closed.");
                if (_bReadOnly)
                    throw new InvalidOperationException("The project '" + Path + "' is read-only.");
                string stFullPath = System.IO.Path.GetFullPath(stPath);
                IProject other = _manager.GetProjectByPath(stFullPath);
                if (other != null && other != this)
                    throw new InvalidOperationException("The project '" + stFullPath + "' is open already.");
                string stFolder = System.IO.Path.GetDirectoryName(stFullPath);
                Directory.CreateDirectory(stFolder);
                string stTempPath = stFullPath + ".tmp";
                // What the open editors hold goes into the objects first, and the added objects are read.
                SystemInstances.Engine.EditorManager.SaveAllEditors(true);
                (SystemInstances.LanguageModelMgr as LanguageModel.LanguageModelManager)?.ReadAddedObjects();
                using (FileStream stream = File.Create(stTempPath))
                {
                    ObjectMgr.SaveProject(Handle, stream, stFullPath);
                }
                if (File.Exists(stFullPath))
                    File.Delete(stFullPath);
                File.Move(stTempPath, stFullPath);
                External.FileReferenceManager.Singleton.Save(Handle, stFullPath);
                Path = stFullPath;
                _bSetDirty = false;
                SavedChange = ObjectMgr.GetLastChange(Handle);
                if (Primary)
                    SaveActiveApplication(stFullPath, ActiveApplication);
            }

            private Guid _activeApplication;
            private ISVNode[] _selectedSVNodes;

            /// <summary>Setting another application raises ActiveApplicationChanged.</summary>
            public Guid ActiveApplication
            {
                get { return _activeApplication; }
                set
                {
                    if (_activeApplication == value)
                        return;
                    _activeApplication = value;
                    ActiveApplicationChanged?.Invoke(this);
                }
            }

            public event ProjectChangedEventHandler ActiveApplicationChanged;

            /// <summary>No nodes (never null) while nothing is selected; setting raises SelectionChanged.</summary>
            public ISVNode[] SelectedSVNodes
            {
                get { return _selectedSVNodes ?? new ISVNode[0]; }
                set
                {
                    _selectedSVNodes = value;
                    SelectionChanged?.Invoke(this);
                }
            }

            public event ProjectChangedEventHandler SelectionChanged;

            /// <summary>The stand-in has no navigator to focus: the selection is set.</summary>
            public void SelectSVNodes(ISVNode[] nodes, bool bFocus)
            {
                SelectedSVNodes = nodes;
            }

            public bool GetProfile(ref PELTELOR.ElreVia.Core.Components.Profile profile, ref string stProfileName)
            {
                return ObjectMgr.GetProfile(Handle, out profile, out stProfileName);
            }

            public void Close()
            {
                if (_bClosed)
                    return;
                // The editors of the project's objects close with it (their views in the frame too).
                foreach (IEditor editor in SystemInstances.Engine.EditorManager.GetEditors().Where(e => e.ProjectHandle == Handle))
                {
                    Views.IFrame frame = SystemInstances.Engine.Frame;
                    if (editor is Views.IEditorView && frame != null && frame.GetEditorViews().Contains((Views.IEditorView)editor))
                        frame.CloseView((Views.IEditorView)editor);
                    else
                        SystemInstances.Engine.EditorManager.CloseEditor(editor);
                }
                ObjectMgr.ObjectAdded -= OnObjectAdded;
                ObjectMgr.CloseProject(Handle);
                External.FileReferenceManager.Singleton.Closed(Handle);
                _bClosed = true;
                _manager.Closed(this);
            }
        }
    }
}
