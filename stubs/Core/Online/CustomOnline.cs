// Part of the stand-in for the platform: what a device description can put in place of the online
// manager's own device and application (a custom class or a wrapper around the standard one), the
// translator of a device's logger texts, the tracking of a device's address, and the state of online
// code.
using System;
using System.Net;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface ICustomOnlineDevice : IOnlineDevice
    {
        void Initialize(Guid guidDeviceObject);
    }

    public interface IOnlineDeviceWrapper : IOnlineDevice
    {
        void Initialize(Guid guidDeviceObject, IOnlineDevice standardDevice);
    }

    public interface ICustomOnlineApplication : IOnlineApplication
    {
        void Initialize(IOnlineApplicationObject applicationObject);
    }

    public interface IOnlineApplicationWrapper : IOnlineApplication
    {
        void Initialize(IOnlineApplicationObject applicationObject, IOnlineApplication standardApplication);
    }

    /// <summary>Translates the texts of a device's logger entries.</summary>
    public interface ILoggerTextTranslator : IDisposable
    {
        string GetTranslatedLoggerText(string stComponentName, uint uiInfoId, string stText);
    }

    public interface ILoggerTextTranslator2 : ILoggerTextTranslator
    {
        string GetTranslatedLoggerText(string stComponentName, uint uiInfoId, string stText, string stCulture);
    }

    public interface ILoggerTextTranslatorFactory
    {
        /// <summary>The translator of the device's texts, null where there is none.</summary>
        ILoggerTextTranslator CreateLoggerTextTranslator(IDeviceObject3 device);
    }

    /// <summary>Finds the current address of a device that is tracked by its name or IP address.</summary>
    public interface IDeviceAddressHandler2
    {
        IDeviceAddress GetDeviceAddressForName(string stName, IGateway gateway);

        IDeviceAddress GetDeviceAddressForIPAddress(IPAddress ip, ushort usPort, IGateway gateway);
    }

    /// <summary>The state of the online code (when it was last changed).</summary>
    public interface IOnlineCodeStateProvider2
    {
        DateTime GetLastModificationTime();
    }

    /// <summary>A user name and password.</summary>
    public class UserPasswordCredentials : Credentials
    {
        public UserPasswordCredentials(string stUsername, string stPassword)
        {
            Username = stUsername;
            Password = stPassword;
        }

        public string Username { get; private set; }

        public string Password { get; private set; }
    }
}
