// Part of the stand-in for the platform: a device category (the tree of categories that files the
// devices of the repository and its catalogue); Category is the device type number of a leaf and -1
// for a category that only groups others.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceCategory
    {
        /// <summary>The TypeGuid of the parent category; Guid.Empty at the top.</summary>
        Guid ParentDeviceCategory { get; }

        string Name { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        int Category { get; }
    }
}
