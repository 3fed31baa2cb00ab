// Part of the stand-in for the platform: the interfaces of a plug-in's name and information,
// implemented by PlugInName and PlugInInformation.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public interface IPlugInName
    {
        Guid Guid { get; }
        Version Version { get; }
    }

    [Flags]
    public enum CalculateChecksumFlags
    {
        None = 0,
        HashOnlyAssemblyFile = 1,
        HashOnlyVersionInfo = 2
    }

    public interface IPlugInInformation
    {
        IPlugInName Name { get; }
        string Title { get; }
        string CalculateChecksum(CalculateChecksumFlags flags);
    }
}
