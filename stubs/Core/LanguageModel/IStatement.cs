// Part of the stand-in for the platform: a statement of a POU's parse tree.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IStatement : IExprement
    {
    }
}
