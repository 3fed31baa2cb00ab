namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Raised after a logout from an application that contains an internal visualization.
    /// </summary>
    public delegate void AfterLogoutApplicationWithInternalVisualizationEventHandler(
        Object sender, 
        InternalVisualizationEventArgs args);
}
