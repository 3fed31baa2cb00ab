/*
 * Byte-backed enumerations for displacement sizes, immediate kinds and string entry kinds, with no
 * logic of their own.
 */
namespace PELTELOR.ElreVia.CodeRX
{
    enum Displacement : byte
    {
        Disp0 = 0,
        Disp8,
        Disp16,
        Disp5
    }

    enum LI : byte
    {
        IMM32 = 0,
        SIMM8 = 1,
        SIMM16 = 2,
        SIMM24 = 3
    }

    enum StringEntryType : byte
    {
        Unknown = 0,
        Comment = 1,
        Error = 2
    };
    
    /// <summary>
    /// Values 0 to 3 repeat LI's members, while UIMM4 and UIMM8 extend beyond them.
    /// </summary>
    enum ImmediateType : byte
    {
        IMM32 = 0,
        SIMM8 = 1,
        SIMM16 = 2,
        SIMM24 = 3,
        UIMM4 = 4,
        UIMM8 = 5
    }
}
