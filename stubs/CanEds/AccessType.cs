// Part of the stand-in for the platform: the access type of an object of a CANopen EDS file (the platform's CanEds library).
namespace PELTELOR.ElreVia.CanEds
{
    /// <summary>The values line up with the device description builder's access type, which the EDS reader returns.</summary>
    public enum AccessType
    {
        NONE = 0,
        Read = 1,
        ro = 2,
        READ = ro,
        wo = 3,
        rw = 4,
        read_write = rw,
        Read_And_Write = rw,
        const_ = 5,
        CONST = const_,
        Const = const_,
        Constant = const_,
        rwr = 6,
        read_write_input = rwr,
        rww = 7,
        read_write_output = rww
    }
}
