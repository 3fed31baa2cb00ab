// Part of the stand-in for the platform: the unit of a visualization user group's automatic logoff time (part 073's
// user management and code generation name it; IVisuGroup hands it out).
namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>Stored with the groups, hence its TypeGuid (a new one: the original's is not in the source).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{9E8437B6-E7A5-45D9-A415-8F0BA4FDF590}")]
    public enum TimeUnit
    {
        Day,
        Hour,
        Minutes,
        Seconds
    }
}
