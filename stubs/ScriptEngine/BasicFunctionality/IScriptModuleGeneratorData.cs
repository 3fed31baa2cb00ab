// Part of the stand-in for the platform: what scripts see of the generator data that a module
// declares for the application composer's alarm generator and device generator; part 013 implements
// these views.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptModuleAlarmGeneratorData : IEquatable<IScriptModuleAlarmGeneratorData>
    {
        IList<IScriptModuleSetAlarm> set_alarms { get; }
    }

    public interface IScriptModuleSetAlarm : IEquatable<IScriptModuleSetAlarm>
    {
        string alarm_id { get; }
        string module_call_flags { get; }
        string message { get; }
        string alarm_class { get; }
        string latch_var_1 { get; }
        string latch_var_2 { get; }
        string deactivation { get; }
        string pending_time { get; }
        string higher_prio_alarm_id { get; }
        string expression { get; }
        string comparer { get; }
        string limit_expression_1 { get; }
        string limit_expression_2 { get; }
        bool include_limit_1 { get; }
        bool include_limit_2 { get; }
        bool inside_range { get; }
        double hysteresis { get; }
    }

    public interface IScriptModuleDeviceGeneratorData : IEquatable<IScriptModuleDeviceGeneratorData>
    {
        IList<IScriptModuleGeneratedDevice> generated_devices { get; }
        IList<IScriptModuleGeneratedIO> generated_ios { get; }
        IList<IScriptModuleGeneratedInstRef> generated_inst_refs { get; }
        IList<IScriptModuleGeneratedDeviceParameter> generated_device_parameters { get; }
    }

    public interface IScriptModuleGeneratedDevice : IEquatable<IScriptModuleGeneratedDevice>
    {
        string device_id { get; }
        string parent_device_id { get; }
        string wildcard_type { get; }
        string wildcard_description { get; }
        int flexible_wildcard_maximum { get; }
    }

    public interface IScriptModuleGeneratedIO : IEquatable<IScriptModuleGeneratedIO>
    {
        string io_id { get; }
        string parent_id { get; }
        string demanded_description { get; }
        IList<string> demanded_properties { get; }
    }

    public interface IScriptModuleGeneratedInstRef : IEquatable<IScriptModuleGeneratedInstRef>
    {
        string inst_ref_id { get; }
        string parent_id { get; }
        string demanded_description { get; }
        IList<string> demanded_properties { get; }
    }

    public interface IScriptModuleGeneratedDeviceParameter : IEquatable<IScriptModuleGeneratedDeviceParameter>
    {
        string internal_id { get; }
        string connected_parameter_id { get; }
        string connected_connector_id { get; }
        string connected_element_path { get; }
        string add_parameter_name { get; }
        string add_parameter_type { get; }
        string set_parameter_value { get; }
        string target_id { get; }
    }
}
