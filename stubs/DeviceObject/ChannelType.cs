// Part of the stand-in for the platform: the I/O channel kind of a device parameter.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum ChannelType
    {
        None,
        Input,
        Output,
        OutputReadOnly,
        /// <summary>An output of a safety module (PROFIsafe, part 069).</summary>
        OutputSafety,
        // Further spellings used by the parts.
        InputVariable = Input,
        OutputVariable = Output,
        NONE = None, INPUT = Input, OUTPUT = Output, ProcessInput = Input, ProcessOutput = Output,
        // The CANopen bus editor's (part 032) spellings: no I/O channel (Runtime: a parameter that only the runtime uses).
        undefined = None, NoChannel = None, Runtime = None,
        // The CANopen DTM parameters' (part 032) spelling: a standard parameter, no I/O channel.
        std = None,
        // The J1939 editor's (part 062).
        Undefined = None,
        // The AS-i editor's (part 028): the analog inputs (any other kind is an analog output).
        AnalogInput = Input,
        // The EtherCAT editors' (part 157): no I/O channel.
        Default = None, NORMAL = None, NotAChannel = None
    }
}
