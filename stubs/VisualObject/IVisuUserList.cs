// Part of the stand-in for the platform: the users of a visualization user management (IVisuUserManagement.GetUser;
// part 073 implements them; no part defines the interfaces), as far as they are used.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisuUserList
    {
        void Dump(System.IO.TextWriter textwriter, IVisuGroupList groups, IVisuUserManagement UserMgmt);

        /// <summary>The user of the name; null where there is none.</summary>
        IVisuUser this[string stName] { get; }

        /// <summary>The user of the id; null where there is none.</summary>
        IVisuUser this[int id] { get; }
    }

    public interface IVisuUser
    {
        string FullName { get; set; }
        string Group { get; set; }
        int Id { get; set; }
        bool IsDeactivated { get; set; }
        string Name { get; set; }
        string Password { get; set; }
    }
}
