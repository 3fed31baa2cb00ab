using System;

#pragma warning disable 649        // field is never assigned to, and will always have its default value null

#region pragmaWarnings
#pragma warning disable 162        // Unreachable code detected
#pragma warning disable 219        //  Variable is assigned but its value is never used
#pragma warning disable 414        //  The private field 'MyFile.m_implicitlyInitializedField' is assigned but its value is never used
#endregion

namespace PELTELOR.ElreVia.Code386
{
    /// <summary>
    /// Register used in 32 Bit
    /// </summary>
    public enum Register : byte
    {
        /// <summary>
        /// Values 0 to 7 are the x86 register numbers used in ModRM and opcode encoding, in that
        /// order.
        /// </summary>
        EAX = 0x00,
        ECX = 0x01,
        EDX = 0x02,
        EBX = 0x03,
        /// <summary>
        /// In a ModRM memory operand, number 4 in the r/m field selects a SIB byte, so addressing
        /// through ESP needs a SIB byte.
        /// </summary>
        ESP = 0x04,
        /// <summary>
        /// With mod 00, number 5 in the r/m field means a bare 32-bit displacement, so addressing
        /// through EBP needs a displacement byte.
        /// </summary>
        EBP = 0x05,
        ESI = 0x06,
        EDI = 0x07,
        /// <summary>
        /// 0xFF lies outside 0 to 7, so it never matches an encodable register.
        /// </summary>
        NONE = 0xFF
    }

    /// <summary>
    /// Type of the access to a variable (including automatic unload in case of Read).
    /// </summary>
    public enum Access : byte
    {
        /// <summary>Read access to a variable</summary>
        Read = 0x00,

        /// <summary>Write access to a variable</summary>
        Write = 0x01,

        /// <summary>Set a boolean variable to TRUE</summary>
        Set = 0x02,

        /// <summary>Set a boolean variable to FALSE</summary>
        Reset = 0x03,

        /// <summary>Unknown access type</summary>
        NONE = 0xFF,

        /// <summary>The name under which part of the code reads Read</summary>
        ACCESS_READ = Read
    }

    /// <summary>
    /// Flags modifying an operator
    /// </summary>
    [Flags]
    public enum OperatorFlags
    {
        /// <summary>Pure operator type</summary>
        None  = 0x01,

        /// <summary>Add with carry</summary>
        AddWithCarry        = 0x02,

        /// <summary>Subtract with borrow</summary>
        SubtractWithBorrow  = 0x04,

        /// <summary>Operand order is reversed</summary>
        Reverse             = 0x08
    }

    /// <summary>
    /// Condition for a comparison or branch in 32 Bit
    /// </summary>
    public enum Condition : byte
    {
        /// <summary>Empty condition</summary>
        VOID  = 0x00,
        
        // Equal
        EQ    = 0x04,
        
        // Not equal
        NE    = 0x05,
        
        // Lower than, unsigned
        LT_UNSIGNED  = 0x02,

        // Lower than, signed
        LT_SIGNED    = 0x0C,

        // Lower or equal, unsigned
        LE_UNSIGNED  = 0x06,
        
        // Lower or equal, signed
        LE_SIGNED    = 0x0e,
        
        // Greater than, unsigned
        GT_UNSIGNED  = 0x07,
        
        // Greater than, signed
        GT_SIGNED    = 0x0F,
        
        // Greater or equal, unsigned
        GE_UNSIGNED  = 0x03,
        
        // Greater or equal, signed
        GE_SIGNED    = 0x0D,

        // Is False
        FALSE = 0xF6,

        // Is True
        TRUE = 0xF7,

        // The names part of the code reads these conditions under: jump where the flags say not
        // equal (not zero) or equal (zero), and jump where bit 0 of the register is clear.
        jne = NE,
        jnz = NE,
        Zero = EQ,
        jz = FALSE


    }
}
