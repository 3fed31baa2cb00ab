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

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryPlaceholderResolution2 : ILibraryPlaceholderResolution
    {
        /// <summary>The placeholders that the resolver resolves for the target.</summary>
        string[] GetPlaceholderNames(ITargetSettings tarset);
    }

    public interface ILibraryPlaceholderResolution3 : ILibraryPlaceholderResolution2
    {
        /// <summary>Also with the application's redirections (where bConsiderRedirection), and what resolved it.</summary>
        string ResolvePlaceholder(ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected);
    }

    public interface ILibraryPlaceholderResolutionEx2 : ILibraryPlaceholderResolutionEx
    {
        string ResolvePlaceholder(Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo);
    }
    public interface ILibraryPlaceholderResolutionEx3 : ILibraryPlaceholderResolutionEx2 { }
}
