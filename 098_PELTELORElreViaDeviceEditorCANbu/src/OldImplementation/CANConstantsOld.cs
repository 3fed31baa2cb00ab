using System;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
/// <summary>
/// Parameter IDs and range members of the older (simple slave) configuration, before
/// CAN_CONFIG_VERSION. The IDs that the newer configuration kept come from CANConstants. The
/// source holds no values for the others; they are given IDs of their own after the newer
/// general settings, so that an older configuration is read only where a description has them.
/// </summary>
public abstract class CANConstantsOld : CANConstants
{
    protected CANConstantsOld() { }

    public static readonly uint CAN_DEVICE_VENDORDID = 25;
    public static readonly uint CAN_DEVICE_PRODUCTNUMBER = 26;
    public static readonly uint CAN_DEVICE_REVISIONNUMBER = 27;
    public static readonly uint CAN_DEVICE_ALLPDOSENABLED = 28;
    public static readonly uint CAN_DEVICE_NUMBER_IO_RANGES = 29;
    public static readonly uint CAN_DEVICE_NUMBER_PARAMRANGES = 30;
    public static readonly uint CAN_DEVICE_IORANGESTARTID = 0x1000;
    public static readonly uint CAN_DEVICE_PARAMRANGESTARTID = 0x2000;

    public static readonly String STRUCT_IORANGE_RANGENAME = CANConfigTypes.STRUCT_IORANGE_RANGENAME;
    public static readonly String STRUCT_IORANGE_DATATYPE = CANConfigTypes.STRUCT_IORANGE_DATATYPE;
    public static readonly String STRUCT_IORANGE_COUNT = CANConfigTypes.STRUCT_IORANGE_COUNT;
    public static readonly String STRUCT_IORANGE_IOTYPE = "IOType";
    public static readonly String STRUCT_IORANGE_FORCENEWPDO = CANConfigTypes.STRUCT_IORANGE_FORCENEWPDO;
    public static readonly String STRUCT_PARAMETERRANGE_RANGENAME = CANConfigTypes.STRUCT_PARAMETERRANGE_RANGENAME;
    public static readonly String STRUCT_PARAMETERRANGE_DATATYPE = CANConfigTypes.STRUCT_PARAMETERRANGE_DATATYPE;
    public static readonly String STRUCT_PARAMETERRANGE_COUNT = CANConfigTypes.STRUCT_PARAMETERRANGE_COUNT;
    public static readonly String STRUCT_PARAMETERRANGE_ACCESSTYPE = "AccessType";
}
}
