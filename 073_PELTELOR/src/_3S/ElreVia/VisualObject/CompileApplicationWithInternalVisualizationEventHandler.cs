namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Raised from within the TechnologyObject, if objects are about to be compiled in the scope of the application.
    /// The eventhandler gives the chance to influence the result of the comiling procedure.
    /// </summary>
    /// <remarks>Added in V3.5.4.10</remarks>
    public delegate void CompileApplicationWithInternalVisualizationEventHandler(
        Object sender, 
        CompileApplicationWithInternalVisualizationEventArgs args);
}
