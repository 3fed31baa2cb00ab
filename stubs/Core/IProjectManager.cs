// Part of the stand-in for the platform: the engine's project manager (SystemInstances.Engine.Projects)
// and its projects; the stand-in is PELTELOR.ElreVia.Core.Engine.ProjectManager.
namespace PELTELOR.ElreVia.Core
{
    public interface IProject
    {
        int Handle { get; }
        string Path { get; }
    }

    public interface IProjectManager
    {
        /// <summary>The project that the user works on, or null where none is open.</summary>
        IProject PrimaryProject { get; }
    }
}
