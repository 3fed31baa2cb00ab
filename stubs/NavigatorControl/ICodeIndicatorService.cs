// Part of the stand-in for the platform: the code indicator service (the compile state shown on the
// navigators' nodes; part 090 gives the system instance) and its states.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NavigatorControl
{
    public enum CodeIndicatorState
    {
        None,
        Ok,
        Warning,
        Error,
        CompileError
    }

    public interface ICodeIndicatorService
    {
        CodeIndicatorState GetState(IMetaObjectStub mos);
    }
}
