// Part of the stand-in for the platform: the header of a POU (PROGRAM, FUNCTION_BLOCK, METHOD ...) in a
// structured language model.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPOUDeclarationStatement : IStatement
    {
        /// <summary>The interfaces that the POU implements.</summary>
        List<IExpression> ImplementsList { get; set; }
    }
}
