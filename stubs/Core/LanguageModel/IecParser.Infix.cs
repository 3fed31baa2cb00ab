// Part of the stand-in for the platform: the parser's expressions with operators (the compile utilities
// parse them before they type them): OR, XOR, AND (&), comparisons, + -, * / MOD, ** , NOT and unary -
// with IEC precedence, parentheses, and operands as ParseOperand reads them. The operators are untyped
// (ADD, AND, ...); the operand of a unary minus is NEG's.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class IecParser
    {
        /// <summary>The operators of each level of precedence, the weakest binding first.</summary>
        private static readonly Operator[][] INFIX_LEVELS =
        {
            new[] { Operator.OR },
            new[] { Operator.XOR },
            new[] { Operator.AND },
            new[] { Operator.EQ, Operator.NE },
            new[] { Operator.LT, Operator.GT, Operator.LE, Operator.GE },
            new[] { Operator.ADD, Operator.SUB },
            new[] { Operator.MUL, Operator.DIV, Operator.MOD },
            new[] { Operator.EXPT }
        };

        /// <summary>An expression with operators; null where the text holds none (or has more after it).</summary>
        internal IExpression ParseInfixExpression()
        {
            IExpression expression = ParseInfix(0);
            return expression != null && Next().Type == TokenType.EndOfText ? expression : null;
        }

        private IExpression ParseInfix(int nLevel)
        {
            if (nLevel == INFIX_LEVELS.Length)
                return ParseUnary();
            IExpression left = ParseInfix(nLevel + 1);
            while (left != null)
            {
                IToken token = Next();
                Operator op = Op(token);
                if (System.Array.IndexOf(INFIX_LEVELS[nLevel], op) < 0)
                {
                    _scanner.SetPosition(token);
                    break;
                }
                IExpression right = ParseInfix(nLevel + 1);
                left = right == null ? null : new OperatorExpression(op, TypeClass.None, left, right);
            }
            return left;
        }

        private IExpression ParseUnary()
        {
            if (Accept(Operator.NOT))
            {
                IExpression operand = ParseUnary();
                return operand == null ? null : new OperatorExpression(Operator.NOT, TypeClass.None, operand);
            }
            if (Accept(Operator.SUB))
            {
                IExpression operand = ParseUnary();
                return operand == null ? null : new OperatorExpression(Operator.NEG, TypeClass.None, operand);
            }
            if (Accept(Operator.LEFT_PAREN))
            {
                IExpression inner = ParseInfix(0);
                return inner != null && Accept(Operator.RIGHT_PAREN) ? inner : null;
            }
            return ParseOperand();
        }
    }
}
