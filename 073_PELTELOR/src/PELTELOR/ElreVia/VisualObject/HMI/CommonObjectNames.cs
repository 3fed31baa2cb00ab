// The names that the HMI builder gives the objects it adds; the class was missing from the source. The data
// server keeps the base name of part 005's data server objects (DataServerObject.ObjectBaseName).
namespace PELTELOR.ElreVia.VisualObject.HMI
{
    internal static class CommonObjectNames
    {
        internal const string DataServer = "DataServer";
    }
}
