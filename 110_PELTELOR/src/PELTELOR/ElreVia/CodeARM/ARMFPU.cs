/*
 * Defines a byte-backed FPU precision kind whose zero default is None, plus three FPU register
 * slots.
 */
using System;

namespace PELTELOR.ElreVia.CodeARM
{
    public enum FPUType : byte
    {
        None,
        Single,
        Double
    }

    public enum FPURegister
    {
        Fd,
        Fn,
        Fm
    }
}
