// Part of the stand-in for the platform: a sequence of statements.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ISequenceStatement : IStatement
    {
        IStatement[] Statements { get; }

        void AddStatement(IStatement statement);

        /// <summary>Puts the statement at the index, in front of the one there.</summary>
        void InsertStatement(int nIndex, IStatement statement);
    }

    public interface ISequenceStatement2 : ISequenceStatement
    {
    }

    public interface ISequenceStatement3 : ISequenceStatement2
    {
        /// <summary>The statements, without copying them into an array.</summary>
        IEnumerable<IStatement> StatementList { get; }
    }
}
