// Part of the stand-in for the platform: where the linker places a data area that an application's memory settings create.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum KindOfArea
    {
        NormalArea,
        /// <summary>The linker chooses.</summary>
        AutoDecide
    }
}
