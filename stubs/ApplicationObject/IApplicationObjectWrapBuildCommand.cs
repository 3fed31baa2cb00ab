// Part of the stand-in for the platform: an application object that runs the build of the Build
// command itself (around the build that it is handed); no built part implements it.
using System;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObjectWrapBuildCommand
    {
        void BuildActiveApplication(Guid applicationGuid, Func<Guid, bool> build);
    }
}
