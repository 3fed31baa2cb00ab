// Part of the stand-in for the platform: the visual elements' interface of the input configuration of an element
// (implemented by part 064), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputConfiguration
    {
        IComplexInput[] ComplexInputs { get; }

        IInputEvent[] InputEvents { get; }
        bool StandardInputhandling { get; }
    }
}
