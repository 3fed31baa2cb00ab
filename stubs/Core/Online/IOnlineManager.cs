// Part of the stand-in for the platform: the online manager (SystemInstances.OnlineMgr): the
// applications and devices that the program is logged in to, and its login/state events.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum ApplicationState
    {
        None,
        Unknown,
        Empty,
        NotExecutable,
        Stop,
        Run,
        Load,
        MulticoreRun,
        MulticoreStop
    }

    /// <summary>An object of a project that runs as an application on a device.</summary>
    public interface IOnlineApplicationObject
    {
    }

    public interface IOnlineApplication
    {
        bool IsLoggedIn { get; }

        ApplicationState ApplicationState { get; }
    }

    public interface IOnlineDevice
    {
        bool IsConnected { get; }
    }

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid guidObject)
        {
            GuidObject = guidObject;
        }

        /// <summary>The application or device object concerned.</summary>
        public Guid GuidObject { get; private set; }
    }

    public delegate void AfterApplicationLoginEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterApplicationLogoutEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterDeviceLoginEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterDeviceLogoutEventHandler(object sender, OnlineEventArgs e);

    public delegate void ApplicationStateChangedEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterApplicationDownloadEventHandler(object sender, OnlineEventArgs e);

    public class OnlineDownloadEventArgs : OnlineEventArgs
    {
        public OnlineDownloadEventArgs(Guid guidObject) : base(guidObject)
        {
        }
    }

    public class OnlineDownloadEventArgs2 : OnlineDownloadEventArgs
    {
        public OnlineDownloadEventArgs2(Guid guidObject, Exception downloadException) : base(guidObject)
        {
            DownloadException = downloadException;
        }

        /// <summary>Why the download failed, null after a successful one.</summary>
        public Exception DownloadException { get; private set; }
    }

    public interface IOnlineManager
    {
        /// <summary>The online application of an application object, or null.</summary>
        IOnlineApplication GetApplication(Guid guidApplication);

        /// <summary>The online device of a device object, or null.</summary>
        IOnlineDevice GetOnlineDevice(Guid guidDevice);

        event AfterApplicationLoginEventHandler AfterApplicationLogin;

        event AfterApplicationLogoutEventHandler AfterApplicationLogout;

        event AfterDeviceLoginEventHandler AfterDeviceLogin;

        event AfterDeviceLogoutEventHandler AfterDeviceLogout;

        event ApplicationStateChangedEventHandler ApplicationStateChanged;
    }

    public interface IOnlineManager2 : IOnlineManager
    {
        event AfterApplicationDownloadEventHandler AfterApplicationDownload;
    }
}
