namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// None is 0, so an unset value means no floating-point unit.
    /// </summary>
    public enum FPUType : byte
    {
        None,
        Single,
        Double
    }

    /// <summary>
    /// The FPU register fields of an instruction (destination, first and second operand).
    /// </summary>
    public enum FPURegister
    {
        Fd,
        Fn,
        Fm
    }
}
