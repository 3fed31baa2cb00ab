namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Class with element names that are used to define a <see cref="ComplexElementInitialization"/> and its
    /// <see cref="CallElementInitializationProvider"/>s.
    /// </summary>
    public static class ComplexElementInitializationConsts
    {
        /// <summary>
        /// The element call method.
        /// </summary>
        public const String ELEMENT_CALL_METHOD = "ElementCall";
    }
}
