// Part of the stand-in for the platform: a pragma in a POU's body.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPragmaStatement : IStatement
    {
        string Text { get; }
    }
}
