// Part of the stand-in for the platform: the enum MessageType of the visualization parts (064 and the
// parts built on it name it; no part defines it): the mouse messages the visualization editor passes to
// an element. The older spellings that 064's element classes use are the same values.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum MessageType
    {
        MouseDown,
        MouseMove,
        MouseUp,
        /// <summary>Creation ends (e.g. a double click or Enter while drawing a line).</summary>
        LineCompleted,
        /// <summary>The last point added while drawing is taken back.</summary>
        LineCanceled,
        M_DOWN = MouseDown,
        M_MOVE = MouseMove,
        M_UP = MouseUp,
        IM_CHAIN_RESET = LineCompleted,
        MT_MODIFY = MouseDown,
        MT_DRAG = MouseMove,
        MT_UP = MouseUp,
        MT_CANCEL = LineCanceled,
        MT_ESCAPE = LineCompleted
    }
}
