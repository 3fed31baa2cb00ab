namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <summary>
    /// Represents the visitor pattern for generation of code.
    /// </summary>
    /// <remarks>Obsolete as of V3.5.0.0</remarks>
    public interface IStGeneratorVisitor
    {
        /// <summary>
        /// Visits a statement.
        /// </summary>
        /// <param name="elem">Statement to be visited.</param>
        void visit(IStStatement elem);
        /// <summary>
        /// Visits a method helper elem.
        /// </summary>
        /// <param name="mh">The method helper elem.</param>
        void visit(MethodHelper mh);
        /// <summary>
        /// Visits a fb helper elem.
        /// </summary>
        /// <param name="fb">The fb helper elem.</param>
        void visit(FbHelper fb);
        /// <summary>
        /// Visits a declaration helper elem.
        /// </summary>
        /// <param name="dh">The declaration helper elem.</param>
        void visit(DeclarationHelper dh);
    }
}
