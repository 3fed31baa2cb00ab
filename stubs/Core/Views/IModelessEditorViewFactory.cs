// Part of the stand-in for the platform: the factory of an editor view that opens as a page of the
// frame (MainFrame.OpenEditorView calls its Create()).
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IModelessEditorViewFactory : IEditorViewFactory
    {
        IEditorView Create();
    }
}
