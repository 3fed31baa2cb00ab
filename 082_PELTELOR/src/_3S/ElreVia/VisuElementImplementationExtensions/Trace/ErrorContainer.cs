using System;

using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
    /// <summary>
    /// An interface to send errors back to the ElreVia.
    /// </summary>
    internal sealed class ErrorContainer : IErrorContainer2, IErrorContainer
    {
        /// <summary>
        /// Equals the number of checks in GetErrorCount2. Each check adds at most one message, so
        /// five slots always suffice. A sixth check needs a larger constant, or the write throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int COUNT_MANAGED_ERRORS = 5;
        private bool _bMoreVariablesInTraceThanConfigured = false;
        /// <summary>
        /// Empty means no packet error. A non-empty value is formatted into the message.
        /// </summary>
        private string _sPacketToRestore = String.Empty;
        private bool _bEmptyFilenameLoad = false;
        /// <summary>
        /// Empty means no invalid file name was reported.
        /// </summary>
        private string _stInvalidFilenameLoad = String.Empty;
        private bool _bLoadTraceFailed = false;

        internal void SetLoadTraceFailed(bool bLoadTraceFailed)
        {
            _bLoadTraceFailed = bLoadTraceFailed;
        }

        internal void SetEmptyFilenameLoad(bool bEmptyFilenameLoad)
        {
            _bEmptyFilenameLoad = bEmptyFilenameLoad;
        }

        internal void SetInvalidFilenameLoad(string stInvalidFilenameLoad)
        {
            _stInvalidFilenameLoad = stInvalidFilenameLoad;
        }

        internal void SetMoreVariablesInTraceThanConfigured(bool bMoreVariablesInTraceThanConfigured)
        {
            _bMoreVariablesInTraceThanConfigured = bMoreVariablesInTraceThanConfigured;
        }

        internal void SetPacketToRestore(string sPacketToRestore)
        {
            _sPacketToRestore = sPacketToRestore;
        }

        /// <summary>
        /// _sErrorCount is the number of entries filled by the last GetErrorCount2 call. _sCount is
        /// the read cursor into _stErrors.
        /// </summary>
        private short _sErrorCount;
        private short _sCount;
        private string[] _stErrors = new string[COUNT_MANAGED_ERRORS];

        #region IErrorContainer Members
        /// <summary>
        /// Delivers the error count for a complex element call.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>error count for a complex element call.</returns>
        /// <remarks>
        /// This method is called after the call of the method ExecuteComplexElementCall of 
        /// the interface IDataComplexElementCall3/IDataComplexElementCall2/IComplexElementCall
        /// in the runtime environment.<br/>
        /// GetFirstError and GetNextError is used to get the error texts.<br/>
        /// Based on the error the reaction can be changed (for example extended error messages
        /// would be displayed, the client application is reset,...).<br/>
        /// To tell the client that errors occurred the return value of the interface method
        /// public Commands Execute is to be set to<br/>
        /// an error code: Commands.CommandsComplexElementCallError; or<br/>
        /// Commands.CommandsComplexElementCallWarning in case of warning.
        /// </remarks>
        public short GetErrorCount(IGlobalContext globalContext)
        {
            // Shares the message list built by GetErrorCount2.
            return GetErrorCount2(null, globalContext);
        }
        /// <summary>
        /// Provides the first error text.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>the first error text.</returns>
        /// <remarks>
        /// This method is called after the call of the method ExecuteComplexElementCall of 
        /// the interface IDataComplexElementCall3/IDataComplexElementCall2/IComplexElementCall
        /// in the runtime environment.
        /// </remarks>
        public string GetFirstError(IGlobalContext globalContext)
        {
            // Resetting the cursor lets the list be read again from the start any number of times.
            _sCount = 0;
            return GetNextError(globalContext);
        }
        /// <summary>
        /// Delivers next error text.
        /// </summary>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>the next error text.</returns>
        /// <remarks>
        /// This method is called after the call of the method ExecuteComplexElementCall of 
        /// the interface IDataComplexElementCall3/IDataComplexElementCall2/IComplexElementCall
        /// in the runtime environment.
        /// </remarks>
        public string GetNextError(IGlobalContext globalContext)
        {
            // Reads only what the last GetErrorCount or GetErrorCount2 built. Before either is
            // called the count is 0, so every read returns an empty string.
            if (_sCount < _sErrorCount)
            {
                return _stErrors[_sCount++];
            }
            else
            {
                // The empty string marks the end of the list, and further calls keep returning it.
                return String.Empty;
            }
        }
        #endregion

        #region IErrorContainer2 Members

        /// <summary>
        /// Delivers the error count for a complex element call.
        /// </summary>
        /// <param name="itfErrorChecker">not in use. May be null</param>
        /// <param name="globalContext">An execution context containing the element call chain.</param>
        /// <returns>error count for a complex element call.</returns>
        /// <remarks>
        /// This method is called after the call of the method <c>ExecuteComplexElementCall2</c> of 
        /// the interface <c>IDataComplexElementCall2</c> in the runtime environment.<br/>
        /// GetFirstError and GetNextError is used to get the error texts.<br/>
        /// Based on the error the reaction can be changed (for example extended error messages
        /// would be displayed, the client application is reset,...).<br/>
        /// To tell the client that errors occurred the return value of the interface method
        /// public Commands ExecuteComplexElementCall2 is to be set to<br/>
        /// <c>CommandsComplexElementCallError</c> or <c>CommandsComplexElementCallWarning</c>
        /// in case of warning.
        /// </remarks>
        public short GetErrorCount2(IErrorChecker itfErrorChecker, IGlobalContext globalContext)
        {
            // The list is rebuilt from the current flags on every call. Flags changed since the
            // last call take effect, and no message is added twice. Stale entries past the new
            // count are never read. The read cursor is not reset here, so reading must start with
            // GetFirstError.
            _sErrorCount = 0;

            // Message order is fixed: too many variables, irrelevant packet, load failed, empty
            // file name, invalid file name.
            if (_bMoreVariablesInTraceThanConfigured)
            {
                _stErrors[_sErrorCount] = StringsVisuElementImplementationExtensions.TraceTooManyVariables_Error;
                ++_sErrorCount;
            }

            if (!String.IsNullOrEmpty(_sPacketToRestore))
            {
                // The packet text is inserted into the resource format string.
                _stErrors[_sErrorCount] = 
                    String.Format(StringsVisuElementImplementationExtensions.TraceIrrelevantPacket_Error,
                    _sPacketToRestore);
                ++_sErrorCount;
            }

            if (_bLoadTraceFailed)
            {
                _stErrors[_sErrorCount] = StringsVisuElementImplementationExtensions.TraceLoadFailed_Error;
                ++_sErrorCount;
            }

            if (_bEmptyFilenameLoad)
            {
                _stErrors[_sErrorCount] = StringsVisuElementImplementationExtensions.TraceEmptyFilenameLoad_Error;
                ++_sErrorCount;
            }

            if (!String.IsNullOrEmpty(_stInvalidFilenameLoad))
            {
                _stErrors[_sErrorCount] = 
                    String.Format(StringsVisuElementImplementationExtensions.TraceInvalidFilenameLoad_Error, 
                    _stInvalidFilenameLoad);
                ++_sErrorCount;
            }

            return _sErrorCount;
        }

        #endregion
    }
}
