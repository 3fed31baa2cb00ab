// Part of the stand-in for the platform: the initial-value expressions of the language model (array
// and structure initializations, repeated values, the empty expression) that PLCopenXML (part 002)
// writes as values; the parser of the stand-in keeps initial values as plain expressions.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IArrayInitialization : IExpression
    {
        IExpression[] InitValues { get; }
    }

    /// <summary>A value repeated Number times (n(value)).</summary>
    public interface IMultipleIndexInitialization : IExpression
    {
        int Number { get; }
        IExpression Value { get; }
    }

    public interface IStructureInitialization : IExpression
    {
        IAssignmentExpression[] CompoInits { get; }
    }

    /// <summary>An expression left empty (e.g. a missing side of an assignment).</summary>
    public interface INullExpression : IExpression
    {
    }
}
