namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    using System;

    /// <summary>
    /// The names of methods for the visualization code generators.
    /// </summary>
    /// <remarks>Obsolete as of V3.5.0.0</remarks>
    internal static class MethodNames
    {
        /// <summary>
        /// Name of the method that initializes the interface.
        /// </summary>
        public const String InitializeInterface = "InitializeInterface";
    }
}
