namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Namespace constant for the output of the visualization.
    /// </summary>
    public static class NamespaceConstants
    {
        /// <summary>
        /// Visu Elements Prefix
        /// </summary>
        public const String VisuElemsPrefix = "VisuElems.";
    }
}
