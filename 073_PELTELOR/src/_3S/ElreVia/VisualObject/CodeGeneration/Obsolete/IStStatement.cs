namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a statement that is generated during StructuredText code generation.
    /// </summary>
    /// <remarks>Obsolete as of V3.5.0.0</remarks>
    public interface IStStatement : IStGeneratorElement
    {
        /// <summary>
        /// Gets the locally required variables.
        /// </summary>
        /// <returns>The enumeration of local variables else <c>null</c>. </returns>
        IEnumerable<VarInfo> GetLocalVars();
        /// <summary>
        /// Generates the ST code.
        /// </summary>
        /// <returns>
        /// The code of the instance that implements this interface else <c>null</c>.
        /// </returns>
        String GenerateST();
    }
}
