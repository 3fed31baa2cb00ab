// Part of the stand-in for the platform: the interface IVisualElem4 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElem4 : IVisualElem3
    {
        /// <summary>Gives the element's own language model guids new values (after the element was copied).</summary>
        void UpdateElementSpecificLanguageModelGuids();
    }
}
