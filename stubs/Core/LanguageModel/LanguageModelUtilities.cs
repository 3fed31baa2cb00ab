// Part of the stand-in for the platform: the language model utilities (system instance) with their
// compile utilities: an expression of an application parsed (IecParser.ParseInfixExpression) and typed
// in the layout of the application's last code generation: a variable has the type and place that the
// compile context gives it, an operator on two BOOLs becomes a BOOL_ operator, on other operands an
// INT_ one (the result the type of the larger operand, a literal taking the other's); a comparison is
// BOOL. Address infos are those of the variables at an instance path.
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
                return Typify(applicationGuid, expression, list);
            }

            private static IExpression Typify(Guid applicationGuid, IExpression expression, List<IMessage> messages)
            {
                if (expression is LiteralExpression)
                    return expression;
                OperatorExpression op = expression as OperatorExpression;
                if (op == null)
                {
                    IVarRef varRef = expression is NameExpression ? SystemInstances.LanguageModelMgr.GetVarReference(applicationGuid, expression.ToString()) : null;
                    if (varRef == null)
                        messages.Add(new Message(string.Format("Identifier '{0}' not defined", expression)));
                    return varRef != null ? varRef.WatchExpression : null;
                }
                IExpression[] operands = op.Operands.Select(o => Typify(applicationGuid, o, messages)).ToArray();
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
                IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(stInstancePath + "." + expression);
                stMessage = varRef == null ? string.Format("'{0}' has no address in '{1}'", expression, stInstancePath) : null;
                return varRef != null ? varRef.AddressInfo : null;
            }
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
