// Part of the stand-in for the platform: the enum CursorState of the visualization parts (064 and the
// parts built on it name it; no part defines it): the state of the mouse the editor keeps between calls.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum CursorState
    {
        None
    }
}
