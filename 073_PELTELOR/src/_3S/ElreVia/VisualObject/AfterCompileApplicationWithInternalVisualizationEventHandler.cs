namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Raised from within the TechnologyObject, if objects have been compiled in the scope of the application.
    /// The eventhandler gives the chance to adapt stuff depending on this event.
    /// </summary>
    /// <remarks>Added in V3.5.4.10</remarks>
    public delegate void AfterCompileApplicationWithInternalVisualizationEventHandler(
        Object sender, 
        AfterCompileApplicationWithInternalVisualizationEventArgs args);
}
