// Part of the stand-in for the platform: the data types of the CANopen object dictionary by their index (CiA 301), as the CanEds library names them.
namespace PELTELOR.ElreVia.CanEds
{
    public enum EEdsDataTypes
    {
        BOOLEAN = 0x1,
        INTEGER8 = 0x2,
        INTEGER16 = 0x3,
        INTEGER32 = 0x4,
        UNSIGNED8 = 0x5,
        UNSIGNED16 = 0x6,
        UNSIGNED32 = 0x7,
        REAL32 = 0x8,
        VISIBLE_STRING = 0x9,
        OCTET_STRING = 0xA,
        UNICODE_STRING = 0xB,
        TIME_OF_DAY = 0xC,
        TIME_DIFFERENCE = 0xD,
        DOMAIN = 0xF,
        INTEGER24 = 0x10,
        REAL64 = 0x11,
        INTEGER40 = 0x12,
        INTEGER48 = 0x13,
        INTEGER56 = 0x14,
        INTEGER64 = 0x15,
        UNSIGNED24 = 0x16,
        UNSIGNED40 = 0x18,
        UNSIGNED48 = 0x19,
        UNSIGNED56 = 0x1A,
        UNSIGNED64 = 0x1B
    }
}
