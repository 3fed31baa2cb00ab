/*
 * Carries the outcome of parsing and typifying a trace variable: a result code plus an optional
 * detail text. Instances come only from the Error and OK factories. ErrorText combines the
 * localized text for the code with the detail in parentheses.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Result of a parse and typify operation
    /// </summary>
    internal struct TraceVarResult
    {
        private ETraceVarResult m_tvr;
        /// <summary>
        /// Extra detail such as a compiler message. OK results store an empty string here.
        /// </summary>
        private string m_stErrorMsg;
        
        /// <summary>
        /// Constructor for an error value
        /// </summary>
        private TraceVarResult ( ETraceVarResult tvr, string stErrorMsg )
        {
            m_tvr = tvr;
            m_stErrorMsg = stErrorMsg;
        }

        public ETraceVarResult Result
        {
            get { return m_tvr; }
        }
        /// <summary>
        /// Gets the error text or an empty string
        /// </summary>
        public string ErrorText
        {
            // For an OK result this is empty. For an error with no detail it is the localized text
            // alone. Otherwise it is that text followed by the detail in parentheses, for example
            // "<text> (Internal error)".
            get
            {
                if ( Result == ETraceVarResult.OK )
                    return String.Empty;

                // A null or empty detail both fall back to the bare localized text.
                if ( String.IsNullOrEmpty ( m_stErrorMsg ) )
                    return GetErrorText ( m_tvr );

                return String.Format("{0} ({1})", GetErrorText(m_tvr), m_stErrorMsg);
            }
        }

        /// <summary>
        /// Sets an error value. stErrorMsg must not be null.
        /// </summary>
        public static TraceVarResult Error(ETraceVarResult tvr, string stErrorMsg)
        {
            // Checked only in debug builds. A release build accepts OK or a null message as given.
            Debug.Assert ( tvr != ETraceVarResult.OK && stErrorMsg != null );
            return new TraceVarResult ( tvr, stErrorMsg );
        }
        /// <summary>
        /// Sets an OK value
        /// </summary>
        public static TraceVarResult OK()
        {
            return new TraceVarResult ( ETraceVarResult.OK, String.Empty );
        }
        /// <summary>
        /// Maps a result code to its localized text from Strings.
        /// </summary>
        private static string GetErrorText(ETraceVarResult tvr)
        {
            switch ( tvr )
            {
                case ETraceVarResult.OK:
                    return String.Empty;
                case ETraceVarResult.ParameterNotFound:
                    return Strings.Err_ParameterNotFound;
                case ETraceVarResult.InvalidParameter:
                    return Strings.Err_InvalidParameter;
                case ETraceVarResult.InvalidParameterType:
                    return Strings.Err_InvalidParameterType;
                case ETraceVarResult.MonitoringAttributeMissing:
                    return Strings.Err_MonitoringAttributeIsMissing;
                case ETraceVarResult.MonitoringNotSupportedByDevice:
                    return Strings.Err_MonitoringNotSupportedByDevice;
                case ETraceVarResult.ComplexBitAccessNotSupported:
                    return Strings.Err_ComplexBitAccessNotSupported;
                // InvalidExpression and any code not listed above share the generic
                // invalid-expression text.
                default:
                    return Strings.Err_InvalidExpression;
            }
        }
    }
}
