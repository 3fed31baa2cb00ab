// Part of the stand-in for the platform: a reference to a variable on the device, as the compiler
// resolves it (its address and type), that the online manager monitors and writes.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVarRef
    {
        /// <summary>The application whose variable it is.</summary>
        Guid ApplicationGuid { get; }

        /// <summary>The expression watched.</summary>
        IExpression WatchExpression { get; }

        /// <summary>Where the variable lies, null where it can't be monitored.</summary>
        IAddressInfo AddressInfo { get; }

        /// <summary>The value of a constant, null for a variable.</summary>
        object ConstantValue { get; }

        ISourcePosition Position { get; }

        bool GetFlag(Online.VarRefFlag vrflag);
    }

    public interface IVarRef2 : IVarRef
    {
        /// <summary>The signature that declares the variable, -1 where none is known.</summary>
        int SignatureId { get; }
    }
}
