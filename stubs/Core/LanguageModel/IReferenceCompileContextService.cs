// Part of the stand-in for the platform: the service of the compile contexts of referenced libraries (part 122
// names it by its GUID; no part defines it), as far as it is used.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IReferenceCompileContextService
    {
    }
}
