namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// The system service that says whether the alarm objects follow the changes of the project
    /// structure.
    /// </summary>
    public interface IProjectStructureEventListenerManager
    {
        bool EnableProjectStructureEvents { get; }
    }
}
