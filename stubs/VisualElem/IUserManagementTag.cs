// Part of the stand-in for the platform: the interface IUserManagementTag of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IUserManagementTag
    {
        /// <summary>The object (visualization) whose user management the access rights refer to.</summary>
        System.Guid OwnerGuid { get; }
    }
}
