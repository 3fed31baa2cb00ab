// Part of the stand-in for the platform: the trace element's delegate created by GUID (the missing VisuInterfaceExtensions
// assembly); part 082 names it and implements it in its trace files.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions.Trace
{
    public interface ITraceComplexElementCallDelegate
    {
    }
}
