// Part of the stand-in for the platform: the enum VisualTargetType of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum VisualTargetType
    {
        CODEGEN_INTERFACE,
        External,
        GENERATE_CODE,
        Internal,
        None,
        NotSpecified,
        RuntimeTarget,
        TERMINAL
    }
}
