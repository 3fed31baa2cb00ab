using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>What an online variable reference is made from: the text of a variable (or expression).</summary>
    public interface IOnlineVarRefCreateArguments
    {
        string GetVariableName();

        /// <summary>The text parsed, null where it is no expression.</summary>
        IExpression ParseExpression();
    }

    /// <summary>Makes the create arguments of the texts of an application.</summary>
    public interface IOnlineVarRefCreateArgumentsFactory
    {
        void Initialize(Guid gdApplication);

        IOnlineVarRefCreateArguments CreateInstance(string stVariable);

        IOnlineVarRefCreateArguments CreateInstance(string stExpression, ICompiledType resultType);
    }

    /// <summary>Gives the online variable references of names (e.g. a visualization's own variables).</summary>
    public interface IOnlineVarRefProvider
    {
        /// <summary>The reference of the variable, null where the provider has none.</summary>
        IOnlineVarRef GetVarRef(string stVariable);
    }

    public interface IOnlineVarRefProvider2 : IOnlineVarRefProvider
    {
        IOnlineVarRef GetVarRef(IOnlineVarRefCreateArguments variable);
    }
}
