// Part of the stand-in for the platform: the engine's project manager over the object manager.
namespace PELTELOR.ElreVia.Core.Engine
{
    public class ProjectManager : IProjectManager
    {
        public IProject PrimaryProject { get; internal set; }
    }
}
