// Part of the stand-in for the platform: how the communication settings of a device filter and sort the
// devices that a network scan lists.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum CommSettingFilterEnum
    {
        None,
        NoFilter,
        IdentTargetIdCompareAndTypeCompare,
        IdentTargetTypeCompare,
        ExcludeDifferentPLCType,
        PermitDifferentPLCType
    }

    public enum CommSettingSortingEnum
    {
        NoSort,
        NameSort,
        SystemAddressSort
    }
}
