// Part of the stand-in for the platform: where a compiler message of a structured language model shows.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ShowAttribute
    {
        OnlineExpression,
        /// <summary>Everywhere; and compiled without being shown (the data sources, part 005).</summary>
        ALL, INVISIBLE_BUT_COMPILING,
        /// <summary>Part 073: shown while compiling only; a message of implicit code; its spellings of ALL.</summary>
        CompileOnly = 3, Implicit = 4, CompileAndOnline = ALL, Show_All = ALL, VisibleAlways = ALL
    }
}
