// Part of the stand-in for the platform: the library manager editor (part 083's LibManControl), an
// editor view of a library manager object, as its inner views and editor extensions see it.
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.LibManEditor
{
    public interface ILibManEditor : IEditorView
    {
    }

    public interface ILibManEditor2 : ILibManEditor
    {
    }
}
