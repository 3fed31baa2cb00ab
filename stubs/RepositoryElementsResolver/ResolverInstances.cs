// Part of the stand-in for the platform: the resolver of repository elements (library ids to display names).
// The stand-in has no resolution entries, so every id is unknown.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.RepositoryElementsResolver
{
    public interface ILibraryResolver
    {
        /// <summary>The display name of the library that the id stands for.</summary>
        string GetLibraryDisplayName(string stLibraryId);
    }

    /// <summary>The device description of a device name (the stand-in has no entries: every name is unknown).</summary>
    public interface IDeviceResolver
    {
        PELTELOR.ElreVia.Core.Device.IDeviceIdentification GetDeviceIdentification(string stDeviceName);
    }

    public static class ResolverInstances
    {
        private static readonly IDeviceResolver s_deviceResolver = new TableDeviceResolver();

        public static IDeviceResolver DeviceResolver
        {
            get { return s_deviceResolver; }
        }

        private class TableDeviceResolver : IDeviceResolver
        {
            private readonly Dictionary<string, PELTELOR.ElreVia.Core.Device.IDeviceIdentification> _devices = new Dictionary<string, PELTELOR.ElreVia.Core.Device.IDeviceIdentification>();

            public PELTELOR.ElreVia.Core.Device.IDeviceIdentification GetDeviceIdentification(string stDeviceName)
            {
                PELTELOR.ElreVia.Core.Device.IDeviceIdentification id;
                return _devices.TryGetValue(stDeviceName, out id) ? id : null;
            }
        }

        private static readonly ILibraryResolver s_libraryResolver = new TableLibraryResolver();

        public static ILibraryResolver LibraryResolver
        {
            get { return s_libraryResolver; }
        }

        private class TableLibraryResolver : ILibraryResolver
        {
            private readonly Dictionary<string, string> _displayNames = new Dictionary<string, string>();

            /// <summary>An id without an entry throws KeyNotFoundException.</summary>
            public string GetLibraryDisplayName(string stLibraryId)
            {
                return _displayNames[stLibraryId];
            }
        }
    }
}
