// Part of the stand-in for the platform: the scope in which the precompile context resolves names.

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IPrecompileScope
    {
        /// <summary>The declaration of the name ("x" or "Sig.x"): the variable or constant, its signature
        /// and the scope of the signature; false where there is none.</summary>
        bool FindDeclaration(string stName, out IVariable variable, out ISignature signature, out IPrecompileScope scope);

        /// <summary>The top level signature of the name, null where there is none.</summary>
        ISignature FindSignatureGlobal(string stName);
    }

    public interface IPrecompileScope2 : IPrecompileScope
    {
        /// <summary>The signature that the expression names, searched globally; null where there is none.</summary>
        ISignature FindSignatureGlobal(IExpression nameExpression);
    }

    public interface IPrecompileScope3 : IPrecompileScope2
    {
        /// <summary>As FindSignatureGlobal; stNamespace is the namespace of the library that holds the
        /// signature, null or empty where it is not in a library.</summary>
        ISignature FindSignatureGlobal(IExpression nameExpression, out string stNamespace);
    }

    public interface IPrecompileScope4 : IPrecompileScope3
    {
    }

    public interface IPrecompileScope5 : IPrecompileScope4
    {
        /// <summary>The declarations that the operand text names.</summary>
        IIdentifierInfo[] GetIdentifierInfo(string stExpression);
    }
}
