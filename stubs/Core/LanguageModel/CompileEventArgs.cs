// Part of the stand-in for the platform: the language model manager's compile events.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class CompileEventArgs : EventArgs
    {
        public CompileEventArgs(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
        }

        /// <summary>The application that is compiled.</summary>
        public Guid ApplicationGuid { get; private set; }
    }

    public delegate void CompileEventHandler(object sender, CompileEventArgs e);
}
