// Part of the stand-in for the platform: the code generator of the stand-in compiler's code generation
// (CompileContext). It takes the byte order of the application's device from its target settings and
// codes a POU at its place in the code area, with nothing to relocate: each breakpoint position (a
// statement) as 'S', then each call it makes as 'C' with the code position of the POU called (four bytes,
// low byte first; -1 where that has no code) and the instance it runs for (area, two bytes, and offset, four
// bytes; 0xFFFF and -1 where that is none or not known before the run), then 'R' (the end), the POU's checksum (four bytes) and its
// name (ending in a zero byte), as the stand-in device runs it. It codes no single statements or
// expressions (no machine code is made).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class PlainCodegenerator : ICodegenerator
    {
        internal const int CALL_SIZE = 11;

        /// <summary>The place of the instance (the variable of the name) that the POU's code calls, null where not known.</summary>
        internal System.Func<ICompiledPOU, string, CompileContext.DataSlot> InstanceSlot = (cpou, stInstance) => null;

        private int _nCodeSize;
        private readonly List<KeyValuePair<ICompiledPOU, byte[]>> _generated = new List<KeyValuePair<ICompiledPOU, byte[]>>();

        /// <summary>The bytes of a statement's code with its calls.</summary>
        internal static int StatementSize(int nCalls)
        {
            return 1 + CALL_SIZE * nCalls;
        }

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

        /// <summary>Codes the POU's statements and calls; the calls' code positions and the checksum follow at the end
        /// of the generation, when each POU has its place.</summary>
        public void Generate(ICompiledPOU cpou, bool bKeepCodeList)
        {
            IBreakpoint[] statements = cpou.BreakpointList != null ? cpou.BreakpointList.Cast<IBreakpoint>().ToArray() : new IBreakpoint[0];
            int nEnd = statements.Select(bp => bp.Offset + StatementSize(bp.StepInSuccessors.Length)).DefaultIfEmpty(0).Max();
            byte[] code = new byte[nEnd + 5 + Encoding.ASCII.GetByteCount(cpou.Name) + 1];
            foreach (IBreakpoint bp in statements)
            {
                code[bp.Offset] = (byte)'S';
                for (int i = 0; i < bp.StepInSuccessors.Length; i++)
                    code[bp.Offset + StatementSize(i)] = (byte)'C';
            }
            code[nEnd] = (byte)'R';
            Encoding.ASCII.GetBytes(cpou.Name, 0, cpou.Name.Length, code, nEnd + 5);
            cpou.CompiledCode = new PlainCompiledCode(code, new DataLocation(CompileContext.CODE_AREA, _nCodeSize, false));
            _generated.Add(new KeyValuePair<ICompiledPOU, byte[]>(cpou, code));
            _nCodeSize += code.Length;
        }

        public bool GetProperty(CodegeneratorProperties cgpProperty) { return false; }
        public void Initialize(ICodeAdapter codeadapter, IScope scope) { }
        public void StartGeneration() { _nCodeSize = 0; _generated.Clear(); }

        /// <summary>Puts in the code position of each POU called and each POU's checksum.</summary>
        public void EndGeneration()
        {
            foreach (KeyValuePair<ICompiledPOU, byte[]> generated in _generated)
            {
                foreach (IBreakpoint bp in generated.Key.BreakpointList != null ? generated.Key.BreakpointList.Cast<IBreakpoint>() : new IBreakpoint[0])
                {
                    for (int i = 0; i < bp.StepInSuccessors.Length; i++)
                    {
                        ICompiledPOU callee = _generated.Select(g => g.Key).FirstOrDefault(c => c.SignatureId == bp.StepInSuccessors[i].SignatureId
                            || ((CompiledPOU)c).Signature.Name == "__MAIN" && ((CompiledPOU)c).Signature.ParentSignatureId == bp.StepInSuccessors[i].SignatureId);
                        System.BitConverter.GetBytes(callee != null ? callee.CompiledCode.Location.Offset : -1).CopyTo(generated.Value, bp.Offset + StatementSize(i) + 1);
                        CompileContext.DataSlot instance = InstanceSlot(generated.Key, ((StepInPosition)bp.StepInSuccessors[i]).Instance);
                        System.BitConverter.GetBytes((ushort)(instance == null ? 0xFFFF : instance.Area)).CopyTo(generated.Value, bp.Offset + StatementSize(i) + 5);
                        System.BitConverter.GetBytes(instance == null ? -1 : instance.Offset).CopyTo(generated.Value, bp.Offset + StatementSize(i) + 7);
                    }
                }
                System.BitConverter.GetBytes((uint)((CompiledPOU)generated.Key).Checksum).CopyTo(generated.Value, generated.Value.Length - Encoding.ASCII.GetByteCount(generated.Key.Name) - 5);
            }
        }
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
