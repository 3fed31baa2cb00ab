// Part of the stand-in for the platform: the language model utilities (system instance) with their
// compile utilities: an expression of an application parsed (IecParser.ParseInfixExpression) and typed
// in the layout of the application's last code generation: a variable has the type and place that the
// compile context gives it, an operator on two BOOLs becomes a BOOL_ operator, on other operands an
// INT_ one (the result the type of the larger operand, a literal taking the other's); a comparison is
// BOOL; a name not found in the application is looked up in the POU of the signature id. Address infos
// are those of the variables at an instance path; an operator on them and literals (a breakpoint's
// condition) gives an operator address info on their address infos and signed constants.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [SystemInterface("PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities")]
    [TypeGuid("{BFF9E8C7-62E4-4027-8329-4184267274DC}")]
    public class LanguageModelUtilities : ILanguageModelUtilities2
    {
        public ICompileUtilities CompileUtils
        {
            get { return new CompileUtilities(); }
        }

        public PELTELOR.ElreVia.LanguageModelUtilities.IPreCompileUtilities PreCompileUtils
        {
            get { return new PreCompileUtilities(); }
        }

        /// <summary>Contexts are those of the open project that holds the application; constants are
        /// evaluated as the application composer's helpers do (literals and VAR CONSTANTs).</summary>
        private class PreCompileUtilities : PELTELOR.ElreVia.LanguageModelUtilities.IPreCompileUtilities
        {
            public PELTELOR.ElreVia.LanguageModelUtilities.IEvaluationContext CreateContext(Guid applicationGuid, Guid languageModelContextGuid)
            {
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                {
                    if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, applicationGuid))
                        return ACH.Helpers.PCU.CreateContext3(project.Handle, project.Handle, languageModelContextGuid, ACH.Helpers.PCU.CreateLibInfo());
                }
                throw new PELTELOR.ElreVia.LanguageModelUtilities.LanguageModelUtilitiesException("No open project holds the application " + applicationGuid);
            }

            public PELTELOR.ElreVia.LanguageModelUtilities.IConstantEvaluator CreateConstantEvaluator(PELTELOR.ElreVia.LanguageModelUtilities.IEvaluationContext context)
            {
                return ACH.Helpers.PCU.CreateConstantEvaluator(context);
            }

            public Guid GetDeclaringSignature(PELTELOR.ElreVia.LanguageModelUtilities.IEvaluationContext context, string stVariableName)
            {
                IPreCompileContext precompileContext = ACH.CH.ContextOf(context.ProjectHandle, context.ObjectGuid);
                ISignature signature = precompileContext != null ? precompileContext.GetSignature(context.ObjectGuid) : null;
                string stName = (stVariableName ?? string.Empty).Split('.', '[', '^')[0].Trim();
                return signature != null && stName.Length > 0 && signature[stName] != null ? context.ObjectGuid : Guid.Empty;
            }
        }

        private class CompileUtilities : ICompileUtilities
        {
            private static readonly Dictionary<Operator, string> TYPED_NAMES = new Dictionary<Operator, string>
            {
                { Operator.ADD, "ADD" }, { Operator.SUB, "SUB" }, { Operator.MUL, "MULT" }, { Operator.DIV, "DIV" },
                { Operator.MOD, "MOD" }, { Operator.EXPT, "EXPT" }, { Operator.AND, "AND" }, { Operator.OR, "OR" },
                { Operator.XOR, "XOR" }, { Operator.EQ, "EQ" }, { Operator.NE, "NE" }, { Operator.LT, "LT" },
                { Operator.LE, "LE" }, { Operator.GT, "GT" }, { Operator.GE, "GE" }
            };

            public IExpression ParseAndTypifyExpression(Guid applicationGuid, string stExpression, int nSignatureId, out IEnumerable<IMessage> messages)
            {
                List<IMessage> list = new List<IMessage>();
                messages = list;
                IExpression expression = new IecParser(new IecScanner(stExpression ?? string.Empty, false, false, false, false)).ParseInfixExpression();
                if (expression == null)
                {
                    list.Add(new Message(string.Format("'{0}' is no expression", stExpression)));
                    return null;
                }
                ICompileContext context = ((ILanguageModelManager20)SystemInstances.LanguageModelMgr).GetCompileContext(applicationGuid);
                ISignature scope = context != null && nSignatureId >= 0 ? context.GetSignatureById(nSignatureId) : null;
                // A breakpoint's compiled POU (its signature id) is that of the download's context where there is one.
                if (scope == null && nSignatureId >= 0 && (context = ((ILanguageModelManager20)SystemInstances.LanguageModelMgr).GetReferenceContextIfAvailable(applicationGuid)) != null)
                    scope = context.GetSignatureById(nSignatureId);
                // A program's body (__MAIN) sees the variables of its program.
                if (scope != null && scope.Name == "__MAIN")
                    scope = context.GetSignatureById(scope.ParentSignatureId);
                return Typify(applicationGuid, scope != null ? scope.Name : null, expression, list);
            }

            private static IExpression Typify(Guid applicationGuid, string stScope, IExpression expression, List<IMessage> messages)
            {
                if (expression is LiteralExpression)
                    return expression;
                OperatorExpression op = expression as OperatorExpression;
                if (op == null)
                {
                    IVarRef varRef = expression is NameExpression ? SystemInstances.LanguageModelMgr.GetVarReference(applicationGuid, expression.ToString()) : null;
                    if (varRef == null && stScope != null && expression is NameExpression)
                        varRef = SystemInstances.LanguageModelMgr.GetVarReference(applicationGuid, stScope + "." + expression);
                    if (varRef == null)
                        messages.Add(new Message(string.Format("Identifier '{0}' not defined", expression)));
                    return varRef != null ? varRef.WatchExpression : null;
                }
                IExpression[] operands = op.Operands.Select(o => Typify(applicationGuid, stScope, o, messages)).ToArray();
                if (operands.Any(o => o == null || o.Type == null))
                    return null;
                if (operands.Length == 1)
                    return new OperatorExpression(op.Code, operands[0].Type.Class, operands);
                bool bBool = operands.All(o => o.Type.Class == TypeClass.Bool);
                Operator code = (Operator)Enum.Parse(typeof(Operator), (bBool ? "BOOL_" : "INT_") + TYPED_NAMES[op.Code]);
                TypeClass result;
                if (bBool || op.Code == Operator.EQ || op.Code == Operator.NE || op.Code == Operator.LT || op.Code == Operator.LE || op.Code == Operator.GT || op.Code == Operator.GE)
                    result = TypeClass.Bool;
                else if (operands[0].IsLiteral != operands[1].IsLiteral)
                    result = operands.First(o => !o.IsLiteral).Type.Class;
                else
                    result = operands.OrderByDescending(o => CodeAdapter.TypeSize(o.Type.Class)).First().Type.Class;
                return new OperatorExpression(code, result, operands);
            }

            public IAddressInfoCreator CreateAddressInfoCreator()
            {
                return new AddressInfoCreator();
            }
        }

        /// <summary>The address of a variable below an instance path (the path's application named in it).</summary>
        private class AddressInfoCreator : IAddressInfoCreator
        {
            public IAddressInfo GetAddressInfo(string stInstancePath, IExpression expression, out string stMessage)
            {
                stMessage = null;
                ILiteralExpression literal = expression as ILiteralExpression;
                if (literal != null)
                    return new SignedConstantAddressInfo(literal.LongValue);
                OperatorExpression op = expression as OperatorExpression;
                if (op != null)
                {
                    List<IAddressInfo> operands = new List<IAddressInfo>();
                    foreach (IExpression operand in op.Operands)
                    {
                        // A variable of the typed expression lies where the compile context put it.
                        VariableExpression variable = operand as VariableExpression;
                        IDataLocation location = variable != null ? variable.DataLocation(null) : null;
                        IAddressInfo info = location != null ? new AbsoluteAddressInfo(location.Area, location.Offset, CodeAdapter.TypeSize(variable.Type.Class))
                            : GetAddressInfo(stInstancePath, operand, out stMessage);
                        if (info == null)
                            return null;
                        operands.Add(info);
                    }
                    return new OperatorAddressInfo(op.Code, CodeAdapter.TypeSize(op.Type.Class), operands.ToArray());
                }
                // A typed variable (the trace editor of part 143 asks with the path "Device.Application.") lies where
                // the compile context of its application put it.
                VariableExpression named = expression as VariableExpression;
                IDataLocation place = named != null ? named.DataLocation(null) : null;
                if (place != null)
                    return new AbsoluteAddressInfo(place.Area, place.Offset, CodeAdapter.TypeSize(named.Type.Class));
                IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(stInstancePath + "." + expression);
                stMessage = varRef == null ? string.Format("'{0}' has no address in '{1}'", expression, stInstancePath) : null;
                return varRef != null ? varRef.AddressInfo : null;
            }
        }

        /// <summary>Bytes at an offset of a data area.</summary>
        private class AbsoluteAddressInfo : IAbsoluteAddressInfo
        {
            internal AbsoluteAddressInfo(int nArea, int nOffset, int nSize)
            {
                Area = nArea;
                Offset = nOffset;
                Size = nSize;
            }

            public int Area { get; private set; }
            public int Offset { get; private set; }
            public byte BitOffset { get { return 255; } }
            public int Size { get; private set; }
        }

        /// <summary>A constant operand of a computed address.</summary>
        private class SignedConstantAddressInfo : ISignedConstantAddressInfo
        {
            internal SignedConstantAddressInfo(long lValue)
            {
                Value = lValue;
            }

            public long Value { get; private set; }
            public int Size { get { return 4; } }
            public Online.IOnlineVarRef VarRefProxy { get { return null; } }
        }

        /// <summary>An operator applied to the values at other addresses.</summary>
        private class OperatorAddressInfo : IOperatorAddressInfo
        {
            internal OperatorAddressInfo(Operator op, int nSize, IAddressInfo[] operands)
            {
                Operator = op;
                Size = nSize;
                Operands = operands;
            }

            public Operator Operator { get; private set; }
            public IAddressInfo[] Operands { get; private set; }
            public int Size { get; private set; }
            public Online.IOnlineVarRef VarRefProxy { get { return null; } }
        }

        /// <summary>An error of an expression.</summary>
        private class Message : IMessage
        {
            internal Message(string stText)
            {
                Text = stText;
            }

            public string Text { get; private set; }
            public Severity Severity { get { return Severity.Error; } }
            public int ProjectHandle { get { return -1; } }
            public Guid ObjectGuid { get { return Guid.Empty; } }
            public long Position { get { return -1; } }
            public short Length { get { return 0; } }
        }
    }
}
