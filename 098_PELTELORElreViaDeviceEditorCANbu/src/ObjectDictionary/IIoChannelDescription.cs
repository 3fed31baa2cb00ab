/*
 * Describes the I/O channel attached to an IODSimpleObject: its channel type, safety flag, name,
 * description, data type text, parameter section, and one main variable mapping plus a list of
 * sub-mappings.
 */
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public interface IIoChannelDescription
    {
        bool Safety { get; set; }
        ChannelType IOChannelType { get; set; }
        string stName { get; set; }
        string stDescription { get; set; }
        string stDataType { get; set; }
        IParameterSection Section { get; set; }
        VariableMapping VariableMapping { get; set; }
        System.Collections.Generic.List<VariableMapping> SubVariableMapping { get; set; }
    }
}
