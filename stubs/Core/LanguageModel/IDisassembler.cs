// Part of the stand-in for the platform: a back end that lists its compiled code.
using System.IO;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IDisassembler
    {
        void Initialize(bool firstCall);
    }

    public interface IDisassembler2 : IDisassembler
    {
        /// <summary>Writes the listing of the code; false where none could be made.</summary>
        bool DisassembleCode(ICompiledCode2 code, IBreakpointList2 bplist, ICompiledPOU5 cpou, TextWriter textwriter);
    }
}
