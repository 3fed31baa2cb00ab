// Part of the stand-in for the platform: the six roots of the option tree (PELTELOR.ElreVia.Core.Options).
namespace PELTELOR.ElreVia.Core.Options
{
    public enum OptionRoot
    {
        Project,
        ProjectDefaults,
        Machine,
        MachineProject,
        User,
        UserProject
    }
}
