// Part of the stand-in for the platform: the language model's declared data type of a variable, and its kinds (array, string, user-defined, enumeration, subrange).

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IType
    {
        TypeClass Class { get; }
    }

    public interface IArrayDimension
    {
        IExpression LowerBorder { get; }

        IExpression UpperBorder { get; }

        int LowerBorderInt(ref bool bNoNumber, IScope scope);

        int UpperBorderInt(ref bool bNoNumber, IScope scope);

        int Range(ref bool bNoNumber, IScope scope);
    }

    public interface IArrayType : IType
    {
        IArrayDimension[] Dimensions { get; }

        /// <summary>The type of the elements.</summary>
        IType Base { get; }

        /// <summary>The compiled type of the elements (the CIP editor, part 008, reads its class).</summary>
        ICompiledType BaseType { get; }
    }

    public interface IPointerType : IType
    {
        /// <summary>The type pointed to.</summary>
        IType Base { get; }
    }

    public interface IReferenceType : IType
    {
        IType Base { get; }
    }

    public interface IStringType : IType
    {
        /// <summary>The length of STRING(n), null where none is given.</summary>
        IExpression LengthExpression { get; }
    }

    public interface IWStringType : IType
    {
        IExpression LengthExpression { get; }
    }

    public interface IUserdefType : IType
    {
        /// <summary>The signature of the type, -1 where none is known.</summary>
        int SignatureId { get; }
    }

    public interface IUserdefType2 : IUserdefType
    {
        /// <summary>The expression that names the type.</summary>
        IExpression NameExpression { get; }
    }

    public interface IEnumType : IType
    {
    }

    public interface IEnumType2 : IEnumType
    {
        IType BaseType { get; }

        /// <summary>The id of the enumeration's signature.</summary>
        int SignatureId { get; }
    }

    public interface ISubrangeType : IType
    {
        /// <summary>The borders of the range (part 002 writes them).</summary>
        long LowerBorder { get; }
        long UpperBorder { get; }
    }

    public interface ISubrangeType2 : ISubrangeType
    {
        IType BaseType { get; }
    }
}
