// Part of the stand-in for the platform: the events of the library manager (part 027): items of a
// library manager object, libraries of a repository, loading of all libraries, library sets.
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    public class LibManItemEventArgs : EventArgs
    {
        public LibManItemEventArgs(ILibManItem item) { Item = item; }
        public ILibManItem Item { get; private set; }
    }

    public delegate void LibManItemEventHandler(object sender, LibManItemEventArgs e);

    public class ManagedLibraryEventArgs : EventArgs
    {
        public ManagedLibraryEventArgs(IManagedLibrary library, IManagedLibraryRepository repository) { Library = library; Repository = repository; }
        public IManagedLibrary Library { get; private set; }
        public IManagedLibraryRepository Repository { get; private set; }
    }

    public delegate void ManagedLibraryEventHandler(object sender, ManagedLibraryEventArgs e);

    /// <summary>A library installed or uninstalled in any repository (also by another process).</summary>
    public class GlobalManagedLibraryEventArgs : EventArgs
    {
        public GlobalManagedLibraryEventArgs(string stDisplayName, IManagedLibraryRepository repository) { DisplayName = stDisplayName; Repository = repository; }
        public string DisplayName { get; private set; }
        public IManagedLibraryRepository Repository { get; private set; }
    }

    public class LoadLibrariesEventArgs : EventArgs
    {
        public LoadLibrariesEventArgs(int nProjectHandle) { ProjectHandle = nProjectHandle; }
        public int ProjectHandle { get; private set; }
    }

    public delegate void LoadLibrariesEventHandler(object sender, LoadLibrariesEventArgs e);

    public class LibrarySetChangedEventArgs : EventArgs
    {
        public LibrarySetChangedEventArgs(int nProjectHandle, Guid appObjectGuid, string[] addedLibraries, string[] removedLibraries, string[] currentlyUsedLibraries)
        {
            ProjectHandle = nProjectHandle;
            AppObjectGuid = appObjectGuid;
            AddedLibraries = addedLibraries;
            RemovedLibraries = removedLibraries;
            CurrentlyUsedLibraries = currentlyUsedLibraries;
        }
        public int ProjectHandle { get; private set; }
        public Guid AppObjectGuid { get; private set; }
        public string[] AddedLibraries { get; private set; }
        public string[] RemovedLibraries { get; private set; }
        public string[] CurrentlyUsedLibraries { get; private set; }
    }
}
