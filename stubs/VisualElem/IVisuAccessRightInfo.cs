// Part of the stand-in for the platform: the interface IVisuAccessRightInfo of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisuAccessRightInfo
    {
        VisuAccessRightType AccessRight { get; set; }
        int GroupId { get; set; }
        string GroupName { get; set; }
    }
}
