// Part of the stand-in for the platform: the access right of an SDO server channel of a CANopen EDS file, as
// ICanEdsFile3.GetSDOServerChannelAccessRights gives it (the access type of the channel's COB-ID entry).
namespace PELTELOR.ElreVia.CanEds
{
    public enum SDOAccessRight
    {
        notExisting = AccessType.NONE,
        readOnly = AccessType.ro,
        writeOnly = AccessType.wo,
        readWrite = AccessType.rw,
        /// <summary>The channel's COB-IDs are fixed (const): it can't be configured.</summary>
        readWriteStatic = AccessType.const_
    }
}
