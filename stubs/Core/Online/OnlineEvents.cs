// Part of the stand-in for the platform: the events of the online manager, its applications and devices
// before and after login, logout, download, reset, forcing, writing and offline boot applications.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public delegate void BeforeDeviceLoginEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void BeforeDeviceLogoutEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void BeforeApplicationLoginEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void BeforeApplicationLogoutEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void OperatingStateChangedEventHandler(object sender, OnlineEventArgs e);

    public delegate void CurrentPositionChangedEventHandler(object sender, OnlineEventArgs e);

    public delegate void BeforeApplicationDownloadEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void DuringApplicationDownloadEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterApplicationDownload2EventHandler(object sender, OnlineEventArgs e);

    public delegate void BeforeApplicationResetEventHandler(object sender, OnlineResetEventArgs e);

    public delegate void AfterApplicationResetEventHandler(object sender, OnlineResetEventArgs e);

    public delegate void OnForcingVariablesEventHandler(object sender, OnlineEventArgs e);

    public delegate void OnWritingVariablesEventHandler(object sender, OnlineEventArgs e);

    /// <summary>A prepared value of the variable is set or cleared.</summary>
    public delegate void OnChangingPreparedValuesEventHandler(object sender, IVarRef varRef);

    public delegate void BeforeOfflineBootApplicationEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void AfterOfflineBootApplicationEventHandler(object sender, OnlineEventArgs e);

    public delegate void BeforeMonitoringCycleStartingEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterMonitoringCycleFinishedEventHandler(object sender, OnlineEventArgs e);

    public enum ResetOption
    {
        Warm,
        ColdReset,
        Origin
    }

    public class OnlineResetEventArgs : OnlineEventArgs
    {
        public OnlineResetEventArgs(Guid guidObject, ResetOption option) : base(guidObject)
        {
            ResetOption = option;
        }

        public ResetOption ResetOption { get; private set; }

        /// <summary>Part 069's names of the reset option and the application's guid.</summary>
        public ResetOption Option { get { return ResetOption; } }

        public Guid ObjectGuid { get { return GuidObject; } }
    }

    /// <summary>The state of the application's execution beside its run state.</summary>
    [Flags]
    public enum OperatingState
    {
        Unknown = 0,
        Debugging = 1,
        /// <summary>A task halts at a breakpoint.</summary>
        Breakpoint = 2,
        /// <summary>The device runs an online change (OMS).</summary>
        OMS = 4,
        /// <summary>The application's device is connected.</summary>
        Connected = 8,
        /// <summary>The application is logged in (part 001's watchers; NotLogin: no flag set).</summary>
        LoggedIn = 16,
        NotLogin = 0,
        /// <summary>The older name of Connected (part 069's watchpoint monitor).</summary>
        Run = Connected
    }
}
