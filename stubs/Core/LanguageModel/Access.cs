// Part of the stand-in for the platform: how a code generator accesses a bit (read it, write it, set or reset it).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum Access
    {
        Read,
        Write,
        Set,
        Reset,
        /// <summary>Sets the bit where the value is TRUE, else resets it.</summary>
        SetReset,
        /// <summary>Sets the bit where the value is TRUE and leaves it otherwise (S=).</summary>
        SetIf,

        // Further spellings used by the parts.
        SetBit = Set, ResetBit = Reset, Code = Read, Negated = SetReset, Get = Read, ResetIf = Reset
    }
}
