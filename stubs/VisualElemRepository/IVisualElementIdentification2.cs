// Part of the stand-in for the platform: the interfaces IVisualElementIdentification2 to 4 of the element repository
// (parts 064 and 122 name them; no part defines them), as far as 064 uses them (122's VisualElementIdentification
// has the members).
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface IVisualElementIdentification2 : IVisualElementIdentification
    {
        /// <summary>The input events that the element offers; null where the element describes none.</summary>
        PELTELOR.ElreVia.VisualElem.IAvailableInputEvent[] AvailableInputEvents { get; }
    }

    public interface IVisualElementIdentification3 : IVisualElementIdentification2
    {
        int NumberOfLanguageModelGuids { get; }
    }

    public interface IVisualElementIdentification4 : IVisualElementIdentification3
    {
        string GetVisualElemDelegateGuid();

        IRepositoryProfile InstallationProfile { get; }
    }
}
