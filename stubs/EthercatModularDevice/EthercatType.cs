// Part of the stand-in for the platform: the EtherCAT modular device's data types of dictionary objects.
namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public enum EthercatType
    {
        BOOL = 0x01,
        UNSIGNED8 = 0x05,
        UNSIGNED16 = 0x06,
        UNSIGNED32 = 0x07,
        OCTET_STRING = 0x0A,
        Octet_String = OCTET_STRING,
        BYTE = 0x1E,
        WORD = 0x1F,
        DWORD = 0x20,
        BIT = 0x30,
        // The spellings of part 157.
        Bit = BIT, Bool = BOOL, Boolean = BOOL, Byte = UNSIGNED8, Short = UNSIGNED16, Word = UNSIGNED16,
        Int = UNSIGNED32, Dword = UNSIGNED32, OctetString = OCTET_STRING, Byte_Array = OCTET_STRING
    }
}
