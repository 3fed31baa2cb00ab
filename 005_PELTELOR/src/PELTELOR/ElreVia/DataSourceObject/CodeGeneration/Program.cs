/*
 * Describes a program POU; beyond the shared POU behaviour, it only reports the Program operator
 * used for its declaration.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [System.Diagnostics.DebuggerDisplay("Program: {Name}")]
    class Program : POU
    {
        internal Program(string name, Guid lmGuid) : base(name, lmGuid)
        { }

        protected override Operator GetPOUOperator()
        {
            return Operator.Program;
        }
    }
}
