using System;

namespace PELTELOR.ElreVia.VisuGenerated.Input
{
    /// <summary>
    /// What an input delegate did with an input, as the visualization's runtime code reads it.
    /// </summary>
    internal static class InputHandled
    {
        internal enum InputDelegateResults : long
        {
            InputDelegateResultUnhandled = 0,
            InputDelegateToolTipOnly = 1
        }
    }
}
