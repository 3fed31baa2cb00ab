// Part of the stand-in for the platform: the code adapter: the compiler's side that a code generator calls back while it generates a POU (walking subtrees, type facts, labels, errors).

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICodeAdapter
    {
        /// <summary>Generates the element: calls back the code generator's Generate method of its kind.</summary>
        void Generate(IExprement expr);
        /// <summary>Reports an error of the POU; false where the adapter can't take it.</summary>
        bool AddError(string stError);
        ISignature FindSignature(int nSignatureId);
        /// <summary>The offset of the instance pointer in the signature's frame.</summary>
        int GetInstancePtrOffset(ISignature sign);
        /// <summary>The text of an operator or keyword, as in the source.</summary>
        string GetOperatorText(Operator op);
        /// <summary>A label name that is unique in the POU, made from the prefix.</summary>
        string MakeUniqueLabel(string stPrefix);
        /// <summary>The ranges of the case values that are worth a jump table at nCost bytes a table entry.</summary>
        IJumpTable[] MakeJumpTables(ICaseStatement casest, int nCost);
        int GetTypeSize(TypeClass tc);
        bool IsSigned(TypeClass tc);
        bool IsReal(TypeClass tc);
        /// <summary>64 bit integers.</summary>
        bool IsLInteger(TypeClass tc);
        /// <summary>64 bit types (integers, LREAL, LTIME, ...).</summary>
        bool IsLType(TypeClass tc);
        bool IsScalar(TypeClass tc);
        bool IsString(TypeClass tc);
        /// <summary>Whether the operands of the operator may be swapped.</summary>
        bool IsCommutative(Operator op);
        /// <summary>The comparison that holds where op does not (NE for EQ, GE for LT, ...).</summary>
        Operator NegateCondition(Operator op);
        IScope Scope { get; }
        /// <summary>The POU whose code is being generated.</summary>
        ICompiledPOU CurrentPOU { get; }
        /// <summary>The data areas of the application.</summary>
        IDataManager DataManager { get; }
    }

    public interface ICodeAdapter2 : ICodeAdapter
    {
        /// <summary>Sets a breakpoint position on the element at nOffset of the area.</summary>
        IBreakpoint SetBreakpoint(IExprement expr, int nOffset, byte byArea);
        /// <summary>What the code generator keeps on the element, held by the adapter.</summary>
        ICodeGeneratorAttributes GetCGAttributes(IExprement expr);
        void SetCGAttributes(IExprement expr, ICodeGeneratorAttributes attributes);
    }

    public interface ICodeAdapter3 : ICodeAdapter2
    {
        /// <summary>The data areas of the application and of the libraries it uses.</summary>
        IArea[] GetAreasRecursive();
    }

    public interface ICodeAdapter4 : ICodeAdapter3
    {
        /// <summary>Whether the type is handled like a scalar (held in registers).</summary>
        bool IsLikeScalar(ICompiledType type);
    }

    public interface ICodeAdapter5 : ICodeAdapter4
    {
        /// <summary>The bytes of a string literal of the type, with its terminator.</summary>
        byte[] GetStringBytes(string stValue, TypeClass tc, bool bMotorola, int nAlignment);
    }

    public interface ICodeAdapter6 : ICodeAdapter5
    {
        /// <summary>A property of the expression, null where it has none.</summary>
        object GetExpressionProperty(ExpressionProperties property, IExpression expr);
    }
}
