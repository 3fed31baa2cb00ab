// Part of the stand-in for the platform: a library that a precompile context references (IPreCompileContext4;
// the visualization, part 073, names it; no part defines it), as far as it is used.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPrecompileLibInfo
    {
        /// <summary>The library's identification (its file path or id, as the library projects are keyed).</summary>
        string Identification { get; }
    }
}
