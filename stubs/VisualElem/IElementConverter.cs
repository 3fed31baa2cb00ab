// Part of the stand-in for the platform: the interface IElementConverter of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IElementConverter
    {
        /// <summary>An action that replaces the elements of the list it converts, null where it has none to replace.</summary>
        PELTELOR.ElreVia.Core.Objects.IUndoableAction ReplaceElements(PELTELOR.ElreVia.Core.Objects.IMetaObject moVisu, IVisualElemList visualElemList);
    }
}
