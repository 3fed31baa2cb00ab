// Part of the stand-in for the platform: the visual elements' interface of an element's complex input (its input actions and hotkeys)
// (implemented by part 064), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IComplexInput
    {
        /// <summary>The name of the function block that implements the input.</summary>
        string ImplementationName { get; }
        ITypeNodeTree DescriptionTree { get; }
        string Name { get; }
    }
}
