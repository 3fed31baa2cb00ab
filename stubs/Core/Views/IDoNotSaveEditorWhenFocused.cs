// Part of the stand-in for the platform: a view (such as find and replace) whose getting the focus
// does not make the frame save the editor that was in front.
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IDoNotSaveEditorWhenFocused
    {
    }
}
