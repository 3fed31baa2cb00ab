// Part of the stand-in for the platform: a comment in a POU's body.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICommentStatement : IStatement
    {
        string Text { get; }
    }
}
