// Part of the stand-in for the platform: an editor that replaces text itself, so that the user can undo it.
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IEditorBasedFindReplace
    {
        bool UndoableReplace(long nPosition, int nLength, string stReplacement);
    }
}
