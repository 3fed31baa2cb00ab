// Part of the stand-in for the platform: a project manager that tells when a project was imported
// (the stand-in's project manager imports none, so it is not one).
namespace PELTELOR.ElreVia.Core
{
    public delegate void ProjectImportedEventHandler(IProject project);

    public interface IProjects2 : IProjectManager
    {
        event ProjectImportedEventHandler ProjectImported;
    }
}
