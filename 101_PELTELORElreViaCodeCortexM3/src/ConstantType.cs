namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// The kinds of constant table entry.
    /// </summary>
    public enum ConstantType
    {
        Address,
        SignatureAddress,
        Real,
        LReal,
        INT
    }
}
