// Part of the stand-in for the platform: a resolver of library placeholders (implemented by the
// resolution plug-ins of parts 027 and 122): it gives the library that a placeholder stands for.
using System;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryPlaceholderResolution
    {
        /// <summary>The library's display name, or null.</summary>
        string ResolvePlaceholder(ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace);
    }

    /// <summary>A resolver that works with the application object rather than the target settings.</summary>
    public interface ILibraryPlaceholderResolutionEx
    {
        string ResolvePlaceholder(Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace);
    }
}
