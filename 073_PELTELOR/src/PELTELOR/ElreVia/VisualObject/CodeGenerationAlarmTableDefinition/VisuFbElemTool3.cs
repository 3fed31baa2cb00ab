// The call types of the alarm table's configuration tool (VisuFbElemTool3.ConfigurationToolActions): the CASE labels of
// the generated element call (pElementCallParam^.iCallType). The type belongs to a library description that is not in
// the source, and nothing in the source gives the values: they are declared plainly, in the order the code generation
// first uses them, counted from 0. The runtime library that writes iCallType must agree with them.
namespace PELTELOR.ElreVia.VisualObject.CodeGenerationAlarmTableDefinition
{
    internal static class VisuFbElemTool3
    {
        internal enum ConfigurationToolActions
        {
            CallActionOnDemand,
            CallActionOnInitialization,
            CallActionUpdate,
            CallActionCyclically,
            CallActionGetStateTransitionCounter,
            CallActionGetStorageCounter,
            CallActionCountRowsInAlarmStorage,
            CallActionRegisterRelevantAlarms,
            CallActionInitializeStringApproxMeasurer,
        }
    }
}
