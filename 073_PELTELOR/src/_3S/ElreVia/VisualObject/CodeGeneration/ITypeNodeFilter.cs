namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using PELTELOR.ElreVia.VisualElem;
    using System;

    /// <summary>
    /// Represents a filter that may determine whether an element. and therewith all of its 
    /// dependent nodes has to be taken into account for a given reason.
    /// </summary>
    internal interface ITypeNodeFilter
    {
        /// <summary>
        /// Determines if the filter accepts the given element under the current context of informations.
        /// </summary>
        /// <param name="infoProv">Helps to acess informations about the current generation state.</param>
        /// <param name="tn">The current type node.</param>
        /// <returns><c>true</c> if the <paramref name="tn"/> has to be filtered by this filter under the current
        /// circumstances, otherwise <c>false</c>.</returns>
        Boolean AcceptsTypeNode(ICurrentGenerationInfoProvider infoProv, ITypeNode tn);
    }
}
