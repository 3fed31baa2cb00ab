// Part of the stand-in for the platform: a system event of the runtime (TaskConfig), as a target
// describes it and as a task configuration handles it (its function to call, active or not).
namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ISysEvent
    {
        string Eventname { get; set; }

        string Description { get; set; }

        string ComponentId { get; set; }

        string EventId { get; set; }

        string ParameterId { get; set; }

        string ParameterVersion { get; set; }

        /// <summary>The type of the parameter that the runtime passes to the handler.</summary>
        string ParameterStruct { get; set; }

        /// <summary>The library that declares the parameter's type.</summary>
        string Library { get; set; }

        bool Active { get; set; }

        /// <summary>The POU that handles the event.</summary>
        string FunctionToCallName { get; set; }

        /// <summary>The position of the event in the task configuration (its messages point there).</summary>
        short Position { get; set; }

        /// <summary>The same event of the runtime (component, event and parameter ids and version).</summary>
        bool IsEqualEvent(ISysEvent sysevent);

        string GetEventHandleVariable();

        string GetEventInterfaceVariable();

        string GetEventResultVariable();

        string GetCallCounterVariable();
    }
}
