using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// The kinds of code entry, by which the jump and constant optimizations pick their entries.
    /// </summary>
    public enum InstructionType
    {
        NORMALINSTRUCTION16,
        NORMALINSTRUCTION32,
        BRANCHINSTRUCTION16,
        BRANCHINSTRUCTION32,
        CONSTANTTABLE,
        JUMPTABLE,
        STRINGCONSTANT,
        TEXT
    }

    /// <summary>
    /// A code entry of the Cortex-M3 back end.
    /// </summary>
    public interface ICortexCompiledCodeEntry : IRiscCompiledCodeEntry
    {
        InstructionType InstrType { get; }
    }
}
