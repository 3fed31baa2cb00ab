/*
 * Numeric codes for object dictionary data types, used as IODSimpleObject.DataType.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public enum DataTypes : int
    {
        BOOLEAN = 1,
        INTEGER8 = 2,
        INTEGER16 = 3,
        INTEGER32 = 4,
        UNSIGNED8 = 5,
        UNSIGNED16 = 6,
        UNSIGNED32 = 7,
        REAL32 = 8,
        VISIBLE_STRING = 9,
        OCTET_STRING = 10,
        UNICODE_STRING = 11,
        TIME_OF_DAY = 12,
        TIME_DIFFERENCE = 13,
        /// <summary>
        /// No member has the value 14 or 23, so casting either number gives an unnamed DataTypes
        /// value that ToString prints as the bare number.
        /// </summary>
        DOMAIN = 15,
        INTEGER24 = 16,
        REAL64 = 17,
        INTEGER40 = 18,
        INTEGER48 = 19,
        INTEGER56 = 20,
        INTEGER64 = 21,
        UNSIGNED24 = 22,
        UNSIGNED40 = 24,
        UNSIGNED48 = 25,
        UNSIGNED56 = 26,
        UNSIGNED64 = 27
    }
}
