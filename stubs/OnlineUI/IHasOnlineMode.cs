// Part of the stand-in for the platform: an editor that can show its object online, and the online
// state it shows (the application whose values it shows, Guid.Empty for offline).
using System;

namespace PELTELOR.ElreVia.OnlineUI
{
    /// <summary>Fields, as the parts fill a declared (unassigned) state field by field.</summary>
    public struct OnlineState
    {
        public Guid OnlineApplication;

        /// <summary>The instance whose values are shown (null: none chosen).</summary>
        public string InstancePath;
    }

    public interface IHasOnlineMode
    {
        OnlineState OnlineState { get; set; }

        /// <summary>Lets the user choose the online state of the editor's object; false where cancelled.</summary>
        bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState);
    }

    public interface IHasOnlineMode2 : IHasOnlineMode
    {
        /// <summary>Whether flow control is shown.</summary>
        bool FlowControlEnabled { get; set; }
    }

    public interface IHasOnlineMode3 : IHasOnlineMode2
    {
    }
}
