// Part of the stand-in for the platform: an editor that can show its object online, and the online
// state it shows (the application whose values it shows, Guid.Empty for offline).
using System;

namespace PELTELOR.ElreVia.OnlineUI
{
    public struct OnlineState
    {
        public Guid OnlineApplication { get; set; }
    }

    public interface IHasOnlineMode
    {
        OnlineState OnlineState { get; set; }
    }
}
