// Part of the stand-in for the platform: a jump label in a POU's body.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILabelStatement : IStatement
    {
        string Text { get; }
    }
}
