// Part of the stand-in for the platform: the source position that the language-model builder gives
// to statements and expressions made for an item of a graphical implementation (its id).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExprementPosition : ISourcePosition
    {
    }
}
