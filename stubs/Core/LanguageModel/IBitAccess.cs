// Part of the stand-in for the platform: a bit access expression ("x.3") of the language model.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IBitAccess : IExpression2
    {
        IExpression Base { get; }

        byte BitNr { get; }
    }
}
