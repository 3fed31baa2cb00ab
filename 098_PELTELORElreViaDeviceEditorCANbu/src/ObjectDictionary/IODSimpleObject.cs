/*
 * A single dictionary entry reached through its parent object and subindex, with data type, access
 * type, default value, PDO mapping flag, limits, IEC variable and I/O channel description.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public interface IODSimpleObject : IODObject
    {
        IODObject ParentObject { get; }
        uint SubIndex { get; }
        DataTypes DataType { get; set; }
        AccessTypes AccessType { get; set; }
        string DefaultValue { get; set; }
        bool PDOMapping { get; set; }
        ObjectLimits ObjectRange { get; set; }
        string IECVariable { get; set; }
        IIoChannelDescription IoChannelDescription { get; set; }

        void CreateDefaultIoChannel(PELTELOR.ElreVia.DeviceObject.ChannelType IoChannelType, bool bSafety);
    }
}
