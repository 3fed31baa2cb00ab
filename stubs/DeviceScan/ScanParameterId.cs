// Part of the stand-in for the platform: the ids of the parameters in a scan reply that the scan itself
// reads (1 vendor, 2 product and 3 revision are read as numbers).
namespace PELTELOR.ElreVia.DeviceScan
{
    public enum ScanParameterId
    {
        DeviceTypeName = 4,
        Slotnumber = 5,
        ElreViaConverterType = 6,
        RevisionNummern = 7,
        BlinkOn = 8
    }
}
