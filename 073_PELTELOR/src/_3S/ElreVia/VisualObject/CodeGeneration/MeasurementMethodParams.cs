namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Provides some integer values that may be used as first parameter of the measurement methods.
    /// </summary>
    /// <remarks>Added in V3.5.0.0</remarks>
    internal static class MeasurementMethodParams
    {
        /// <summary>
        /// Value, corresponding to a <c>Paint</c> call in the first call to a measurement method.
        /// </summary>
        internal const Int32 PAINT = 10;
        /// <summary>
        /// Value, corresponding to a <c>Paint</c> call in the second call to a measurement method.
        /// </summary>
        internal const Int32 PAINT_1 = 11;
        /// <summary>
        /// Value, corresponding to a <c>Update</c> call in the first call to a measurement method.
        /// </summary>
        internal const Int32 UPDATE = 20;
        /// <summary>
        /// Value, corresponding to a <c>Update</c> call in the second call to a measurement method.
        /// </summary>
        internal const Int32 UPDATE_1 = 21;
        /// <summary>
        /// Value, corresponding to a <c>GetUpdateRects</c> call in the first call to a measurement method.
        /// </summary>
        internal const Int32 GETUPDATERECTS = 30;
        /// <summary>
        /// Value, corresponding to a <c>GetUpdateRects</c> call in the second call to a measurement method.
        /// </summary>
        internal const Int32 GETUPDATERECTS_1 = 31;
        /// <summary>
        /// Value, corresponding to a <c>HandleInput</c> call in the first call to a measurement method.
        /// </summary>
        /// <remarks>Added in V3.5.1.0</remarks>
        internal const Int32 HANDLEINPUT = 40;
        /// <summary>
        /// Value, corresponding to a <c>HandleInput</c> call in the second call to a measurement method.
        /// </summary>
        /// <remarks>Added in V3.5.1.0</remarks>
        internal const Int32 HANDLEINPUT_1 = 41;

        /// <summary>
        /// The value that is used as second parameter on calls pertaining to a single element.
        /// </summary>
        internal const Int32 ELEMENT = 1;
        /// <summary>
        /// The value that is used as second parameter on calls pertaining to a single visualization.
        /// (visualization mode: whole visualization code)
        /// </summary>
        internal const Int32 VISUALIZATION = 2;
    }
}
