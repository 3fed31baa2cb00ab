namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Provides identifiers of the functions that may be called by generated code to synchronously measure its performance.
    /// </summary>
    /// <remarks>Added in V3.5.0.0</remarks>
    internal static class MeasurementMethods
    {
        /// <summary>
        /// Identifier of the method that starts a code measurement.
        /// </summary>
        internal const String START_MEASUREMENT = "VisuPerformanceMeasurementStart";
        /// <summary>
        /// Identifier of the method that ends a code measurement.
        /// </summary>
        internal const String END_MEASUREMENT = "VisuPerformanceMeasurementEnd";
    }
}
