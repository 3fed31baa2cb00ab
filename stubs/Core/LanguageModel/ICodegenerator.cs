// Part of the stand-in for the platform: the code generator (CPU back end) interfaces that the compiler calls: it sets a back end up with the device's target settings, hands it each POU and walks the POU's parse tree through the code adapter, which calls back the Generate method of each element.
using System.IO;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface ICodegenerator
    {
        bool GetProperty(CodegeneratorProperties cgpProperty);
        void Setup(ITargetSettings targetSettings);
        void Initialize(ICodeAdapter codeadapter, IScope scope);
        void StartGeneration();
        void EndGeneration();
        /// <summary>Whether the target stores multi-byte values high byte first.</summary>
        bool MotorolaByteOrder { get; }
        /// <summary>Generates the code of the POU into cpou.CompiledCode.</summary>
        void Generate(ICompiledPOU cpou, bool bKeepCodeList);
        /// <summary>The bytes of a function's return frame on the stack.</summary>
        int StackDisplacement { get; }
        /// <summary>The bytes between the start of a parameter list and the first parameter.</summary>
        int ParameterDisplacement { get; }

        void Generate(ISequenceStatement seq);
        bool Generate(IExpressionStatement expstat);
        bool Generate(IBreakPointStatement bpstate);
        bool Generate(IThisExpression thisexp, IExpression expInstead);
        bool Generate(IJumpStatement gotost);
        bool Generate(ILabelStatement label);
        bool Generate(IEmptyStatement empty);
        bool Generate(IWhileStatement whilst);
        bool Generate(IRepeatStatement repeat);
        bool Generate(IExitStatement exit);
        bool Generate(IContinueStatement cont);
        bool Generate(ICommentStatement comment);
        bool Generate(IPragmaStatement pragma);
        bool Generate(ICaseRangeExpression caserange);
        bool Generate(ICaseLabelStatement caselabel);
        bool Generate(ICaseStatement casest);
        bool Generate(IForStatement forloop);
        bool Generate(IAssignmentExpression assign);
        /// <summary>An operator; anNestingDepths holds each operand's nesting depth.</summary>
        bool Generate(IOperatorExpression op, int[] anNestingDepths, ICompiledType type);
        bool Generate(IConversionExpression conv);
        void GenerateLiteral(ILiteralExpression literalexp);
        void GenerateVarConstant(IVariableExpression varexp, ILiteralValue literal);
        bool GenerateInstanceAccess(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am);
        void GenerateBitAccess(IExpression varexp, ICompiledType ctype, IAccessMode am, int nBitNr);
        bool Generate(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am);
        /// <summary>A variable at nOffset from the POU's frame.</summary>
        void GenerateVarRelative(IVariableExpression varexp, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am);
        void GenerateDirectAddress(IAddressExpression addr, int iArea, int nAddress, ICompiledType ctype, int nTypeSize, IAccessMode am);
        /// <summary>A variable at nAddress of the data area iArea.</summary>
        void GenerateVarAbsolut(IVariableExpression varexp, int iArea, int nAddress, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am);
        void GenerateCall(ICallExpression call, ISignature signToCall, KindOfCall calltype, IExpression expCallTarget);
    }

    public interface ICodegenerator2 : ICodegenerator
    {
        void GenerateCall2(ICallExpression call, ISignature signToCall, KindOfCall calltype, IExpression expCallTarget, IAssignmentExpression expInstanceAssignment);
        void GenerateCallInstanceAccess(ICallInstanceExpression callinstexp);
        /// <summary>Whether the operator is done by a library function; its name and type are given back.</summary>
        bool NeedsExternalFunctionCall(IOperatorExpression op, ICompiledType ctype, ref string stFunctionName, ref TypeClass tcFunction);
        bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcFunction);
        /// <summary>The library functions that are linked whether or not they are called.</summary>
        string[] FunctionsToLinkAlways { get; }
        /// <summary>Whether the runtime can continue at another statement (set next statement).</summary>
        bool SupportSetNextStatement { get; }
    }

    public interface ICodegenerator3 : ICodegenerator2
    {
    }

    public interface ICodegenerator4 : ICodegenerator3
    {
        /// <summary>The size of a general register in bytes.</summary>
        int RegisterSize { get; }
    }

    /// <summary>A back end that relocates its code to the data's base address itself.</summary>
    public interface ICodeRelocater
    {
        void DoRelocation(Stream bytestream, int uiCodeOffset, int uiDataBaseAddress);
    }

    /// <summary>A back end that relocates one relocation of its code.</summary>
    public interface ICodeRelocater2 : ICodeRelocater
    {
        void DoRelocation(Stream bytestream, IRelocation reloc, int uiDataBaseAddress);
    }
}
