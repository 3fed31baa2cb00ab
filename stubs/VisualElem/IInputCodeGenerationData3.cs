// Part of the stand-in for the platform: the interfaces IInputCodeGenerationData3 to 5 of the visualization parts
// (064 reads them, 073's InputActionCodeGenerationData implements them; no part defines them), as far as 064 uses them.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputCodeGenerationData3 : IInputCodeGenerationData2
    {
        bool GenerateSingletonCode { get; }
    }

    public interface IInputCodeGenerationData4 : IInputCodeGenerationData3
    {
        int MajorLanguageModelVersion { get; }
    }

    public interface IInputCodeGenerationData5 : IInputCodeGenerationData4
    {
        int ProjectHandle { get; }

        System.Guid OwningObject { get; }
    }
}
