// Part of the stand-in for the platform: the language model's parse tree as the compiler hands it to a
// code generator: typed expressions (variables with their data locations, literals, operators,
// assignments, calls) and statements (sequences, expression statements, jumps, labels, IF lowered to a
// conditional jump), with their breakpoint positions and code generator attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>An elementary type of the compiled POU (a compiled type is also the declared type).</summary>
    public class CompiledType : ICompiledType, IType
    {
        public CompiledType(TypeClass tc)
        {
            Class = tc;
        }

        public TypeClass Class { get; private set; }

        /// <summary>Assignable without a cast: to a type of the same class, or to ANY.</summary>
        public bool IsCompatible(ICompiledType ctDest)
        {
            return ctDest != null && (ctDest.Class == Class || ctDest.Class == TypeClass.Any);
        }

        /// <summary>The stand-in's types are no references.</summary>
        public ICompiledType DeRefType
        {
            get { return this; }
        }

        public ICompiledType BaseType
        {
            get { return null; }
        }

        public int Size(IScope scope)
        {
            return CodeAdapter.TypeSize(Class);
        }

        public bool IsInteger
        {
            get { return IntegerClasses.Is(Class); }
        }
    }

    /// <summary>The integer classes: the signed and unsigned integers and the bit strings.</summary>
    internal static class IntegerClasses
    {
        internal static bool Is(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.SInt: case TypeClass.Int: case TypeClass.DInt: case TypeClass.LInt:
                case TypeClass.USInt: case TypeClass.UInt: case TypeClass.UDInt: case TypeClass.ULInt:
                case TypeClass.Byte: case TypeClass.Word: case TypeClass.DWord: case TypeClass.LWord:
                    return true;
                default:
                    return false;
            }
        }
    }

    public class Scope : IScope
    {
        /// <summary>The signatures that the scope sees (the POUs linked into the application).</summary>
        public readonly List<ISignature> Signatures = new List<ISignature>();

        public ISignature[] FindSignature(string stName)
        {
            ISignature[] found = Signatures.Where(sign => sign.Name == stName).ToArray();
            return found.Length > 0 ? found : null;
        }

        public ISignature this[int nSignatureId]
        {
            get { return Signatures.FirstOrDefault(sign => sign.Id == nSignatureId); }
        }

        /// <summary>A POU or type that the scope sees; the scope of linked POUs knows no compile defines.</summary>
        public bool IsDefined(string stName)
        {
            int nColon = stName.IndexOf(':');
            string stKind = nColon < 0 ? string.Empty : stName.Substring(0, nColon).Trim().ToLowerInvariant();
            return (stKind == "pou" || stKind == "type") && FindSignature(stName.Substring(nColon + 1).Trim()) != null;
        }
    }

    /// <summary>Stored with the compiled code that the linker placed there (hence its TypeGuid).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{3B8F2D61-7C4E-4A95-B0D3-5E19A6C7F824}")]
    public class DataLocation : PELTELOR.ElreVia.Core.Objects.GenericObject2, IDataLocation
    {
        /// <summary>A variable at nOffset of the POU's frame (IsRelativ), or at address nOffset of data area iArea.</summary>
        public DataLocation(int iArea, int nOffset, bool bRelative)
        {
            Area = (ushort)iArea;
            Offset = nOffset;
            IsRelativ = bRelative;
        }

        /// <summary>Created by the archive reader, which then fills the stored values.</summary>
        private DataLocation()
        {
        }

        [field: PELTELOR.ElreVia.Core.Objects.DefaultSerialization("Area")]
        public ushort Area { get; private set; }
        [field: PELTELOR.ElreVia.Core.Objects.DefaultSerialization("Offset")]
        public int Offset { get; private set; }
        [field: PELTELOR.ElreVia.Core.Objects.DefaultSerialization("IsRelativ")]
        public bool IsRelativ { get; private set; }

        /// <summary>The stand-in's compiler places no bits.</summary>
        public bool IsBitLocation { get { return false; } }
        public byte BitNr { get { return 255; } }

        public bool IsEqual(IDataLocation location)
        {
            return location != null && location.Area == Area && location.Offset == Offset && location.IsRelativ == IsRelativ
                && location.IsBitLocation == IsBitLocation && location.BitNr == BitNr;
        }
    }

    public class AccessMode : IAccessMode
    {
        private readonly AccessModeFlags m_flags;

        public AccessMode(AccessModeFlags flags)
        {
            m_flags = flags;
        }

        public bool GetAccessMode(AccessModeFlags amf)
        {
            return (m_flags & amf) == amf;
        }
    }

    /// <summary>A breakpoint position: its code offset and the offsets that can run next.</summary>
    public class Breakpoint : IBreakpoint
    {
        private readonly List<int> m_successors = new List<int>();

        public int Offset { get; set; }

        public void AddAssemblySuccessor(int nOffset)
        {
            m_successors.Add(nOffset);
        }

        public int[] AssemblySuccessors
        {
            get { return m_successors.ToArray(); }
        }

        /// <summary>The stand-in keeps no source positions.</summary>
        public ISourcePosition Position { get; set; }

        /// <summary>The indices (in its POU's breakpoint list) of the positions that run next: the stand-in
        /// runs the statements in their order, so the next one (after the last its end, where it has one).</summary>
        public int[] Successors { get; internal set; }

        /// <summary>The calls of the statement, in their order.</summary>
        public IStepInPosition[] StepInSuccessors { get; internal set; } = new IStepInPosition[0];
    }

    /// <summary>A call of a statement: the POU it calls, the code offset of the call (the position of the
    /// caller in a call stack) and the position after it, where a step out of the callee halts.</summary>
    public class StepInPosition : IStepInPosition
    {
        public KindOfCall KindOfCall { get; internal set; }

        public int SignatureId { get; internal set; }

        internal int CallOffset { get; set; }

        /// <summary>The variable of the instance called (of a function block or its method), null for a function or a program, empty for the calling POU's own action or method.</summary>
        internal string Instance { get; set; }

        public IBreakpoint StepOutBreakpoint { get; internal set; }
    }

    /// <summary>The breakpoint positions of a POU's code.</summary>
    public class BreakpointList : IBreakpointList2
    {
        private readonly List<IBreakpoint> m_breakpoints;

        public BreakpointList(IEnumerable<IBreakpoint> breakpoints, IBreakpoint end = null)
        {
            m_breakpoints = breakpoints.ToList();
            End = end;
            for (int i = 0; i < m_breakpoints.Count; i++)
                if (m_breakpoints[i] is Breakpoint)
                    ((Breakpoint)m_breakpoints[i]).Successors = i + 1 < m_breakpoints.Count || end != null ? new[] { i + 1 } : new int[0];
        }

        /// <summary>The position of the POU's end (its implicit return), where a step out of a call in its last
        /// statement halts; null where it has none. Its index follows the statements'.</summary>
        public IBreakpoint End { get; internal set; }

        public IBreakpoint GetByCodePosition(int nOffset)
        {
            return m_breakpoints.FirstOrDefault(bp => bp.Offset == nOffset) ?? (End != null && End.Offset == nOffset ? End : null);
        }

        public IBreakpoint First
        {
            get { return m_breakpoints.FirstOrDefault(); }
        }

        public int Count
        {
            get { return m_breakpoints.Count; }
        }

        public IBreakpoint this[int nIndex]
        {
            get { return nIndex == m_breakpoints.Count && End != null ? End : m_breakpoints[nIndex]; }
        }

        /// <summary>The position whose source (its line, from its offset over its length) holds the given one; the end at its own.</summary>
        public IBreakpoint FindBySourcePosition(ISourcePosition position)
        {
            if (End != null && End.Position.Position == position.Position && End.Position.PositionOffset == position.PositionOffset)
                return End;
            return m_breakpoints.FirstOrDefault(bp => bp.Position != null && bp.Position.Position == position.Position
                && position.PositionOffset >= bp.Position.PositionOffset && position.PositionOffset <= bp.Position.PositionOffset + bp.Position.Length);
        }

        /// <summary>The position whose statement makes the call at the code offset (in pos).</summary>
        public IBreakpoint GetByStepOutPosition(int nCodePosition, ref IStepInPosition pos)
        {
            foreach (IBreakpoint bp in m_breakpoints)
            {
                foreach (StepInPosition call in (bp.StepInSuccessors ?? new IStepInPosition[0]).OfType<StepInPosition>())
                {
                    if (call.CallOffset == nCodePosition)
                    {
                        pos = call;
                        return bp;
                    }
                }
            }
            return null;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_breakpoints.GetEnumerator();
        }
    }

    public abstract class ParseTreeElement : IExprement
    {
        private readonly List<string> m_errors = new List<string>();

        /// <summary>The errors reported at the element.</summary>
        public string[] Errors
        {
            get { return m_errors.ToArray(); }
        }

        public void AddError(string stError)
        {
            m_errors.Add(stError);
        }

        /// <summary>The breakpoint position of the element, null until the code generator sets one.</summary>
        public IBreakpoint Breakpoint { get; private set; }

        public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
        {
            Breakpoint = new Breakpoint { Offset = nOffset };
            return Breakpoint;
        }

        public ICodeGeneratorAttributes CGAttributes { get; set; }

        /// <summary>Calls the visitor's public visit method whose parameter is the most derived of the
        /// element's interfaces; nothing where the visitor has none for it.</summary>
        public void AcceptVisitor(IExprVisitor visitor)
        {
            System.Reflection.MethodInfo best = null;
            foreach (System.Reflection.MethodInfo method in visitor.GetType().GetMethods())
            {
                System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != "visit" || parameters.Length != 1 || !parameters[0].ParameterType.IsInstanceOfType(this))
                    continue;
                if (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType))
                    best = method;
            }
            if (best != null)
                best.Invoke(visitor, new object[] { this });
        }

        /// <summary>The stand-in's parse trees keep no source positions.</summary>
        public ISourcePosition Position
        {
            get { return null; }
        }
    }

    public abstract class Expression : ParseTreeElement, IExpression
    {
        protected Expression(ICompiledType type)
        {
            Type = type;
        }

        public ICompiledType Type { get; protected set; }

        public virtual IDataLocation DataLocation(IScope scope)
        {
            return null;
        }

        public virtual bool IsLiteral
        {
            get { return false; }
        }

        public virtual ILiteralValue Literal(IScope scope)
        {
            return null;
        }

        public int ScratchOffset { get; set; }

        public IExpression Condition { get; set; }

        /// <summary>The depth of the expression tree: 0 for a leaf, one more than its deepest operand for an operator.</summary>
        public virtual int NestingDepth
        {
            get { return 0; }
        }
    }

    public class VariableExpression : Expression, IVariableExpression, IExpression3
    {
        private readonly IDataLocation m_location;

        public VariableExpression(string stName, TypeClass tc, IDataLocation location)
            : base(new CompiledType(tc))
        {
            Name = stName;
            m_location = location;
            Access = AccessModeFlags.Read;
        }

        public string Name { get; private set; }

        // The stand-in's expressions are not bound to declarations.
        public int SignatureId { get { return -1; } }

        public int VariableId { get { return -1; } }

        public int ScopeId { get { return -1; } }

        /// <summary>How the compiler accesses the variable: read, or written as the target of an assignment.</summary>
        public AccessModeFlags Access { get; set; }

        public override IDataLocation DataLocation(IScope scope)
        {
            return m_location;
        }

        public ILiteralValue Literal(IPrecompileScope scope)
        {
            return null;
        }

        /// <summary>The variable of the name after the last dot in the signature of the name before it (a POU's
        /// variable, as the trace editor of part 143 asks it), null where the scope sees none.</summary>
        public IVariable GetVariable(IScope scope)
        {
            int nDot = Name.LastIndexOf('.');
            ISignature[] signatures = scope != null && nDot > 0 ? scope.FindSignature(Name.Substring(0, nDot)) : null;
            return signatures == null ? null : signatures.SelectMany(sign => sign.All).FirstOrDefault(v => v.Name == Name.Substring(nDot + 1));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class LiteralExpression : Expression, ILiteralExpression, ILiteralValue
    {
        private readonly object m_value;

        /// <summary>A literal of the type: a bool, an integer, a floating point number or a string.</summary>
        public LiteralExpression(TypeClass tc, object value)
            : base(new CompiledType(tc))
        {
            m_value = value;
        }

        public ILiteralValue LiteralValue
        {
            get { return this; }
        }

        public TypeClass ConstantType
        {
            get { return Type.Class; }
        }

        public long LongValue
        {
            get { return SignedLong; }
        }

        public override bool IsLiteral
        {
            get { return true; }
        }

        public override ILiteralValue Literal(IScope scope)
        {
            return this;
        }

        public KindOfLiteral KindOf
        {
            get
            {
                if (m_value is bool)
                    return KindOfLiteral.Bool;
                if (m_value is string)
                    return KindOfLiteral.String;
                if (m_value is float || m_value is double)
                    return KindOfLiteral.Float;
                return CodeAdapter.IsSignedType(Type.Class) ? KindOfLiteral.SignedInteger : KindOfLiteral.UnsignedInteger;
            }
        }

        public bool Bool
        {
            get { return m_value is bool ? (bool)m_value : System.Convert.ToInt64(m_value) != 0; }
        }

        public long SignedLong
        {
            get { return System.Convert.ToInt64(m_value); }
        }

        public ulong UnsignedLong
        {
            get { return unchecked((ulong)System.Convert.ToInt64(m_value)); }
        }

        public double Float
        {
            get { return System.Convert.ToDouble(m_value); }
        }

        public string String
        {
            get { return m_value as string; }
        }

        public bool GetBoolV(out bool bSuccess)
        {
            bSuccess = KindOf == KindOfLiteral.Bool;
            return bSuccess && Bool;
        }

        public double GetFloat(out bool bSuccess)
        {
            bSuccess = KindOf == KindOfLiteral.Float;
            return bSuccess ? Float : 0.0;
        }

        public long GetSignedLong(out bool bSuccess)
        {
            bSuccess = KindOf == KindOfLiteral.SignedInteger;
            return bSuccess ? SignedLong : 0;
        }

        public int GetInt(out bool bSuccess)
        {
            bSuccess = false;
            if (KindOf != KindOfLiteral.SignedInteger && KindOf != KindOfLiteral.UnsignedInteger)
                return 0;
            decimal value = System.Convert.ToDecimal(m_value);
            bSuccess = value >= int.MinValue && value <= int.MaxValue;
            return bSuccess ? (int)value : 0;
        }

        public ulong GetUnsignedLong(out bool bSuccess)
        {
            bSuccess = KindOf == KindOfLiteral.UnsignedInteger;
            return bSuccess ? UnsignedLong : 0;
        }

        public string GetString(out bool bSuccess)
        {
            bSuccess = KindOf == KindOfLiteral.String;
            return bSuccess ? String : null;
        }

        public override string ToString()
        {
            return System.Convert.ToString(m_value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class OperatorExpression : Expression, IOperatorExpression
    {
        public OperatorExpression(Operator op, TypeClass tc, params IExpression[] operands)
            : base(new CompiledType(tc))
        {
            Code = op;
            Operands = operands;
        }

        public Operator Code { get; private set; }

        public IExpression[] Operands { get; private set; }

        public override int NestingDepth
        {
            get { return 1 + Operands.Select(o => o is Expression ? ((Expression)o).NestingDepth : 0).Max(); }
        }

        public override string ToString()
        {
            string stSymbol;
            switch (Code)
            {
                case Operator.ADD: stSymbol = "+"; break;
                case Operator.SUB: stSymbol = "-"; break;
                case Operator.MUL: stSymbol = "*"; break;
                case Operator.EQ: stSymbol = "="; break;
                case Operator.NE: stSymbol = "<>"; break;
                case Operator.LT: stSymbol = "<"; break;
                case Operator.LE: stSymbol = "<="; break;
                case Operator.GT: stSymbol = ">"; break;
                case Operator.GE: stSymbol = ">="; break;
                default: return Code.ToString().ToUpperInvariant() + "(" + string.Join(", ", Operands.Select(o => o.ToString())) + ")";
            }
            return string.Join(" " + stSymbol + " ", Operands.Select(o => o.ToString()));
        }
    }

    public class AssignmentExpression : Expression, IAssignmentExpression
    {
        /// <summary>lvalue := rvalue; the variable is accessed for writing.</summary>
        public AssignmentExpression(VariableExpression lvalue, IExpression rvalue)
            : base(lvalue.Type)
        {
            lvalue.Access = AccessModeFlags.Write;
            LValue = lvalue;
            RValue = rvalue;
        }

        public IExpression LValue { get; private set; }

        public IExpression RValue { get; private set; }

        public override string ToString()
        {
            return LValue + " := " + RValue;
        }
    }

    /// <summary>A call of the POU of the signature, at the code address of the callee variable.</summary>
    public class CallExpression : Expression, ICallExpression
    {
        public CallExpression(Signature signature, KindOfCall kind, VariableExpression callee, params IAssignmentExpression[] inputs)
            : base(new CompiledType(signature.Outputs.Length > 0 ? signature.Outputs[0].CompiledType.Class : TypeClass.Void))
        {
            Signature = signature;
            Kind = kind;
            Callee = callee;
            InputAssigns = inputs;
            OutputAssigns = new IAssignmentExpression[0];
        }

        public Signature Signature { get; private set; }

        public KindOfCall Kind { get; private set; }

        public IExpression Callee { get; private set; }

        public IAssignmentExpression[] InputAssigns { get; private set; }

        public IAssignmentExpression[] OutputAssigns { get; private set; }

        public override string ToString()
        {
            return Callee + "()";
        }
    }

    public abstract class Statement : ParseTreeElement, IStatement
    {
        /// <summary>The stand-in compiler marks no statements.</summary>
        public bool GetFlag(StatementFlag flag)
        {
            return false;
        }
    }

    public class SequenceStatement : Statement, ISequenceStatement
    {
        public SequenceStatement(params IStatement[] statements)
        {
            Statements = statements;
        }

        public IStatement[] Statements { get; protected set; }

        public void AddStatement(IStatement statement)
        {
            IStatement[] statements = Statements ?? new IStatement[0];
            Array.Resize(ref statements, statements.Length + 1);
            statements[statements.Length - 1] = statement;
            Statements = statements;
        }

        public void InsertStatement(int nIndex, IStatement statement)
        {
            List<IStatement> statements = new List<IStatement>(Statements ?? new IStatement[0]);
            statements.Insert(nIndex, statement);
            Statements = statements.ToArray();
        }
    }

    public class ExpressionStatement : Statement, IExpressionStatement
    {
        public ExpressionStatement(IExpression expr)
        {
            Expr = expr;
        }

        public IExpression Expr { get; private set; }

        public override string ToString()
        {
            return Expr + ";";
        }
    }

    public class JumpStatement : Statement, IJumpStatement
    {
        /// <summary>A jump to the label, where the condition is true (always where it is null).</summary>
        public JumpStatement(string stLabel, IExpression condition)
        {
            Label = stLabel;
            Condition = condition;
        }

        public string Label { get; private set; }

        public IExpression Condition { get; private set; }

        public override string ToString()
        {
            return (Condition == null ? "JMP " : "JMPC " + Condition + " ") + Label;
        }
    }

    public class LabelStatement : Statement, ILabelStatement
    {
        public LabelStatement(string stText)
        {
            Text = stText;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// IF condition THEN statements END_IF, as the compiler lowers it: a jump over the statements
    /// where the condition is false (the comparison turned round, else NOT condition), then the
    /// statements and the label of the end.
    /// </summary>
    public class IfStatement : SequenceStatement
    {
        private static int s_nCount;

        public IfStatement(IExpression condition, params IStatement[] statements)
        {
            string stEnd = "IF_END_" + (++s_nCount);
            List<IStatement> lowered = new List<IStatement>();
            lowered.Add(new JumpStatement(stEnd, Negate(condition)));
            lowered.AddRange(statements);
            lowered.Add(new LabelStatement(stEnd));
            Statements = lowered.ToArray();
        }

        private static IExpression Negate(IExpression condition)
        {
            IOperatorExpression op = condition as IOperatorExpression;
            if (op != null && op.Operands.Length == 2)
            {
                Operator opInverse;
                switch (op.Code)
                {
                    case Operator.EQ: opInverse = Operator.NE; break;
                    case Operator.NE: opInverse = Operator.EQ; break;
                    case Operator.LT: opInverse = Operator.GE; break;
                    case Operator.GE: opInverse = Operator.LT; break;
                    case Operator.GT: opInverse = Operator.LE; break;
                    case Operator.LE: opInverse = Operator.GT; break;
                    default: return new OperatorExpression(Operator.NOT, TypeClass.Bool, condition);
                }
                return new OperatorExpression(opInverse, TypeClass.Bool, op.Operands);
            }
            return new OperatorExpression(Operator.NOT, TypeClass.Bool, condition);
        }
    }
}
