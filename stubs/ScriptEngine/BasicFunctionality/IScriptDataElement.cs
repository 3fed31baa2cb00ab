// Part of the stand-in for the platform: what scripts see of device parameters (implemented by the
// device script driver, part 094): parameter sets, parameters and the elements of their values.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>The parameters of a device or connector, read-only.</summary>
    public interface IScriptDeviceParameterSet : IEnumerable<IScriptDeviceParameter>
    {
        object parent { get; }
        IExtendedObject<IScriptObject> get_device_object();
        IScriptDeviceParameter this[int index] { get; }
        IScriptDeviceParameter this[string name] { get; }
        IScriptDeviceParameter by_id(long id);
        bool contains(long id);
        bool contains(string name);
    }

    public interface IScriptDataElement
    {
        string identifier { get; }
        string visible_name { get; }
        string description { get; }
        string unit { get; }
        long bit_size { get; }
        string user_comment { get; set; }
        bool has_sub_elements { get; }
        bool is_range_type { get; }
        bool is_enumeration { get; }
        bool is_union { get; }
        bool can_access_online { get; }
        string default_value { get; }
        string value { get; set; }
        string base_type { get; }
        /// <summary>The parameter set (for a parameter) or the enclosing element.</summary>
        object parent { get; }
        IScriptDeviceParameter parameter { get; }
    }

    public interface IScriptDeviceParameter : IScriptDataElement
    {
        long id { get; }
        string name { get; }
        AccessRight offline_access_rights { get; }
        AccessRight online_access_rights { get; }
        bool downloaded_with_ioconfig { get; }
        ChannelType channel_type { get; }
        DiagType diagnostic_type { get; }
        string type_string { get; }
        string section { get; }
        string iec_type { get; }
        string param_type { get; }
        IExtendedObject<IScriptObject> get_device_object();
    }

    /// <summary>An element with sub elements, read-only.</summary>
    public interface IScriptCompoundDataElement : IScriptDataElement, IList<IScriptDataElement>
    {
        IScriptDataElement this[string stIdentifier] { get; }
        bool contains(string stIdentifier);
        bool contains(IScriptDataElement sub_element);
    }

    public interface IScriptValueDataElement : IScriptDataElement
    {
        /// <summary>The online value as an IEC literal.</summary>
        string read_online_value(int nTimeOut);
        void write_online_value(string valueToWrite);
    }

    public interface IScriptRangeDataElement : IScriptValueDataElement
    {
        string min_value { get; }
        string max_value { get; }
    }

    public interface IScriptEnumerationDataElement : IScriptValueDataElement
    {
        IScriptEnumerationValue enum_value { get; set; }
        IScriptEnumerationValue read_online_enum_value(int nTimeout);
        void write_online_value(IScriptEnumerationValue valueToWrite);
        IEnumerable<IScriptEnumerationValue> allowed_values { get; }
        int value_index { get; set; }
    }

    public interface IScriptEnumerationValue : IEquatable<IScriptEnumerationValue>
    {
        IScriptEnumerationDataElement parent { get; }
        string identifier { get; }
        string visible_name { get; }
        string description { get; }
        int index { get; }
        string value { get; }
    }
}
