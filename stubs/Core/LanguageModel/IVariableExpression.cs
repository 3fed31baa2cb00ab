// Part of the stand-in for the platform: the language model's IVariableExpression.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableExpression : IExpression
    {
        /// <summary>The name of the variable as written.</summary>
        string Name { get; }

        /// <summary>The id of the signature declaring the variable, -1 where the expression is not bound to one.</summary>
        int SignatureId { get; }

        /// <summary>The id of the variable in that signature, -1 where not bound.</summary>
        int VariableId { get; }

        /// <summary>The id of the local scope declaring the variable, -1 where it is no local scope's.</summary>
        int ScopeId { get; }
    }
}
