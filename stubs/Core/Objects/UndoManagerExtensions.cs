// Part of the stand-in for the platform: IUndoManager.SetSavePoint as part 121 calls it (the platform's undo manager
// marks the saved history position): the editors' own undo manager (EditorUndoManager) keeps it.
namespace PELTELOR.ElreVia.Core.Objects
{
    public static class UndoManagerExtensions
    {
        public static void SetSavePoint(this IUndoManager undoManager)
        {
            EditorUndoManager editorUndoManager = undoManager as EditorUndoManager;
            if (editorUndoManager != null)
                editorUndoManager.SetSavePoint();
        }
    }
}
