using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Iterator
{
    /// <summary>
    /// Read-only view of a Core.Online.ITraceMgrVariable. Each getter reads the wrapped variable
    /// when called, so later changes to it show through.
    /// </summary>
    internal sealed class TraceMgrVariable : ITraceMgrVariable
    {
        private Core.Online.ITraceMgrVariable _traceMgrVariable;
        internal TraceMgrVariable(Core.Online.ITraceMgrVariable traceMgrVariable)
        {
            // The reference is kept as given. A null argument is accepted here, but then every
            // getter throws NullReferenceException.
            _traceMgrVariable = traceMgrVariable;
        }
        #region ITraceMgrVariable Members

        /// <summary>
        /// Returns the color of the graph.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>the color of the graph. </returns>
        public int GetGraphColor(IGlobalContext globalContext)
        {
            // The colour is passed through as the same int, with no conversion.
            return _traceMgrVariable.nGraphColor;
        }

        /// <summary>
        /// Returns the type of the graph.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>the type of the graph </returns>
        public short GetGraphType(IGlobalContext globalContext)
        {
			// nGraphType is an int. The short cast keeps only the low 16 bits, so 70000 becomes
			// 4464.
			return (short)_traceMgrVariable.nGraphType;
        }

        /// <summary>
        /// Gets minimum warning area.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public float GetMinWarningArea(IGlobalContext globalContext)
        {
            // The limit is returned even while IsActivateMinWarning is false; callers must check
            // the flag themselves.
            return _traceMgrVariable.fMinWarningArea;
        }

        /// <summary>
        /// Gets minimum color.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public int GetMinColor(IGlobalContext globalContext)
        {
            return _traceMgrVariable.nMinColor;
        }

        /// <summary>
        /// Gets whether the minimum warning is active.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public bool IsActivateMinWarning(IGlobalContext globalContext)
        {
            return _traceMgrVariable.bActivateMinWarning;
        }

        /// <summary>
        /// Gets maximum warning area.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public float GetMaxWarningArea(IGlobalContext globalContext)
        {
            // As with the minimum, the limit does not depend on IsActivateMaxWarning.
            return _traceMgrVariable.fMaxWarningArea;
        }

        /// <summary>
        /// Gets maximum color.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public int GetMaxColor(IGlobalContext globalContext)
        {
            return _traceMgrVariable.nMaxColor;
        }

        /// <summary>
        /// Gets whether the maximum warning is active.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns></returns>
        public bool IsActivateMaxWarning(IGlobalContext globalContext)
        {
            return _traceMgrVariable.bActivateMaxWarning;
        }
        #endregion
    }
}
