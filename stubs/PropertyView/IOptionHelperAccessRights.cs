// Part of the stand-in for the platform: the interface IOptionHelperAccessRights of the property view
// (part 046's OptionsHelperAccessRights {C796178B-...} implements it): whether the project's access rights
// use the user group hierarchy.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IOptionHelperAccessRights
    {
        bool IsGroupHierarchyUsed { get; }
    }
}
