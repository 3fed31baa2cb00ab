namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// Branch conditions, valued as the 4-bit condition field of the Thumb encodings.
    /// </summary>
    public enum Condition : uint
    {
        EQ = 0x0,
        NE = 0x1,
        CSHS = 0x2,
        CCLO = 0x3,
        HI = 0x8,
        LS = 0x9,
        GE = 0xA,
        LT = 0xB,
        GT = 0xC,
        LE = 0xD,
        AL = 0xE
    }
}
