// Part of the stand-in for the platform: the interface IAvailableInputEvent of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IAvailableInputEvent
    {
        string EventName { get; }

        /// <summary>The method of the element that handles the event.</summary>
        string MethodName { get; }
    }

    public interface IAvailableInputEvent2 : IAvailableInputEvent
    {
        /// <summary>The '|'-separated categories of the event in the property view (localized).</summary>
        string LocalizedCategory { get; }
    }

    public interface IAvailableInputEvent3 : IAvailableInputEvent2
    {
        string LocalizedDescription { get; }
    }
}
