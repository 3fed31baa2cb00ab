// Part of the stand-in for the platform: the enum ModifyPointAction of the visualization parts (064 and the
// parts built on it name it; no part defines it): what a change of an element's point does.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum ModifyPointAction
    {
        Move,
        AddAfter,
        Remove,
        /// <summary>A move while the property view updates the element (Ctrl is ignored).</summary>
        ModifyPointActionUpdate,
        ModifyPointActionModify = Move
    }
}
