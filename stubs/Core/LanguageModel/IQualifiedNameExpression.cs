// Part of the stand-in for the platform: an expression that names a variable by its qualified name.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IQualifiedNameExpression : IExpression
    {
        /// <summary>The signature that declares the variable, -1 where none is known.</summary>
        int SignatureId { get; }
    }
}
