// Part of the stand-in for the platform: plug-ins asked by part 027's placeholder resolution where
// neither the device nor the library profile resolves a placeholder.
using System;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ISecondLevelPlaceholderResolution
    {
        string ResolvePlaceholder(ITargetSettings targetSettings, Guid resolverGuid, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace);
    }
}
