/*
 * Describes a function POU. GeneralPOU builds its declaration with the Function operator, and once
 * that declaration exists, the optional return type given to the constructor is written into it.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [DebuggerDisplay("Function: {Name} {_optType != null ? \": \" + _optType.ToString() : string.Empty}")]
    class Function : POU
    {
        private readonly ICompiledType _optType;

        internal Function(string name, Guid lmGuid, ICompiledType optReturnType) : base(name, lmGuid)
        {
            _optType = optReturnType;
        }

        protected override Operator GetPOUOperator()
        {
            return Operator.Function;
        }

        protected override void OnInterfaceCreated(IPOUDeclarationStatement decl)
        {
            Debug.Assert(decl != null, "decl != null");
            // When no return type was given, the declaration's ReturnType is left untouched.
            if (_optType != null)
            {
                decl.ReturnType = _optType;
            }
        }
    }
}
