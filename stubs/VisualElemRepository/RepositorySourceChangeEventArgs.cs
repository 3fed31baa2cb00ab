// Part of the stand-in for the platform: the location events of the visual element repository (part 122 raises
// them; no part defines them): a location being added, removed or moved (a listener may veto by setting
// CancelException, which is thrown before the change), and moved.
using System;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class RepositorySourceCancelEventArgs : EventArgs
    {
        public Exception CancelException { get; set; }
    }

    public class RepositorySourceAddingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositorySourceAddingEventArgs(string stName) { Name = stName; }
        public string Name { get; }
    }

    public class RepositorySourceRemovingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositorySourceRemovingEventArgs(IRepositorySource src) { RepositorySource = src; }
        public IRepositorySource RepositorySource { get; }
    }

    public class RepositorySourceMovingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositorySourceMovingEventArgs(IRepositorySource src, int iOldIndex, int iNewIndex)
        {
            RepositorySource = src;
            OldIndex = iOldIndex;
            NewIndex = iNewIndex;
        }
        public IRepositorySource RepositorySource { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }
    }

    public class RepositorySourceMovedEventArgs : RepositorySourceEventArgs
    {
        public RepositorySourceMovedEventArgs(IRepositorySource src, int iNewIndex) : base(src) { NewIndex = iNewIndex; }
        public int NewIndex { get; }
    }

    public delegate void RepositorySourceAddingEventHandler(object sender, RepositorySourceAddingEventArgs e);
    public delegate void RepositorySourceRemovingEventHandler(object sender, RepositorySourceRemovingEventArgs e);
    public delegate void RepositorySourceMovingEventHandler(object sender, RepositorySourceMovingEventArgs e);
    public delegate void RepositorySourceMovedEventHandler(object sender, RepositorySourceMovedEventArgs e);
}
