/*
 * Defines four modes with fixed integer values zero through three.
 */
namespace PELTELOR.ElreVia.SFCObject
{
    internal enum SFCIdProcessorMode
    {
        AddIds = 0,
        AddNewIds = 1,
        InitIdGenerator = 2,
        InitIds = 3,
    }
}
