// Part of the stand-in for the platform: the kinds of access to a variable that the compiler asks a code generator for.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    /// <summary>
    /// How a variable is accessed. ComputeAddress with Read asks for its address instead of its value.
    /// The ACCESS_ names are the spellings of part 016: its ACCESS_READ asks for the address and its
    /// ACCESS_READ_VALUE for the value.
    /// </summary>
    [Flags]
    public enum AccessModeFlags
    {
        None = 0,
        Read = 0x01,
        Write = 0x02,
        Set = 0x04,
        Reset = 0x08,
        ComputeAddress = 0x10,
        RelativeData = 0x20,
        Address = 0x40,
        StackPtr = 0x80,

        ACCESS_READ_VALUE = Read,
        ACCESS_READ = ComputeAddress,
        ACCESS_WRITE = Write,
        ACCESS_SET = Set,
        ACCESS_RESET = Reset,
        ACCESS_INSTANCE_ADR = Address
    }
}
