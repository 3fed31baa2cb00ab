// Part of the stand-in for the platform: the parser's list of variable declarations ("name : type := init;"),
// whose structure initializations ("(a := 1, b := 'x')") give their assignments as expressions of their text, and
// the elements of array initializations ("[1, 2(0)]").
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class IecParser
    {
        /// <summary>The declarations up to the end of the text as a sequence of IVariableDeclarationStatement.</summary>
        public IStatement ParseVariableDeclarationList()
        {
            List<IStatement> statements = new List<IStatement>();
            while (true)
            {
                string stName = Name(Next());
                if (stName == null || !Accept(Operator.COLON))
                    break;
                string stType = ReadTextUntil(Operator.ASSIGN, Operator.SEMICOLON);
                IExpression init = null;
                if (Accept(Operator.ASSIGN))
                    init = ParseInitialization();
                statements.Add(new VariableDeclaration(stName, stType, init));
                if (!Accept(Operator.SEMICOLON))
                    break;
            }
            return new SequenceStatement(statements.ToArray());
        }

        /// <summary>"(a := x, b := y)" as a structure initialization, any other value as its text.</summary>
        internal IExpression ParseInitialization()
        {
            if (!Accept(Operator.LEFT_PAREN))
                return new TextExpression(ReadTextUntil(Operator.SEMICOLON));
            List<IAssignmentExpression> inits = new List<IAssignmentExpression>();
            while (true)
            {
                string stField = Name(Next());
                if (stField == null || !Accept(Operator.ASSIGN))
                    break;
                inits.Add(new FieldInitialization(new NameExpression(stField), new TextExpression(ReadTextUntil(Operator.COMMA, Operator.RIGHT_PAREN) ?? "")));
                if (!Accept(Operator.COMMA))
                    break;
            }
            Accept(Operator.RIGHT_PAREN);
            return new StructureInitialization(inits.ToArray());
        }

        /// <summary>The elements' texts of an array's initialization "[a, b, n(c)]" (n(c): c n times), null for another text.</summary>
        internal List<string> ParseArrayInitialization()
        {
            if (!Accept(Operator.LEFT_BRACKET))
                return null;
            List<string> elements = new List<string>();
            do
            {
                Match repeat = Regex.Match(ReadTextUntil(Operator.COMMA, Operator.RIGHT_BRACKET) ?? "", @"^(\d{1,6})\s*\((.*)\)$|^.*$");
                elements.AddRange(Enumerable.Repeat(repeat.Groups[2].Success ? repeat.Groups[2].Value : repeat.Value, repeat.Groups[1].Success ? int.Parse(repeat.Groups[1].Value) : 1));
            }
            while (Accept(Operator.COMMA));
            return elements;
        }

        private class VariableDeclaration : Statement, IVariableDeclarationStatement
        {
            private readonly string _stName;
            private readonly string _stType;

            internal VariableDeclaration(string stName, string stType, IExpression init)
            {
                _stName = stName;
                _stType = stType;
                InitializationExpression = init;
            }

            public IExpression InitializationExpression { get; private set; }

            public override string ToString()
            {
                return _stName + " : " + _stType + (InitializationExpression == null ? "" : " := " + InitializationExpression) + ";";
            }
        }

        private class FieldInitialization : Expression, IAssignmentExpression
        {
            internal FieldInitialization(IExpression lvalue, IExpression rvalue)
                : base(null)
            {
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

        private class StructureInitialization : Expression, IStructureInitialization
        {
            internal StructureInitialization(IAssignmentExpression[] inits)
                : base(null)
            {
                CompoInits = inits;
            }

            public IAssignmentExpression[] CompoInits { get; private set; }

            public override string ToString()
            {
                return "(" + string.Join(", ", (object[])CompoInits) + ")";
            }
        }
    }
}
