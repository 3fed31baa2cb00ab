// Part of the stand-in for the platform: the description of a device vendor with its device families.
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceFamily
    {
        string Name { get; }

        Icon SmallIcon { get; }

        /// <summary>The parent family as "VendorId:FamilyId", null at the top.</summary>
        string ParentFamily { get; }
    }

    public interface IVendorDescription
    {
        int VendorId { get; }

        /// <summary>The family of the id, null for none.</summary>
        IDeviceFamily GetFamily(int nFamilyId);
    }
}
