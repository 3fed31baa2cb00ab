// Part of the stand-in for the platform: a compiled IEC expression and its data type.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompiledType : IType
    {
        TypeClass Class { get; }

        /// <summary>The type that a reference refers to; the type itself where it is no reference.</summary>
        ICompiledType DeRefType { get; }

        /// <summary>The type that a reference, pointer or array is made of; null for other types.</summary>
        ICompiledType BaseType { get; }

        /// <summary>The size of the type in bytes.</summary>
        int Size(IScope scope);

        /// <summary>Whether the type is an integer type (signed, unsigned, bit string).</summary>
        bool IsInteger { get; }

        /// <summary>Whether a value of this type can be assigned to the other type without a cast.</summary>
        bool IsCompatible(ICompiledType ctDest);
    }

    public interface IExpression : IExprement
    {
        ICompiledType Type { get; }

        /// <summary>Where the expression's variable lies, null where it is no variable.</summary>
        IDataLocation DataLocation(IScope scope);

        /// <summary>Whether the expression is a literal.</summary>
        bool IsLiteral { get; }

        /// <summary>The value of a constant expression, null where it isn't constant.</summary>
        ILiteralValue Literal(IScope scope);

        /// <summary>The offset of the expression's intermediate result in the POU's scratch area.</summary>
        int ScratchOffset { get; }

        /// <summary>The condition under which the expression (a call) is evaluated, null where there is none.</summary>
        IExpression Condition { get; }
    }
}
