// Part of the stand-in for the platform: the open projects under the name that the data sources (part 005) and the visualizations give them (IProjectManager extends it).
namespace PELTELOR.ElreVia.Core
{
    public interface IProjects
    {
        /// <summary>The project that the user works on, or null where none is open.</summary>
        IProject PrimaryProject { get; }

        /// <summary>All open projects.</summary>
        IProject[] Projects { get; }
    }
}
