namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents a filter condition to separate the <see cref="ITypeNode"/>s. This condition is implemented by 
    /// all filters for the visualization code generation.
    /// </summary>
    internal interface ITypeNodeFilterCondition
    {
        /// <summary>
        /// Determines whether the filter condition accepts the specified type node.
        /// </summary>
        /// <param name="tn">The type node.</param>
        /// <returns>
        /// <c>true</c> if the filter condition accepts the type node; otherwise,
        /// <c>false</c> that is, the type node is filtered.
        /// </returns>
        Boolean Accepts(ITypeNode tn);
    }
}
