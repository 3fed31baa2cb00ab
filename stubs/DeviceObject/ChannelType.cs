// Part of the stand-in for the platform: the I/O channel kind of a device parameter.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum ChannelType
    {
        None,
        Input,
        Output,
        OutputReadOnly,
        // Further spellings used by the parts.
        InputVariable = Input,
        OutputVariable = Output
    }
}
