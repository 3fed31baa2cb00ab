using System;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>
    /// A library installed into or uninstalled from a repository, by its file path and display name.
    /// </summary>
    public class ReliableRepositoryEventArgs : EventArgs
    {
        internal ReliableRepositoryEventArgs(string stPath, string stDisplayName)
        {
            Path = stPath;
            DisplayName = stDisplayName;
        }

        public string Path { get; private set; }

        public string DisplayName { get; private set; }
    }

    /// <summary>
    /// Announces installs and uninstalls of the repositories to every library manager of the
    /// program; there is no other process on this machine to reach, so the events are raised in
    /// this process.
    /// </summary>
    internal class InterprocessReliableRepositoryEvents
    {
        internal event EventHandler<ReliableRepositoryEventArgs> Installed;

        internal event EventHandler<ReliableRepositoryEventArgs> Uninstalled;

        internal void RaiseInstalled(string stPath, string stDisplayName)
        {
            if (Installed != null)
                Installed(this, new ReliableRepositoryEventArgs(stPath, stDisplayName));
        }

        internal void RaiseUninstalled(string stPath, string stDisplayName)
        {
            if (Uninstalled != null)
                Uninstalled(this, new ReliableRepositoryEventArgs(stPath, stDisplayName));
        }
    }
}
