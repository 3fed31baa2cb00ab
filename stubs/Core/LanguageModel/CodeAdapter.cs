// Part of the stand-in for the platform: the compiler's side of code generation. It hands a code
// generator the POUs of the stand-in parse tree: it walks each element by calling back the code
// generator's Generate method of its kind (variables with their locations and access modes, operators
// with the nesting depths of their operands) and answers the code generator's questions about types,
// labels, signatures and string literals.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class CodeAdapter : ICodeAdapter6
    {
        private readonly ICodegenerator m_cg;
        private readonly Dictionary<int, ISignature> m_signatures = new Dictionary<int, ISignature>();
        private readonly List<string> m_errors = new List<string>();
        private readonly IScope m_scope = new Scope();
        private readonly List<IBreakpoint> m_breakpoints = new List<IBreakpoint>();
        private int m_nLabels;

        /// <summary>The adapter of the code generator, which knows the signatures of the POUs and of those they call.</summary>
        public CodeAdapter(ICodegenerator cg, params ISignature[] signatures)
        {
            m_cg = cg;
            foreach (ISignature sign in signatures)
                m_signatures[sign.Id] = sign;
        }

        /// <summary>The data areas of the application.</summary>
        public readonly List<IArea> Areas = new List<IArea>();

        public IDataManager DataManager
        {
            get { return new DataManager(Areas); }
        }

        public IArea[] GetAreasRecursive()
        {
            return Areas.ToArray();
        }

        /// <summary>The errors that the code generator reported.</summary>
        public string[] Errors
        {
            get { return m_errors.ToArray(); }
        }

        /// <summary>Generates the POU's code into pou.CompiledCode, as the compiler does for each POU.</summary>
        public void Compile(ICompiledPOU pou, bool bKeepCodeList)
        {
            CurrentPOU = pou;
            m_cg.Initialize(this, m_scope);
            m_cg.StartGeneration();
            m_cg.Generate(pou, bKeepCodeList);
            m_cg.EndGeneration();
        }

        public IScope Scope
        {
            get { return m_scope; }
        }

        /// <summary>The POU whose code is being generated (set by Compile, or by the front end that drives a RISC back end).</summary>
        public ICompiledPOU CurrentPOU { get; set; }

        public void Generate(IExprement expr)
        {
            switch (expr)
            {
                case ISequenceStatement seq: m_cg.Generate(seq); break;
                case IExpressionStatement expstat: m_cg.Generate(expstat); break;
                case IJumpStatement jump: m_cg.Generate(jump); break;
                case ILabelStatement label: m_cg.Generate(label); break;
                case IAssignmentExpression assign: m_cg.Generate(assign); break;
                case ICallExpression call: GenerateCall(call); break;
                case IOperatorExpression op:
                    m_cg.Generate(op, op.Operands.Select(o => o is Expression ? ((Expression)o).NestingDepth : 0).ToArray(), op.Type);
                    break;
                case ILiteralExpression literal: m_cg.GenerateLiteral(literal); break;
                case IVariableExpression var: GenerateVariable(var); break;
                default: AddError("The code adapter can't generate " + expr); break;
            }
        }

        private void GenerateVariable(IVariableExpression var)
        {
            IDataLocation dl = var.DataLocation(m_scope);
            VariableExpression varStandIn = var as VariableExpression;
            IAccessMode am = new AccessMode(varStandIn != null ? varStandIn.Access : AccessModeFlags.Read);
            int nSize = var.Type.Size(m_scope);
            if (dl.IsRelativ)
                m_cg.GenerateVarRelative(var, dl.Offset, null, var.Type, nSize, am);
            else
                m_cg.GenerateVarAbsolut(var, dl.Area, dl.Offset, null, var.Type, nSize, am);
        }

        private void GenerateCall(ICallExpression call)
        {
            CallExpression callStandIn = (CallExpression)call;
            m_cg.GenerateCall(call, callStandIn.Signature, callStandIn.Kind, call.Callee);
        }

        public bool AddError(string stError)
        {
            m_errors.Add(stError);
            return true;
        }

        public ISignature FindSignature(int nSignatureId)
        {
            ISignature sign;
            return m_signatures.TryGetValue(nSignatureId, out sign) ? sign : null;
        }

        /// <summary>The stand-in's signatures keep the instance pointer first in their frame.</summary>
        public int GetInstancePtrOffset(ISignature sign)
        {
            return 0;
        }

        public string GetOperatorText(Operator op)
        {
            return op.ToString().ToUpperInvariant();
        }

        public string MakeUniqueLabel(string stPrefix)
        {
            return stPrefix + "_" + (++m_nLabels);
        }

        /// <summary>The stand-in compiler proposes no jump tables: every case is compared.</summary>
        public IJumpTable[] MakeJumpTables(ICaseStatement casest, int nCost)
        {
            return new IJumpTable[0];
        }

        public int GetTypeSize(TypeClass tc)
        {
            return TypeSize(tc);
        }

        public bool IsSigned(TypeClass tc)
        {
            return IsSignedType(tc);
        }

        public bool IsReal(TypeClass tc)
        {
            return tc == TypeClass.Real || tc == TypeClass.LReal;
        }

        public bool IsLInteger(TypeClass tc)
        {
            return tc == TypeClass.LInt || tc == TypeClass.ULInt || tc == TypeClass.LWord;
        }

        public bool IsLType(TypeClass tc)
        {
            return IsLInteger(tc) || tc == TypeClass.LReal || tc == TypeClass.LTime;
        }

        public bool IsScalar(TypeClass tc)
        {
            return TypeSize(tc) > 0 && !IsString(tc);
        }

        public bool IsString(TypeClass tc)
        {
            return tc == TypeClass.String || tc == TypeClass.WString;
        }

        public bool IsCommutative(Operator op)
        {
            switch (op)
            {
                case Operator.ADD:
                case Operator.MUL:
                case Operator.AND:
                case Operator.OR:
                case Operator.XOR:
                case Operator.EQ:
                case Operator.NE:
                case Operator.MIN:
                case Operator.MAX:
                    return true;
                default:
                    return false;
            }
        }

        public Operator NegateCondition(Operator op)
        {
            switch (op)
            {
                case Operator.EQ: return Operator.NE;
                case Operator.NE: return Operator.EQ;
                case Operator.LT: return Operator.GE;
                case Operator.GE: return Operator.LT;
                case Operator.GT: return Operator.LE;
                case Operator.LE: return Operator.GT;
                default: return op;
            }
        }

        public IBreakpoint SetBreakpoint(IExprement expr, int nOffset, byte byArea)
        {
            IBreakpoint bp = expr.SetBreakpoint(nOffset, byArea);
            m_breakpoints.Add(bp);
            return bp;
        }

        /// <summary>The breakpoint positions that the code generator set.</summary>
        public IBreakpointList2 Breakpoints
        {
            get { return new BreakpointList(m_breakpoints); }
        }

        public ICodeGeneratorAttributes GetCGAttributes(IExprement expr)
        {
            return expr.CGAttributes;
        }

        public void SetCGAttributes(IExprement expr, ICodeGeneratorAttributes attributes)
        {
            expr.CGAttributes = attributes;
        }

        /// <summary>The stand-in's types are elementary: none is only like a scalar.</summary>
        public bool IsLikeScalar(ICompiledType type)
        {
            return false;
        }

        /// <summary>A STRING's characters (one byte each) or a WSTRING's (two bytes each, low byte first
        /// unless bMotorola), with the terminating zero, padded with zeros to a multiple of nAlignment.</summary>
        public byte[] GetStringBytes(string stValue, TypeClass tc, bool bMotorola, int nAlignment)
        {
            Encoding encoding = tc == TypeClass.WString ? (bMotorola ? Encoding.BigEndianUnicode : Encoding.Unicode) : Encoding.GetEncoding(28591);
            List<byte> bytes = new List<byte>(encoding.GetBytes(stValue + "\0"));
            while (nAlignment > 1 && bytes.Count % nAlignment != 0)
                bytes.Add(0);
            return bytes.ToArray();
        }

        /// <summary>An operator's or call's value is left in registers; a variable's or literal's is not.</summary>
        public object GetExpressionProperty(ExpressionProperties property, IExpression expr)
        {
            if (property == ExpressionProperties.IsIntermediateResult)
                return expr is IOperatorExpression || expr is ICallExpression;
            return null;
        }

        /// <summary>The size in bytes of an elementary type, 0 for the others.</summary>
        public static int TypeSize(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                case TypeClass.Byte:
                case TypeClass.SInt:
                case TypeClass.USInt:
                    return 1;
                case TypeClass.Word:
                case TypeClass.Int:
                case TypeClass.UInt:
                    return 2;
                case TypeClass.DWord:
                case TypeClass.DInt:
                case TypeClass.UDInt:
                case TypeClass.Real:
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                case TypeClass.Pointer:
                case TypeClass.Reference:
                    return 4;
                case TypeClass.LWord:
                case TypeClass.LInt:
                case TypeClass.ULInt:
                case TypeClass.LReal:
                case TypeClass.LTime:
                    return 8;
                default:
                    return 0;
            }
        }

        public static bool IsSignedType(TypeClass tc)
        {
            return tc == TypeClass.SInt || tc == TypeClass.Int || tc == TypeClass.DInt || tc == TypeClass.LInt
                || tc == TypeClass.Real || tc == TypeClass.LReal;
        }
    }
}
