// Part of the stand-in for the platform: a VAR block of the structured language model (its kind and
// the declarations in it).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableDeclarationListStatement : IStatement
    {
    }
}
