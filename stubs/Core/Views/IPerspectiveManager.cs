// Part of the stand-in for the platform: the frame's perspective manager (IFrame9.PerspectiveMgr), as far as
// the parts use it: the event that a perspective was activated. The stand-in frame has one arrangement of
// views, so no perspective is ever activated.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    public class PerspectiveActivatedEventArgs : EventArgs
    {
        public PerspectiveActivatedEventArgs(IPerspective perspective)
        {
            Perspective = perspective;
        }

        public IPerspective Perspective { get; private set; }
    }

    public interface IPerspectiveManager
    {
        event EventHandler<PerspectiveActivatedEventArgs> PerspectiveActivated;
    }

    public class PerspectiveManager : IPerspectiveManager
    {
        public event EventHandler<PerspectiveActivatedEventArgs> PerspectiveActivated;
    }
}
