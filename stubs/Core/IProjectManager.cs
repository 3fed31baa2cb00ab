// Part of the stand-in for the platform: the engine's project manager (SystemInstances.Engine.Projects)
// and its projects; the stand-in is PELTELOR.ElreVia.Core.Engine.ProjectManager, which works on the
// object manager (SystemInstances.ObjectMgr).
using System;

namespace PELTELOR.ElreVia.Core
{
    public interface IProject
    {
        /// <summary>The handle of the project in the object manager.</summary>
        int Handle { get; }

        /// <summary>The project file; a new path takes effect with the next Save.</summary>
        string Path { get; set; }

        bool Primary { get; }

        /// <summary>Whether the project is a library.</summary>
        bool Library { get; }

        bool ReadOnly { get; }

        /// <summary>Whether the project has changes that are not saved.</summary>
        bool Dirty { get; }

        void SetDirty();

        /// <summary>Saves the project to its file.</summary>
        void Save();

        /// <summary>Saves the project to another file, which becomes its file.</summary>
        void SaveAs(string stPath);

        void Close();

        /// <summary>The application that compiling and logging in use, or Guid.Empty.</summary>
        Guid ActiveApplication { get; set; }

        event ProjectChangedEventHandler ActiveApplicationChanged;

        /// <summary>The nodes that the user selected last (in a navigator).</summary>
        PELTELOR.ElreVia.Core.Objects.ISVNode[] SelectedSVNodes { get; set; }

        /// <summary>Raised when SelectedSVNodes is set.</summary>
        event ProjectChangedEventHandler SelectionChanged;

        /// <summary>Selects the nodes as a click in a navigator does (sets SelectedSVNodes); bFocus asks to bring the navigator to the front.</summary>
        void SelectSVNodes(PELTELOR.ElreVia.Core.Objects.ISVNode[] nodes, bool bFocus);

        /// <summary>The identifier of a library project; empty for other projects.</summary>
        string Id { get; }

        /// <summary>Whether the project was created or opened with the attribute (ProjectAttributes).</summary>
        bool HasAttribute(Guid attribute);

        /// <summary>Raised when the project's file changes (SaveAs).</summary>
        event ProjectChangedEventHandler PathChanged;

        /// <summary>The storage profile of the project (from the object manager); false if it has none.</summary>
        bool GetProfile(ref PELTELOR.ElreVia.Core.Components.Profile profile, ref string stProfileName);
    }

    public interface IProject2 : IProject
    {
    }

    public interface IProject3 : IProject2
    {
        /// <summary>Marks the project as changed, or as unchanged (e.g. after changes that only loading made).</summary>
        void SetDirty(bool bDirty);
    }

    public interface IProject4 : IProject3
    {
    }

    public interface IProject5 : IProject4
    {
        /// <summary>Set once the project was saved on purpose (by the user or a script).</summary>
        bool ExplicitlySaved { get; set; }
    }

    public delegate void ProjectChangedEventHandler(IProject project);

    public delegate void PrimaryProjectSwitchedEventHandler(IProject oldProject, IProject newProject);

    public interface IProjectManager : IProjects
    {
        /// <summary>The project that the user works on, or null where none is open.</summary>
        new IProject PrimaryProject { get; }

        /// <summary>The open projects.</summary>
        new IProject[] Projects { get; }

        /// <summary>The open project of the handle, or null.</summary>
        IProject GetProjectByHandle(int nProjectHandle);

        /// <summary>The open project of the file, or null.</summary>
        IProject GetProjectByPath(string stPath);

        /// <summary>Creates the project stFolder\stName.project (ProjectAttributes say how it is used).</summary>
        IProject CreateProject(string stFolder, string stName, params Guid[] attributes);

        /// <summary>Opens the project file (ProjectAttributes say how it is used).</summary>
        IProject OpenProject(string stPath, params Guid[] attributes);

        /// <summary>Opens the project file as the library project of that id (its Id).</summary>
        IProject OpenProject(string stPath, string stId, params Guid[] attributes);

        /// <summary>Converts the foreign project file stPath with the converter of the factory into the
        /// new project stOutputPath.</summary>
        IProject ImportProject(string stPath, string stOutputPath, Guid converterFactoryGuid, params Guid[] attributes);

        event PrimaryProjectSwitchedEventHandler BeforePrimaryProjectSwitched;

        event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;

        event PrimaryProjectSwitchedEventHandler AfterPrimaryProjectSwitched;
    }

    /// <summary>The attributes of a project that is created or opened.</summary>
    public static class ProjectAttributes
    {
        /// <summary>The project becomes the primary project (the one that the user works on).</summary>
        public static readonly Guid Primary = new Guid("{5A3C9E21-7B4D-4F0E-9C2A-1D6E8F3B7A01}");

        /// <summary>The project can't be saved.</summary>
        public static readonly Guid ReadOnly = new Guid("{5A3C9E21-7B4D-4F0E-9C2A-1D6E8F3B7A02}");

        public static readonly Guid Library = new Guid("{5A3C9E21-7B4D-4F0E-9C2A-1D6E8F3B7A03}");

        public static readonly Guid CompiledLibrary = new Guid("{5A3C9E21-7B4D-4F0E-9C2A-1D6E8F3B7A04}");

        public static readonly Guid ProvidesLanguageModel = new Guid("{5A3C9E21-7B4D-4F0E-9C2A-1D6E8F3B7A05}");
    }
}
