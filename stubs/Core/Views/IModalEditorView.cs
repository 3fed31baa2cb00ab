// Part of the stand-in for the platform: a modal editor view (a dialog that edits one object) and
// its factory; the frame's OpenEditorView shows the dialog and saves the editor when it ends with OK.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IModalEditorView
    {
        /// <summary>The editor of the dialog's object (mostly the dialog itself).</summary>
        PELTELOR.ElreVia.Core.Objects.IEditor Editor { get; }

        Form Form { get; }
    }

    public interface IModalEditorViewFactory : IEditorViewFactory
    {
        IModalEditorView Create();
    }
}
