namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Provides identifiers of variables of the visualization and of members of the associated interface.
    /// </summary>
    /// <remarks>Added in V3.5.0.0</remarks>
    internal static class VisuFbVariables
    {
        /// <summary>
        /// Identifier of the member of the visu interface that references the element array.
        /// </summary>
        internal const String INTERFACEARRAY = "IElemArray";
        /// <summary>
        /// Identifier of the member of the visu interface that references the element id-array.
        /// </summary>
        internal const String ELEMIDARRAY = "ElemIdArray";
        /// <summary>
        /// Identifier of the input structure.
        /// </summary>
        internal const String INPUTINSTANCE = "GenInp";
        /// <summary>
        /// Identifier of the element-information variable.
        /// </summary>
        internal const String INIT_ELEMINFOVAR = "_visu_elementinfo_locvar";
    }
}
