// Part of the stand-in for the platform: a reference to a variable on the device, as the compiler
// resolves it (its address and type), that the online manager monitors and writes.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVarRef { }

    public interface IVarRef2 : IVarRef { }
}
