// Part of the stand-in for the platform: the breakpoint manager (system instance) and its breakpoints.
using System;

namespace PELTELOR.ElreVia.Breakpoints
{
    public interface IBP { }

    public interface IBPManager { }
}
