// Part of the stand-in for the platform: the undoable action that replaces elements of a visualization
// (IElementReplacementAction; 073 implements it, 064 and 137 use it), as far as they use it.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem
{
    public interface IElementReplacementAction : IUndoableAction
    {
        void Initialize(IMetaObject moVisu, ICollection<IVisualElem> collElemsToDelete, ICollection<IVisualElem> collElemsToInsert);

        /// <summary>The number of elements the action replaces.</summary>
        int CountReplacements { get; }
    }
}
