// Part of the stand-in for the platform: a device as the script object `online` gives it (part 142
// implements it): connection, user, source transfer and the device's user management.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptOnlineDevice : IDisposable
    {
        IExtendedObject<IScriptObject> device { get; }

        void connect();

        void disconnect();

        bool connected { get; }

        void reset_origin();

        void upload_source(string stOutputPath);

        void download_source(params IScriptProjectArchiveCategory[] additional_items);

        void download_source(IEnumerable<IScriptProjectArchiveCategory> additional_items);
    }

    public interface IScriptOnlineDevice2 : IScriptOnlineDevice
    {
        bool shared_connected { get; }

        void forced_disconnect();

        string current_logged_on_username { get; }

        void download_source(bool bCompact, params IScriptProjectArchiveCategory[] additional_items);

        void download_source(bool bCompact, IEnumerable<IScriptProjectArchiveCategory> additional_items);
    }

    public interface IScriptOnlineDevice3 : IScriptOnlineDevice2
    {
        IScriptDeviceUserManagement create_user_management(bool bLoadFromProject);
    }
}
