// Part of the stand-in for the platform: the visualization manager and its user management
// (part 073, not built), as far as the text lists (part 034) read the visualization user groups.
using System.Collections;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualManagerObject
    {
    }

    public interface IVisualManagerObject5 : IVisualManagerObject
    {
        IVisuUserManagement VisuUserMgmt { get; }
    }

    public interface IVisuUserManagement
    {
        IVisuGroupList GetGroups();
    }

    public interface IVisuGroupList : IEnumerable
    {
    }

    public interface IVisuGroup
    {
        string Name { get; }

        /// <summary>The text id of the group's name in the global text list.</summary>
        string GroupNameIndex { get; set; }
    }
}
