// Part of the stand-in for the platform: the language model's IScope.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IScope2 : IScope
    {
        /// <summary>The signatures of the name expression that the scope sees, null where there is none.</summary>
        ISignature[] FindSignature(IExpression nameExpression);
    }

    public interface IScope
    {
        /// <summary>The signatures of the name that the scope sees, null where there is none.</summary>
        ISignature[] FindSignature(string stName);

        /// <summary>The signature of the id, null where the scope sees none.</summary>
        ISignature this[int nSignatureId] { get; }

        /// <summary>Whether defined(stName) holds in the scope (a compile define; "pou:", "type:", "variable:" a declaration).</summary>
        bool IsDefined(string stName);
    }
}
