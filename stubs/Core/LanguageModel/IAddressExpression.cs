// Part of the stand-in for the platform: the language model's IAddressExpression.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAddressExpression : IExpression
    {
        /// <summary>The direct variable that the address (%IX0.0, ...) names.</summary>
        IDirectVariable DirectAddress { get; }
    }
}
