// Part of the stand-in for the platform: where a compiler message of a structured language model shows.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ShowAttribute
    {
        OnlineExpression
    }
}
