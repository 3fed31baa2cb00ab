// Part of the stand-in for the platform: the enum DragState of the visualization parts (064 and the
// parts built on it name it; no part defines it): where a drag of an element's point stands. The
// spellings of 064's element classes are the same values.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum DragState
    {
        /// <summary>The button went down; no move yet.</summary>
        None,
        StartDrag,
        EndDrag,
        JustAfterCreation,
        DS_DEFAULT = None,
        DS_MOVING = StartDrag,
        DS_UP = EndDrag,
        IsDragging = None,
        NotDragging = EndDrag
    }
}
