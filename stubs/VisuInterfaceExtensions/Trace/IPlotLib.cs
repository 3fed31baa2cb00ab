// Part of the stand-in for the platform: the plot library adapter created by GUID (the missing VisuInterfaceExtensions
// assembly); part 082 names it and implements it in its trace files.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions.Trace
{
    public interface IPlotLib
    {
    }
}
