// Part of the stand-in for the platform: the unit of a visualization user group's automatic logoff time (part 073's
// user management and code generation name it; IVisuGroup hands it out).
namespace PELTELOR.ElreVia.VisualObject
{
    public enum TimeUnit
    {
        Day,
        Hour,
        Minutes,
        Seconds
    }
}
