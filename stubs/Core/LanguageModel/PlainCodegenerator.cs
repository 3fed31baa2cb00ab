// Part of the stand-in for the platform: the code generator of the stand-in compiler's code generation
// (CompileContext). It takes the byte order of the application's device from its target settings and
// codes a POU as one byte a breakpoint position (a statement) at its place in the code area, with nothing
// to relocate; it codes no single statements or expressions (no machine code is made).
using System.Text;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class PlainCodegenerator : ICodegenerator
    {
        private int _nCodeSize;

        public void Setup(ITargetSettings targetSettings)
        {
            MotorolaByteOrder = targetSettings != null && targetSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, false);
        }

        public bool MotorolaByteOrder { get; private set; }

        /// <summary>The bytes of the code generated so far.</summary>
        internal int CodeSize
        {
            get { return _nCodeSize; }
        }

        public void Generate(ICompiledPOU cpou, bool bKeepCodeList)
        {
            int nLength = System.Math.Max(1, cpou.BreakpointList != null ? cpou.BreakpointList.Count : 0);
            cpou.CompiledCode = new PlainCompiledCode(Encoding.ASCII.GetBytes(cpou.Name.PadRight(nLength, '\0').Substring(0, nLength)), new DataLocation(CompileContext.CODE_AREA, _nCodeSize, false));
            _nCodeSize += nLength;
        }

        public bool GetProperty(CodegeneratorProperties cgpProperty) { return false; }
        public void Initialize(ICodeAdapter codeadapter, IScope scope) { }
        public void StartGeneration() { _nCodeSize = 0; }
        public void EndGeneration() { }
        public int StackDisplacement { get { return 0; } }
        public int ParameterDisplacement { get { return 0; } }
        public void Generate(ISequenceStatement seq) { }
        public bool Generate(IExpressionStatement expstat) { return false; }
        public bool Generate(IBreakPointStatement bpstate) { return false; }
        public bool Generate(IThisExpression thisexp, IExpression expInstead) { return false; }
        public bool Generate(IJumpStatement gotost) { return false; }
        public bool Generate(ILabelStatement label) { return false; }
        public bool Generate(IEmptyStatement empty) { return false; }
        public bool Generate(IWhileStatement whilst) { return false; }
        public bool Generate(IRepeatStatement repeat) { return false; }
        public bool Generate(IExitStatement exit) { return false; }
        public bool Generate(IContinueStatement cont) { return false; }
        public bool Generate(ICommentStatement comment) { return false; }
        public bool Generate(IPragmaStatement pragma) { return false; }
        public bool Generate(ICaseRangeExpression caserange) { return false; }
        public bool Generate(ICaseLabelStatement caselabel) { return false; }
        public bool Generate(ICaseStatement casest) { return false; }
        public bool Generate(IForStatement forloop) { return false; }
        public bool Generate(IAssignmentExpression assign) { return false; }
        public bool Generate(IOperatorExpression op, int[] anNestingDepths, ICompiledType type) { return false; }
        public bool Generate(IConversionExpression conv) { return false; }
        public void GenerateLiteral(ILiteralExpression literalexp) { }
        public void GenerateVarConstant(IVariableExpression varexp, ILiteralValue literal) { }
        public bool GenerateInstanceAccess(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am) { return false; }
        public void GenerateBitAccess(IExpression varexp, ICompiledType ctype, IAccessMode am, int nBitNr) { }
        public bool Generate(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am) { return false; }
        public void GenerateVarRelative(IVariableExpression varexp, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am) { }
        public void GenerateDirectAddress(IAddressExpression addr, int iArea, int nAddress, ICompiledType ctype, int nTypeSize, IAccessMode am) { }
        public void GenerateVarAbsolut(IVariableExpression varexp, int iArea, int nAddress, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am) { }
        public void GenerateCall(ICallExpression call, ISignature signToCall, KindOfCall calltype, IExpression expCallTarget) { }
    }
}
