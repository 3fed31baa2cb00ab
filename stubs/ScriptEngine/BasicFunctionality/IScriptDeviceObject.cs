// Part of the stand-in for the platform: what scripts see of devices (implemented by the device
// script driver, part 094): the device extension of script objects and projects, its connectors, and
// the identification of a device description.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>The type, id and version of a device description.</summary>
    public interface IDeviceId
    {
        int type { get; }
        string id { get; }
        string version { get; }
    }

    /// <summary>Every script object has it: whether the object is a device.</summary>
    public interface IScriptDeviceObjectMarker
    {
        bool is_device { get; }
    }

    /// <summary>Every script object has it: whether the object is an explicit connector.</summary>
    public interface IScriptExplicitConnectorObjectMarker
    {
        bool is_explicit_connector { get; }
    }

    public interface IScriptProjectDeviceExtension
    {
        void add(string stName, IDeviceId id, string stModuleId);
        void add(string stName, int iType, string stId, string stVersion, string stModuleId);
    }

    public interface IScriptDeviceObject : IScriptDeviceObjectMarker
    {
        IDeviceId get_device_identification();
        void enable();
        void disable();
        bool is_enabled();
        void update(IDeviceId id, string stModuleId);
        void update(int iType, string stId, string stVersion, string stModuleId);
        Guid get_gateway();
        string get_address();
        void set_gateway_and_address(string stGateway, string stAddress);
        void set_gateway_and_address(Guid gateway, string stAddress);
        string get_module_identification();
        IList<string> allowed_interfaces_at(int index);
        void plug(string stName, IDeviceId id, string stModuleId);
        void plug(string stName, int iType, string stId, string stVersion, string stModuleId);
        void add(string stName, IDeviceId id, string stModuleId);
        void add(string stName, int iType, string stId, string stVersion, string stModuleId);
        void insert(string stName, int iIndex, IDeviceId id, string stModuleId);
        void insert(string stName, int iIndex, int iType, string stId, string stVersion, string stModuleId);
        void unplug();
    }

    public interface IScriptDeviceObject2 : IScriptDeviceObject
    {
        IExtendedObject<IScriptObject> get_device_object();
        IScriptDeviceParameterSet device_parameters { get; }
        IScriptDeviceConnectorSet connectors { get; }
    }

    public interface IScriptDeviceObject3 : IScriptDeviceObject2
    {
        bool get_simulation_mode();
        void set_simulation_mode(bool bSimulation);
    }

    public interface IScriptExplicitConnectorObject : IScriptExplicitConnectorObjectMarker
    {
        IList<string> allowed_interfaces_at(int index);
        int module_type { get; }
        string @interface { get; }
        string interface_name { get; }
        int connector_id { get; }
        int host_path { get; }
        ConnectorRole connector_role { get; }
        bool is_explicit { get; }
        IScriptDeviceParameterSet host_parameters { get; }
    }

    /// <summary>The connectors of a device, read-only.</summary>
    public interface IScriptDeviceConnectorSet : IList<IScriptDeviceConnector>
    {
        IExtendedObject<IScriptObject> get_device_object();
        IScriptDeviceConnector by_id(int id);
        IScriptDeviceConnector this[string visible_name] { get; }
        bool contains(int id);
        bool contains(string visible_name);
    }

    public interface IScriptDeviceConnector : IEquatable<IScriptDeviceConnector>
    {
        IScriptDeviceConnectorSet parent { get; }
        IExtendedObject<IScriptObject> get_device_object();
        int module_type { get; }
        string @interface { get; }
        string interface_name { get; }
        int connector_id { get; }
        int host_path { get; }
        ConnectorRole connector_role { get; }
        bool is_explicit { get; }
        IScriptDeviceParameterSet host_parameters { get; }
    }
}
