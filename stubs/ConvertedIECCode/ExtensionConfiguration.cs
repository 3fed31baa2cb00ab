// Part of the stand-in for the platform: the call types and input events that generated visualization code passes to a
// complex element call (the missing ConvertedIECCode assembly). The call type values are the ones part 082's combo box call
// lists by number (0 initialization ... 5 last visible row); the undefined one and the input events have values of this stand-in.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public enum ExtensionConfiguration : short
    {
        ComplexElementCallTypeUndefined_Event = -1,
        Initialization_Event = 0,
        CycleUpdateCall_Event = 1,
        Event_Event = 2,
        UpdateCall_Event = 3,
        InitializeVariables_Event = 4,
        CheckIndexVariables_Event = 5,

        VisuElemClick_Event = 10,
        VisuElemMouseDown_Event = 11,
        VisuElemMouseLeave_Event = 12,
        VisuElemMouseMove_Event = 13,
        VisuElemMouseUp_Event = 14,
    }
}
