// Part of the stand-in for the platform: the order (hierarchy) in which the linker fills the data areas.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum MemoryBierarchie
    {
        /// <summary>The area of the structures' declarations and their init values.</summary>
        StructDeclInit = 10
    }
}
