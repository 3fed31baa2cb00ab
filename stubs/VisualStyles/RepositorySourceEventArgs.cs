// Part of the stand-in for the platform: the events of the visualization styles repository (part 121 raises them,
// 073 listens; no part defines them): a location added, removed or moved, a style installed or uninstalled.
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    public class RepositorySourceEventArgs : EventArgs
    {
        public RepositorySourceEventArgs(IRepositorySource src) { RepositorySource = src; }
        public IRepositorySource RepositorySource { get; }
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

    public class RepositorySourceStyleEventArgs : EventArgs
    {
        public RepositorySourceStyleEventArgs(IRepositorySource src, IVisualizationStyle style)
        {
            RepositorySource = src;
            VisualizationStyle = style;
        }
        public IRepositorySource RepositorySource { get; }
        public IVisualizationStyle VisualizationStyle { get; }
    }

    public class RepositorySourceStyleInstallationChangingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositorySourceStyleInstallationChangingEventArgs(IRepositorySource src, IVisualizationStyle style)
        {
            RepositorySource = src;
            VisualizationStyle = style;
        }
        public IRepositorySource RepositorySource { get; }
        public IVisualizationStyle VisualizationStyle { get; }
    }

    /// <summary>A change a listener may veto: the first exception it sets is thrown before the change.</summary>
    public class RepositorySourceCancelEventArgs : EventArgs
    {
        public Exception CancelException { get; set; }
    }
}
