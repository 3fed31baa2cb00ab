// Part of the stand-in for the platform: gives the expressions of a parse tree their data types in the
// scope of a signature of an application (ILanguageModelManager.CreateTypifier).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpressionTypifier
    {
        void TypifyStatement(IStatement statement);
    }

    public interface IExpressionTypifier2 : IExpressionTypifier
    {
        void TypifyExpression(IExpression expression);
    }
    public interface IExpressionTypifier3 : IExpressionTypifier2
    {
        /// <summary>As TypifyStatement; msgs: what typifying found wrong.</summary>
        void TypifyStatement(IStatement statement, out System.Collections.Generic.IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage> msgs);

        void TypifyExpression(IExpression expression, out System.Collections.Generic.IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage> msgs);
    }
    public interface IExpressionTypifier4 : IExpressionTypifier3 { }
    public interface IExpressionTypifier5 : IExpressionTypifier4 { }
    public interface IExpressionTypifier6 : IExpressionTypifier5 { }

    /// <summary>The stand-in keeps statements as their text (IParser.ParseStatement); it has no types to give them.</summary>
    internal class ExpressionTypifier : IExpressionTypifier6
    {
        public void TypifyStatement(IStatement statement)
        {
        }

        /// <summary>The stand-in's parse trees carry their types from the parse already.</summary>
        public void TypifyExpression(IExpression expression)
        {
        }

        public void TypifyStatement(IStatement statement, out System.Collections.Generic.IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage> msgs)
        {
            TypifyStatement(statement);
            msgs = new PELTELOR.ElreVia.Core.Messages.IMessage[0];
        }

        public void TypifyExpression(IExpression expression, out System.Collections.Generic.IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage> msgs)
        {
            TypifyExpression(expression);
            msgs = new PELTELOR.ElreVia.Core.Messages.IMessage[0];
        }
    }
}
