// Part of the stand-in for the platform: a position in the source of an object (a breakpoint's statement, an expression).

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ISourcePosition
    {
    }
}
