// Part of the stand-in for the platform: plug-ins that map a placeholder of an application to a
// library (asked by part 027's mapping resolution).
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryMappingProvider
    {
        /// <summary>The library for the placeholder, or null where the provider has none.</summary>
        string GetMapping(Guid applicationObjectGuid, string stPlaceholderName);
    }
}
