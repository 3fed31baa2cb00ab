// Part of the stand-in for the platform: a view holding changes that are committed (or dropped) before a
// project closes (PELTELOR.ElreVia.Core.Views).
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IHasCommittableChanges
    {
        /// <summary>Commits the changes for the project; false if the user cancelled.</summary>
        bool CommitChanges(int projectHandle, bool duringProjectClose, bool allowCancel);
    }
}
