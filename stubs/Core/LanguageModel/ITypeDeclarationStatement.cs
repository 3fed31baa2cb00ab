// Part of the stand-in for the platform: the declarations of data types and the initializations of
// structures and arrays in a structured language model (the data sources, part 005, build them).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>TYPE name : ... END_TYPE.</summary>
    public interface ITypeDeclarationStatement : IStatement
    {
    }

    /// <summary>A value of an enumeration: name (:= initial).</summary>
    public interface IEnumDeclarationStatement : IStatement
    {
    }

    /// <summary>The values of an enumeration with its base type.</summary>
    public interface IEnumDeclarationListStatement : IStatement
    {
    }

    /// <summary>(member := value, ...).</summary>
    public interface IStructureInitialisationExpression : IExpression
    {
    }

    /// <summary>[value, ...].</summary>
    public interface IArrayInitialisationExpression : IExpression
    {
    }
}
