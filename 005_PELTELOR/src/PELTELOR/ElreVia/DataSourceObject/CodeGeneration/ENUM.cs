/*
 * Builds an enumeration data type whose values are the variables collected on the object, each
 * keeping its name and optional initial value. GenerateInterface runs when TypeBase adds the type
 * to the language model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [DebuggerDisplay("ENUM: {Name}")]
    class ENUM : TypeBase
    {
        private ICompiledType _baseType;

        internal ENUM(string name, Guid lmGuid)
            : base(name, lmGuid)
        {
        }

        internal ICompiledType BaseType
        {
            get { return _baseType; }
            set { _baseType = value; }
        }
        
        protected override ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");

            // build enum list
            List<IEnumDeclarationStatement> enums = new List<IEnumDeclarationStatement>();
            foreach (Variable var in _variables)
            {
                // Each variable becomes one enum value in list order, so variables A and B give
                // two values, and OptInitialValue is passed as that value's initializer.
                enums.Add(lmBuilder.CreateEnumDeclarationStatement(null, var.Name, var.OptInitialValue));
            }

            // create a enum type
            ICompiledType type = _baseType != null ? _baseType : lmBuilder.CreateSimpleType(TypeClass.Int);
            IEnumDeclarationListStatement lstStmt = lmBuilder.CreateEnumDeclarationListStatement(null, type, enums);

            // create enum declaration
            ITypeDeclarationStatement stmtDecl = lmBuilder.CreateEnumTypeDeclaration(null, Name, null, lstStmt, SignatureFlag.None);
            return CreateDeclaration(lmBuilder, stmtDecl);
        }
    }
}
