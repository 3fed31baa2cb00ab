// Part of the stand-in for the platform: what scripts see of the application composer (the module
// repository, modules and their declarations, module instances and references, alarm and device
// generator data); part 013 implements these views.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptModuleRepository
    {
        IList<IExtendedObject<IScriptObject>> toplevel_instances { get; }
        IList<IExtendedObject<IScriptObject>> all_instances { get; }
        IList<IExtendedObject<IScriptModule>> toplevel_modules { get; }
        IList<IExtendedObject<IScriptModule>> all_modules { get; }
        IExtendedObject<IScriptModule> find_module(string stQualifiedName);
        IExtendedObject<IScriptObject> add_toplevel_instance(string stInstanceName, IExtendedObject<IScriptModule> scriptMd);
        IList<IExtendedObject<IScriptModule>> get_compatible_modules(IScriptModuleSlot slot);
        IExtendedObject<IScriptObject> add_submodule_instance(string stInstanceName, IExtendedObject<IScriptModule> scriptMd, IScriptModuleSlotInstance scriptSlot, int index);
        IExtendedObject<IScriptObject> add_reference_instance(IExtendedObject<IScriptObject> scriptObj, IScriptModuleSlotInstance scriptSlot, int index);
    }

    public interface IScriptApplicationComposerObjectMarker
    {
        bool is_module_instance_object { get; }
        bool is_module_reference_object { get; }
    }

    public interface IScriptModule : IBaseObject<IScriptModule>, IEquatable<IScriptModule>, IEquatable<IExtendedObject<IScriptModule>>
    {
        string name { get; }
        string qualified_name { get; }
        IList<IScriptModuleParameter> parameters { get; }
        IList<IScriptModuleIo> ios { get; }
        IList<IScriptModuleSlot> slots { get; }
        IList<IScriptModuleInstRef> inst_refs { get; }
        IList<IScriptModuleVarArray> var_arrays { get; }
        IScriptModuleToplevelInfo toplevel_info { get; }
        IScriptModuleMetaData meta_data { get; }
        IList<IScriptModuleProxy> proxies { get; }
        IScriptModuleIECDecl iec_declaration { get; }
        bool is_param_page_disabled { get; }
        bool is_toplevel_page_disabled { get; }
    }

    public interface IScriptModule2 : IScriptModule
    {
        IScriptModuleDeviceGeneratorData device_generator_data { get; }
        IScriptModuleAlarmGeneratorData alarm_generator_data { get; }
    }

    public interface IScriptModuleParameter : IEquatable<IScriptModuleParameter>
    {
        string name { get; }
        string description { get; }
        string id { get; }
        string get_value();
        string type { get; }
        string var_path { get; }
    }

    public interface IScriptModuleParameter2 : IScriptModuleParameter
    {
        string minimum { get; }
        string maximum { get; }
    }

    public interface IScriptModuleParameterInstance : IScriptModuleParameter2
    {
        void set_value(string value);
    }

    public interface IScriptModuleIo : IEquatable<IScriptModuleIo>
    {
        string name { get; }
        string description { get; }
        string id { get; }
        bool is_output { get; }
        bool is_input { get; }
        string get_display_mapping();
        string type { get; }
        string var_path { get; }
    }

    public interface IScriptModuleIoInstance : IScriptModuleIo
    {
        void set_void_mapping();
        void set_missing_mapping();
        void set_direct_mapping(IScriptModuleIoInstance other);
        void set_io_channel_mapping(string channel);
        void set_expression_mapping(string expression);
    }

    public interface IScriptModuleSlot : IEquatable<IScriptModuleSlot>
    {
        string role { get; }
        string id { get; }
        bool is_submodule_slot { get; }
        bool is_reference_slot { get; }
        bool is_single { get; }
        bool is_multi { get; }
        int max_connections { get; }
        int min_connections { get; }
        string default_inst_name { get; }
        string type { get; }
        string var_path { get; }
        string var_array_size_path { get; }
        string inst_prefix { get; }
        IList<string> pragmas { get; }
    }

    public interface IScriptModuleSlotInstance : IScriptModuleSlot
    {
        IList<IExtendedObject<IScriptObject>> connected_sub_modules { get; }
        IList<IExtendedObject<IScriptObject>> connected_ref_modules { get; }
    }

    public interface IScriptModuleInstRef : IEquatable<IScriptModuleInstRef>
    {
        string description { get; }
        string id { get; }
        bool is_single { get; }
        bool is_multi { get; }
        int max_connections { get; }
        int min_connections { get; }
        string type { get; }
        bool is_interface_type { get; }
        string var_path { get; }
        string array_size_var_path { get; }
        IList<string> get_connected_instances();
    }

    public interface IScriptModuleInstRefInstance : IScriptModuleInstRef
    {
        void set_connected_instances(IList<string> listInstances);
    }

    public interface IScriptModuleVarArray : IEquatable<IScriptModuleVarArray>
    {
        string id { get; }
        string type { get; }
        string var_path { get; }
        string array_size_var_path { get; }
        string instance_name { get; }
        IList<string> pragmas { get; }
    }

    public interface IScriptModuleMetaData : IEquatable<IScriptModuleMetaData>
    {
        string description { get; }
        string category { get; }
        string inst_prefix { get; }
        string default_inst_name { get; }
    }

    public interface IScriptModuleToplevelInfo : IEquatable<IScriptModuleToplevelInfo>
    {
        string get_home();
        string gvl_name { get; }
        IScriptModuleStdTaskInfo get_standard_task_high();
        IScriptModuleStdTaskInfo get_standard_task_medium();
        IScriptModuleStdTaskInfo get_standard_task_low();
        IList<IScriptModuleCustomTaskInfo> custom_tasks { get; }
        IList<string> pragmas { get; }
    }

    public interface IScriptModuleToplevelInfoInstance : IScriptModuleToplevelInfo
    {
        void set_home(string stHome);
        void set_standard_task_high(string stTaskName);
        void set_standard_task_medium(string stTaskName);
        void set_standard_task_low(string stTaskName);
    }

    public interface IScriptModuleStdTaskInfo : IEquatable<IScriptModuleStdTaskInfo>
    {
        string name { get; }
        string description { get; }
        bool is_update_ios { get; }
        bool is_create_if_missing { get; }
        bool is_readonly { get; }
    }

    public interface IScriptModuleCustomTaskInfo : IEquatable<IScriptModuleCustomTaskInfo>
    {
        string method_name { get; }
        int priority { get; }
        int interval { get; }
        bool is_shared { get; }
        bool is_update_ios { get; }
    }

    public interface IScriptModuleProxy : IEquatable<IScriptModuleProxy>
    {
        string id { get; }
        IScriptModuleIECDecl iec_declaration { get; }
    }

    public interface IScriptModuleIECDecl : IEquatable<IScriptModuleIECDecl>
    {
        string name { get; }
        bool is_fb { get; }
        bool is_interface { get; }
        bool is_struct { get; }
        bool is_method { get; }
        bool is_union { get; }
        bool is_other { get; }
    }

    public interface IScriptModuleInstanceObject : IEquatable<IScriptModuleInstanceObject>
    {
        string name { get; }
        IExtendedObject<IScriptModule> module { get; }
        IList<IScriptModuleParameterInstance> parameters { get; }
        IList<IScriptModuleIoInstance> ios { get; }
        IList<IScriptModuleSlotInstance> slots { get; }
        IList<IScriptModuleInstRefInstance> inst_refs { get; }
        IScriptModuleToplevelInfoInstance toplevel_info { get; }
        IExtendedObject<IScriptObject> parent_instance { get; }
        IScriptModuleSlotInstance parent_slot { get; }
        bool is_submodule { get; }
    }

    public interface IScriptModuleReferenceObject : IEquatable<IScriptModuleReferenceObject>
    {
        IExtendedObject<IScriptObject> target { get; }
        string target_path { get; }
    }
}
