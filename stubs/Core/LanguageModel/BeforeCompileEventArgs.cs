// Part of the stand-in for the platform: the arguments of the compiler's BeforeCompile, which take the messages that the handlers give.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class BeforeCompileEventArgs : CompileEventArgs
    {
        private readonly List<IMessage> _messages = new List<IMessage>();

        public BeforeCompileEventArgs(Guid applicationGuid)
            : base(applicationGuid)
        {
        }

        /// <summary>A message of the compile, given by a handler.</summary>
        public void AddMessage(IMessage message)
        {
            _messages.Add(message);
        }

        public IMessage[] Messages
        {
            get { return _messages.ToArray(); }
        }
    }
}
