namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <summary>
    /// Represents an element of the code generator that may be visited by a visitor.
    /// </summary>
    /// <remarks>Obsolete as of V3.5.0.0</remarks>
    public interface IStGeneratorElement
    {
        /// <summary>
        /// Generates this element by calling a method of the visitor.
        /// </summary>
        /// <param name="visitor">Visitor to be informed about this element.</param>
        void Generate(IStGeneratorVisitor visitor);
    }
}
