/*
 * Describes a method POU owned by a function block; GeneralPOU builds its interface with the
 * Method operator and an optional return type. A method is not added to the model on its own;
 * instead, FunctionBlock calls CreatePou for each registered method.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [DebuggerDisplay("Method: {Name} {_optReturnType != null ? \": \" + _optReturnType.ToString() : string.Empty}")]
    class Method : GeneralPOU
    {
        private ICompiledType _optReturnType;

        internal Method(string name, Guid lmGuid, ICompiledType optReturnType)
            : base(name, lmGuid)
        {
            _optReturnType = optReturnType;
        }

        
        /// <summary>
        /// Notification callback to inject additional information into the POU declaration tree.
        /// </summary>
        protected override void OnInterfaceCreated(IPOUDeclarationStatement decl)
        {
            Debug.Assert(decl != null, "decl != null");
            if (_optReturnType != null)
            {
                decl.ReturnType = _optReturnType;
            }
        }

        protected override Operator GetPOUOperator()
        {
            return Operator.Method;
        }

        /// <summary>
        /// Does nothing, because the owning FunctionBlock adds the method's POU and sets its parent
        /// guid.
        /// </summary>
        internal override void AddToLanguageModel(ILanguageModelBuilder3 builder, ILanguageModel languageModel)
        {
        }

        /// <summary>
        /// Appends two BOOL inputs, and each is later emitted in its own input declaration list.
        /// </summary>
        internal void AddFBInitVariables()
        {
            _variables.Add(new PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable("bInitRetains", "BOOL", VarFlag.Input));
            _variables.Add(new PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable("bInCopyCode", "BOOL", VarFlag.Input));
        }
    }
}
