// Part of the stand-in for the platform: an installed managed library (implemented by part 027).
using System;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibrary
    {
        string DisplayName { get; }
        IProjectInfoObject ProjectInfo { get; }
        string Company { get; }
        string Title { get; }
        Version Version { get; }
        string[] Dependencies { get; }
    }

    public interface IManagedLibrary2 : IManagedLibrary
    {
        Guid[] CategoryIds { get; }
    }
}
