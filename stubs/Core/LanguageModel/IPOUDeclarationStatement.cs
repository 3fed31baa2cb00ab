// Part of the stand-in for the platform: the header of a POU (PROGRAM, FUNCTION_BLOCK, METHOD ...) in a
// structured language model.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPOUDeclarationStatement : IStatement
    {
        /// <summary>The interfaces that the POU implements.</summary>
        List<IExpression> ImplementsList { get; set; }

        /// <summary>The base of a function block (EXTENDS).</summary>
        List<IExpression> ExtendsList { get; set; }

        /// <summary>The return type of a function or method, null for none.</summary>
        ICompiledType ReturnType { get; set; }

        /// <summary>The variable declaration lists of the POU.</summary>
        List<IVariableDeclarationListStatement> DeclarationLists { get; set; }
    }
}
