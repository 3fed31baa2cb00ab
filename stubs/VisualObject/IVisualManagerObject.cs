// Part of the stand-in for the platform: the visualization manager and its user management
// (part 073, not built), as far as the text lists (part 034) read the visualization user groups.
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualManagerObject : IObject
    {
        IMetaObject MetaObject { get; set; }

        IVisualManagerViewSettings ViewSettings { get; }
    }

    public interface IVisualManagerObject5 : IVisualManagerObject3
    {
        IVisuUserManagement VisuUserMgmt { get; }
        string RemoteUserMgmtPath { get; set; }
        void RemoveVisuUserManagement();
        bool UseLocalUserMgmt { get; set; }
        bool UseUserMgmtInPlc { get; set; }
    }

    public interface IVisuUserManagement
    {
        IVisuGroupList GetGroups();
        string GetMD5Hash(string stToEncrypt);
        int GetNewGroupId();
        int GetNewUserId();
        int GetNumberofGroups();

        /// <summary>The users of the user management.</summary>
        IVisuUserList GetUser();
    }

    public interface IVisuGroupList : IEnumerable
    {
        IVisuGroup[] GetAll();

        /// <summary>The group of the name; null where there is none.</summary>
        IVisuGroup this[string stName] { get; }
    }

    public interface IVisuGroup
    {
        string Name { get; }

        /// <summary>The text id of the group's name in the global text list.</summary>
        string GroupNameIndex { get; set; }
        bool AutoLogOff { get; set; }
        int Id { get; set; }
        int LogOffTimeValue { get; set; }
        TimeUnit LogOffTimeUnit { get; set; }
        bool RightToChangeUser { get; set; }
    }
}
