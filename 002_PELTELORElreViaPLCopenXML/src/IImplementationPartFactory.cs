/*
 * Declares one overload for each concrete graphical object type, each returning an implementation
 * part of type T. Every object implements CreateImplementationPart<T> by passing itself in, so the
 * compiler picks the overload for its exact type and no type tests are needed. A new kind of
 * graphical object therefore needs a new overload here and in every implementing factory.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Builds the part of an implementation (box tree, SFC element, CFC item) for one graphical
    /// object; each object calls the overload of its own kind (double dispatch).
    /// </summary>
    internal interface IImplementationPartFactory<T>
    {
        /// <summary>
        /// With no using of System in this file, Action resolves to the graphical object type of
        /// this namespace.
        /// </summary>
        T CreateImplementationPart(Action action);
        T CreateImplementationPart(ActionBlock actionBlock);
        T CreateImplementationPart(Block block);
        T CreateImplementationPart(Coil coil);
        T CreateImplementationPart(Comment comment);
        T CreateImplementationPart(Connector connector);
        T CreateImplementationPart(Contact contact);
        T CreateImplementationPart(Continuation continuation);
        T CreateImplementationPart(Convergence convergence);
        T CreateImplementationPart(Divergence divergence);
        T CreateImplementationPart(Error error);
        T CreateImplementationPart(InOutVariable inOutVariable);
        T CreateImplementationPart(InVariable inVariable);
        T CreateImplementationPart(Jump jump);
        T CreateImplementationPart(JumpStep jumpStep);
        T CreateImplementationPart(Label label);
        T CreateImplementationPart(LeftPowerRail leftPowerRail);
        T CreateImplementationPart(MacroStep macroStep);
        T CreateImplementationPart(OutVariable outVariable);
        /// <summary>
        /// The parameter is named ret because return is a C# keyword.
        /// </summary>
        T CreateImplementationPart(Return ret);
        T CreateImplementationPart(RightPowerRail rightPowerRail);
        T CreateImplementationPart(Step step);
        T CreateImplementationPart(Transition transition);
        T CreateImplementationPart(VendorElement vendorElement);
    }
}
