// Part of the stand-in for the platform: where a compiler message of a structured language model shows.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ShowAttribute
    {
        OnlineExpression,
        /// <summary>Everywhere; and compiled without being shown (the data sources, part 005).</summary>
        ALL, INVISIBLE_BUT_COMPILING
    }
}
