using System;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Thrown when the licence runtime cannot give what was asked for: no dongle holds the
    /// licence, the dongle is not connected, or the runtime is not installed.
    /// </summary>
    [Serializable]
    public class CodeMeterException : Exception
    {
        public CodeMeterException(string stMessage)
            : base(stMessage)
        {
        }

        public CodeMeterException(string stMessage, int nErrorCode)
            : base(stMessage)
        {
            ErrorCode = nErrorCode;
        }

        /// <summary>
        /// Error code of the licence runtime, 0 when the runtime gave none.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
