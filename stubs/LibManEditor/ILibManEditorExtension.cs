// Part of the stand-in for the platform: an extension of the library manager editor (part 083), which
// adds pages beside the library list.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManEditor
{
    public interface ILibManEditorExtension
    {
        void Initialize(ILibManEditor editor);
        ILibManEditorExtensionPage[] Pages { get; }
        void Reload();
        void Save(bool bCommit);
    }

    public interface ILibManEditorExtensionPage
    {
        string Caption { get; }
        Control Control { get; }
        string Identifier { get; }
    }
}
