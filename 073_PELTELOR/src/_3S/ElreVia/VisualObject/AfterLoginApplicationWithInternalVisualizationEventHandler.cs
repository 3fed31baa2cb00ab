namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Raised after a login to an application that contains an internal visualization.
    /// </summary>
    public delegate void AfterLoginApplicationWithInternalVisualizationEventHandler(
        Object sender, 
        InternalVisualizationEventArgs args);
}
