// Part of the stand-in for the platform: where in a task's cycle the code of a language model POU runs.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum TaskSlot
    {
        /// <summary>At the start of each cycle of the task.</summary>
        TASKSTARTCODE,
        /// <summary>At the end of each cycle of the task.</summary>
        TASKENDCODE
    }
}
