using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Iterator
{
    /// <summary>
    /// Iterator based on ITraceMgrVariable[]
    /// </summary>
    internal sealed class CoreOnlineTraceMgrVariableIterator : ITraceMgrVariableIterator
    {
        /// <summary>
        /// Null when the caller passed no array; HasVariables reports exactly this case.
        /// </summary>
        private Core.Online.ITraceMgrVariable[] _variables;

        internal CoreOnlineTraceMgrVariableIterator(Core.Online.ITraceMgrVariable[] variables)
        {
            _variables = variables;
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
            // Throws NullReferenceException when HasVariables is false, so check it first.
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
        public ITraceMgrVariable GetVariable(int iIndex)
        {
            // Builds a new wrapper on every call. An index outside 0..GetCount-1 throws
            // IndexOutOfRangeException.
            return new TraceMgrVariable(_variables[iIndex]);
        }

        #endregion
    }
}
