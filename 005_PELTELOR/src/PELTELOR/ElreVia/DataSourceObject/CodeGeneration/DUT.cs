/*
 * Builds a structure data type: every variable collected on the object becomes a struct member,
 * and the struct can extend the expression held in BaseExpression. TypeBase calls
 * GenerateInterface when the type is added to the language model, so BaseExpression and the
 * variables must be set before then.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [DebuggerDisplay("DUT: {Name}")]
    class DUT : TypeBase
    {
        private IExpression _baseExpr;

        internal DUT(string name, Guid lmGuid)
            : base(name, lmGuid)
        { }

        internal IExpression BaseExpression
        {
            get { return _baseExpr; }
            set { _baseExpr = value; }
        }
        

        protected override ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");

            // create variable declaration
            ISequenceStatement2 decls = lmBuilder.CreateSequenceStatement(null);
            foreach (Variable var in _variables)
            {
                IStatement stmt = GetVariableDeclaration(lmBuilder, var);
                decls.AddStatement(stmt);
            }
            // All members go into one declaration list flagged as struct members, unlike
            // GeneralPOU, which makes one list per variable.
            IVariableDeclarationListStatement varList = lmBuilder.CreateVariableDeclarationListStatement(null, VarFlag.StructMemberVar, decls);

            // create variable declaration list statement
            ISequenceStatement2 sequence = lmBuilder.CreateSequenceStatement(null);
            sequence.AddStatement(varList);

            // If no base was set, _baseExpr is null and is passed to the builder as null.
            ITypeDeclarationStatement stmtDecl = lmBuilder.CreateStructDeclaration(null, Name, _baseExpr, null, sequence, SignatureFlag.None);
            return CreateDeclaration(lmBuilder, stmtDecl);
        }
    }
}
