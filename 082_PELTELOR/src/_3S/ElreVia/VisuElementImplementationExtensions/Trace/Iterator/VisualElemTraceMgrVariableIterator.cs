using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Iterator
{
    /// <summary>
    /// Iterator based on ITraceMgrVariable[]
    /// </summary>
    internal sealed class VisualElemTraceMgrVariableIterator : ITraceMgrVariableIterator
    {
        /// <summary>
        /// These three are only handed on to each variable wrapper built by GetVariable.
        /// </summary>
        private VisuGenerated.IComplexElementCallInitializeParameters _initParams;
        private VisualElem.IVisualElem _visualElem;
        private VisualElem.ITraceMgrVariable[] _variables;
        private TraceComplexElementCall2 _traceComplexElementCall2;
        internal VisualElemTraceMgrVariableIterator(VisualElem.ITraceMgrVariable[] variables,
            VisuGenerated.IComplexElementCallInitializeParameters initParams, VisualElem.IVisualElem visualElem,
            TraceComplexElementCall2 traceComplexElementCall2)
        {
            _variables = variables;
            _initParams = initParams;
            _visualElem = visualElem;
            _traceComplexElementCall2 = traceComplexElementCall2;
        }
        #region ITraceMgrVariableIterator Members

        /// <summary>
        /// Checks whether a valid ITraceMgrVariable-array exists.
        /// </summary>
        /// <returns></returns>
        public bool HasVariables()
        {
            return null != _variables;
        }

        /// <summary>
        /// Gets the number of variables in the array.
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            // Throws when the array is null; check HasVariables first.
            return _variables.Length;
        }

        /// <summary>
        /// Gets a single variable.
        /// </summary>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        /// <remarks>
        /// Takes an index between 0 and GetCount - 1.
        /// </remarks>
        public ITraceMgrVariable GetVariable (int iIndex)
        {
            // Each call makes a fresh wrapper with no application stub, so its tmiVariableInfo
            // cannot be read. Its buffers, handle and y-axis start empty and are not shared with
            // wrappers from earlier calls for the same index.
            return new PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.TraceMgrVariable(_variables[iIndex], null, _initParams, _visualElem, _traceComplexElementCall2);
        }

        #endregion
    }
}
