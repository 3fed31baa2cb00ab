// Part of the stand-in for the platform: the interface IVisuUserMgmtUtilities of the visualization parts
// (part 046's UtilitiesVisuUserMgmt {977BA4BF-...} implements it, part 064 names its GUID): which visualization
// user management a visualization manager uses from another application of the project.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisuUserMgmtUtilities
    {
        bool CheckRemoteUserMgmtsSettings(IVisualManagerObject5 visManObjParent, out IVisuUserManagement visuUserMgmtToUse);
    }
}
