// Part of the stand-in for the platform: the scope in which the precompile context resolves names.

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IPrecompileScope
    {
    }

    public interface IPrecompileScope2 : IPrecompileScope
    {
        /// <summary>The signature that the expression names, searched globally; null where there is none.</summary>
        ISignature FindSignatureGlobal(IExpression nameExpression);
    }
}
