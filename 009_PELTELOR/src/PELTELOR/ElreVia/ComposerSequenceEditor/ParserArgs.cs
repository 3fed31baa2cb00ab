/*
 * Bundles the token stream, the source-position factory and the message list into one object. The
 * parser helpers read tokens from it and add their error messages to it, so this single object is
 * passed through every parse call.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    public class ParserArgs : IParserArgs
    {
        private IList<IMsg> m_msgs;
        private ITokenStream m_tokens;
        private CreateSourcePos m_createSourcePos;

        public ParserArgs(ITokenStream tokens, CreateSourcePos createSourcePos, IList<IMsg> msgs)
        {
            this.m_msgs = msgs;
            this.m_tokens = tokens;
            this.m_createSourcePos = createSourcePos;
        }

        /// <summary>
        /// This constructor creates a new empty message list, so errors are collected only here.
        /// The three-argument constructor lets a caller share an existing list instead.
        /// </summary>
        public ParserArgs(ITokenStream tokens, CreateSourcePos createSourcePos)
            : this(tokens, createSourcePos, new List<IMsg>())
        {}

        public IList<IMsg> Messages
        {
            get { return m_msgs; }
        }

        public ITokenStream Tokens
        {
            get { return m_tokens; }
        }

        public CreateSourcePos CreateSourcePos
        {
            get { return m_createSourcePos; }
        }
    }
}
